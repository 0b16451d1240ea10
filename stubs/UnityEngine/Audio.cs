// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio that plays silently.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        private AudioClip clipValue;
        private bool playing;
        private bool loopValue;
        private float volumeValue = 1f;

        public AudioClip clip
        {
            get { return clipValue; }
            set { clipValue = value; }
        }

        public bool loop
        {
            get { return loopValue; }
            set { loopValue = value; }
        }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        // Without a clip nothing plays; with one it plays silently until stopped or paused.
        public bool isPlaying
        {
            get { return playing && clipValue != null; }
        }

        public void Play()
        {
            playing = true;
        }

        /// <summary>
        /// The delay is ignored and playing starts at once, whereas Unity starts the clip after
        /// delay seconds.
        /// </summary>
        public void PlayDelayed(float delay)
        {
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        /// <summary>
        /// Does nothing, whereas Unity moves the mixer to this snapshot over the given time.
        /// </summary>
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
