/*
 * Maps names to groups of audio mixer snapshots set in the inspector, builds that lookup in Awake,
 * and on request moves every snapshot of the named group over the group's time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerController : MonoBehaviour

{
	
	private static AudioMixerController instance;

	public static AudioMixerController Instance {
		get { return instance; }
	}

	private void Awake()

	{

		instance = this;

		InitializeSnapshotSettings();

	}

	[Serializable]
	public class AudioSnapshotSetting {
		public string name;
		public AudioMixerSnapshot[] snapshots;
		public float timeToReach;
	}

	[SerializeField]
	private AudioSnapshotSetting[] snapshotSettings;

	private Dictionary<string, AudioSnapshotSetting> snapshotSettingsLookup;

	private void InitializeSnapshotSettings() {
		snapshotSettingsLookup = new Dictionary<string, AudioSnapshotSetting>();

		foreach (var item in snapshotSettings) {
			// Dictionary.Add throws on a repeated name, so every setting name must be unique.
			snapshotSettingsLookup.Add(item.name, item);
		}
	}

	public void TransitionToSnapshot(string snapshotSettingName) {
		if (!snapshotSettingsLookup.ContainsKey(snapshotSettingName)) {
			Debug.LogError("Not found snapshot setting: " + snapshotSettingName);

			return;
		}

		var snapshotSetting = snapshotSettingsLookup[snapshotSettingName];

		foreach (var snapshot in snapshotSetting.snapshots) {
			// timeToReach is the transition length in seconds.
			snapshot.TransitionTo(snapshotSetting.timeToReach);
		}
	}
}
