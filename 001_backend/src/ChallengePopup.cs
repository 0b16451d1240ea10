/*
 * Fills the popup's challenge cards from the available matches, then sets up the page indicator
 * and the base popup. Each match is placed in the card at the same position in enumeration order,
 * so challengeItems needs at least as many entries as there are matches. Each card is locked if
 * its tier is above the user's, and unlocked cards are marked available when the user holds the
 * caps the match requires. Before the tutorial is complete, the action panels are hidden and
 * tutorial checkpoints are advanced. The back button cancels an active search if there is one;
 * otherwise it offers to exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using backend;

public class ChallengePopup : BasePopup
{
	public ChallengeItem[] challengeItems;

	public PageIndicator pageIndicator;

	public override void Start()
	{
		if (TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete)
		{
			this.handleTutorialTriggerEvents();
		}
		int cardIndex = 0;
		foreach (KeyValuePair<string, MultiplayerStackData.MatchData> keyValuePair in MultiplayerStackData.Instance.AvailableMatches)
		{
			ChallengeItem challengeItem = this.challengeItems[cardIndex];
			// Names the card after the match id. The button renaming below then gives, for a match
			// with id X, a button called PlayButton.X.
			challengeItem.name = keyValuePair.Value.Id;
			ChallengeItem card = challengeItem.GetComponent<ChallengeItem>();
			card.SetMatchData(keyValuePair.Value);
			card.SetChallengeName(keyValuePair.Value.Name);
			bool locked = this.ShouldLockChallenge(keyValuePair.Value);
			card.SetLocked(locked);
			if (!locked)
			{
				// SetLocked runs first and always hides the bottom panel, so only unlocked cards
				// get it back through SetAvailable.
				card.SetAvailable(this.HasEnoughPogs(keyValuePair.Value));
			}
			card.SetupProfilePictures();
			foreach (Button button in challengeItem.transform.GetComponentsInChildren<Button>(true))
			{
				button.name = button.name + "." + challengeItem.name;
			}
			if (!TutorialManager.Instance.IsTutorialComplete)
			{
				card.BottomPanel.gameObject.SetActive(false);
				card.NotEnoughCapsButton.gameObject.SetActive(false);
			}
			cardIndex++;
		}
		this.SetupPageIndicator();
		base.Start();
	}

	private void SetupPageIndicator()
	{
		// The page count comes from the number of indicator dots, not from the number of matches.
		pageIndicator.SetNumberOfPages(pageIndicator.Dots.Count);
		pageIndicator.SetCurrentPage(0);
	}

	public override void HandleBackButton()
	{
		bool shouldCancel = false;
		// If any card is showing Cancel, every card gets a cancel call, and each card's own guard
		// skips the cards that are not.
		foreach (ChallengeItem item in challengeItems)
		{
			if (item.IsCancelButtonActive())
				shouldCancel = true;
		}
		if (shouldCancel == false)
			PopupManager.Instance.ShowExitPopup();
		else
			foreach (ChallengeItem item in challengeItems)
			{
				item.OnCancelButtonClicked();
			}
	}

	private void handleTutorialTriggerEvents()
	{
		string checkPoint = TutorialManager.GetCheckPoint();
		if (checkPoint != null)
		{
			if (checkPoint == "OnboardingBattle")
			{
				TutorialManager.Instance.ReadyForAIMatch();
			}
			else if (checkPoint == "OnboardingBattleEnd")
			{
				TutorialManager.Instance.ReadyForSendingBackSoloSpace();
			}
		}
	}

	private bool HasEnoughPogs(MultiplayerStackData.MatchData matchData)
	{
		// With no user, a match counts as not affordable; ShouldLockChallenge instead treats it as
		// unlocked.
		if (UserManager.Instance == null || UserManager.Instance.User == null)
		{
			return false;
		}
		User user = UserManager.Instance.User;
		return MultiplayerStackData.Instance.HasRequiredPogForMatch(user, matchData.Id, false, out _);
	}

	private bool ShouldLockChallenge(MultiplayerStackData.MatchData matchData)
	{
		if (UserManager.Instance == null || UserManager.Instance.User == null)
		{
			return false;
		}
		User user = UserManager.Instance.User;
		int tier = user.Tier;
		// A match of tier 3 is locked for a user of tier 2 and open for a user of tier 3 or
		// higher.
		return matchData.Tier > tier;
	}
}
