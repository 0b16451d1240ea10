/*
 * Enumerates the message kinds exchanged with the server, covering user, store, PVP, leaderboard,
 * mission and Facebook requests plus response, error, alive and server-event kinds.
 */
namespace backend
{
	public enum MessageType
	{
		Dummy,
		KeepAlive,
		SendDeviceInfo,
		GetUser,
		LinkAccount,
		RefreshSlammer,
		RegisterUser,
		TutorialSlammer,
		UseSlams,
		BuyProduct,
		GetGlobalData,
		GetDataVersion,
		AcceptPVPInvite,
		AddSlammer,
		DeclinePVPInvite,
		EndPVPMatch,
		EquipSlammer,
		FlipPVPMode,
		GetFacebookUser,
		GetOpponent,
		GetStreetMembers,
		GetLeaderboard,
		OpenBoosterPack,
		OpenTutorialBooster,
		SaveAchievement,
		ReconnectPVP,
		SendPVPInvite,
		StartPVPMatch,
		UnlockSlammer,
		ClaimPack,
		CancelPVPInvite,
		MarkSetView,
		SubscribePVPMatch,
		ShuffleCaps,
		SendFacebookInfo,
		EndPVPMatchTakeAllCaps,
		RefreshCollection,
		UpdateRegion,
		/// <summary>
		/// Values are numbered implicitly from Dummy at 0, so ResponseRequest is 38, and inserting
		/// or reordering any member shifts every later value.
		/// </summary>
		ResponseRequest,
		ResponseError,
		ResponseInfo,
		ResponseAlive,
		ServerEvent,
		CustomError,
		PlacementAvailable,
		PlacementViewed,
		OpenRematchPack,
		ForceLogout,
		RenewMission,
		ClaimMission,
		UnlockMission,
		SendFBInvite,
		ClaimFBInviteReward
	}
}
