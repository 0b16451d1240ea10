/*
 * Plays one background track at a time through SoundManager, choosing it by space name from
 * configs and keeping the current track name and a paused flag so pause, resume and stop act on
 * that track.
 */
using UnityEngine;

public class BGMController : MonoBehaviour
{
	private static BGMController instance;

	public static BGMController Instance {
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	[System.Serializable]
	public struct SpaceBGMConfig
	{
		public string spaceName;
		public string bgmName;
	}

	[SerializeField]
	public SpaceBGMConfig[] configs;

	private string currentBGM = string.Empty;

	public float changeSpaceBGMDelay = 0.5f;

	public void UpdateSpaceBGM()
	{
		PlayBGMForSpace(SpaceManager.Instance.CurrentSpace.SpaceId);
	}

	public void PlayBGMForSpace(string spaceName)
	{
		var bgmName = GetBGMNameOfSpace(spaceName);

		PlayBGM(bgmName, changeSpaceBGMDelay);
	}

	public void PlayBGM(string bgmName)
	{
		PlayBGM(bgmName, 0);
	}

	public void PlayBGM(string bgmName, float delayInSeconds)
	{
		// Example: with "x" playing, PlayBGM("x") does nothing, but after PauseBGM it goes on and
		// starts "x" again.
		if (bgmName == string.Empty || (currentBGM == bgmName && !isPaused)) return;

		if (!isPaused) // if BGM is paused, then it has already been stopped
		{
			StopBGM();
		}

		currentBGM = bgmName;
		isPaused = false;
		SoundManager.Instance.PlayDelayed(bgmName, delayInSeconds);
	}

	private bool isPaused = false;

	public void PauseBGM()
	{
		// currentBGM is kept so that ContinueBGM resumes the same track.
		if (currentBGM == string.Empty) return;

		SoundManager.Instance.Pause(currentBGM);

		isPaused = true;
	}

	public void ContinueBGM()
	{
		if (currentBGM == string.Empty || !isPaused) return;

		isPaused = false;

		SoundManager.Instance.Play(currentBGM);
	}

	public void StopBGM()
	{
		if (currentBGM == string.Empty) return;

		SoundManager.Instance.Stop(currentBGM);

		currentBGM = string.Empty;
	}

	public string GetBGMNameOfSpace(string spaceName)
	{
		// First matching entry wins; with no match it returns string.Empty, which PlayBGM treats
		// as nothing to play.
		foreach (var pair in configs)
		{
			if (spaceName == pair.spaceName)
			{
				return pair.bgmName;
			}
		}

		Debug.Log("No BGM setting for space " + spaceName);

		return string.Empty;
	}
}
