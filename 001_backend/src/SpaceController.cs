/*
 * Coordinates solo play, PvP matchmaking (public, private host and private join), AI matches,
 * reconnects and rematches, driven by a single ActivityTimer that gives each step a 30-second
 * unscaled-time budget. Update ticks that timer every frame, and when it expires
 * RestartLevelFromTimeout stops every coroutine on this behaviour, closes popups, destroys the
 * created match and restarts the level. The matchmaking entry points start the Loading activity,
 * open a prematch popup and restart the level. A coroutine then waits for
 * NetworkManager.singleton, wires MatchFinder callbacks, and moves the timer through FindMatch,
 * WaitForPlayer or WaitForHost, and StartingGame. Reconnect builds room credentials from
 * GameplayStats, merges server cap state, and re-enters StartPrivateMatch or JoinPrivateMatch with
 * isReconnect set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using backend;

public class SpaceController : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so if several instances exist, the one that woke last is the one
	/// referenced.
	/// </summary>
	public static SpaceController Instance;
	public bool SkipSoloMode;
	public bool EnableAIPvP;
	public RectTransform SearchPlayerIndicator;
	public List<string> PogsToBet;

	/// <summary>
	/// Ids of every match this client created or joined. They are added even when the activity has
	/// already timed out, and the whole list goes to MatchFinder.FindMatch on each public search.
	/// </summary>
	[HideInInspector]	public List<ulong> OldMatchIDs;

	public enum Activity {
		None,
		Loading,
		FindMatch,
		WaitForPlayer,
		WaitForHost,
		StartingGame,
		Reconnect,
	}

	public struct RematchData {
		public string hostId;
		public string clientId;
		public string matchType;
		public string roomName;
		public string password;
		public bool isHost;
	}

	/// <summary>
	/// A mutable struct. It works only because it is kept in the activity field and every call goes
	/// through that field; copying it into a local or a property would tick and subscribe a
	/// separate copy that nothing reads.
	/// </summary>
	public struct ActivityTimer {
		public const float TIMEOUT_LIMIT = 30; // seconds
		public event System.Action<Activity> OnTimedOut;
		public Activity CurrentActivity { get; private set; }
		public float SecondsUntilTimeout { get; private set; }
		public bool IsBusy { get; private set; }

		/// <summary>
		/// Unscaled time keeps the countdown running when Time.timeScale is lowered or zero. The
		/// event fires once per Start, because IsBusy turns false before it is raised.
		/// </summary>
		public void Update() {
			if (!IsBusy)
				return;
			SecondsUntilTimeout -= Time.unscaledDeltaTime;
			if (SecondsUntilTimeout <= 0) {
				IsBusy = false;
				if (OnTimedOut != null)
					OnTimedOut(CurrentActivity);
			}
		}

		/// <summary>
		/// Leaves IsBusy set so the expiry happens on the next Update and goes through the normal
		/// OnTimedOut path rather than firing inline. It has no effect when the timer is idle,
		/// since Update returns early.
		/// </summary>
		public void ForceTimeout() {
			SecondsUntilTimeout = 0.1f;
		}

		/// <summary>
		/// True only between an expiry and the next End or Start, because expiry keeps
		/// CurrentActivity while End resets it to None. It is false while the timer is still
		/// counting.
		/// </summary>
		public bool DidTimedOut() {
			return !IsBusy && CurrentActivity != Activity.None;
		}

		/// <summary>
		/// The argument is ignored; whatever activity is current is cleared.
		/// </summary>
		public void End(Activity activity) {
			IsBusy = false;
			CurrentActivity = Activity.None;
		}

		/// <summary>
		/// Calling Start again, even for the same activity, resets the countdown to the full 30
		/// seconds.
		/// </summary>
		public void Start(Activity activity) {
			IsBusy = true;
			SecondsUntilTimeout = TIMEOUT_LIMIT;
			CurrentActivity = activity;
		}
	}

	public string MatchType { get; private set; }

	public Activity CurrentActivity { get { return activity.CurrentActivity; }}
	public float SecondsUntilTimeout { get { return activity.SecondsUntilTimeout; }}
	public bool IsReady { get; private set; }
	public bool IsRematching { get { return needRematch; } }

	/// <summary>
	/// Null for fresh private matches. It is set only by ReconnectPlayersRoutine and is handed to
	/// PogsManager when a multiplayer game starts.
	/// </summary>
	public PogsManager.ReconnectData DataToReconnect { get; private set; }
	private ActivityTimer activity;
	private bool playSlammerIntro;
	/// <summary>
	/// Appended to reconnect room names and passwords so each retry uses a new room. A
	/// non-reconnect private match resets it to 0, and each reconnect attempt increments it after
	/// the credentials have been built.
	/// </summary>
	private int reconnectCount;
	private bool needRematch;
	private RematchData rematchData;

	public struct DeepLinkCommand {
		public string targetSpace;
		public string targetPopup;
		public string param;
	}

	private void Awake() {
		Instance = this;
		OldMatchIDs = new List<ulong>();
		activity = new ActivityTimer();
		// Subscribes on the field itself, which the struct rules above depend on.
		activity.OnTimedOut += HandleActivityTimeout;
		IsReady = false;
	}

	private void Update() {
		activity.Update();

		// The indicator follows the user's PvP search flag every frame.
		SearchPlayerIndicator.gameObject.SetActive(ShowSearchingForPvPMatchIndicator());
	}

	public void EnableSlammerIntro() {
		playSlammerIntro = true;
	}

	/// <summary>
	/// Plays at most once per EnableSlammerIntro call, only in the "Solo" space, and for player 0.
	/// </summary>
	public void TryPlaySlammerIntroAnimation() {
		if (PogSlammer.Instance == null || PogsManager.Instance == null || !playSlammerIntro || SpaceManager.Instance.CurrentSpace.SpaceId != "Solo")
			return;

		PogSlammer.Instance.PlaySlammerIntro(PogsManager.Instance.Players[0].Id);
		playSlammerIntro = false;
	}

	private bool ShowSearchingForPvPMatchIndicator() {
		return UserManager.Instance != null && UserManager.Instance.User.PVP.IsLookingForMatch;
	}

	private void HandleActivityTimeout(Activity currentActivity) {
		Debug.Log("SpaceController timeout: " + currentActivity);
		RestartLevelFromTimeout();
	}

	/// <summary>
	/// MatchFinder timeouts are not handled directly. They force this controller's own timer to
	/// expire, so the cleanup runs from Update on the following frame, and only while an activity
	/// is active.
	/// </summary>
	private void HandleActivityTimeout(MatchFinder.Activity currentActivity) {
		Debug.LogError("MatchFinder timeout: " + currentActivity);
		if (activity.IsBusy) {
			activity.ForceTimeout();
		}
	}

	private void RestartLevelFromTimeout() {
		// This has to run before HandleReconnectTimeout below, which starts a new coroutine that
		// would otherwise be stopped straight away.
		StopAllCoroutines();

		// A reconnect popup on screen means the timeout happened during a reconnect, so the
		// reconnect failure path runs instead of cancelling a PvP invitation.
		if (PopupManager.Instance.PopupDidDisplay("ReconnectPopup(Clone)")) {
			Debug.Log("RestartLevelFromTimeout - reconnect timeout");
			HandleReconnectTimeout();
		} else if (UserManager.Instance != null) {
			UserManager.Instance.User.PVP.CancelInvitation(null, string.Empty, false);
		}

		// Also clears any pending rematch.
		ClosePrematchPopup();

		MatchFinder.Instance.DestroyCreatedMatch();

		// Restarts gameplay when it exists; otherwise it resets only the network.
		if (PogsManager.Instance != null) {
			GameRestart.Instance.RestartLevel();
		} else {
			GameRestart.Instance.ResetNetwork();
		}

		// TryStartSoloGame starts nothing while the network is still active.
		if (SpaceManager.Instance.CurrentSpace.SpaceId == "Solo") {
			TryStartSoloGame();
		}
	}

	public void StartSoloGame() {
		if (LoadingBarController.Instance != null) {
			LoadingBarController.Instance.SetStatus("Finish");
		}

		StartCoroutine(StartSoloGameRoutine());
	}

	public void TryStartSoloGame() {
		// Avoids starting a second host when a network session is already running.
		if (!NetworkManager.singleton.isNetworkActive) {
			StartSoloGame();
		}
	}

	public void CancelActivity() {
		if (!activity.IsBusy) {
			return;
		}
		Debug.Log("SpaceController.CancelActivity - Current Activity: " + activity.CurrentActivity);
		activity.ForceTimeout();
	}

	/// <summary>
	/// True for users above level 1 who own at least one slammer.
	/// </summary>
	private bool RequireAssetBundlesDownload() {
		return UserManager.Instance.User.Level > 1 && UserManager.Instance.User.Slammers.Count >= 1;
	}

	/// <summary>
	/// Polls every 2 seconds until the network manager exists. IsReady is set only when this
	/// routine reaches its end.
	/// </summary>
	private IEnumerator StartSoloGameRoutine() {
		while (NetworkManager.singleton == null) {
			yield return new WaitForSeconds(2);
		}

		if (RequireAssetBundlesDownload()) {
			PopupManager.Instance.SpawnPopup("EmptyPopup", false, true, false);
			// PvP availability is switched off while bundles download and then restored to its
			// earlier value, not simply set back to true.
			var pvpAvailable = UserManager.Instance.User.PVP.IsAvailable;
			if (pvpAvailable) {
				UserManager.Instance.User.PVP.IsAvailable = false;
			}

			AssetBundleLoader.Instance.ShowLoadingDialog();
			while (!AssetBundleManager.Instance.FinishedDownloadingAllBundles) {
				yield return new WaitForSeconds(2);
			}

			while (CollectionController.Instance.Loading) { // wait for collection refresh
				yield return new WaitForSeconds(2);
			}

			UserManager.Instance.User.PVP.IsAvailable = pvpAvailable;
			PopupManager.Instance.SpecialClosePopup("EmptyPopup");
		}

		if (!SkipSoloMode) {
			// A null result from StartHost skips all the gameplay setup, but the routine still
			// goes on to the camera and deep-link steps.
			var localClient = NetworkManager.singleton.StartHost();
			if (localClient != null) {
				GameplayLoader.Instance.SpawnGameplaySystems();
				while (PogsManager.Instance == null || !PogsManager.Instance.IsReady) {
					yield return new WaitForSeconds(2);
				}

				TutorialManager.Instance.StartSinglePlayer();

				// Waits one frame before the scene and space changes.
				yield return 0;

				if (SceneManager.Instance != null) {
					SceneManager.Instance.ShouldDestroyMiniLoader(true);
				}

				if (SpaceManager.Instance.CurrentSpace.SpaceId != "Solo") {
					SpaceManager.Instance.ChangeSpace("Solo");
				}

				PogsManager.Instance.SetMatchSetting("Solo");
				PogsManager.Instance.StartSinglePlayer();
			}
		} else {
			if (SpaceManager.Instance.CurrentSpace.SpaceId != "Solo") {
				SpaceManager.Instance.ChangeSpace("Solo");
			}
		}

		var cameraMovement = Camera.main.GetComponent<CameraMovement>();

		if (AudioMixerController.Instance != null) {
			AudioMixerController.Instance.TransitionToSnapshot("StartGame");
		}

		// Checked every frame until the camera has stopped moving and the main UI is initialised.
		while (cameraMovement.IsMoving || !MainSceneUIManager.Instance.Inited) {
			yield return 0;
		}

		// With no NotificationHandler both targets are null, so neither deep-link branch runs.
		var deepLinkCommand = GetDeepLinkCommand();
		if (!string.IsNullOrEmpty(deepLinkCommand.targetSpace)) {
			if (ATManager.Instance != null && deepLinkCommand.targetSpace == "Kiosk") {
				ATManager.Instance.RecordKioskOpened(ATMKioskOpenedReason.DeepLinkCommand);
			}
			SpaceManager.Instance.ChangeSpace(deepLinkCommand.targetSpace);
		}

		if (!string.IsNullOrEmpty(deepLinkCommand.targetPopup)) {
			// Waits again, because the space change above happens after the earlier camera wait.
			while (cameraMovement.IsMoving) {
				yield return 0;
			}
			PopupManager.Instance.SpawnPopup(deepLinkCommand.targetPopup);
		}

		if (ShareManager.Instance != null) {
			ShareManager.Instance.CheckAndShareLink();
		}

		if (InviteManager.Instance != null && !InviteManager.Instance.IsReady) {
			InviteManager.Instance.Initialize();
		}

		IsReady = true;
	}

	private DeepLinkCommand GetDeepLinkCommand() {
		if (NotificationHandler.Instance == null) {
			// Every field is null in the empty command.
			return new DeepLinkCommand();
		}

		return new DeepLinkCommand {
			param = null,
			targetPopup = NotificationHandler.Instance.DeepLinkTargetPopup,
			targetSpace = NotificationHandler.Instance.DeepLinkTargetSpace
		};
	}

	public void ShowMatchDetails(string matchType) {
		var detailPopup = PopupManager.Instance.SpawnPopup("DetailStreetViewPopup").GetComponent<DetailStreetViewPopup>();
		detailPopup.SetStreetInfo(matchType);
	}

	/// <summary>
	/// The Loading timeout starts here, so the 30 seconds also cover the routine's one-second delay
	/// and the wait for NetworkManager.
	/// </summary>
	public void FindMatch(string matchType, string region) {
		activity.Start(Activity.Loading);
		OpenPrematchPopup();
		GameRestart.Instance.RestartLevel();
		StartCoroutine(FindMatchRoutine(matchType, region));
	}

	private IEnumerator FindMatchRoutine(string matchType, string region) {
		yield return new WaitForSeconds(1);

		while (NetworkManager.singleton == null) {
			yield return new WaitForSeconds(.5f);
		}

		// If the timeout fired during the wait, the cleanup has already run, so nothing more
		// happens.
		if (activity.DidTimedOut())
			yield break;

		// Moving from Loading to FindMatch restarts the 30-second budget.
		activity.End(Activity.Loading);
		activity.Start(Activity.FindMatch);

		MatchType = matchType;

		// Listeners are cleared before registering so that callbacks from an earlier search do not
		// stack up. Both created and joined are wired because a public search may end either way.
		MatchFinder.Instance.ClearListeners();
		MatchFinder.Instance.OnMatchCreated.AddListener(OnMatchCreatedCallback);
		MatchFinder.Instance.OnMatchJoined.AddListener(OnMatchJoinedCallback);
		MatchFinder.Instance.OnTimedOut.AddListener(HandleActivityTimeout);
		MatchFinder.Instance.FindMatch(matchType, region, OldMatchIDs);
	}

	public void StartPrivateMatch(string matchType, string roomName, string password, string region, bool isReconnect = false) {
		Debug.LogFormat("StartPrivateMatch: {0} {1}", matchType, roomName);

		// An empty or null match type falls back to the default match id.
		if (string.IsNullOrEmpty(matchType)) {
			matchType = MultiplayerStackData.Instance.GetDefaultMatchId();
		}

		// Reconnect attempts keep DataToReconnect and reconnectCount; only fresh private matches
		// clear them.
		if (!isReconnect) {
			DataToReconnect = null;
			reconnectCount = 0;
		}

		MatchType = matchType;

		activity.Start(Activity.Loading);
		OpenPrematchPopup();
		GameRestart.Instance.RestartLevel();
		StartCoroutine(StartPrivateMatchRoutine(roomName, password, region));
	}

	private IEnumerator StartPrivateMatchRoutine(string roomName, string password, string region) {
		yield return new WaitForSeconds(1);

		while (NetworkManager.singleton == null) {
			yield return new WaitForSeconds(.5f);
		}

		if (activity.DidTimedOut())
			yield break;

		activity.End(Activity.Loading);
		activity.Start(Activity.FindMatch);
		
		MatchFinder.Instance.ClearListeners();
		// This side hosts, so only the created-match callback is wired.
		MatchFinder.Instance.OnMatchCreated.AddListener(OnMatchCreatedCallback);
		MatchFinder.Instance.OnTimedOut.AddListener(HandleActivityTimeout);
		MatchFinder.Instance.CreateMatch(roomName, password, region);
	}

	public void JoinPrivateMatch(string matchType, string roomName, string password, string region, bool isReconnect = false) {
		Debug.LogFormat("JoinPrivateMatch: {0} {1}", matchType, roomName);

		if (string.IsNullOrEmpty(matchType)) {
			matchType = MultiplayerStackData.Instance.GetDefaultMatchId();
		}

		if (!isReconnect) {
			DataToReconnect = null;
			reconnectCount = 0;
		}

		MatchType = matchType;

		activity.Start(Activity.Loading);
		OpenPrematchPopup();
		GameRestart.Instance.RestartLevel();
		StartCoroutine(JoinPrivateMatchRoutine(roomName, password, region));
	}

	private IEnumerator JoinPrivateMatchRoutine(string roomName, string password, string region) {
		yield return new WaitForSeconds(1);

		while (NetworkManager.singleton == null) {
			yield return new WaitForSeconds(.5f);
		}

		if (activity.DidTimedOut())
			yield break;

		activity.End(Activity.Loading);
		activity.Start(Activity.FindMatch);

		MatchFinder.Instance.ClearListeners();
		// This side joins, so only the joined-match callback is wired.
		MatchFinder.Instance.OnMatchJoined.AddListener(OnMatchJoinedCallback);
		MatchFinder.Instance.OnTimedOut.AddListener(HandleActivityTimeout);
		MatchFinder.Instance.JoinPrivateMatch(roomName, password, region);
	}

	private void OnMatchJoinedCallback(JoinMatchResponse arg0) {
		// The id is recorded before the timeout check, so matches joined after a timeout are still
		// listed.
		OldMatchIDs.Add(MatchFinder.Instance.JoinedMatchId);

		if (activity.DidTimedOut())
			return;

		activity.End(Activity.FindMatch);
		activity.Start(Activity.WaitForHost);

		StartCoroutine(WaitForHostReadyAndStartGame());

		// Removes only the created and joined listeners. The MatchFinder timeout listener stays
		// registered.
		RemoveFindMatchListeners();
	}

	private void OnMatchCreatedCallback(CreateMatchResponse response) {
		OldMatchIDs.Add(MatchFinder.Instance.CreatedMatchId);

		if (activity.DidTimedOut())
			return;

		activity.End(Activity.FindMatch);
		activity.Start(Activity.WaitForPlayer);

		StartCoroutine(WaitForAnotherPlayerAndStartGameRoutine());

		RemoveFindMatchListeners();
	}

	private void RemoveFindMatchListeners() {
		MatchFinder.Instance.OnMatchCreated.RemoveListener(OnMatchCreatedCallback);
		MatchFinder.Instance.OnMatchJoined.RemoveListener(OnMatchJoinedCallback);
	}

	private IEnumerator WaitForAnotherPlayerAndStartGameRoutine() {
		// Throws if MatchType is not a key of AvailableMatches.
		var matchData = MultiplayerStackData.Instance.AvailableMatches[MatchType];
		var sceneName = matchData.SceneName;
		if (!string.IsNullOrEmpty(sceneName)) {
			// scene will loaded for clients, host must load it manually
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}

		// Polls every 2 seconds until at least two players' connections are ready, and the host's
		// own player counts as one of them. The loop itself never checks the timer; a timeout
		// interrupts it through StopAllCoroutines.
		while (CountReadyClients() < 2) {
			yield return new WaitForSeconds(2);
		}

		if (activity.DidTimedOut())
			yield break;

		activity.End(Activity.WaitForPlayer);
		activity.Start(Activity.StartingGame);
		GameplayLoader.Instance.SpawnGameplaySystems();
		// Waits until both the local and the client PogsManager report ready before switching to
		// the "Multi" space.
		while (PogsManager.Instance == null || !PogsManager.Instance.IsReady || !PogsManager.Instance.IsClientPogsManagerReady) {
			yield return new WaitForSeconds(.5f);
		}

		// Closing the popup here also clears needRematch, so a pending rematch ends once the new
		// game starts.
		ClosePrematchPopup();
		SpaceManager.Instance.ChangeSpace("Multi");
		SetupMultiplayerMatchData();
		PogsManager.Instance.StartMultiplayer();
		activity.End(Activity.StartingGame);
	}

	private IEnumerator WaitForHostReadyAndStartGame() {
		var matchData = MultiplayerStackData.Instance.AvailableMatches[MatchType];
		var sceneName = matchData.SceneName;
		if (!string.IsNullOrEmpty(sceneName)) {
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}

		// The client waits only for its own PogsManager to be ready, checking once a second.
		while (PogsManager.Instance == null || !PogsManager.Instance.IsReady) {
			yield return new WaitForSeconds(1);
		}

		if (activity.DidTimedOut())
			yield break;

		activity.End(Activity.WaitForHost);
		activity.Start(Activity.StartingGame);

		ClosePrematchPopup();
		SpaceManager.Instance.ChangeSpace("Multi");
		SetupMultiplayerMatchData();
		PogsManager.Instance.StartMultiplayerAsClient();
		activity.End(Activity.StartingGame);
	}

	private void SetupMultiplayerMatchData() {
		PogsManager.Instance.SetMatchSetting("Multi");
		// Null unless this game comes from a reconnect.
		PogsManager.Instance.DataToReconnect = this.DataToReconnect;
	}

	/// <summary>
	/// The AI path never starts the activity timer, so it has no timeout or popup.
	/// </summary>
	public void PlayWithAI(string matchType) {
		MatchType = matchType;
		StartCoroutine(StartMatchWithAIRoutine());
	}

	private IEnumerator StartMatchWithAIRoutine() {
		if (PogsManager.Instance != null) {
			GameRestart.Instance.RestartLevel();
		}

		// Waits until the network manager exists and every gameplay singleton left over from the
		// previous level has been destroyed.
		while (NetworkManager.singleton == null || PogsManager.Instance != null || PogsSpawner.Instance != null || PogSlammer.Instance != null) {
			yield return new WaitForSeconds(.5f);
		}

		var matchData = MultiplayerStackData.Instance.AvailableMatches[MatchType];
		var sceneName = matchData.SceneName;
		if (!string.IsNullOrEmpty(sceneName)) {
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}

		var localClient = NetworkManager.singleton.StartHost();
		GameplayLoader.Instance.SpawnGameplaySystems();

		// Assumes SpawnGameplaySystems has already created PogsManager.Instance, because there is
		// no null check here, unlike the other waits.
		while (!PogsManager.Instance.IsReady) {
			yield return new WaitForSeconds(.5f);
		}

		PogsManager.Instance.SetMatchSetting("Multi");
		PogsManager.Instance.StartMultiplayerWithAI();
		SpaceManager.Instance.ChangeSpace("Multi");
	}

	/// <summary>
	/// Counts players that are not null and whose server-side connection reports ready.
	/// </summary>
	private int CountReadyClients() {
		int count = 0;
		foreach (var player in NetworkPogPlayer.Players) {
			if (player != null && player.connectionToClient.isReady)
				count += 1;
		}
		return count;
	}

	public void ExitMultiplayer() {
		StartCoroutine(ExitMultiplayerRoutine());
	}

	IEnumerator ExitMultiplayerRoutine() {
		var refreshed = false;
		// Waits both for the refresh callback and for the collection controller to finish loading.
		UserManager.Instance.User.RefreshCollection((b) => {
			CollectionController.Instance.RefreshData();
			refreshed = true;
			});

		while (CollectionController.Instance.Loading || !refreshed) {
			yield return new WaitForSeconds(.5f);
		}

		MainSceneUIManager.Instance.DeleteMultiplayerAvatars();
		GameRestart.Instance.RestartLevel();
		SpaceManager.Instance.ChangeSpace("Streets");

		// A rematch reuses the saved room credentials. The former host creates the room and the
		// other player joins it, so both sides arrive at the same room name.
		if (needRematch) {
			if (rematchData.isHost) {
				StartPrivateMatch(rematchData.matchType, rematchData.roomName, rematchData.password, PVPController.Region);
			} else {
				JoinPrivateMatch(rematchData.matchType, rematchData.roomName, rematchData.password, PVPController.Region);
			}
		}
	}

	private void OpenPrematchPopup() {
		// While a reconnect popup is open, no second popup is spawned. This keeps the reconnect
		// popup across retries, where Loading, not Reconnect, is the current activity.
		if (PopupManager.Instance.PopupDidDisplay("ReconnectPopup(Clone)")) {
			return;
		}

		var popupName = activity.CurrentActivity == Activity.Reconnect ? "ReconnectPopup" : "PrematchPopup";
		PopupManager.Instance.SpawnPopup(popupName);
	}

	private void ClosePrematchPopup() {
		if (PopupManager.Instance.PopupDidDisplay("ReconnectPopup(Clone)")) {
			PopupManager.Instance.SpecialClosePopup("ReconnectPopup");
		} else if (PopupManager.Instance.PopupDidDisplay("PrematchPopup(Clone)")) {
			PopupManager.Instance.SpecialClosePopup("PrematchPopup");
		}

		// Runs on every close, including timeouts, so any request stored by SetRematch is dropped.
		needRematch = false;
	}

	public void TryReconnectPlayers() {
		StartCoroutine(ReconnectPlayersRoutine());
	}

	private IEnumerator ReconnectPlayersRoutine() {
		MainSceneUIManager.Instance.DeleteMultiplayerAvatars();
		CollectionController.Instance.RefreshData();
		while (CollectionController.Instance.Loading) {
			yield return new WaitForSeconds(0.5f);
		}

		// The level is restarted before the connection checks, so gameplay is torn down even when
		// the reconnect is abandoned.
		GameRestart.Instance.RestartLevel();

		if (IsInternetWarningPopupActive()) {
			var disconnected = true;
			// Gives the internet warning up to three one-second chances to clear. WaitForSeconds
			// counts scaled time, so 1 * Time.timeScale comes to about one real second; at
			// timeScale 0.5 it waits 0.5 scaled seconds.
			for (int i = 0; i < 3; i++) {
				yield return new WaitForSeconds(1 * Time.timeScale);
				if (!IsInternetWarningPopupActive()) {
					disconnected = false;
					break;
				}
			}
			
			if (disconnected) {
				Debug.Log("ReconnectPlayersRoutine - internet warning detected");
				HandleReconnectTimeout();
				yield break;
			}
		}

		if (ErrorPopup.IsErrorPopupDisplayed()) {
			Debug.Log("ReconnectPlayersRoutine - error popup detected");
			HandleReconnectTimeout();
			yield break;
		}

		// The Reconnect activity is started before OpenPrematchPopup so that the popup chosen is
		// ReconnectPopup.
		activity.Start(Activity.Reconnect);
		OpenPrematchPopup();
		var waiting = true;
		PogsManager.ReconnectData reconnectData = null;
		RequestReconnect((_reconnectData) => {
			reconnectData = _reconnectData;
			waiting = false;
		});

		while (waiting) {
			yield return new WaitForSeconds(1 * Time.timeScale);
			// Checked once a second. If the timer expires before the callback arrives, the attempt
			// is abandoned.
			if (waiting && activity.DidTimedOut()) {
				Debug.Log("ReconnectPlayersRoutine - RequestReconnect callback timeout");
				HandleReconnectTimeout();
				yield break;
			}
		}
		
		activity.End(Activity.Reconnect);

		if (reconnectData == null || ErrorPopup.IsErrorPopupDisplayed()) {
			Debug.Log("ReconnectPlayersRoutine - reconnectData is null");
			HandleReconnectTimeout();
			yield break;
		}

		// start private match
		DataToReconnect = reconnectData;
		reconnectCount += 1;
		if (reconnectData.isHost) {
			StartPrivateMatch(reconnectData.matchType, reconnectData.roomName, reconnectData.password, PVPController.Region, true);
		} else {
			JoinPrivateMatch(reconnectData.matchType, reconnectData.roomName, reconnectData.password, PVPController.Region, true);
		}
	}

	private void HandleReconnectTimeout() {
		Debug.Log("HandleReconnectTimeout");

		// Ends any running activity so that the timer cannot fire again for it.
		if (activity.IsBusy) {
			activity.End(activity.CurrentActivity);
		}

		ClosePrematchPopup();
		StartCoroutine(HandleReconnectTimeoutRoutine());
	}

	private IEnumerator HandleReconnectTimeoutRoutine() {
		// Exit routine if an error popup already being opened.
		if (ErrorPopup.IsErrorPopupDisplayed()) {
			yield break;
		}

		var disconnected = false;
		// Waits as long as an internet popup stays open and notes that it appeared.
		while (IsInternetWarningPopupActive()) {
			disconnected = true;
			Debug.Log("HandleReconnectTimeout - waiting for internet to recover...");
			yield return new WaitForSeconds(1 * Time.timeScale);
		}

		// Exit routine if an error popup already being opened.
		if (ErrorPopup.IsErrorPopupDisplayed()) {
			yield break;
		}

		// The server call and the opponent-gone popup happen only when no internet popup was seen.
		// A UnityEngine.Object test also treats a destroyed UserManager as absent.
		if (!disconnected && UserManager.Instance) {
			UserManager.Instance.User.PVP.EndMatchTakeAllCapsAfterReconnect(MatchType, 1, (status, data) => {
				Debug.Log("End match disconnection success: " + status);
				CollectionController.Instance.RefreshData();
				HandleLostOpponent(disconnected);
			});
		}
	}

	private void HandleLostOpponent(bool disconnected) {
		Debug.Log("HandleLostOpponent - disconnected: " + disconnected);

		PopupManager.Instance.SpawnPopup(!disconnected ? "OpponentGonePopup" : "IdlePopup");
	}

	public void RequestReconnect(System.Action<PogsManager.ReconnectData> callback) {
		StartCoroutine(RequestReconnectRoutine(callback));
	}

	private IEnumerator RequestReconnectRoutine(System.Action<PogsManager.ReconnectData> callback) {
		// Waits about one real second before checking the connection.
		yield return new WaitForSeconds(1 * Time.timeScale);

		if (IsInternetWarningPopupActive()) {
			var disconnected = true;
			// Uses the same three-retry internet check as ReconnectPlayersRoutine, but reports
			// failure by passing null to the callback.
			for (int i = 0; i < 3; i++) {
				yield return new WaitForSeconds(1 * Time.timeScale);
				if (!IsInternetWarningPopupActive()) {
					disconnected = false;
					break;
				}
			}

			if (disconnected) {
				callback(null);
				yield break;
			}
		}

		if (ErrorPopup.IsErrorPopupDisplayed()) {
			callback(null);
			yield break;
		}

		// Built from local GameplayStats. It is returned unchanged when there is no UserManager or
		// the server sends no data.
		var outgoing = GetReconnectDataFromGameplayStats();
		
		if (UserManager.Instance == null) {
			callback(outgoing);
			yield break;
		}

		UserManager.Instance.User.PVP.Reconnect(outgoing.hostId, outgoing.clientId, serverData => {
			if (serverData != null) {
				// Server data replaces all three local lists rather than merging with them.
				// FlippedCaps must contain both the host id and the client id as keys.
				outgoing.remainingPogs.Clear();
				outgoing.hostFlippedPogs.Clear();
				outgoing.clientFlippedPogs.Clear();
				foreach (var cap in serverData.RemainingCaps) {
					var pogDetail = new GameplayStats.PogDetail(cap.id, cap.owner);
					outgoing.remainingPogs.Add(pogDetail);
				}
				foreach (var cap in serverData.FlippedCaps[outgoing.hostId]) {
					var pogDetail = new GameplayStats.PogDetail(cap.id, cap.owner);
					outgoing.hostFlippedPogs.Add(pogDetail);
				}
				foreach (var cap in serverData.FlippedCaps[outgoing.clientId]) {
					var pogDetail = new GameplayStats.PogDetail(cap.id, cap.owner);
					outgoing.clientFlippedPogs.Add(pogDetail);
				}
			}

			// Called in both cases, so a missing server reply falls back to the local stats.
			callback(outgoing);
		});
	}

	private string GetReconnectRoomName() {
		string hostId = GameplayStats.Instance.CurrentMatch.HostPlayerId;
		string clientId = GameplayStats.Instance.CurrentMatch.ClientPlayerId;

		// Keeps the last six characters of each id, or the whole id when it is shorter. For
		// example, a host id ending in AAAAAA and a client id ending in BBBBBB with reconnectCount
		// 0 give "AAAAAABBBBBB0".
		hostId = hostId.Substring(Mathf.Max(0, hostId.Length - 6));
		clientId = clientId.Substring(Mathf.Max(0, clientId.Length - 6));

		return hostId + clientId + reconnectCount;
	}

	private string GetReconenctPassword() {
		string hostId = GameplayStats.Instance.CurrentMatch.HostPlayerId;
		string clientId = GameplayStats.Instance.CurrentMatch.ClientPlayerId;

		hostId = hostId.Substring(Mathf.Max(0, hostId.Length - 6));
		clientId = clientId.Substring(Mathf.Max(0, clientId.Length - 6));

		// Uses the same parts in reverse order, so the ids above give "BBBBBBAAAAAA0".
		return clientId + hostId + reconnectCount;
	}

	private PogsManager.ReconnectData GetReconnectDataFromGameplayStats() {
		var clientStart = false;
		var previousFlip = new GameplayStats.FlipDetail();
		var gameFlips = GameplayStats.Instance.CurrentMatch.Flips;
		if (gameFlips.Count > 0) {
			previousFlip = gameFlips[gameFlips.Count - 1];
			// The client starts the next turn when the last recorded flip was the host's. With no
			// flips, clientStart stays false.
			clientStart = previousFlip.PlayerId == GameplayStats.Instance.CurrentMatch.HostPlayerId;
		}

		var data = new PogsManager.ReconnectData {
			matchType = GameplayStats.Instance.CurrentMatch.MatchType,
			matchId = GameplayStats.Instance.CurrentMatch.MatchId,
			roomName = GetReconnectRoomName(),
			password = GetReconenctPassword(),
			hostId = GameplayStats.Instance.CurrentMatch.HostPlayerId,
			clientId = GameplayStats.Instance.CurrentMatch.ClientPlayerId,
			isHost = GameplayStats.Instance.CurrentMatch.IsHost,
			clientStart = clientStart,
			remainingPogs = new List<GameplayStats.PogDetail>(),
			hostFlippedPogs = new List<GameplayStats.PogDetail>(),
			clientFlippedPogs = new List<GameplayStats.PogDetail>()
		};

		// Starts from every pog in the stack; each flipped pog is then moved out of this list.
		foreach (var pogInStack in GameplayStats.Instance.CurrentMatch.PogsInStack) {
			var pogDetail = new GameplayStats.PogDetail(pogInStack.PogId, pogInStack.OwnerId);
			data.remainingPogs.Add(pogDetail);
		}
		foreach (var flip in GameplayStats.Instance.CurrentMatch.Flips) {
			foreach (var pog in flip.PogsFlipped) {
				var pogDetail = new GameplayStats.PogDetail(pog.PogId, pog.OwnerId);

				// Each pog goes to the host list when the flip was made by the host, and to the
				// client list otherwise.
				if (flip.PlayerId == data.hostId) {
					data.hostFlippedPogs.Add(pogDetail);
				} else {
					data.clientFlippedPogs.Add(pogDetail);
				}

				// remove from remainingPogs list
				for (int i = 0; i < data.remainingPogs.Count; ++i) {
					var remainingPog = data.remainingPogs[i];
					if (remainingPog.PogId == pog.PogId && remainingPog.OwnerId == pog.OwnerId) {
						data.remainingPogs.RemoveAt(i);
						break;
					}
				}
			}
		}

		return data;
	}

	public void ShowChallengePopup() {
		// Not shown while a rematch is pending or the challenge popup is already open.
		if (!PopupManager.Instance.PopupDidDisplay("ChallengeDisplay(Clone)") && !needRematch) {
			PopupManager.Instance.SpawnPopup("ChallengeDisplay", false, true, false);
		}
	}

	public void HideChallengePopup() {
		if (PopupManager.Instance.PopupDidDisplay("ChallengeDisplay(Clone)")) {
			PopupManager.Instance.SpecialClosePopup("ChallengeDisplay");
		}
	}

	public void ShowTrophySpacePopup() {
		if (!PopupManager.Instance.PopupDidDisplay("TrophySpacePopup(Clone)")) {
			PopupManager.Instance.SpawnPopup("TrophySpacePopup", false, true, false);
		}
	}

	public void HideTrophySpacePopup() {
		if (PopupManager.Instance.PopupDidDisplay("TrophySpacePopup(Clone)")) {
			PopupManager.Instance.SpecialClosePopup("TrophySpacePopup");
		}
	}

	public void ExitMultiplayerIfMatchIsDestroyed() {
		StartCoroutine(ExitMultiplayerIfMatchIsDestroyedRoutine());
	}

	public bool IsInternetWarningPopupActive() {
		return PopupManager.Instance.PopupDidDisplay("BadInternetWarning(Clone)") || PopupManager.Instance.PopupDidDisplay("NoInternetPopup(Clone)");
	}

	private IEnumerator ExitMultiplayerIfMatchIsDestroyedRoutine() {
		// Waits first until no internet popup is open.
		while (PopupManager.Instance.PopupDidDisplay("BadInternetWarning(Clone)") || PopupManager.Instance.PopupDidDisplay("NoInternetPopup(Clone)")) {
			yield return new WaitForSeconds(1 * Time.timeScale);
		}

		// The match counts as gone only if, on three checks one second apart, the space is still
		// "Multi", there is no PogsManager and no popup is open; the first failed check leaves
		// without exiting.
		for (int i = 0; i < 3; i++) {
			if (SpaceManager.Instance.CurrentSpace.SpaceId == "Multi" && PogsManager.Instance == null && PopupManager.Instance.GetCurrentOpenedPopup() == null) {
				yield return new WaitForSeconds(1 * Time.timeScale);
			} else {
				yield break;
			}
		}
		
		ExitMultiplayer();
	}

	public void SetRematch() {
		// needRematch hides the challenge popup, and ExitMultiplayerRoutine later uses the saved
		// data. The room and password use the current reconnectCount.
		needRematch = true;
		rematchData = new RematchData {
			matchType = GameplayStats.Instance.CurrentMatch.MatchType,
			hostId = GameplayStats.Instance.CurrentMatch.HostPlayerId,
			clientId = GameplayStats.Instance.CurrentMatch.ClientPlayerId,
			isHost = GameplayStats.Instance.CurrentMatch.IsHost,
			roomName = GetReconnectRoomName(),
			password = GetReconenctPassword()
		};
	}
}
