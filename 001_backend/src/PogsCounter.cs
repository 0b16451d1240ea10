/*
 * Refreshes a debug text panel at most once every UpdateFrequency seconds, and only after the
 * match has started. Clients show only the coin readout. The server also shows how many spawned
 * pogs are face-up versus still stacked, how many each player has won and whose turn it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using backend;

public class PogsCounter : MonoBehaviour
{
	public PogsSpawner Spawner;
	public PogsManager Manager;
	public Text TextDisplay;
	public float UpdateFrequency;

	private float nextUpdate;

	void Update()
	{
		if (!Manager.MatchStarted)
			return;

		// Countdown timer. Adding UpdateFrequency rather than resetting keeps any overshoot, so a
		// frequency of 0.5 with nextUpdate at -0.012 gives 0.488.
		if (nextUpdate > 0f)
		{
			nextUpdate -= Time.deltaTime;
			return;
		}

		nextUpdate += UpdateFrequency;

		// Client
		if (!Manager.isServer)
		{
			if (Manager.CoinsController != null) {
				TextDisplay.text = "\n\nCoins: " + Manager.CoinsController.Calculate() + "\n" + Manager.CoinsController.GetDebugText ();
			}
			return;
		}

		int pogsCounter = 0;
		int pogsFlipped = 0;

		foreach (var pog in Spawner.Pogs)
		{
			// A null entry in the pog list blanks the panel for this tick instead of showing
			// partial counts.
			if (pog == null)
			{
				TextDisplay.text = string.Empty;
				return;
			}

			if (PogsSpawner.IsFaceUp(pog))
				++pogsFlipped;
			else
				++pogsCounter;
		}

		TextDisplay.text = string.Format("Pogs on Stack: {0}\nPogs Flipped: {1}", pogsCounter, pogsFlipped);

		for (int i = 0; i < Manager.Players.Length; i++)
		{
			var pogsWon = PogsManager.GetPogsWon(i);
			TextDisplay.text += string.Format("\nPlayer {0}: Won {1}", i, pogsWon.Count);
		}

		TextDisplay.text += String.Format("\nCurrentPlayer: {0}", Manager.CurrentPlayer.Id);

		if (Manager.CoinsController != null) {
			TextDisplay.text += "\n\nCoins: " + Manager.CoinsController.Calculate() + "\n" + Manager.CoinsController.GetDebugText ();
		}
	}
}
