/*
 * Plays named sounds set up in the inspector through a singleton, with mute and volume settings
 * per sound type and frame-by-frame fades. Awake creates the lookups, and Start fills the name
 * lookup and builds the per-type settings, so no sound can play before Start has run. PlaySound
 * picks a clip, checks the repeat rate, sets up looping and fading, and records which AudioSource
 * each name last used. Pause, Stop, IsPlaying and every volume change go through that record.
 * Update advances an internal clock used for repeat and escalation timing, and moves each fading
 * sound's volume.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public List<Sound> sounds;
    public List<AudioSource> sourcesPool;

    /// <summary>
    /// Invoked at the end of Start, once sounds and settings are ready to use.
    /// </summary>
    public UnityEvent OnStart;

    /// <summary>
    /// Built in Start from the sounds list; a repeated sound name makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<string, Sound> soundsLookup;
    /// <summary>
    /// Name to the AudioSource that sound last played on; a name is absent until its first
    /// successful play.
    /// </summary>
    private Dictionary<string, AudioSource> sourcesLookup;
    /// <summary>
    /// Round-robin cursor into sourcesPool for sounds that have no source of their own.
    /// </summary>
    private int sourcesPoolIndex = 0;

    private SoundSetting[] soundSettings;

    public bool SFXMuted { get { return GetSoundSetting(SoundType.SFX).Muted; } }
    public bool BGMMuted { get { return GetSoundSetting(SoundType.BGM).Muted; } }
    public bool AmbienceMuted { get { return GetSoundSetting(SoundType.Ambience).Muted; } }

    /// <summary>
    /// Clock in scaled seconds, used for maxRepeatRate, escalateTimeout and lastPlayedTime instead
    /// of Time.time.
    /// </summary>
    private float timeSinceAwake = 0;

    private void Awake()
    {
        Instance = this;

        soundsLookup = new Dictionary<string, Sound>();
        sourcesLookup = new Dictionary<string, AudioSource>();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        // Unknown names later fail with KeyNotFoundException in PlaySound, because the lookup is
        // indexed directly.
        foreach (Sound sound in sounds)
            soundsLookup.Add(sound.name, sound);
        InitSoundSettings();
        OnStart.Invoke();
    }

    private void InitSoundSettings()
    {
        // One setting per enum value before MAX_TYPES: SFX at index 0, BGM at 1 and Ambience at 2,
        // so GetSoundSetting can index by (int)type.
        int totalSettings = (int)SoundType.MAX_TYPES;
        soundSettings = new SoundSetting[totalSettings];
        for (int i = 0; i < totalSettings; i++) {
            soundSettings[i] = new SoundSetting((SoundType)i);
        }
    }

    private void Update()
    {
        timeSinceAwake += Time.deltaTime;
        UpdateFading();
    }

    /////////////////////////////
    /// Play
    /////////////////////////////
    public void Play(string soundName)
    {
        PlaySound(soundName, 0, false);
    }

    public void PlayDelayed(string soundName, float delay)
    {
        PlaySound(soundName, delay, false);
    }

    public void PlayEscalate(string soundName)
    {
        PlaySound(soundName, 0, true);
    }

    public void PlayEscalateDelayed(string soundName, float delay)
    {
        PlaySound(soundName, delay, true);
    }

    /// <summary>
    /// Play a sound
    /// </summary>
    /// <param name="soundName">The sound to play based on the details set in the inspector</param>
    /// <param name="delay">The amount of time to wait before playing the sound (0 to ignore)</param>
    /// <param name="escalate">
    /// True will play the sounds in the array list of AudioClips in order.
    /// False will play the sounds randomly.
    /// </param>
    public void PlaySound(string soundName, float delay, bool escalate)
    {
        // Uses the sound's own inspector source; when that is null, the private overload takes one
        // from the pool.
        Sound sound = soundsLookup[soundName];
        PlaySound(sound, sound.source, delay, escalate);
    } // PlaySound

    public void PlaySound(string soundName, AudioSource source, float delay, bool escalate)
    {
        Sound sound = soundsLookup[soundName];
        PlaySound(sound, source, delay, escalate);
    } // PlaySound

    public void DelayPlay1Second(string soundName)
    {
        PlayDelayed(soundName, 1f);
    }

    public void DelayPlay2Second(string soundName)
    {
        PlayDelayed(soundName, 2f);
    }

    public void DelayPlay3Second(string soundName)
    {
        PlayDelayed(soundName, 3f);
    }

    public void DelayPlay4Second(string soundName)
    {
        PlayDelayed(soundName, 4f);
    }

    public void DelayPlay5Second(string soundName)
    {
        PlayDelayed(soundName, 5f);
    }

    private AudioSource GetAudioSourceFromPool()
    {
        // With three pooled sources the calls return 0, 1, 2, 0, and so on, so a pooled source can
        // be reused while it is still playing. An empty pool throws.
        if (sourcesPoolIndex >= sourcesPool.Count)
            sourcesPoolIndex = 0;
        AudioSource source = sourcesPool[sourcesPoolIndex];
        sourcesPoolIndex++;
        return source;
    }

    /// <summary>
    ///  USE PlaySound() INSTEAD!
    /// </summary>
	private void PlaySound(Sound sound, AudioSource source, float delay, bool escalate)
    {
        // Only SFX is skipped while muted; muted BGM and Ambience still play, silenced by
        // MuteVolume being 0.
        if (SFXMuted && sound.type == SoundType.SFX)
            return;
        if (source == null) {
            source = GetAudioSourceFromPool();
        }

        // The clip is assigned and lastIndexPlayed moves before the repeat-rate check, so even a
        // play that is skipped below changes these.
        SetAudioClipToSource(sound, source, escalate);

        float nextPlayTime = timeSinceAwake + delay;
        // Skip playing if haven't waited enough time from previous sound
        if (nextPlayTime - sound.lastPlayedTime < sound.maxRepeatRate) {
            return;
        }

        source.loop = sound.loopForever || sound.loopDuration > 0;
        if (source.loop) {
            // The loop timer is refreshed even when the sound is already looping, so a running
            // EndLoopRoutine keeps going for longer.
            sound.remainingLoopTime = sound.loopDuration;
            // Playing a loop sound more than once at a time sounds awful, so skip
            // playing again if it already loops
            if (source.isPlaying && sound.fadeSpeed >= 0) {
                return;
            }
            if (!sound.loopForever)
                StartCoroutine(EndLoopRoutine(sound));
        }

        // A positive fadeSpeed makes UpdateFading raise volume from 0 to 1 over fadeInTime
        // seconds.
        if (sound.fadeInTime > 0) {
            sound.volume = 0;
            sound.fadeSpeed = sound.fadeInTime;
        } else {
            // This seems pointless but it fixes things if the player had paused during a fade
            sound.fadeSpeed = 0;
            sound.volume = 1;
        }

        // The larger of the caller's delay and the sound's own delayBeforePlay is used, so the two
        // are not added together.
        delay = Mathf.Max(sound.delayBeforePlay, delay);
        if (delay > 0) {
            source.PlayDelayed(delay);
        } else {
            source.Play();
        }

        // Stored as the scheduled start time, so a delayed play blocks repeats counted from when
        // it actually sounds.
        sound.lastPlayedTime = timeSinceAwake + delay;
        // Later calls for this name, such as Stop, Pause and volume updates, act on this source,
        // the last one used.
        sourcesLookup[sound.name] = source;
        UpdateVolume(sound);
    }

    private IEnumerator EndLoopRoutine(Sound sound)
    {
        // Counts down per frame from the value set in PlaySound, so replaying the sound restarts
        // the countdown.
        while (sound.remainingLoopTime > 0) {
            yield return new WaitForEndOfFrame();
            sound.remainingLoopTime -= Time.deltaTime;
        }
        // Stop fades the sound out over fadeOutTime seconds, or stops it at once without one.
        Stop(sound.name);
    }

    private void SetAudioClipToSource(Sound sound, AudioSource source, bool escalate)
    {
        // A single clip is used only when the clips array is null or empty.
        if (sound.clips == null || sound.clips.Length == 0) {
            if (sound.clip != null) {
                source.clip = sound.clip;
                return;
            }
        }
        // Get a random or escalated clip
        if (escalate) {
            // Steps to the next clip but stays on the last one: with three clips and last index 2,
            // index 2 plays again. If more than escalateTimeout has passed since the last play, it
            // starts over at 0.
            int nextClip = sound.lastIndexPlayed + 1;
            if (nextClip >= sound.clips.Length)
                nextClip = sound.clips.Length - 1;
            if (timeSinceAwake - sound.lastPlayedTime > sound.escalateTimeout)
                nextClip = 0;
            sound.lastIndexPlayed = nextClip;
            source.clip = sound.clips[nextClip];
        } else if (sound.clips != null && sound.clips.Length > 0) {
            // Unity's integer Range excludes the upper bound, so any index from 0 to Length - 1
            // can be chosen.
            int random = UnityEngine.Random.Range(0, sound.clips.Length);
            sound.lastIndexPlayed = random;
            source.clip = sound.clips[random];
        }
    }

    /////////////////////////////
    /// Pause
    /////////////////////////////
    public void Pause(string soundName)
    {
        if (sourcesLookup.ContainsKey(soundName))
            sourcesLookup[soundName].Pause();
    }

    /////////////////////////////
    /// Stop
    /////////////////////////////
    /// <summary>
    /// Stop a particular sound. Fades out, if defined.
    /// </summary>
    /// <param name="soundName">The sound to stop</param>
    public void Stop(string soundName)
    {
        // A sound that has never played has no source, so stopping it does nothing.
        if (!sourcesLookup.ContainsKey(soundName)) {
            return;
        }
        Sound sound = soundsLookup[soundName];
        // With a fade-out, only a negative fadeSpeed is set; UpdateFading lowers the volume and
        // stops the source when it reaches 0.
        if (sound.fadeOutTime > 0)
            sound.fadeSpeed = -sound.fadeOutTime;
        else
            sourcesLookup[soundName].Stop();
    }

    public bool IsPlaying(string soundName)
    {
        return sourcesLookup.ContainsKey(soundName) && sourcesLookup[soundName].isPlaying;
    }

    /////////////////////////////
    /// Volume
    /////////////////////////////
    public void ToggleSFXMute()
    {
        ToggleMuteSetting(SoundType.SFX);
    }

    public void ToggleBGMMute()
    {
        ToggleMuteSetting(SoundType.BGM);
    }

    public void ToggleAmbienceMute()
    {
        ToggleMuteSetting(SoundType.Ambience);
    }

    private void ToggleMuteSetting(SoundType type)
    {
        SoundSetting setting = GetSoundSetting(type);
        bool isMuted = !setting.Muted;
        // The persisted value is the one that counts: Muted reads PlayerPrefs each time, under
        // keys such as "SFX_MUTE_SETTING".
        PlayerPrefs.SetInt(setting.MUTE_SETTING, isMuted ? 1 : 0);
        setting.MuteVolume = isMuted ? 0f : 1f;
        UpdateVolume(setting.Type);
    }

    /// <summary>
    /// Set the volume of all the BGM loops.
    /// </summary>
    public void SetBGMVolumeMultiplier(float multiplier)
    {
        SetVolumeMultiplier(SoundType.BGM, multiplier);
    }

    /// <summary>
    /// Set the volume of all the SFX loops.
    /// </summary>
    public void SetSFXVolumeMultiplier(float multiplier)
    {
        SetVolumeMultiplier(SoundType.SFX, multiplier);
    }

    public void SetAmbienceVolumeMultiplier(float multiplier)
    {
        SetVolumeMultiplier(SoundType.Ambience, multiplier);
    }

    private void SetVolumeMultiplier(SoundType type, float multiplier)
    {
        SoundSetting setting = GetSoundSetting(type);
        // Clamped to 0–1, so 1.5 becomes 1 and -0.2 becomes 0, then applied to every sound of that
        // type.
        setting.VolumeMultiplier = Mathf.Clamp01(multiplier);
        UpdateVolume(setting.Type);
    }

    private void UpdateFading()
    {
        foreach (Sound sound in sounds) {
            if (sound.fadeSpeed == 0)
                continue;

            // A sound with a nonzero fadeSpeed has been through PlaySound or Stop with an entry,
            // so the lookup is expected to hold its name.
            AudioSource source = sourcesLookup[sound.name];

            // Continue fading to the correct volume
            float delta = Time.deltaTime * (1 / sound.fadeSpeed);
            if (sound.volume < 1 && delta > 0) {
                sound.volume += delta;
                if (sound.volume >= 1)
                    sound.fadeSpeed = 0;
            } else if (sound.volume > 0 && delta < 0) {
                sound.volume += delta;
                if (sound.volume <= 0) {
                    sound.fadeSpeed = 0;
                    source.Stop();
                    // Reset the volume
                    sound.volume = 1;
                }
            }
            UpdateVolume(sound);
        }
    }

    private void UpdateVolume(SoundType type)
    {
        SoundSetting soundSetting = GetSoundSetting(type);
        foreach (Sound sound in sounds) {
            if (sound.type == type) {
                UpdateVolume(sound, soundSetting);
            }
        }
    }

    private void UpdateVolume(Sound sound)
    {
        SoundSetting soundSetting = GetSoundSetting(sound.type);
        UpdateVolume(sound, soundSetting);
    }
    private void UpdateVolume(Sound sound, SoundSetting soundSetting)
    {
        if (!sourcesLookup.ContainsKey(sound.name)) return;
        var source = sourcesLookup[sound.name];
        // Final volume is the fade level times mute times multiplier, e.g. 0.5 × 1 × 0.8 = 0.4;
        // any muted type gives 0.
        source.volume = sound.volume * soundSetting.MuteVolume * soundSetting.VolumeMultiplier;
    }

    private SoundSetting GetSoundSetting(SoundType type)
    {
        return soundSettings[(int)type];
    }

    private class SoundSetting
    {
        public string MUTE_SETTING;
        public SoundType Type;
        public float MuteVolume;
        public float VolumeMultiplier;

        public SoundSetting(SoundType type)
        {
            Type = type;
            MUTE_SETTING = Type.ToString() + "_MUTE_SETTING";
            // Starts from the persisted mute state, so sounds come up silent if they were muted in
            // an earlier session.
            MuteVolume = Muted ? 0 : 1;
            VolumeMultiplier = 1;
        }

        public bool Muted
        {
            get
            {
                return PlayerPrefs.HasKey(MUTE_SETTING) && PlayerPrefs.GetInt(MUTE_SETTING) == 1;
            }
        }
    }

    [Serializable]
    public class Sound
    {
        public string name;
        public AudioSource source;
        public AudioClip clip;
        public AudioClip[] clips;
        /// <summary>
        /// Fade level from 0 to 1, overwritten with 0 or 1 on each play and changed by
        /// UpdateFading; it is not a fixed mix level.
        /// </summary>
        public float volume;
        public float maxRepeatRate;
        public float escalateTimeout;
        public float delayBeforePlay;
        public float fadeInTime;
        public float fadeOutTime;
        public float loopDuration;
        public bool loopForever;
        public bool fadeOutOnEndLoop;
        public SoundType type;

        [HideInInspector]
        public float lastPlayedTime;
        [HideInInspector]
        public int lastIndexPlayed;
        [HideInInspector]
        public float remainingLoopTime;
        [HideInInspector]
        public float fadeSpeed;
        /// <summary>
        /// True for both BGM and Ambience.
        /// </summary>
        public bool isBGM => type != SoundType.SFX;
    }

    public enum SoundType
    {
        SFX,
        BGM,
        Ambience,
        MAX_TYPES,
    }
}
