using UnityEngine;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace backend
{
	public class PVPController : ServerEventReceiver
	{
		private const float AutoDeclineTimeout = 10.0f;
		private const string DefaultRegion = "US";

		private string invitedPlayerID;

		private string reconnectOpponentID;

		private readonly User user;
		private readonly PVPCommandQueue commands;

		private string searchingStreetID;

		private PVPCommandQueue.Command sendInviteCommand;
		private PVPInvitation invitation;

		private bool isLookingForMatch;
		/// <summary>
		/// The public view also requires Searching and excludes the Multi space, so it turns false
		/// during match setup even while isLookingForMatch is set.
		/// </summary>
		public bool IsLookingForMatch { get { return isLookingForMatch && status == Status.Searching && SpaceManager.Instance.CurrentSpace.SpaceId != "Multi"; } }

		private float searchTimeout;
		private const float SEARCH_TIMEOUT = 15f;

		private enum Status
		{
			Idle,
			Searching,
			InitiatingMatch,
			Playing,
		}
		private Status status = Status.Idle;

		private float autodeclineTimeout;
		private float invitationTimeout;

		public bool IsAvailable { get; set; }

		private bool resumeSearchAfterCancel = false;

		public PVPController(User user)
		{
			isLookingForMatch = false;
			IsAvailable = true;

			commands = new PVPCommandQueue();

			this.user = user;
			this.invitation = null;
			this.sendInviteCommand = null;

			searchTimeout = 0f;
			autodeclineTimeout = 0f;
			invitationTimeout = 0f;

			BackendService.Instance.RegisterServerEvent(this);
		}



		/// <summary>
		/// This does not enqueue anything. The command is parked in sendInviteCommand and
		/// UpdateSearch adds it to the queue. Clearing invitedPlayerID means a later cancel without
		/// an id no longer targets the previous player.
		/// </summary>
		public void SearchForMatch(string streetID, Action<bool, object> callback)
		{
			isLookingForMatch = true;

			searchingStreetID = streetID;

			invitedPlayerID = null;

			this.status = Status.Searching;
			this.autodeclineTimeout = 0f;

			this.sendInviteCommand = commands.CreateCommand(PVPCommandQueue.Type.ClientInvite, streetID, callback);
		}

		public void CancelInvitation(Action<bool, object> callback, string opponentId = "", bool resumeSearch = false)
		{
			isLookingForMatch = false;

			this.resumeSearchAfterCancel = resumeSearch;

			// An empty id falls back to the player we last invited. That may also be null, and
			// CancelMatchQueued treats that case as local-only.
			if (string.IsNullOrEmpty(opponentId)) opponentId = invitedPlayerID;

			commands.Add(PVPCommandQueue.Type.ClientCancelInvite, opponentId , callback);
		}

		public void DeclineInvitation(PVPDeclineReason reason, Action<bool, object> callback)
		{
			if (this.invitation != null) {
				this.invitation.Status = PVPInvitation.State.Cancelled;
				this.invitation.reason = reason;

				commands.Add(PVPCommandQueue.Type.ClientDeclineInvite, this.invitation, (b, o) => {
					invitation = null;
					this.status = Status.Idle;

					if(callback != null)
						callback(b, o);
				});
			}
		}

		/// <summary>
		/// Unlike the public overload, this never reads or clears this.invitation, so it can reject
		/// an extra invitation without losing the current one.
		/// </summary>
		private void DeclineInvitation(PVPDeclineReason reason, PVPInvitation invite, Action<bool, object> callback)
		{
			invite.Status = PVPInvitation.State.Cancelled;
			invite.reason = reason;

			commands.Add(PVPCommandQueue.Type.ClientDeclineInvite, invite, callback);
		}

		private void AcceptInvitation (Action<bool, object> callback)
		{
			this.invitation.Status = PVPInvitation.State.Accepted;

			// The queued handler takes the invitor and street from this.invitation rather than
			// from the command, so the invitation must still be set when the command runs.
			commands.Add(PVPCommandQueue.Type.ClientAcceptInvite, string.Empty, callback);
		}

		public void StartMatch(string playerID, string opponentID, string streetID, string[] hostPogs, string[] clientPogs, Action<bool, object> callback)
		{
			LastReconnectionData = null;
			var matchParams = new StartPVPMatch.Params { matchOpponentState = Utils.StringArrayToString(clientPogs), matchUserState = Utils.StringArrayToString(hostPogs), opponentID = opponentID, playerID = playerID, streetID = streetID };
			BackendService.Instance.SendRequest(new StartPVPMatch(matchParams, response => {
				ResponseRequest r = response as ResponseRequest;
				if (r != null) {
					callback(true, null);

					this.status = Status.Playing;
					isLookingForMatch = false;
				} else {
					Logger.LogErrorFormat("Response: {0}, [{1}], {2}", response.Type, response.EllapsedTimeMS, response.RawData);
					callback(false, null);
					// A failed start withdraws the invitation without resuming search.
					CancelInvitation(null, opponentID, false);
				}
			}));
		}

		public void EndMatch(string streetID, int matchResult, Action<bool, object> callback)
		{
			commands.Add(PVPCommandQueue.Type.ClientEndMatch,
				new EndPVPMatch.Params { playerID = user.PlayerID, streetID = streetID, matchResult = matchResult }, callback);
		}

		private void EndMatchQueued(PVPCommandQueue.Command cmd)
		{
			BackendService.Instance.SendRequest(new EndPVPMatch((EndPVPMatch.Params)cmd.param, ParseEndMatchData));
		}

		public void EndMatchTakeAllCaps(string streetID, int matchResult, string opponentId, Action<bool, object> callback)
		{
			commands.Add(PVPCommandQueue.Type.ClientEndMatchDisconnected,
				new EndPVPMatchTakeAllCaps.Params {

					playerID = user.PlayerID,
					matchResult = matchResult,
					opponentID = opponentId,
					streetID = streetID

				}, callback);
		}

		public void EndMatchTakeAllCapsAfterReconnect(string strettID, int matchResult, Action<bool, object> callback)
		{
			commands.Add(PVPCommandQueue.Type.ClientEndMatchDisconnected,
				new EndPVPMatchTakeAllCaps.Params {

					playerID = user.PlayerID,
					matchResult = matchResult,
					opponentID = reconnectOpponentID,
					streetID = strettID

				}, callback);
		}

		private void EndMatchDisconnectionQueued (PVPCommandQueue.Command cmd)
		{
			BackendService.Instance.SendRequest(new EndPVPMatchTakeAllCaps((EndPVPMatchTakeAllCaps.Params)cmd.param, ParseEndMatchData));
		}

		/// <summary>
		/// Both branches return the controller to Idle and clear every id, so a failed end request
		/// does not leave a match in progress. Only total_win depends on success.
		/// </summary>
		private void ParseEndMatchData(Response response)
		{
			ResponseRequest r = response as ResponseRequest;
			if (r != null) {
				JObject jo = (JObject)r.JsonData;
				int totalWon = jo["user"]["total_win"].ToObject<int>();
				UserManager.Instance.User.UpdateTotalWin(totalWon);

				this.status = Status.Idle;
				invitation = null;
				invitedPlayerID = null;
				reconnectOpponentID = null;
				this.commands.Finish(true);
			} else {
				Logger.LogErrorFormat("Response: {0}, [{1}], {2}", response.Type, response.EllapsedTimeMS, response.RawData);
				this.status = Status.Idle;
				invitation = null;
				invitedPlayerID = null;
				reconnectOpponentID = null;
				this.commands.Finish(false);
			}
		}

		public PVPReconnectData LastReconnectionData { get; private set; }
		public void Reconnect(string playerID, string opponentID, Action<PVPReconnectData> callback)
		{
			// The opponent is whichever of the two ids is not the local player, whichever way
			// round the caller passes them. It is kept for EndMatchTakeAllCapsAfterReconnect.
			if (user.PlayerID == playerID) {
				reconnectOpponentID = opponentID;
			} else {
				reconnectOpponentID = playerID;
			}

			BackendService.Instance.SendRequest (new ReconnectPVP (new ReconnectPVP.Params { playerID = user.PlayerID, opponentID = reconnectOpponentID }, response => {
				ResponseRequest r = response as ResponseRequest;
				if (r != null) {
					LastReconnectionData = PVPReconnectData.Deserialize(user.PlayerID, reconnectOpponentID, r.JsonData);
					callback (LastReconnectionData);
				} else {
					Logger.LogErrorFormat("Response: {0}, [{1}], {2}", response.Type, response.EllapsedTimeMS, response.RawData);
					callback (null);
				}
			}));
		}

		/// <summary>
		/// Same request as Reconnect, but nothing is stored in reconnectOpponentID or
		/// LastReconnectionData.
		/// </summary>
		public void GetCurrentGameState(string playerID, string opponentID, Action<PVPReconnectData> callback)
		{
			BackendService.Instance.SendRequest (new ReconnectPVP (new ReconnectPVP.Params { playerID = playerID, opponentID = opponentID }, 
				response => {
					ResponseRequest r = response as ResponseRequest;
					if (r != null) {
						PVPReconnectData data = PVPReconnectData.Deserialize(playerID, opponentID, r.JsonData);
						callback (data);
					} else {
						Logger.LogErrorFormat("Response: {0}, [{1}], {2}", response.Type, response.EllapsedTimeMS, response.RawData);
						callback (null);
					}
				}
			));
		}

		public void UseSlammer(string playerID, string opponentID, List<string> flippedOpponentCaps, List<string> flippedOwnCaps, Action<bool, object> callback)
		{
			commands.Add(PVPCommandQueue.Type.ClientSlams,
				new FlipPVPMode.Params {
					capsFlippedTheirs = Utils.StringArrayToString(flippedOpponentCaps),
					capsFlippedOwn = Utils.StringArrayToString(flippedOwnCaps),
					slamingPlayerID = playerID,
					waitingPlayerID = opponentID
				}, callback);
		}

		private void UserSlammerQueued(PVPCommandQueue.Command cmd)
		{
			BackendService.Instance.SendRequest (new FlipPVPMode ((FlipPVPMode.Params)cmd.param, response => {
				ResponseRequest r = response as ResponseRequest;
				if(r != null) {
					this.commands.Finish(true);
				} else {
					this.commands.Finish(false);
				}
			}));
		}

		public void SubscribeMatch()
		{
			BackendService service = BackendService.Instance;

			var reqParams = new SubscribePVPMatch.Params () { playerID =  this.user.PlayerID };
			service.SendRequest(new SubscribePVPMatch (reqParams,
				response => {
					if (response is ResponseRequest) {
						ResponseRequest r = (ResponseRequest) response;
					}
				}));
		}

		private void ServerMatchAcceptedQueued(PVPCommandQueue.Command cmd)
		{
			commands.Finish(true);

			// If this player can no longer take the match, the invitation we sent is withdrawn
			// instead, and searching resumes only if it was still active. A payload that fails to
			// parse is dropped and status stays unchanged.
			if (!CanAcceptPvpRequest()) {
				CancelInvitation(null, invitedPlayerID, isLookingForMatch);
			} else {

				PVPMatch pvpMatch;

				try {
					pvpMatch = JsonConvert.DeserializeObject<PVPMatch>(cmd.param.ToString());
				} catch (Exception) {
					return;
				}

				if (PopupManager.Instance.PopupDidDisplay("ChallengeSentPopup(Clone)"))
				{
					PopupManager.Instance.SpecialClosePopup("ChallengeSentPopup");
				}
					

				this.status = Status.InitiatingMatch;
				// The host creates the private room; the other side joins it with the same room id
				// and password.
				if (pvpMatch.IsHost) {
					SpaceController.Instance.StartPrivateMatch (pvpMatch.StreetID, pvpMatch.RoomID,
						pvpMatch.RoomPassword, Region, false);
				} else {
					SpaceController.Instance.JoinPrivateMatch (pvpMatch.StreetID, pvpMatch.RoomID,
						pvpMatch.RoomPassword, Region, false);
				}
			}
		}

		private void ServerMatchDeclinedQueued (PVPCommandQueue.Command cmd)
		{
			commands.Finish(true);

			this.invitation = null;
			this.status = Status.Idle;

			if(isLookingForMatch)
				this.SearchForMatch(searchingStreetID, (b, o) => {});
		}

		private void ServerInviteCancelledQueued (PVPCommandQueue.Command cmd)
		{
			commands.Finish(true);

			if (SpaceManager.Instance.CurrentSpace.SpaceId == "Multi" && PogsManager.Instance != null) {
				PogsManager.Instance.OnReceivedOpponentCancel ();
			}

			// Outside the Multi space, the opponent leaving is shown as an error only when a match
			// was being set up or played. While merely searching, the search just restarts.
			if(SpaceManager.Instance.CurrentSpace.SpaceId != "Multi" && this.status != Status.Idle) {
				invitation = null;
				SpaceController.Instance.CancelActivity();
				if (status != Status.Searching) {
					if (PopupManager.Instance.PopupDidDisplay ("ChallengeSentPopup(Clone)"))
						PopupManager.Instance.SpecialClosePopup ("ChallengeSentPopup");

					if (PopupManager.Instance.PopupDidDisplay ("IncomingPopup(Clone)"))
						PopupManager.Instance.SpecialClosePopup ("IncomingPopup");

					ErrorPopup.Create(new ErrorPopup.ErrorMessage{ ButtonText = "Ok", ErrorCode = 1, Message = "Your opponent left the game!" });
				}

				this.status = Status.Idle;

				if(isLookingForMatch)
					this.SearchForMatch(searchingStreetID, (b, o) => {});
			}
		}

		private void ServerMatchStartedQueued(PVPCommandQueue.Command cmd)
		{
			commands.Finish(true);

			LastReconnectionData = null;

			this.status = Status.Playing;
			isLookingForMatch = false;
		}

		/// <summary>
		/// Finish comes first so the queue is no longer processing this command when the decline
		/// below is added. A second invitation, or one that arrives mid-match, is auto-declined
		/// through the private overload, which leaves this.invitation untouched.
		/// </summary>
		private void ServerMatchFoundQueued (PVPCommandQueue.Command cmd)
		{
			commands.Finish(true);

			// The first invitation is only stored as Awaiting here. UpdatePendingInvitations
			// decides whether to accept it, decline it or show it to the player.
			if (this.invitation != null || status == Status.Playing || status == Status.InitiatingMatch) {

				PVPInvitation invite = JsonConvert.DeserializeObject<PVPInvitation> (cmd.param.ToString ());
				DeclineInvitation(PVPDeclineReason.Auto, invite, null);

			} else {

				this.invitation = JsonConvert.DeserializeObject<PVPInvitation> (cmd.param.ToString ());
				this.invitation.Status = PVPInvitation.State.Awaiting;

				this.status = Status.InitiatingMatch;
			}
		}

		/// <summary>
		/// This returns early while the queue is busy, the game is paused, the space is not ready
		/// or results are showing. The invitation stays Awaiting and is checked again next frame.
		/// Setting it to Accepted below ensures it is handled only once.
		/// </summary>
		private void UpdatePendingInvitations ()
		{
			if (commands.IsProcessing || this.invitation == null || this.invitation.Status != PVPInvitation.State.Awaiting)
				return;
			
			if (Time.timeScale <= 0f || SpaceController.Instance == null ||
				!SpaceController.Instance.IsReady || PopupManager.Instance.PopupDidDisplay("ResultPopup(Clone)"))
				return;
				
			if (!CanAcceptPvpRequest()) {
				DeclineInvitation (PVPDeclineReason.Auto, null);
				return;
			}

			bool monopoly = false;
			if (!MultiplayerStackData.Instance.HasRequiredPogForMatch(user, invitation.StreetID, monopoly, out _)) {
				DeclineInvitation(PVPDeclineReason.Manual, null);
				return;
			}
			
			this.invitation.Status = PVPInvitation.State.Accepted;

			if (PopupManager.Instance.PopupDidDisplay("ChallengeSentPopup(Clone)"))
				PopupManager.Instance.SpecialClosePopup("ChallengeSentPopup");

			// While searching, our own outgoing invite is withdrawn and the incoming one is
			// accepted without asking. Otherwise the player chooses in IncomingPopup.
			if (isLookingForMatch) {
				if (!string.IsNullOrEmpty(invitedPlayerID))
					CancelInvitation(null, invitedPlayerID, false);
				AcceptIncomingInvitation(true);
			} else {
				IncomingMatchPopup popup = PopupManager.Instance.SpawnPopup ("IncomingPopup", false, false, false).GetComponent<IncomingMatchPopup> ();
				popup.SetMatchData (this.invitation);
			}
		}

		public void AcceptIncomingInvitation(bool auto)
		{
			// The acceptance is recorded for analytics whether or not a room was obtained.
			AcceptInvitation ((bool status, object data) => {
				if (status) {
					var pvpMatch = (PVPMatch)data;
					if (pvpMatch.IsHost) {
						SpaceController.Instance.StartPrivateMatch (this.invitation.StreetID, pvpMatch.RoomID,
							pvpMatch.RoomPassword, Region, false);
					} else {
						SpaceController.Instance.JoinPrivateMatch (this.invitation.StreetID, pvpMatch.RoomID,
							pvpMatch.RoomPassword, Region, false);
					}
					this.user.Missions.OnAcceptPVP();
				} else {
					PopupManager.Instance.SpawnPopup("NoPlayerFoundPopup", 
						false, false, false);
				}

				User user = UserManager.Instance.User;
				int[] pogInformation = PogsDatabase.Instance.GetPogsAmountFromUser(user);
				if (ATManager.Instance != null) {
					ATManager.Instance.RecordChallengeAcceptInvitation(pogInformation, this.invitation.StreetID, 
						this.invitation.PlayerID);
				}
			});
		}

		/// <summary>
		/// When UserManager is absent, the region falls back to DefaultRegion.
		/// </summary>
		public static string Region {
			get {
				if (UserManager.Instance) {
					return UserManager.Instance.User.Region;
				} else {
					return DefaultRegion;
				}
			}
		}

		public void OnMultiplayerFlowExit()
		{
			this.autodeclineTimeout = AutoDeclineTimeout;
		}

		private bool CanAcceptPvpRequest(bool dbg = false)
		{
			if (!IsAvailable) {
				return false;
			}
			if (this.autodeclineTimeout > 0f) {
				return false;
			}
			if (!TutorialManager.Instance.IsTutorialComplete) {
				return false;
			}
			if (PopupManager.Instance.PopupDidDisplay("StorePopup(Clone)")) {
				return false;
			}
			if (PopupManager.Instance.PopupDidDisplay("PurchaseConfirmationPopup(Clone)")) {
				return false;
			}
			if (!MatchFinder.Instance) {
				return false;
			}
			if (SpaceController.Instance.IsRematching) {
				if (dbg)
				{
					Debug.Log ("Can't accept pvp: Rematching");
				}
				return false;
			}
			if (IsBadInternet()) {
				if (dbg) {
					Debug.Log ("Can't accept pvp: BadInternet");
				}
				return false;
			}
			// Invitations are accepted only from these spaces. The dbg flag logs a reason only for
			// the rematch and bad-internet checks.
			return SpaceManager.Instance.CurrentSpace.SpaceId == "Solo" || SpaceManager.Instance.CurrentSpace.SpaceId == "Collection" || SpaceManager.Instance.CurrentSpace.SpaceId == "Streets" || SpaceManager.Instance.CurrentSpace.SpaceId == "Kiosk";
		}

		void AcceptInvitationQueued()
		{
			BackendService.Instance.SendRequest(new AcceptPVPInvite(new AcceptPVPInvite.Params { playerID = user.PlayerID,
				invitorID = this.invitation.PlayerID, streetID = this.invitation.StreetID }, response => {
					ResponseRequest r = response as ResponseRequest;
					if (r != null) {
						var pvpMatch = JsonConvert.DeserializeObject<PVPMatch>(r.JsonData.ToString());
						// Success requires both RoomID and RoomPassword to be present. The
						// PVPMatch is passed to the AcceptIncomingInvitation callback as its data
						// argument.
						commands.Finish(!string.IsNullOrEmpty(pvpMatch.RoomID) && !string.IsNullOrEmpty(pvpMatch.RoomPassword), pvpMatch);
						this.status = Status.InitiatingMatch;

					} else {
						Logger.LogErrorFormat("Response: {0}, [{1}], {2}", response.Type, response.EllapsedTimeMS, response.RawData);
						commands.Finish(false);
					}
				}));
		}

		private void DeclineInvitationQueued(PVPCommandQueue.Command cmd)
		{
			PVPInvitation inv = (PVPInvitation)cmd.param;

			// Manual sends neither flag; only Auto and DontDisturb are distinguished.
			BackendService.Instance.SendRequest(new DeclinePVPInvite(new DeclinePVPInvite.Params { playerID = user.PlayerID, 
				autoDecline = (inv.reason == PVPDeclineReason.Auto), doNotDisturb = (inv.reason == PVPDeclineReason.DontDisturb), invitorID = inv.PlayerID }, response => {
					ResponseRequest r = response as ResponseRequest;
					if (r != null) {
						JObject jo = (JObject)r.JsonData;
						bool declined = jo["declined"].ToObject<bool>();
						commands.Finish(true);
					} else {
						commands.Finish(false);
					}
				}));
		}

		/// <summary>
		/// Server events are only queued here and run in order with client commands in Update.
		/// </summary>
		public void OnServerEvent(ServerEvent serverEvent)
		{
			switch (serverEvent.ServerEventType) {
				case ServerEvent.EventType.MatchFound: {
					commands.Add(PVPCommandQueue.Type.ServerMatchFound, serverEvent.RawData);
				}
				break;
				case ServerEvent.EventType.DeclinedMatch: {
					commands.Add(PVPCommandQueue.Type.ServerDeclineMatch, serverEvent.RawData);
				}
				break;
				case ServerEvent.EventType.AcceptMatch: {
					commands.Add(PVPCommandQueue.Type.ServerAcceptMatch, serverEvent.RawData);
				}
				break;
				case ServerEvent.EventType.StartMatch: {
					commands.Add(PVPCommandQueue.Type.ServerStartMatch, serverEvent.RawData);
				}
				break;
				case ServerEvent.EventType.CancelledInvite: {
					commands.Add(PVPCommandQueue.Type.ServerCancelInvite, serverEvent.RawData);
				}
				break;
			}
		}
			
		private void SearchMatchQueued (PVPCommandQueue.Command cmd)
		{
            this.status = Status.Searching;
			searchTimeout = SEARCH_TIMEOUT;

			BackendService.Instance.SendRequest (new SendPVPInvite (
				new SendPVPInvite.Params { playerID = user.PlayerID, streetID = cmd.param.ToString () }, response => {
					ResponseRequest r = response as ResponseRequest;
					if (r != null) {
						JObject json = (JObject)r.JsonData;

						bool invited = json ["invited"].ToObject<bool> ();
						string playerId = json ["player_id_invited"].ToObject<string> ();
						OnMatchSearch (invited, playerId, cmd);
					} else {
						OnMatchSearch (false, string.Empty, cmd);
					}
				}));
		}

		/// <summary>
		/// A refused or failed invite is parked again, but only while still searching, so
		/// UpdateSearch retries it after the timeout. A successful invite starts a 30-second wait
		/// for the other player.
		/// </summary>
		private void OnMatchSearch(bool invited, string playerId, PVPCommandQueue.Command cmd)
		{
			if(invited) {

				invitedPlayerID = playerId;
				invitationTimeout = 30f;

				sendInviteCommand = null;
				commands.Finish(true);

			} else {

				if(isLookingForMatch)
					sendInviteCommand = cmd;
				commands.Finish(false);
			}
		}

		private void CancelMatchQueued(PVPCommandQueue.Command cmd)
		{
			// An empty target means no invite was sent. State is reset locally without a request,
			// which is the path taken by a bad-internet cancel when nothing is outstanding.
			if (!string.IsNullOrEmpty (cmd.param as string)) {
				BackendService.Instance.SendRequest(new CancelPVPInvite(new CancelPVPInvite.Params { playerID = user.PlayerID,
					invitedPlayerID = cmd.param.ToString() }, response => {
						ResponseRequest r = response as ResponseRequest;
						if (r != null) {
							JObject jo = (JObject)r.JsonData;
							bool cancelled = jo["cancelled"].ToObject<bool>();
							commands.Finish(cancelled);
							invitedPlayerID = null;
						} else {
							commands.Finish(false);
							invitedPlayerID = null;
                            this.status = Status.Idle;
						}

						// This runs on both success and failure, so a timed-out invite always
						// leads to a new search.
						if(resumeSearchAfterCancel)
							this.SearchForMatch(searchingStreetID, (b, o) => {});
					}));
			} else {
				commands.Finish (true);
				invitedPlayerID = null;
				invitation = null;
				this.status = Status.Idle;
			}
		}

		private void ProcessCommands()
		{
			PVPCommandQueue.Command cmd;
			if(this.commands.TryGet(out cmd)) {
				switch (cmd.type) {

					case PVPCommandQueue.Type.ClientInvite: {
						this.SearchMatchQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ClientCancelInvite: {
						this.CancelMatchQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ClientDeclineInvite: {
						this.DeclineInvitationQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ClientAcceptInvite: {
						this.AcceptInvitationQueued();
					}
					break;

					case PVPCommandQueue.Type.ClientSlams: {
						this.UserSlammerQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ClientEndMatch: {
						this.EndMatchQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ClientEndMatchDisconnected: {
						this.EndMatchDisconnectionQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ServerAcceptMatch: {
						this.ServerMatchAcceptedQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ServerCancelInvite: {
						this.ServerInviteCancelledQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ServerDeclineMatch: {
						this.ServerMatchDeclinedQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ServerStartMatch: {
						this.ServerMatchStartedQueued(cmd);
					}
					break;

					case PVPCommandQueue.Type.ServerMatchFound: {
						this.ServerMatchFoundQueued(cmd);
					}
					break;
				}
			}
		}

		/// <summary>
		/// A search invite is sent only once searchTimeout is negative. It starts at 0, so the
		/// first frame after SearchForMatch sends it; after that there is one attempt every 15
		/// seconds.
		/// </summary>
		private void UpdateSearch (float delta)
		{
			searchTimeout -= delta;
			if (isLookingForMatch && sendInviteCommand != null && searchTimeout < 0f && CanAcceptPvpRequest ()) {
				commands.Add (PVPCommandQueue.Type.ClientInvite, sendInviteCommand.param, sendInviteCommand.callback);
				sendInviteCommand = null;
				searchTimeout = SEARCH_TIMEOUT;
			}

			// While this stays above 0, CanAcceptPvpRequest refuses incoming invitations. For
			// example, 10 seconds after a pause ends or the multiplayer flow exits, any invitation
			// that arrives is auto-declined.
			this.autodeclineTimeout -= delta;
		}

		/// <summary>
		/// Once the 30 seconds run out, the invite is cancelled with resumeSearch set, so searching
		/// continues after the server confirms. Setting the timer to MaxValue stops the cancel from
		/// being queued again every frame until the next invite resets it.
		/// </summary>
		private void UpdateSentInvitations (float delta)
		{
			if(!string.IsNullOrEmpty(invitedPlayerID) &&
				(status == Status.Idle || status == Status.Searching)) {

				invitationTimeout -= delta;
				if(invitationTimeout < 0f) {

					invitationTimeout = float.MaxValue;
					CancelInvitation(null, invitedPlayerID, true);
				}
			}
		}

		/// <summary>
		/// Order matters. UpdateSearch counts down the timers before queued commands run, so a
		/// retried invite and the auto-decline window are current for this frame. Pending
		/// invitations are checked only after the queue step, because they wait while a command is
		/// processing.
		/// </summary>
		public void Update (float delta)
		{
			UpdateSearch (delta);
			ProcessCommands ();
			UpdatePendingInvitations ();
			UpdateSentInvitations(delta);
			CheckForBadInternet();
		}

		private void CheckForBadInternet()
		{
			// Ping > 0 requires a measurement before internet quality is judged. CancelInvitation
			// clears isLookingForMatch, so this fires once per search.
			if(ServerPing.Instance && ServerPing.Instance.Ping > 0 && GlobalDataManager.Data != null && IsBadInternet() && IsLookingForMatch) {
				CancelInvitation(null, null, false);
			}
		}

		/**
		 * Exactly the same as from ServerPing
		 */
		private bool IsBadInternet ()
		{
			return ServerPing.Instance.IsBadInternet ();
		}

		public void OnApplicationPause (bool pauseStatus)
		{
			if (!pauseStatus)
				this.autodeclineTimeout = AutoDeclineTimeout;
		}
	}
}
