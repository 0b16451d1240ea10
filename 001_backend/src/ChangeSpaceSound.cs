/*
 * Plays a sound for a camera move, chosen by the current and target location ids. Initialize fills
 * a two-level dictionary in both directions, so one setting for A and B also serves B to A.
 * PlaySound reads CameraMovement's locations, so it only picks a sound while a move is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ChangeSpaceSound : MonoBehaviour {
	private static ChangeSpaceSound instance;
	public static ChangeSpaceSound Instance { get { return instance; } }

	[Serializable]
	public struct ChangeSpaceSoundSetting {
		public string SpaceId1;
		public string SpaceId2;
		public string soundName;
	}

	public ChangeSpaceSoundSetting[] settings;

	public string defaultChangeSpaceSound = "ScreenZoomMedium1";

	private Dictionary<string, Dictionary<string, ChangeSpaceSoundSetting>> settingLookup;


	private void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		Initialize();
	}

	private void Initialize()
	{
		settingLookup = new Dictionary<string, Dictionary<string, ChangeSpaceSoundSetting>>();


		foreach (ChangeSpaceSoundSetting setting in settings)
		{
			AddSoundSetting( setting.SpaceId1, setting.SpaceId2, setting );
			AddSoundSetting( setting.SpaceId2, setting.SpaceId1, setting );
		}
	}

	private void AddSoundSetting( string spaceId1, string spaceId2, ChangeSpaceSoundSetting setting )
	{
		if (!settingLookup.ContainsKey(spaceId1))
		{
			settingLookup.Add(spaceId1, new Dictionary<string,ChangeSpaceSoundSetting>());
		}

		Dictionary<string,ChangeSpaceSoundSetting> setting2 = settingLookup[spaceId1];
		// Dictionary.Add throws on a repeated pair, which includes any setting whose two ids are
		// equal, since both adds then use the same keys.
		setting2.Add(spaceId2,setting);
	}

	public void PlaySound()
	{
		if (SoundManager.Instance == null)
		{
			return;
		}

		string spaceId1 = CameraMovement.Instance.CurrentLocation.Id;
		string spaceId2 = CameraMovement.Instance.NewLocation.Id;

		// With no move pending nothing plays.
		if (spaceId1 == spaceId2)
		{
			return;
		}

		if (settingLookup.ContainsKey(spaceId1))
		{
			Dictionary<string,ChangeSpaceSoundSetting> setting2 = settingLookup[spaceId1];
			if (setting2.ContainsKey(spaceId2))
			{
				string soundName = setting2[spaceId2].soundName;
				// A configured pair with an empty sound name is silent rather than falling back to
				// the default.
				if (string.IsNullOrEmpty(soundName))
				{
					return;
				}

				SoundManager.Instance.Play(soundName);
				return;
			}
		}

		// Pairs without a setting use the default sound.
		SoundManager.Instance.Play(this.defaultChangeSpaceSound);
	}
}
