/*
 * Forwards calls that take no argument or a single string to audio singletons: SoundManager for
 * effects, BGMController for background music, plus ChangeSpaceSound and AudioMixerController.
 * Every method first checks that its singleton's Instance is not null and otherwise returns
 * without doing anything, so the methods can be invoked where that manager is absent. No state is
 * kept here.
 */
using UnityEngine;

public class PlayAnimationSound : MonoBehaviour
{
    /// <summary>
    /// Play and PlaySound make the same call, so either name works.
    /// </summary>
    public void Play(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.Play(soundName);
    }

    public void PlaySound(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.Play(soundName);
    }

    /// <summary>
    /// Each delayed variant calls a separate fixed-delay method on SoundManager, with the sound
    /// name passed unchanged.
    /// </summary>
    public void PlaySoundDelay1Second(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.DelayPlay1Second(soundName);
    }

    public void PlaySoundDelay2Second(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.DelayPlay2Second(soundName);
    }

    public void PlaySoundDelay3Second(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.DelayPlay3Second(soundName);
    }

    public void PlaySoundDelay4Second(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.DelayPlay4Second(soundName);
    }

    public void PlaySoundDelay5Second(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.DelayPlay5Second(soundName);
    }

    public void PlayEscalate(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.PlayEscalate(soundName);
    }

    public void StopSound(string soundName)
    {
        if (SoundManager.Instance == null)
            return;
        SoundManager.Instance.Stop(soundName);
    }

    /// <summary>
    /// The BGM methods pass straight through to BGMController, which interprets names such as
    /// bgmName and spaceName.
    /// </summary>
    public void PlayBGM(string bgmName)
    {
        if (BGMController.Instance == null)
            return;
        BGMController.Instance.PlayBGM(bgmName);
    }

    public void StopBGM()
    {
        if (BGMController.Instance == null)
            return;
        BGMController.Instance.StopBGM();
    }

    public void PauseBGM()
    {
        if (BGMController.Instance == null)
            return;
        BGMController.Instance.PauseBGM();
    }

    public void ContinueBGM()
    {
        if (BGMController.Instance == null)
            return;
        BGMController.Instance.ContinueBGM();
    }

    public void UpdateSpaceBGM()
    {
        if (BGMController.Instance == null)
            return;
        BGMController.Instance.UpdateSpaceBGM();
    }

    public void PlayBGMForSpace(string spaceName)
    {
        if (BGMController.Instance == null)
            return;
        BGMController.Instance.PlayBGMForSpace(spaceName);
    }

    public void PlayChangeSpaceSound()
    {
        if (ChangeSpaceSound.Instance == null)
            return;
        ChangeSpaceSound.Instance.PlaySound();
    }

    /// <summary>
    /// The snapshot name is handed to AudioMixerController.TransitionToSnapshot unchanged.
    /// </summary>
    public void TransitionMixerToSnapshot(string name)
    {
        if (AudioMixerController.Instance == null)
            return;
        AudioMixerController.Instance.TransitionToSnapshot(name);
    }
}
