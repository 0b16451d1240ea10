/*
 * Runs the Facebook invite flow: it opens the Facebook request dialog, drops friends still on a
 * per-friend cooldown, reports the rest to the server through the user object, and shows a popup
 * with the slam reward. A pending request is written to PlayerPrefs before the server call and
 * removed only on success, so Initialize can start a coroutine that resends it. A second coroutine
 * waits for the tutorial to end and claims any install or referral coin reward the user holds. The
 * player's own invite time and each friend's invited time are stored in PlayerPrefs as DateTime
 * binary strings, under keys built from Facebook IDs. Initialize reads the global config first, so
 * the cooldown and reward values are filled before either coroutine uses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using backend;

public class InviteManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one other code reaches.
	/// </summary>
	public static InviteManager Instance { get; private set; }

	public string fbInviteTitle;
	public string fbInviteMessage;

	/// <summary>
	/// Per-friend re-invite cooldown in seconds: 2 * 60 = 120 in debug builds, otherwise the
	/// configured interval.
	/// </summary>
	public int FBInviteCooldown { get; private set; }
	/// <summary>
	/// Slams paid for each friend who passes the cooldown filter; GetTotalSlamReward multiplies it
	/// by the friend count.
	/// </summary>
	public int FBInviteSendSlamReward { get; private set; }
	public int FBInviteReferralCoinReward { get; private set; }
	public int FBInviteInstallCoinReward { get; private set; }
	/// <summary>
	/// Fixed at 25 in SetupDataFromGlobalData and handed to the dialog helper as maxRecipients.
	/// </summary>
	public int FBInviteMaxRecipients { get; private set; }

	/// <summary>
	/// Set at the end of Initialize, while the two coroutines it starts may still be waiting.
	/// </summary>
	public bool IsReady { get; private set; }

	/// <summary>
	/// Invoked when the ReferralInstallPopup shown after a coin claim is closed.
	/// </summary>
	public System.Action OnClaimInviteReward;

	/// <summary>
	/// True only when logged in and either no invite time is stored or its wait has passed. The
	/// wait is the stored time plus 1 s minus now, so a time saved 5 s ago gives -4 and allows
	/// sending.
	/// </summary>
	public bool CanSendFBInvite
	{
		get
		{
			if (backend.FacebookManager.Instance.IsLoggedIn) {
				Debug.Log("FBSend Invite wait time: " + CalculateFBInviteWaitTime());
			}
			return backend.FacebookManager.Instance.IsLoggedIn && (!HasLastFBInviteTime() || CalculateFBInviteWaitTime() <= 0);
		}
	}

	/// <summary>
	/// True when the install and referral rewards add up to more than zero.
	/// </summary>
	public bool CanClaimFBCoinReward
	{
		get
		{
			return GetCurrentCoinReward() > 0;
		}
	}

	void Awake()
	{
		Instance = this;
	}

	public void Initialize()
	{
		SetupDataFromGlobalData();
		CheckAndResendFailedFBInvite();
		CheckInviteRewardAndClaim();
		IsReady = true;
	}

	void SetupDataFromGlobalData()
	{
		var globalConfig = backend.GlobalDataManager.Data.Config;
		FBInviteCooldown = Debug.isDebugBuild ? 2 * 60 : globalConfig.invite_friends_interval;
		FBInviteSendSlamReward = globalConfig.invite_send_slam_reward;
		FBInviteReferralCoinReward = globalConfig.invite_referral_coin_reward;
		FBInviteInstallCoinReward = globalConfig.invite_install_coin_reward;
		FBInviteMaxRecipients = 25;
	}

	void Test()
	{
		if (GUI.Button(new Rect(200, 200, 200, 50), "Invite"))
		{
			//If cannot, don't do anything
			if (CanSendFBInvite)
			{
				InviteForSlams((success) => {
					Debug.Log("success: " + success);
					if (success)
					{
						SaveCurrentFBInviteTime();
						Debug.Log("Remaining time: " + CalculateFBInviteWaitTime());
					}
					else
					{

						Debug.Log("Remaining time: " + CalculateFBInviteWaitTime());
					}
				}, "Test");
			}
		}
	}

	/// <summary>
	/// Matchmaking stays off while the picker is open. It is turned back on as soon as the picker
	/// result is handled, before the server answers SendFBInvite. OnFinished is never called when
	/// the picker returns null. With recipients given (to), the request goes to them instead of
	/// the picker.
	/// </summary>
	public void InviteForSlams(Action<bool> OnFinished, string placementID, IEnumerable<string> to = null)
	{
		//Disable matchmaking (never selected friend as opponents...)
		UserManager.Instance.User.PVP.IsAvailable = false;
		// The configured message text becomes the dialog message, and fbInviteTitle is passed as
		// the title.
		string title = fbInviteMessage;
		var filter = new List<object>() { "app_non_users" };
		ShowNativeFacebookInvitePopup(title,
			to: to,
			callback: (result) => {
				// Null covers dialog errors, cancels and empty picks, as
				// ShowNativeFacebookInvitePopup maps them; in that case only matchmaking is
				// restored.
				if (result != null && result.Count > 0)
				{
					//Filter invited ids and set new reinvite cooldown
					var filteredFriends = FilterFriendsAndSetCooldown(result);
					// No picked friend passed the filter, so nothing is sent to the server and
					// OnFinished still gets true.
					if (filteredFriends.Count == 0)
					{
						Debug.Log("All invited friends are on cooldown...");
						if (OnFinished != null)
						{
							OnFinished(true);
						}
					}
					else
					{
						// Stored before the server call and deleted only on success, so a failed
						// or interrupted send stays in PlayerPrefs for
						// CheckAndResendFailedFBInviteRoutine to resend on a later Initialize.
						SaveInviteRequest(Utils.StringArrayToString<string>(filteredFriends, false));
						UserManager.Instance.User.SendFBInvite(filteredFriends, (success) => {
							if (success)
							{
								var count = filteredFriends.Count;
								// For example, 3 friends with a per-friend reward of 5 give 15
								// slams.
								var reward = GetTotalSlamReward(count);
								if (ATManager.Instance != null)
								{
									ATManager.Instance.RecordSendFbInvite(placementID);
									ATManager.Instance.RecordFBInviteFriends(count, reward);
								}

								ShowInviteSentPopup(reward);
								DeleteInviteRequest();
								// The player's own invite wait starts only after the server has
								// accepted the invite.
								SaveCurrentFBInviteTime();
							}
							else
							{
								// The friends are not paid for yet, so they can be invited again at once.
								foreach (var fbId in filteredFriends)
								{
									PlayerPrefs.DeleteKey(GetFBFriendInvitedTimeKey(fbId));
								}
								if (ATManager.Instance != null)
								{
									ATManager.Instance.RecordCancelFbInvite(placementID);
								}
							}
							if (OnFinished != null)
							{
								OnFinished(success);
							}
						});
					}
				}
				UserManager.Instance.User.PVP.IsAvailable = true;
			},
			filters: filter,
			maxRecipients: FBInviteMaxRecipients,
			data: null,
			title: fbInviteTitle
		);
	}

	#region save db for failed fb invite request

	string GetCurrentFBSaveInviteKey()
	{
		return GetSaveInviteKey(UserManager.Instance.User.FacebookID);
	}
	string GetSaveInviteKey(string fbID)
	{
		// Null without a user or a Facebook login; otherwise the key includes the Facebook ID, so
		// each account on the device keeps its own pending request.
		if (UserManager.Instance == null || UserManager.Instance.User == null || !backend.FacebookManager.Instance.IsLoggedIn)
		{
			return null;
		}
		return "INVITE_SLAM_SENT_" + fbID;
	}

	/// <summary>
	/// The value is the receiver list flattened by Utils.StringArrayToString, which the resend
	/// routine reads back with Utils.ConvertStringToStringList.
	/// </summary>
	void SaveInviteRequest(string receiverIDsArrayString)
	{
		string key = GetCurrentFBSaveInviteKey();

		PlayerPrefs.SetString(key, receiverIDsArrayString);
	}

	void DeleteInviteRequest()
	{

		string key = GetCurrentFBSaveInviteKey();
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}

	void CheckAndResendFailedFBInvite()
	{
		// Runs as a coroutine on this component, so it stops if the component's GameObject is
		// disabled or destroyed.
		StartCoroutine(CheckAndResendFailedFBInviteRoutine());
	}

	/// <summary>
	/// Waits until a user exists and Facebook is logged in, plus 2 s. It then resends every 10 s
	/// until the server reports success, and on that success starts the friends' cooldown and shows
	/// InviteSentPopup. The stored key is removed on the first reply, success or not, and later
	/// loops resend the in-memory string.
	/// </summary>
	IEnumerator CheckAndResendFailedFBInviteRoutine()
	{
		yield return new WaitUntil(() => UserManager.Instance != null && UserManager.Instance.User != null && backend.FacebookManager.Instance.IsLoggedIn);
		yield return new WaitForSeconds(2);

		string key = GetCurrentFBSaveInviteKey();
		if (PlayerPrefs.HasKey(key))
		{
			string receiverIDsString = PlayerPrefs.GetString(key);
			bool waitingResult = true;
			bool success = false;

			// Parsed once so that the success branch can set each friend's cooldown and count the
			// reward.
			List<string> receiverList = new List<string>(Utils.ConvertStringToStringList(receiverIDsString));

			while (!success)
			{
				// Reset on each pass so that the WaitWhile below blocks until this attempt's
				// callback has run.
				waitingResult = true;
				Debug.LogFormat("<color='yellow'>Resend the invite request from key {0}</color>", key);
				UserManager.Instance.User.SendFBInvite(Utils.ConvertStringToStringList(receiverIDsString), (result) => {
					Debug.LogFormat("<color='yellow'You got {0} slams from inviting friends!", result);
					//delete key
					PlayerPrefs.DeleteKey(key);
					//break
					success = result;
					if (success)
					{
						Debug.Log("Successfully resend invite: " + receiverIDsString);
						// The friends paid for start their cooldown now.
						string nextTimeBinary = System.DateTime.Now.ToBinary().ToString();
						foreach (var fbId in receiverList)
						{
							SaveFBFriendInvitedTime(fbId, nextTimeBinary);
						}
						ShowInviteSentPopup(GetTotalSlamReward(receiverList.Count));
					}
					waitingResult = false;
				});

				yield return new WaitWhile(() => waitingResult);

				if (success)
				{
					break;
				}

				//Retry after 10 seconds...
				yield return new WaitForSeconds(10);
			}

		}
	}

	void ShowInviteSentPopup(int slams)
	{
		// A count of zero or less is logged as an error, but the popup is still spawned with that
		// number.
		if (slams <= 0)
		{
			Debug.LogError("Failed to send fb invite result to server... save fb player id to player prefs to retry...");
		}
		var popup = PopupManager.Instance.SpawnPopup("InviteSentPopup").GetComponent<InvitationSentPopup>();
		popup.SetText(slams);
	}
	#endregion

	#region native facebook sdk
	//https://developers.facebook.com/docs/unity/reference/current/FB.AppRequest
	void ShowNativeFacebookInvitePopup(
		string message,
		IEnumerable<string> to = null,
		IEnumerable<object> filters = null,
		IEnumerable<string> excludeIds = null,
		int? maxRecipients = null,
		string data = "",
		string title = "",
		Action<List<string>> callback = null)
	{

		Debug.Log("<color='yellow'>ShowNativeFacebookSDKInvitePopup</color>");
		string actionType = "Let's slam!";
		List<object> filter = new List<object>() { "app_non_users" };

		// The request uses a fixed action text, the app_non_users filter, the player's PlayerID as
		// data and a fixed title; only to is taken from the caller.
		Facebook.Unity.FB.AppRequest(
			  actionType,
			  to: to,
			  filters: filter,
			  data: UserManager.Instance.User.PlayerID,
			  title: "Super Slam!",
			  callback: result =>
			  {
				  // With no callback, the result is dropped once the dialog closes.
				  if (callback != null)
				  {
					  Debug.Log("FBResult " + result.RawResult);
					  // Errors, cancels, a missing To list and an empty To list all reach the
					  // callback as null, so callers get a list only when it has at least one ID.
					  if (result != null && result.Error == null && !result.Cancelled && result.To != null)
					  {
						  var recipients = new List<string>(result.To);
						  if (recipients.Count > 0)
						  {
							  callback(recipients);
						  }
						  else
						  {
							  callback(null);
						  }
					  }
					  else
					  {
						  callback(null);
					  }
				  }
			  });
	}
	#endregion

	#region cooldown timer
	string GetCurrentFBInviteTimeKey()
	{
		return GetFBInviteTimeKey(UserManager.Instance.User.FacebookID);
	}

	string GetFBInviteTimeKey(string fbID)
	{
		// Null without a user or a Facebook login; SaveCurrentFBInviteTime and the readers below
		// check for that before using the key.
		if (UserManager.Instance == null || UserManager.Instance.User == null || !backend.FacebookManager.Instance.IsLoggedIn)
		{
			return null;
		}
		return "INVITE_TIME_" + fbID;
	}

	void SaveCurrentFBInviteTime()
	{
		string currentFBKey = GetCurrentFBInviteTimeKey();

		if (string.IsNullOrEmpty(currentFBKey))
		{
			Debug.LogError("User is not logged in to facebook but try to save invite time!");
			return;
		}

		// Stored as DateTime.ToBinary text, which keeps the DateTimeKind; readers parse it with
		// Convert.ToInt64 and DateTime.FromBinary.
		string binaryTime = System.DateTime.Now.ToBinary().ToString();
		PlayerPrefs.SetString(currentFBKey, binaryTime);
		PlayerPrefs.Save();
		Debug.Log("Save current fb invite time: " + binaryTime);
	}
	/// <summary>
	/// CanSendFBInvite checks this first, so a missing key allows sending without reading a time.
	/// </summary>
	bool HasLastFBInviteTime()
	{
		string currentFBKey = GetCurrentFBInviteTimeKey();

		if (string.IsNullOrEmpty(currentFBKey))
		{
			return false;
		}
		return PlayerPrefs.HasKey(currentFBKey);
	}

	/// <summary>
	/// No stored key yields DateTime.MinValue, which makes the wait hugely negative; a missing
	/// login yields now, which gives a wait of about 1 s.
	/// </summary>
	System.DateTime GetLastFBInviteTime()
	{
		string currentFBKey = GetCurrentFBInviteTimeKey();

		if (string.IsNullOrEmpty(currentFBKey))
		{
			Debug.LogError("User is not logged in to facebook but try to get invite time!");
			return System.DateTime.Now;
		}

		if (PlayerPrefs.HasKey(currentFBKey))
		{
			return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString(currentFBKey)));
		}
		else
		{
			return System.DateTime.MinValue;
		}
	}

	/// <summary>
	/// Positive seconds mean the player must still wait; zero or less means the next invite is
	/// open.
	/// </summary>
	public double CalculateFBInviteWaitTime()
	{
		return (CalculateNextFBInviteTime() - System.DateTime.Now).TotalSeconds;
	}

	System.DateTime CalculateNextFBInviteTime()
	{
		return GetLastFBInviteTime().AddSeconds(1);
	}

	int GetTotalSlamReward(int invitedCount)
	{
		return invitedCount * FBInviteSendSlamReward;
	}

	/// <summary>
	/// Friends whose cooldown has ended are returned and get a new invited time at once, before the
	/// server answers; InviteForSlams deletes those times again if the send fails. Friends with no
	/// key, because the ID is empty or there is no login, are skipped.
	/// </summary>
	List<string> FilterFriendsAndSetCooldown(List<string> fbIds)
	{
		List<string> rewardableIds = new List<string>();

		// A single timestamp is taken for the whole batch, so every friend passed in one call gets
		// the same invited time.
		string nextTimeBinary = System.DateTime.Now.ToBinary().ToString();
		foreach (var fbId in fbIds)
		{
			//If in cooldown
			string friendKey = GetFBFriendInvitedTimeKey(fbId);
			if (friendKey == null)
			{
				Debug.LogError("Key is null for fb id = " + fbId);
				continue;
			}

			// With a 120 s cooldown, a friend invited 100 s ago gives 20 and is skipped; a friend
			// never invited starts from DateTime.MinValue, gives a large negative value and
			// passes.
			double remainingCooldown = (GetLastFBFriendInvitedTime(fbId).AddSeconds(FBInviteCooldown) - System.DateTime.Now).TotalSeconds;
			Debug.LogFormat("Remaining invite cooldown for {0} = {1} seconds", fbId, remainingCooldown);
			if (remainingCooldown <= 0)
			{
				Debug.Log("Rewardable!");
				rewardableIds.Add(fbId);
				SaveFBFriendInvitedTime(fbId, nextTimeBinary);
			}
			else
			{
				Debug.Log("Need to wait...");
			}
		}

		return rewardableIds;
	}

	void SaveFBFriendInvitedTime(string fbId, string binaryTime)
	{
		string key = GetFBFriendInvitedTimeKey(fbId);

		if (key == null)
		{
			return;
		}

		PlayerPrefs.SetString(key, binaryTime);

		Debug.LogFormat("Set last invited time for fbid = {0} to {1}", fbId, binaryTime);
	}

	string GetFBFriendInvitedTimeKey(string fbID)
	{
		if (string.IsNullOrEmpty(fbID) || !backend.FacebookManager.Instance.IsLoggedIn)
		{
			return null;
		}
		// The key combines the logged-in account's ID with the friend's ID, so cooldowns are
		// tracked per account and per friend.
		return "FRIEND_INVITED_TIME_" + backend.FacebookManager.Instance.FacebookId + "_" + fbID;
	}

	System.DateTime GetLastFBFriendInvitedTime(string fbID)
	{
		string fbFriendKey = GetFBFriendInvitedTimeKey(fbID);

		// Without a key the friend's time counts as now, so the full cooldown would still remain.
		if (string.IsNullOrEmpty(fbFriendKey))
		{
			Debug.LogError("Cannot get last fb invite time becuase key is null or empty!!");
			return System.DateTime.Now;
		}

		if (PlayerPrefs.HasKey(fbFriendKey))
		{
			return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString(fbFriendKey)));
		}
		else
		{
			return System.DateTime.MinValue;
		}
	}
	#endregion

	#region claim coin reward after successfully installing the referral game
	public void CheckInviteRewardAndClaim()
	{
		StartCoroutine(CheckInviteRewardAndClaimRoutine());
	}

	/// <summary>
	/// Polls once per second until the tutorial is complete, then checks and claims once; a reward
	/// that arrives later needs another CheckInviteRewardAndClaim call.
	/// </summary>
	IEnumerator CheckInviteRewardAndClaimRoutine()
	{
		Debug.Log("CheckInviteRewardAndClaimRoutine");
		while (!TutorialManager.Instance.IsTutorialComplete)
		{
			yield return new WaitForSeconds(1);
		}

		Debug.LogFormat("Current coin reward: {0}", GetCurrentCoinReward());

		if (CanClaimFBCoinReward)
		{
			ClaimFBInviteCoins();
		}
	}

	void ClaimFBInviteCoins()
	{
		int claimableReward = GetCurrentCoinReward();
		if (claimableReward <= 0)
		{
			Debug.LogErrorFormat("Try to claim coins: {0}", claimableReward);
			return;
		}

		// The reward type and the inviters are read before the claim, so the analytics call in the
		// callback uses these values.
		var inviteReward = UserManager.Instance.User.InviteRewards;
		var isInstallReward = inviteReward.InstallReward > 0;
		var inviters = inviteReward.Inviters;

		// Matchmaking is off during the claim and is turned back on in the callback whether or not
		// coins were granted.
		UserManager.Instance.User.PVP.IsAvailable = false;
		UserManager.Instance.User.ClaimFBInviteCoinReward((lastCoinReward) => {
			// The popup and analytics use the amount the claim callback returns, not
			// claimableReward.
			if (lastCoinReward > 0)
			{
				Debug.LogFormat("<color='yellow'>Coin reward: {0}</color>", lastCoinReward);
				ShowReferralInstallPopup(lastCoinReward);

				if (ATManager.Instance != null)
				{
					if (isInstallReward)
					{
						ATManager.Instance.RecordReferralInstall(lastCoinReward, inviters);
					}
					else
					{
						ATManager.Instance.RecordReferrerReward(lastCoinReward);
					}

				}
			}
			else
			{
				Debug.LogError("Claim fb invite coin failed!");
			}

			UserManager.Instance.User.PVP.IsAvailable = true;
		});
	}

	public int GetCurrentCoinReward()
	{
		var user = UserManager.Instance.User;
		// Sum of both pending rewards; for example, install 100 plus referral 50 gives 150.
		return user.InviteRewards.InstallReward + user.InviteRewards.ReferralReward;
	}

	void ShowReferralInstallPopup(int rewardAmount)
	{
		var popup = PopupManager.Instance.SpawnPopup("ReferralInstallPopup").GetComponent<ReferralInstallPopup>();
		popup.SetupTexts(rewardAmount);
		// The handler forwards the popup's close to OnClaimInviteReward.
		popup.OnPopupClosed += HandleOnReferralInstallPopupClosed;
	}

	void HandleOnReferralInstallPopupClosed()
	{
		if (OnClaimInviteReward != null)
		{
			OnClaimInviteReward();
		}
	}
	#endregion
}
