/*
 * Serializable record that pairs a button name with a sound name.
 */
using System;
using UnityEngine;

[Serializable]
public class ClickSoundSetting
{
	public string buttonName;

	public string soundName;
}
