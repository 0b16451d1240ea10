/*
 * Hub popup that opens the leaderboard and missions popups. It keeps the missions badge matching
 * whether any mission is claimable by subscribing to OnClaimFinished in Start and unsubscribing in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using backend;

public class TrophySpacePopup : BasePopup
{
	[SerializeField]
	private RectTransform leaderboardNotification;

	[SerializeField]
	private RectTransform missionsNotification;


	public override void Start ()
	{
		base.Start ();
		UserManager.Instance.User.Missions.OnClaimFinished += handleOnClaimMission;
		// The missions badge shows while a mission is claimable: when the popup opens and after each claim.
		missionsNotification.gameObject.SetActive (UserManager.Instance.User.Missions.IsClaimableMission ());
	}

	/// <summary>
	/// The empty override leaves the back button with no action on this popup.
	/// </summary>
	public override void HandleBackButton ()
	{
		
	}

	private void handleOnClaimMission ()
	{
		missionsNotification.gameObject.SetActive (UserManager.Instance.User.Missions.IsClaimableMission ());
	}

	public override void SetupButtons ()
	{
		base.SetupButtons ();
		// Added after base.SetupButtons so the base buttons are set first.
		setupOnClickEventforButton("LeaderboardButton", handleLeaderboardButton);
		setupOnClickEventforButton("MissionsButton", handleMissionButton);
	}

	private void handleLeaderboardButton ()
	{
		if (ATManager.Instance != null) {
			// Records the tap only when the analytics manager exists.
			ATManager.Instance.RecordLeaderboardButtonTapped();
		}
		PopupManager.Instance.SpawnPopup("LeaderboardPopup", false, true);
	}

	private void handleMissionButton ()
	{
		PopupManager.Instance.SpawnPopup("MissionPopup", false, true);
	}

	private void OnDestroy ()
	{
		// Unsubscribes only while the manager and its Missions still exist, since either may
		// already be null when this runs.
		if (backend.UserManager.Instance != null && backend.UserManager.Instance.User.Missions != null) {
			backend.UserManager.Instance.User.Missions.OnClaimFinished -= handleOnClaimMission;
		}
		
	}
}
