/*
 * Picks a celebration animation for a slam result. Trigger walks gratifications in list order,
 * plays the current player's trigger for the first entry whose conditions all hold, and returns
 * that entry's opponent trigger, or null if none match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GratificationManager : MonoBehaviour 
{
    [Serializable]
	public struct Gratification
	{
		public int MinCapsFlipped;
		public int MaxCapsFlipped;
		public int RequiredMinRarity;
		public bool ClearedStack;
		public bool FlippedRarestPog;
		public bool FullStackFlipped;
		public bool Missed;
		public string CurrentPlayerTrigger;
		public string OpponentTrigger;
	}

	public List<Gratification> gratifications;
	public string Note = "Must set by order of BEST to WORST result";

	public string Trigger(int capsFlipped, int rarestRarityFlipped, bool clearedStack, 
							bool flippedRarestPog, bool fullStackFlipped, bool missed)
	{
		foreach (var gratification in gratifications)
		{
			// An entry matches when caps flipped lie in its inclusive range, the rarest rarity
			// meets its minimum, and each flag it sets is true; a flag it leaves false never
			// excludes it.
			if (capsFlipped < gratification.MinCapsFlipped
				|| capsFlipped > gratification.MaxCapsFlipped
				|| rarestRarityFlipped < gratification.RequiredMinRarity
				|| (!clearedStack && gratification.ClearedStack)
				|| (!flippedRarestPog && gratification.FlippedRarestPog)
				|| (!fullStackFlipped && gratification.FullStackFlipped)
				|| (!missed && gratification.Missed))
				continue;

			Play(gratification.CurrentPlayerTrigger);
			return gratification.OpponentTrigger;
		}
		return null;
	}

	public void Play(string trigger)
	{
		GratificationMessage.Instance.Play(trigger);
	}
}
