/*
 * Shows an incoming match invite and answers it. SetMatchData stores the invitation and records
 * that it arrived. The decline handler reads that stored invitation again for analytics, so it
 * relies on SetMatchData having run first.
 */
using Analytics;
using backend;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Another player's invite to a match on a street (prefab "IncomingPopup"): the invitor's name,
/// level and the street. Accept and Decline answer it through PVPController and close it.
/// </summary>
public class IncomingMatchPopup : BasePopup
{
	public Text NameText;
	public Text LevelText;
	public Text StreetNameText;

	private PVPInvitation invitation;

	public override void Start()
	{
		base.Start();

		setupOnClickEventforButton("AcceptButton", OnAccept);
		setupOnClickEventforButton("DeclineButton", OnDecline);
	}

	public void SetMatchData(PVPInvitation invitation)
	{
		this.invitation = invitation;
		NameText.text = invitation.Name;
		LevelText.text = invitation.Level.ToString();
		MultiplayerStackData.MatchData match;
		// The street's name comes from the multiplayer stack's available matches; a street id
		// missing there is shown as it is.
		StreetNameText.text = MultiplayerStackData.Instance.AvailableMatches.TryGetValue(invitation.StreetID, out match) ? match.Name : invitation.StreetID;
		// Analytics are recorded only when an ATManager exists, with the user's pog amount, the
		// street and the invitor's id.
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordChallengeReceiveInvitation(PogsDatabase.Instance.GetPogsAmountFromUser(UserManager.Instance.User), invitation.StreetID, invitation.PlayerID);
		}
	}

	private void OnAccept()
	{
		ClosePopup();
		UserManager.Instance.User.PVP.AcceptIncomingInvitation(false);
	}

	private void OnDecline()
	{
		ClosePopup();
		UserManager.Instance.User.PVP.DeclineInvitation(PVPDeclineReason.Manual, null);
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordChallengeDeclineInvitation(PogsDatabase.Instance.GetPogsAmountFromUser(UserManager.Instance.User), invitation.StreetID, invitation.PlayerID, ATMMatchInviteDeclineReason.Decline);
		}
	}
}
