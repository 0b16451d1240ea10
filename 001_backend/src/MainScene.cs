/*
 * Coordinates the main game scene. In Start it hooks into popup, coin, coupon, user and network
 * events, then waits in a coroutine for the pogs, coins and EXP-table singletons before its first
 * user-data refresh. Gameplay signals from PogsManager and ClearStackManager are passed on to UI
 * listeners through this class's own C# events. previousCoinCount and previousCouponCount carry
 * the last totals shown between updates, so each amount event gets a from value and a to value.
 * The nested SlamsRefillHandler tracks a single in-app slam refill and flags it through
 * IsOutOfSlamPurchase.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

public class MainScene : MonoBehaviour {

	//REGION: The Events
	public event Action UpdateUserExp;
	public event Action UpdateUserData;
	public event Action StartSlamCounterTimer;
	/// <summary>
	/// The first argument is the previous total and the second is the new total, so listeners can
	/// animate from one to the other.
	/// </summary>
	public event Action<int, int> UpdateCoinAmount;
	public event Action<int, int> UpdateCouponAmount;
	public event Action UpdateCoinDisplay;
	public event Action UpdateCouponDisplay;
	public event Action LevelUp; // Goes to MainSceneUIManager to update the level's UI
	public event Action SwicthPlayer; // Goes to BattleSpaceUIManger to set an indicator to show which player's turn

	/// <summary>
	/// Reads requiredExp, which stays at int.MaxValue until setRequireExp finds the user's next
	/// level inside the EXP table.
	/// </summary>
	public float RequiredExp			  { get { return requiredExp;			} }
	public int MaximumAvailableSlam {
		get { return maximumAvailableSlam; }
	}

	public string OpponentId		{ get; private set; }
	public string HostId			{ get; private set; }
	public string ClientId		  { get; private set; }

	/// <summary>
	/// Set by receivedOpponentId once the three ids are filled, and cleared at the end of every
	/// match-over handling.
	/// </summary>
	public bool MultiplayerIdIsReady { get; private set; }
	//ENDREGION: The Events

	//REGION: General Varible
	public bool DebugMainScene		   { get; private set; }
	//ENDREGION: General Variable

	//REGION: For Debugging

	[SerializeField]
	Canvas popupCanvas;
	[SerializeField]
	GameObject uiManager;
	[SerializeField]
	RectTransform[] debugPopupPrefab;
	//ENDREGION: For Debugging

	//REGION: Application Variables
	public static MainScene Instance;

	[SerializeField]
	private int maximumAvailableSlam = 50;
	public int AdditionalSlam = 1;
	private int previousCoinCount;
	private int previousCouponCount;
	private int requiredExp = int.MaxValue;

	/// <summary>
	/// Taken from the current time scale in Awake, written by handlePause and restored by
	/// handleUnpause, so pause and unpause are expected to come in pairs.
	/// </summary>
	private float defaultTimeScale;

	/// <summary>
	/// Created once per scene object. It reaches back to the scene through the static Instance.
	/// </summary>
	public readonly SlamsRefillHandler SlamRefill = new SlamsRefillHandler();
	//ENDREGION: Application Variables



	//REGION: Helper Stuffs
	public bool AllowDeductSlam { get; set; }
	public bool IsLevelingUp { get; private set; }
	public bool IsOutOfSlamPurchase { get; set; }
	//ENDREGION Helper Stuffs

	//REGION: Unity Methods.
	void Awake() {
		// The last MainScene to run Awake becomes the shared instance that SlamsRefillHandler and
		// other classes use.
		Instance = this;

		// Captured before any popup can pause the game, so an unpause without a preceding pause
		// still restores a real scale.
		defaultTimeScale = Time.timeScale;

		MultiplayerIdIsReady	= false;

		AllowDeductSlam = true;
	}

	// Use this for initialization
	void Start() {
		// When global data is not loaded yet, the serialized default stays in place.
		if(backend.GlobalDataManager.Data != null) {
			maximumAvailableSlam = backend.GlobalDataManager.Data.Config.max_slam_refillable;
		}

		// With no existing PopupManager, the scene builds a debug one. DebugMainScene then also
		// changes what a finished match does in handleMatchOverRoutine.
		if(PopupManager.Instance != null) {
			PopupManager.Instance.setupPopupCanvas(popupCanvas);
			DebugMainScene = false;
		} else {
			setupPopupMangerforDebuging();
			DebugMainScene = true;
		}

		// These subscriptions come after the branch above, which guarantees a PopupManager exists.
		PopupManager.Instance.PopupIsSpawned += handlePause;
		PopupManager.Instance.PopupIsClosed += handleUnpause;

		CoinsManager.Instance.CoinReachedDestination += handleUpdateCoinDisplay;
		CouponsManager.Instance.CouponReachedDestination += handleUpdateCouponDisplay;

		UserDataHelper.Instance.SetupUserData();

		backend.User user;
		// Without a UserManager, the level-up hook, the coin and coupon baselines and the network
		// callback are all skipped, and both baselines stay at 0.
		if(backend.UserManager.Instance) {
		   user = backend.UserManager.Instance.User;
		   user.LevelUp += processLevelUp;

		   previousCoinCount   = user.Coins;
		   previousCouponCount = user.Bills;

		   backend.BackendService.Instance.RegisterNetworkStatus(handleNetworkReliabilityChanged);
		}

		StartCoroutine(updateUserDataRoutine());

		// The same elapsed time is recorded under either the init metric or the welcome metric,
		// depending on why the analytics timer was started.
		var timeTaken = backend.AnalyticsHelper.Instance.EndTimer();
		if(ATManager.Instance != null) {
			if(backend.AnalyticsHelper.Instance.Reason == backend.AnalyticsHelper.TimerReason.Init) {
				ATManager.Instance.RecordInitSoloLoadingTime(timeTaken);
			} else {
				ATManager.Instance.RecordWelcomeSoloLoadingTime(timeTaken);
			}
		}
	}

	/// <summary>
	/// A shown NoInternetPopup overrides everything here. Otherwise the warning is spawned on an
	/// unreliable signal and closed on a reliable one. Repeats of the current state change nothing,
	/// because the "(Clone)" instance name is checked first.
	/// </summary>
	void handleNetworkReliabilityChanged(bool isReliable) {
		if(PopupManager.Instance.PopupDidDisplay("NoInternetPopup(Clone)"))
			return;

		if(!isReliable && !PopupManager.Instance.PopupDidDisplay("BadInternetWarning(Clone)")) {
			PopupManager.Instance.SpawnPopup("BadInternetWarning");
		} else if(isReliable && PopupManager.Instance.PopupDidDisplay("BadInternetWarning(Clone)")) {
			PopupManager.Instance.SpecialClosePopup("BadInternetWarning");
		}
	}

	// Update is called once per frame
	void Update() {
	}
	//ENDREGION: Unity Methods


	//REGION: Reference Stuffs
	IEnumerator updateUserDataRoutine() {
		// WaitForSeconds runs on scaled time, so while a popup holds Time.timeScale at 0 this
		// polling does not advance.
		while(PogsManager.Instance == null
			|| CoinsManager.Instance == null
			|| UserDataHelper.Instance == null
			|| !UserDataHelper.Instance.EXPTableIsReady) {
			yield return new WaitForSeconds(0.5f);
		}

		updateUserData();
	}
	//REGION: End of Reference Stuffs

	//REGION: Event Handlers

	void handlePause(string popupName, bool shouldPause) {
		// The scale to restore is taken from PogsManager, not from Awake, so unpausing returns to
		// gameplay's own scale.
		if(shouldPause && PogsManager.Instance != null) {
			defaultTimeScale = PogsManager.Instance.DefaultTimeScale;
			Time.timeScale = 0f;
		}
	}

	void handleUnpause(string popupName, bool shouldUnpause) {
		if(shouldUnpause) {
			Time.timeScale = defaultTimeScale;
		}

		// Player ids are cleared only after the result popup that shows them has closed.
		// PopupIsClosed gives the trimmed popup name.
		if(popupName == "ResultPopup") {
			resetPlayersInfo();
			UserDataHelper.Instance.ResetStoredPlayerAvatar();
		}
	}

	/// <summary>
	/// Steps run in order: refresh user data, notify listeners, recompute the EXP target, publish
	/// the coin change, then redraw the coins. Nothing runs until the EXP table is ready.
	/// </summary>
	void updateUserData() {
		if(UserDataHelper.Instance != null && UserDataHelper.Instance.EXPTableIsReady) {
			UserDataHelper.Instance.SetupUserData();

			if(UpdateUserData != null) {
				UpdateUserData();
			}

			setRequireExp();
			updateUserCoin();

			handleUpdateCoinDisplay();
		}
	}

	void setRequireExp() {
		if(backend.UserManager.Instance == null || backend.UserManager.Instance.User == null) {
			return;
		}

		// Looks up the level after the current one, so a level 3 user gets the EXP for level 4.
		// When that level is beyond the table's range, requiredExp keeps its earlier value.
		int userCurrentLevel = backend.UserManager.Instance.User.Level + 1;
		if(userCurrentLevel <= UserDataHelper.Instance.GetLevelRange()) {
			requiredExp = UserDataHelper.Instance.GetEXPForLevel(userCurrentLevel);
		}
	}

	void displayUI() {
		uiManager.gameObject.SetActive(true);
	}

	void handleUpdateCoinDisplay() {
		if(UpdateCoinDisplay != null) {
			UpdateCoinDisplay();
		}
	}

	void handleUpdateCouponDisplay() {
		if(UpdateCouponDisplay != null) {
			UpdateCouponDisplay();
		}
	}

	/// <summary>
	/// Runs after every slam, so each slam republishes the coin total.
	/// </summary>
	void postUpadateSlamAmount() {
		updateUserCoin();
	}

	/// <summary>
	/// Adds XP straight to the backend user and then tells listeners to redraw the EXP bar.
	/// </summary>
	void gainEXP (int exp) {
		if(backend.UserManager.Instance != null && backend.UserManager.Instance.User != null) {
			backend.UserManager.Instance.User.XP += exp;
		    if (UpdateUserExp != null) {
		        UpdateUserExp();
		    }
		}
	}

	void processLevelUp(int newLevel) {
		if(backend.UserManager.Instance == null || backend.UserManager.Instance.User == null) {
			return;
		}

		StartCoroutine(processLevelUpRoutine(newLevel));
	}

	IEnumerator processLevelUpRoutine(int newLevel) {
		// While this flag is true, updateUserClearStackBonus subtracts the level-up reward from
		// the totals it publishes.
		IsLevelingUp = true;

		// Checked once per frame, so the level-up popup only appears after the clear-stack result
		// and its animation have finished.
		while(PogsManager.Instance.IsWaitingForClearStackResult
			  ||  ClearStackManager.Instance.IsClearStackAnimating) {
				yield return null;
		}

		StartCoroutine(playLevelUpSoundRoutine());
		PopupManager.Instance.SpawnPopup("LevelUpPopup");

		if(TutorialManager.Instance != null && TutorialManager.GetCheckPoint() != null) {
			TutorialManager.Instance.TriggerEvent("OnLevelup");
		}

		IsLevelingUp = false;
	}

	/// <summary>
	/// Mutes the music, plays the jingle, and waits three unscaled seconds so the wait still passes
	/// while a popup has paused time. The music then fades back in by unscaledDeltaTime per frame,
	/// about one second in all, with Min capping the volume at 1.
	/// </summary>
	IEnumerator playLevelUpSoundRoutine() {
		if(SoundManager.Instance != null && BGMController.Instance != null) {
			SoundManager.Instance.SetBGMVolumeMultiplier(0f);
			SoundManager.Instance.Play("LevelUp");

			yield return CoroutineUtil.WaitForUnscaledSeconds(3f);

			float volume = 0f;
			while(volume < 1f) {
				volume = Mathf.Min(volume + Time.unscaledDeltaTime, 1f);
				SoundManager.Instance.SetBGMVolumeMultiplier(volume);
				yield return null;
			}
		}
	}

	void handleOnStackClear() {
		// The clear-stack animation is shown only once the tutorial is complete.
		if(TutorialManager.Instance.IsTutorialComplete) {
			ClearStackManager.Instance.ShowClearStackAnim();
		}
	}

	void switchTurn() {
		// Bound to both OnPostSlammed and OnStartTurn. It fires SwicthPlayer only while the
		// current space is "Multi".
		if(!IsMultiplayerGame()) {
			return;
		}

		if(SwicthPlayer != null) {
			SwicthPlayer();
		}
	}

	void receivedOpponentId() {
		// The id in Players slot 0 is stored as HostId and the id in slot 1 as ClientId.
		OpponentId = PogsManager.Instance.OpponentId;
		HostId = PogsManager.Instance.Players[0].Id;
		ClientId = PogsManager.Instance.Players[1].Id;
		MultiplayerIdIsReady = true;
	}

	/// <summary>
	/// Returns early until MainSceneUIManager is inited, so early calls publish nothing.
	/// </summary>
	void updateUserCoin() {
		if(backend.UserManager.Instance == null || backend.UserManager.Instance.User == null ||
			!MainSceneUIManager.Instance.Inited) {
			return;
		}

		// The baseline is reset to the stored coins before the pending amount is added. For
		// example, 100 stored coins and a Calculate result of 15 send (100, 115), and 115 becomes
		// the new baseline.
		previousCoinCount  = backend.UserManager.Instance.User.Coins;
		int updatedCoin	= previousCoinCount + PogsManager.Instance.CoinsController.Calculate();



		if(UpdateCoinAmount != null) {
			UpdateCoinAmount(previousCoinCount, updatedCoin);
		}

		previousCoinCount = updatedCoin;
	}
	
	/// <summary>
	/// Runs when the clear-stack animation starts. It publishes coin and coupon totals measured
	/// from the last values shown.
	/// </summary>
	void updateUserClearStackBonus() {
		if(backend.UserManager.Instance == null || backend.UserManager.Instance.User == null ||
			!MainSceneUIManager.Instance.Inited || ClearStackManager.Instance == null) {
			return;
		}

		backend.User user = backend.UserManager.Instance.User;

		backend.ClearStackBonus clearStackBonus = ClearStackManager.Instance.CurrentClearStackBonus;

		int currentGainedCoin	= 0;
		int currentGainedCoupon	= 0;
		if(IsLevelingUp) {
			if(backend.GlobalDataManager.Data != null &&
			   backend.GlobalDataManager.Data.SinglePlayers != null) {
				// The new level's row, the reward LevelUpPopup shows and pays: at level 5 this reads
				// entry 4.
				int newLevelArrayIndex = backend.UserManager.Instance.User.Level - 1;

				if(newLevelArrayIndex >= 0) {
					var levelStat = backend.GlobalDataManager.Data.SinglePlayers[newLevelArrayIndex];

					currentGainedCoin	= levelStat.lv_up_coin;
					currentGainedCoupon = levelStat.lv_up_coupon;
				}
			}
		}

		// During a level-up the reward is held back from the display. For example, 500 coins with
		// lv_up_coin 50 publishes 450.
		int updatedCoin   = !IsLevelingUp
							? user.Coins
							: user.Coins   - currentGainedCoin;
		int updatedCoupon = !IsLevelingUp
							? user.Bills
							: user.Bills   - currentGainedCoupon;

		UpdateCoinAmount(previousCoinCount, updatedCoin);
		UpdateCouponAmount(previousCouponCount, updatedCoupon);

		previousCoinCount   = updatedCoin;
		previousCouponCount = updatedCoupon;
	}

	//ENDREGION: Event Handlers

	void setupPopupMangerforDebuging() {
		// Builds a standalone PopupManager that uses the serialized debug prefabs, so the scene
		// can run without the usual startup flow.
		GameObject debugPopupManger = new GameObject();
		debugPopupManger.name = "DebugPopupManager";
		debugPopupManger.AddComponent<PopupManager>();
		debugPopupManger.GetComponent<PopupManager>().setupPopupCanvas(popupCanvas);
		debugPopupManger.GetComponent<PopupManager>().popupPrefabs = debugPopupPrefab;
		debugPopupManger.GetComponent<PopupManager>().listAllPopupInPopupManager();
	}

	/// <summary>
	/// Recomputes the EXP target first, so LevelUp and UpdateUserExp listeners read the new
	/// RequiredExp.
	/// </summary>
	public void LevelUpUser() {
		setRequireExp();

		if(LevelUp != null) {
			LevelUp();
		}

		if(UpdateUserExp != null) {
			UpdateUserExp();
		}
	}

	public void AttachPOGsManagerEvents() {
		// Removing the handlers first keeps repeated attach calls from registering each handler
		// twice.
		RemovePOGsManagerEvents();

		PogsManager.Instance.OnClientStart.AddListener(displayUI);
		PogsManager.Instance.OnServerStart.AddListener(displayUI);
		// OnPostSlammed gets two listeners, the coin update and switchTurn, and both run on each
		// slam.
		PogsManager.Instance.OnPostSlammed.AddListener(postUpadateSlamAmount);

		PogsManager.Instance.OnStackClear.AddListener(handleOnStackClear);
		PogsManager.Instance.OnPostSlammed.AddListener(switchTurn);

		PogsManager.Instance.OnEarnEXP.AddListener(gainEXP);
		PogsManager.Instance.OnReceiveOpponentId.AddListener(receivedOpponentId);

		PogsManager.Instance.OnStartTurn.AddListener(switchTurn);
		PogsManager.Instance.OnMatchOver.AddListener(handleMatchOver);
		PogsManager.Instance.OnOutOfSlams.AddListener(handleSlamWithZeroSlamCount);

		// Ties the coin and coupon animation to the start of the clear-stack animation.
		ClearStackManager.Instance.OnClearStackAnimStart.AddListener(updateUserClearStackBonus);
	}

	public void RemovePOGsManagerEvents() {
		PogsManager.Instance.OnClientStart.RemoveListener(displayUI);
		PogsManager.Instance.OnServerStart.RemoveListener(displayUI);
		PogsManager.Instance.OnPostSlammed.RemoveListener(postUpadateSlamAmount);

		PogsManager.Instance.OnStackClear.RemoveListener(handleOnStackClear);
		PogsManager.Instance.OnPostSlammed.RemoveListener(switchTurn);
		PogsManager.Instance.OnEarnEXP.RemoveListener(gainEXP);

		PogsManager.Instance.OnReceiveOpponentId.RemoveListener(receivedOpponentId);
		PogsManager.Instance.OnStartTurn.RemoveListener(switchTurn);
		PogsManager.Instance.OnMatchOver.RemoveListener(handleMatchOver);
		PogsManager.Instance.OnOutOfSlams.RemoveListener(handleSlamWithZeroSlamCount);

		ClearStackManager.Instance.OnClearStackAnimStart.RemoveListener(updateUserClearStackBonus);
	}

	/// <summary>
	/// Fired when a slam is tried with no slams left.
	/// </summary>
	void handleSlamWithZeroSlamCount() {
		Debug.Log("<color=red>Spawn OutOfSlamsPopup from handleSlamWithZeroSlamCount()</color>");
		PopupManager.Instance.SpawnPopup("OutOfSlamsPopup");
	}

	void handleMatchOver(PogsManager.EndMatchReason reason, bool playedWithAI) {
		// for displaying the result popup after
		// overlapping popup is closed
		StartCoroutine(handleMatchOverRoutine(reason, playedWithAI));
	}

	/// <summary>
	/// Holds the match result back while either network popup is still on screen, then checks
	/// again.
	/// </summary>
	IEnumerator handleMatchOverRoutine(PogsManager.EndMatchReason reason, bool playedWithAI) {
		while(PopupManager.Instance.PopupDidDisplay("BadInternetWarning(Clone)")
		      || PopupManager.Instance.PopupDidDisplay("NoInternetPopup(Clone)")) {
			yield return new WaitForSeconds(Time.timeScale);
		}

		// Any reason not listed here shows nothing, but MultiplayerIdIsReady is still cleared
		// after the switch.
		switch(reason) {
			case PogsManager.EndMatchReason.StackEmpty:
				if(!DebugMainScene) {
					PopupManager.Instance.SpawnPopup("ResultPopup");

					// A match against the AI also ends the tutorial's AI match while the tutorial
					// is incomplete.
					if(PogsManager.Instance.IsPlayingWithAI && !TutorialManager.Instance.IsTutorialComplete) {
						TutorialManager.Instance.EndAIMatch();
					}
				} else {
					// In a debug scene there is no result popup, so the player leaves multiplayer
					// directly.
					SpaceController.Instance.ExitMultiplayer();
				}
				break;
			case PogsManager.EndMatchReason.OpponentLeft:
			case PogsManager.EndMatchReason.Disconnected:
				SpaceController.Instance.TryReconnectPlayers();
				break;
			case PogsManager.EndMatchReason.OpponentIdleTimeout:
				PopupManager.Instance.SpawnPopup("OpponentGonePopup");
				break;
			case PogsManager.EndMatchReason.IdleTimeout:
				PopupManager.Instance.SpawnPopup("IdlePopup");
				break;
			case PogsManager.EndMatchReason.FailedToStart:
				PopupManager.Instance.SpawnPopup("FailedToStartPvpPopup");
				break;
		}

		MultiplayerIdIsReady = false;
	}

	/// <summary>
	/// Does nothing inside the "Multi" space. From any other space it moves to "Streets".
	/// </summary>
	public void NavigateToBattleSpace() {
		if(SpaceManager.Instance.CurrentSpace.SpaceId == "Multi") {
			return;
		}

		SpaceManager.Instance.ChangeSpace("Streets");
	}

	public bool IsMultiplayerGame() {
		return SpaceManager.Instance.CurrentSpace.SpaceId == "Multi";
	}

	public bool IsSoloGame() {
		return SpaceManager.Instance.CurrentSpace.SpaceId == "Solo";
	}

	/// <summary>
	/// Called from handleUnpause once the result popup closes.
	/// </summary>
	void resetPlayersInfo() {
		OpponentId = string.Empty;
		HostId = string.Empty;
		ClientId = string.Empty;
	}

	/// <summary>
	/// Each unsubscription checks that its singleton still exists, because singletons can be
	/// destroyed before this scene.
	/// </summary>
	void OnDestroy() {
		if(PogsManager.Instance != null) {
			RemovePOGsManagerEvents();
		}

		if(CoinsManager.Instance != null) {
			CoinsManager.Instance.CoinReachedDestination -= handleUpdateCoinDisplay;
		}

		if(CouponsManager.Instance != null) {
			CouponsManager.Instance.CouponReachedDestination -= handleUpdateCouponDisplay;
		}

		if(PopupManager.Instance != null) {
			PopupManager.Instance.PopupIsSpawned -= handlePause;
			PopupManager.Instance.PopupIsClosed -= handleUnpause;
		}

		if(backend.UserManager.Instance) {
			backend.UserManager.Instance.User.LevelUp -= processLevelUp;
		}
	}

	/// <summary>
	/// A purchase subscribes to store completion and to IAP failure. EndRefill detaches both and
	/// clears the flag, whichever of the two fires.
	/// </summary>
	public class SlamsRefillHandler {
		string purchasedProductId;
		int slamsBeforeRefill;

		public void PurchaseRefill(string productId) {
			Instance.IsOutOfSlamPurchase = true;

			purchasedProductId = productId;
			// The slam count before the refill lets the confirmation popup show both the old and
			// the new amounts.
			slamsBeforeRefill = backend.UserManager.Instance.User.Slams;

			// Handlers are attached before BuyProductID, so a result raised during that call is
			// still caught.
			StoreManager.Instance.CompletePurchasing += ShowRefillAnimation;
			IAPManager.Instance.PurchaseFailed += EndRefill;

			IAPManager.Instance.BuyProductID(productId);
		}

		void ShowRefillAnimation(string productType, string productId) {
			// Ignores completions for any product other than the one this refill bought.
			if(productId != purchasedProductId) {
				return;
			}

			RectTransform popup = PopupManager.Instance.SpawnPopup("PurchaseConfirmationForOutOfSlamPopup",
				false, true, false);

			PurchaseConfirmationForOutOfSlamPopup outOfSlamPopup = popup.GetComponent<PurchaseConfirmationForOutOfSlamPopup>();

			outOfSlamPopup.SetSlamAmount(slamsBeforeRefill, backend.UserManager.Instance.User.Slams);

			// After a success, cleanup goes through the same EndRefill path as a failure, with
			// error code 0.
			EndRefill(productId, 0);
		}

		// Ends the refill, paid or failed: until then IsOutOfSlamPurchase stays true.
		void EndRefill(string productId, int errorCode) {
			purchasedProductId = null;

			StoreManager.Instance.CompletePurchasing -= ShowRefillAnimation;
			IAPManager.Instance.PurchaseFailed -= EndRefill;

			Instance.IsOutOfSlamPurchase = false;
		}
	}
}
