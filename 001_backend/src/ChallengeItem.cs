/*
 * Drives one challenge card in the challenge list. ChallengePopup fills it in a set order:
 * SetMatchData, SetChallengeName, SetLocked, then SetAvailable for unlocked cards, then
 * SetupProfilePictures. Those calls set which panels are visible. After that, Update re-derives
 * the Play and Cancel buttons every frame from the PvP search state, a short hide delay and a
 * bad-connection flag. Button clicks start or cancel a match search, open the Kiosk space, or run
 * the Facebook login and invite flow. Asynchronous callbacks check the stillAlive field so they do
 * nothing once the card has been destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using backend;
using Analytics;

public class ChallengeItem : MonoBehaviour
{
	/// <summary>
	/// Pairs an icon and an amount label for one slot in the required-caps row.
	/// </summary>
	[Serializable]
	public struct RarityDisplay
	{
		public Image Icon;
		public Text Amount;
	}

	public Text ChallengeName;
	public RectTransform BottomPanel;
	public RectTransform ProfilePictures;
	public RectTransform ChallengeLockedPanel;
	public LocalizationParamsManager ChallengeLockedText;
	public Button NotEnoughCapsButton;
	public Button PlayButton;
	public Button CancelButton;
	public Button InviteButton;
	public Image BadInternetWarning;
	public Button LockButton;
	public RarityDisplay[] RarityDisplays;
	public string MatchId;
	[SerializeField, TextArea]
	private string tierUnlockInfoText = "Collect {0} more Slammer to unlock {1} Challenge!";
	/// <summary>
	/// Placement tag passed to the Facebook login and invite analytics and to the invite request.
	/// </summary>
	private readonly string placementId = "ChallengePopup";

	[SerializeField]
	private Text inviteButtonText;
	/// <summary>
	/// Seconds of scaled time during which Update keeps both Play and Cancel hidden after a click.
	/// </summary>
	private float hidePlayButtonDelay;
	private bool facebookIsLoading;
	/// <summary>
	/// Holds this card's GameObject until OnDestroy clears it, so callbacks that arrive late can
	/// tell the card is gone.
	/// </summary>
	private GameObject stillAlive;
	private bool isBadInternet;
	private bool hasPlayers;

	private void Awake()
	{
		this.stillAlive = base.gameObject;
	}

	private void Start()
	{
		this.PlayButton.onClick.AddListener(new UnityAction(this.OnPlayButtonClicked));
		this.CancelButton.onClick.AddListener(new UnityAction(this.OnCancelButtonClicked));
		this.NotEnoughCapsButton.onClick.AddListener(new UnityAction(this.OnNotEnoughCapsClicked));
		this.LockButton.onClick.AddListener(new UnityAction(this.OnLockButtonClicked));
		// Checked only once, here, and only after the tutorial; a card built during the tutorial
		// never shows the bad-connection state.
		this.isBadInternet = (ServerPing.Instance.IsBadInternet() && TutorialManager.Instance.IsTutorialComplete);
	}

	private void Update()
	{
		// With a bad connection, both match buttons stay hidden and the warning is shown instead.
		if (this.isBadInternet)
		{
			this.BadInternetWarning.gameObject.SetActive(true);
			this.PlayButton.gameObject.SetActive(false);
			this.CancelButton.gameObject.SetActive(false);
		}
		else
		{
			this.BadInternetWarning.gameObject.SetActive(false);
			bool delayOver = this.hidePlayButtonDelay <= 0f;
			if (!delayOver)
			{
				this.hidePlayButtonDelay -= Time.deltaTime;
			}
			// A card is playable only if neither the not-enough-caps button nor the locked panel
			// is showing.
			bool cardPlayable = !this.NotEnoughCapsButton.gameObject.activeInHierarchy && !this.ChallengeLockedPanel.gameObject.activeInHierarchy;
			// Cancel shows while a PvP search is running and Play shows while none is, so at most
			// one of the two is visible.
			this.CancelButton.gameObject.SetActive(cardPlayable && delayOver && this.IsLookingForPvPMatch());
			// During the tutorial the Play button is left in whatever state other code set.
			if (TutorialManager.Instance.IsTutorialComplete)
			{
				this.PlayButton.gameObject.SetActive(cardPlayable && delayOver && !this.IsLookingForPvPMatch());
			}
		}
	}

	public void SetMatchData(MultiplayerStackData.MatchData matchData)
	{
		this.MatchId = matchData.Id;
		// Hides every slot first so that slots left over from an earlier match do not stay
		// visible.
		foreach (ChallengeItem.RarityDisplay rarityDisplay in this.RarityDisplays)
		{
			rarityDisplay.Icon.gameObject.SetActive(false);
		}
		int i = 0;
		int shownSlot = 0;
		// Only entries with a nonzero count fill a slot, and they fill slots in order; counts [0,
		// 3, 2] show "3" in slot 0 and "2" in slot 1, and slot 2 stays hidden.
		while (i < matchData.PogsNeeded.Length)
		{
			if (matchData.PogsNeeded[i].Count != 0)
			{
				this.RarityDisplays[shownSlot].Icon.gameObject.SetActive(true);
				this.RarityDisplays[shownSlot].Icon.color = PogsDatabase.Instance.GetColorFromRarity(matchData.PogsNeeded[i].Rarity);
				this.RarityDisplays[shownSlot].Amount.text = matchData.PogsNeeded[i].Count.ToString();
				shownSlot++;
			}
			i++;
		}
		int slammersUnlockedCount = 0;
		if (UserManager.Instance != null && UserManager.Instance.User != null)
		{
			slammersUnlockedCount = UserManager.Instance.User.UnlockedSlammersCount;
		}
		// Shows required minus unlocked slammers, e.g. 5 required with 2 unlocked gives 3, and
		// wraps the tier name in braces; with no user, unlocked counts as 0.
		this.ChallengeLockedText.SetParameterValue("_D_P_", string.Format(this.tierUnlockInfoText, TierData.Instance.GetSlammersRequiredForTier(matchData.Tier) - slammersUnlockedCount, "{" + TierData.Instance.GetTierName(matchData.Tier) + "}"), true);
	}

	public void SetChallengeName(string name)
	{
		this.ChallengeName.text = name;
	}

	private bool IsLookingForPvPMatch()
	{
		return UserManager.Instance != null && UserManager.Instance.User.PVP.IsLookingForMatch;
	}

	/// <summary>
	/// Shows the bottom panel and makes exactly one choice visible: not-enough-caps when false, or
	/// Play or Cancel depending on the PvP search when true.
	/// </summary>
	public void SetAvailable(bool toSet)
	{
		this.BottomPanel.gameObject.SetActive(true);
		this.NotEnoughCapsButton.gameObject.SetActive(!toSet);
		this.CancelButton.gameObject.SetActive((toSet && this.IsLookingForPvPMatch()));
		this.PlayButton.gameObject.SetActive((toSet && !this.IsLookingForPvPMatch()));
	}

	/// <summary>
	/// Always hides the bottom panel and every action button, even when unlocking. An unlocked card
	/// needs a later SetAvailable call to show them again.
	/// </summary>
	public void SetLocked(bool toSet)
	{
		this.ChallengeLockedPanel.gameObject.SetActive(toSet);
		this.SetAvailable(false);
		this.NotEnoughCapsButton.gameObject.SetActive(false);
		this.BottomPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides the pictures and the invite button until the member list arrives, and skips the
	/// request entirely when there is no user manager.
	/// </summary>
	public void SetupProfilePictures()
	{
		this.ProfilePictures.gameObject.SetActive(false);
		this.InviteButton.gameObject.SetActive(false);
		if (UserManager.Instance == null)
		{
			return;
		}
		UserManager.Instance.User.GetStreetMembers(this.MatchId, delegate(List<StreetMember> members)
		{
			if (this.stillAlive == null)
			{
				return;
			}
			// Ignores the reply if the challenge display popup is no longer showing.
			if (!PopupManager.Instance.PopupDidDisplay("ChallengeDisplay(Clone)"))
			{
				return;
			}
			// An error reply gives null: no members.
			this.hasPlayers = (members != null && members.Count > 0);
			this.ProfilePictures.gameObject.SetActive(this.hasPlayers);
			// The invite button appears only when nobody is listed, so it is refreshed after
			// hasPlayers is known.
			this.setupInviteButton();
			if (!this.hasPlayers)
			{
				return;
			}
			foreach (StreetMember member in members)
			{
				this.AddPlayerProfile(member);
			}
			// Child 0 is the template that AddPlayerProfile clones for each member, so it is
			// hidden once all the clones exist.
			this.ProfilePictures.GetChild(0).gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Copies the template under the same parent and resets the scale that SetParent can change.
	/// The profile is initialised only if the copy is active in the hierarchy.
	/// </summary>
	private void AddPlayerProfile(StreetMember member)
	{
		Transform child = this.ProfilePictures.GetChild(0);
		Transform clone = UnityEngine.Object.Instantiate<Transform>(child);
		clone.SetParent(child.parent);
		clone.localScale = Vector3.one;
		if (clone.gameObject.activeInHierarchy)
		{
			FacebookProfilePicHelper profilePic = clone.GetComponent<FacebookProfilePicHelper>();
			profilePic.Init(member);
		}
	}

	private void OnLockButtonClicked()
	{
		// Ignores the click unless the button is actually active; OnNotEnoughCapsClicked and
		// OnCancelButtonClicked use the same guard.
		if (!this.LockButton.IsActive())
		{
			return;
		}
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordKioskOpened(ATMKioskOpenedReason.ChallengeLockButtonClick);
		}
		SpaceManager.Instance.ChangeSpace("Kiosk");
	}

	private void OnPlayButtonClicked()
	{
		this.PlayButton.gameObject.SetActive(false);
		// Hides Play and Cancel for one second of scaled time at timeScale 1, so the search state
		// can switch before Update shows a button again.
		this.hidePlayButtonDelay = Time.timeScale;
		// An AI match uses up the AIPvP flag and skips the normal search, the space change and the
		// analytics.
		if (SpaceController.Instance.EnableAIPvP)
		{
			SpaceController.Instance.PlayWithAI(this.MatchId);
			SpaceController.Instance.EnableAIPvP = false;
			return;
		}
		// The search result is ignored; the player is moved to the Solo space and shown the sent
		// popup at once.
		UserManager.Instance.User.PVP.SearchForMatch(this.MatchId, delegate(bool success, object data)
		{
		});
		SpaceManager.Instance.ChangeSpace("Solo");
		SpaceController.Instance.TryStartSoloGame();
		PopupManager.Instance.SpecialClosePopup("ChallengeDisplay");
		PopupManager.Instance.SpawnPopup("ChallengeSentPopup", false, true, false);
		User user = UserManager.Instance.User;
		int[] pogsAmountFromUser = PogsDatabase.Instance.GetPogsAmountFromUser(user);
		int numberOfMatchesAvailableToUser = MultiplayerStackData.Instance.GetNumberOfMatchesAvailableToUser(user, false);
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordChallengeTapBattleNowButton(pogsAmountFromUser, this.MatchId, numberOfMatchesAvailableToUser);
		}
	}

	/// <summary>
	/// Public so that ChallengePopup's back-button handler can call it on every card; the
	/// active-button guard means only cards showing Cancel act.
	/// </summary>
	public void OnCancelButtonClicked()
	{
		if (!this.CancelButton.IsActive())
		{
			return;
		}
		this.CancelButton.gameObject.SetActive(false);
		this.hidePlayButtonDelay = Time.timeScale;
		// The analytics event is recorded when the callback runs, whatever the success value.
		UserManager.Instance.User.PVP.CancelInvitation(delegate(bool success, object data)
		{
			User user = UserManager.Instance.User;
			int[] pogsAmountFromUser = PogsDatabase.Instance.GetPogsAmountFromUser(user);
			int numberOfMatchesAvailableToUser = MultiplayerStackData.Instance.GetNumberOfMatchesAvailableToUser(user, false);
			if (ATManager.Instance != null)
			{
				ATManager.Instance.RecordChallengeCancelSentInvitation(pogsAmountFromUser, this.MatchId, numberOfMatchesAvailableToUser);
			}
		}, string.Empty, false);
	}

	public bool IsCancelButtonActive()
	{
		return this.CancelButton.IsActive();
	}

	public void OnNotEnoughCapsClicked()
	{
		if (!this.NotEnoughCapsButton.IsActive())
		{
			return;
		}
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordKioskOpened(ATMKioskOpenedReason.ChallengeNotEnoughCapsClick);
		}
		SpaceManager.Instance.ChangeSpace("Kiosk");
	}

	/// <summary>
	/// A card with listed players never shows the invite button. Otherwise the button is shown to
	/// logged-out users, as a login prompt, or to logged-in users who may send an invite.
	/// </summary>
	private void setupInviteButton()
	{
		if (UserManager.Instance == null)
		{
			return;
		}
		if (this.hasPlayers)
		{
			this.InviteButton.gameObject.SetActive(false);
			return;
		}
		this.InviteButton.gameObject.SetActive((!FacebookManager.Instance.IsLoggedIn || InviteManager.Instance.CanSendFBInvite));
		this.setupInviteButtonFucntionality(FacebookManager.Instance.IsLoggedIn);
	}

	/// <summary>
	/// Removes both handlers before adding one, so repeated calls leave exactly one click handler.
	/// Logged-in users get invite and others get login.
	/// </summary>
	private void setupInviteButtonFucntionality(bool invite)
	{
		this.InviteButton.onClick.RemoveListener(new UnityAction(this.handleToInvite));
		this.InviteButton.onClick.RemoveListener(new UnityAction(this.handleLoginToFacebook));
		if (invite)
		{
			this.InviteButton.onClick.AddListener(new UnityAction(this.handleToInvite));
		}
		else
		{
			this.InviteButton.onClick.AddListener(new UnityAction(this.handleLoginToFacebook));
		}
	}

	private void handleLoginToFacebook()
	{
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordTapLoginFacebook(this.placementId);
		}
		PopupManager.Instance.SpawnPopup("LoaderCover", false, false, false);
		// The callback's user is the Facebook account and UserManager's user is the current guest;
		// both sets of stats fill the replace-accounts popup when the result is SwitchAccount.
		UserManager.Instance.User.LoginFacebookAsGuest(delegate(User.LoginResult result, User user)
		{
			PopupManager.Instance.SpecialClosePopup("LoaderCover");
			if (result == User.LoginResult.SwitchAccount)
			{
				RectTransform rectTransform = PopupManager.Instance.SpawnPopup("ReplaceAccountsPopup", false, true, false);
				ReplaceAccountsPopup replaceAccountsPopup = rectTransform.GetComponent<ReplaceAccountsPopup>();
				replaceAccountsPopup.SetUsers(UserManager.Instance.User, user);
				replaceAccountsPopup.FacebookNameText.text = user.DisplayName;
				replaceAccountsPopup.FacebookLevelAmount.text = user.Level.ToString();
				replaceAccountsPopup.FacebookCoinAmount.text = user.Coins.ToString();
				replaceAccountsPopup.FacebookCouponAmount.text = user.Bills.ToString();
				replaceAccountsPopup.FacebookCapsAmount.text = user.CapsSum.ToString();
				replaceAccountsPopup.OldPlayerId = user.PlayerID;
				int coins = UserManager.Instance.User.Coins;
				Debug.Log(coins.ToString());
				replaceAccountsPopup.GuestCapsAmount.text = UserManager.Instance.User.CapsSum.ToString();
				replaceAccountsPopup.GuestCoinAmount.text = UserManager.Instance.User.Coins.ToString();
				replaceAccountsPopup.GuestCouponAmount.text = UserManager.Instance.User.Bills.ToString();
				replaceAccountsPopup.GuestLevelAmount.text = UserManager.Instance.User.Level.ToString();
			}
			// Runs on every login result, so the button switches to invite mode after a successful
			// login.
			this.setupInviteButton();
		});
	}

	private void handleToInvite()
	{
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordTapInviteFbFriendsButton(this.placementId);
		}
		InviteManager.Instance.InviteForSlams(delegate(bool result)
		{
			// Whatever the invite result, the button is rebuilt, because whether another invite
			// may be sent can have changed.
			this.setupInviteButton();
		}, this.placementId);
	}

	private void OnDestroy()
	{
		// Pending member-list callbacks test this field, so clearing it makes them return.
		this.stillAlive = null;
		if (this.InviteButton != null)
		{
			this.InviteButton.onClick.RemoveAllListeners();
		}
	}
}
