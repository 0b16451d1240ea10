/*
 * Builds the end-of-match screen and runs the rematch handshake. Start launches InitRoutine, which
 * waits for the match to end and refreshes the collection to choose one of three rematch offers.
 * For PvP it also loads the match state, from cached reconnection data or from a remote call. From
 * that state, or from GameplayStats, it fills the host and client cap lists, the scores, the
 * winner animation, mission progress, the cap grids and the rate-us flags. Later steps read scores
 * that earlier steps stored. Update then polls the rematch flags every frame, and ClosePopup
 * leaves the multiplayer flow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using backend;

public class ResultPopup : BasePopup {

    [SerializeField] private Text playerName;
    [SerializeField] private LocalizationParamsManager playerWonCapsText;

    [SerializeField] private Text playerLevelText;
    [SerializeField] private LocalizationParamsManager playerScoreText;

    [SerializeField] private Text opponentName;
    [SerializeField] private LocalizationParamsManager opponentWonCapsText;

    [SerializeField] private Text opponentLevelText;
    [SerializeField] private LocalizationParamsManager opponentScoreText;

    [SerializeField] private RectTransform playerProfileObject;
    [SerializeField] private RectTransform opponentProfileObject;

    [SerializeField] private ResultPopupListController playerCapController;
    [SerializeField] private ResultPopupListController opponentCapController;

    [SerializeField] private float userProfileScale = .9f;
    [SerializeField] private Animator resultAnimator;
    [SerializeField] private Button AcceptButton;
    [SerializeField] private Button LeaveButton;
    [SerializeField] private Text AcceptButtonText;
    [SerializeField] private LocalizationParamsManager RematchText;
    [SerializeField] private Text CostText;
    [SerializeField] private GameObject EmergencyInfo;
    [SerializeField] private string WinSound = "Win";
    [SerializeField] private string LoseSound = "Lose";
    [SerializeField] private string DrawSound = "Draw";

    // Localization string
    [SerializeField] private string AskForRematchString;
    [SerializeField] private string OpponentLeftString;
    [SerializeField] private string WaitingForOpponentString;
    [SerializeField] private string BuyCapsAndRematchString;
    [SerializeField] private string NotEnoughCapsForRematchString;
    [SerializeField] private string TutorialMatchFinishedString;
    [SerializeField] private string OpponentWaitToRematch;

    /// <summary>
    /// Cap ids credited to each side: its own flipped caps, plus every remaining cap when that side
    /// alone won. Their counts become the won-caps text.
    /// </summary>
    private List<string> flippedByHost = new List<string>();
    private List<string> flippedByClient = new List<string>();

    /// <summary>
    /// Built index for index from the id lists above. Each entry holds the cap's cached texture and
    /// its rarity color for the cap grids.
    /// </summary>
    private List<TextureRimColor> flippedByHostTexRim = new List<TextureRimColor>();
    private List<TextureRimColor> flippedByClientTexRim = new List<TextureRimColor>();


    private string hostId = string.Empty;
    private string clientId = string.Empty;

    /// <summary>
    /// Both start at 0. setScoreText fills them during getFlippedCaps, and getMatchResult compares
    /// them when the match ended with StackEmpty.
    /// </summary>
    private int hostScore;
    private int clientScore;

    /// <summary>
    /// Set only on the PvP path of InitRoutine. While it stays null, getFlippedCaps reads
    /// GameplayStats instead.
    /// </summary>
    private PVPReconnectData currentGameState = null;

    /// <summary>
    /// Set from the RefreshCollection callback. buyRematchPack makes StartRematch open a paid
    /// rematch pack, and notEnoughCapsToRematch suppresses the opponent-waiting message.
    /// </summary>
    private bool buyRematchPack = false;
    private bool notEnoughCapsToRematch = false;
    /// <summary>
    /// Guards StartRematch, so the per-frame check in UpdateRematch starts the rematch only once.
    /// </summary>
    private bool rematchStarted = false;

    public override void Start () {
        base.Start ();
        debugAsserts ();
        // Clears the rematch message until the collection refresh in InitRoutine picks the real
        // one.
        RematchText.SetParameterValue ("_D_P_", string.Empty, true);
        StartCoroutine (InitRoutine ());
    }

    IEnumerator InitRoutine () {
        hostId = MainScene.Instance.HostId;
        clientId = MainScene.Instance.ClientId;

        // Waits while a client flip notification is pending or the match has not ended, but gives
        // up after six waits: the counter is checked after each increment and the loop breaks when
        // it reaches 6. WaitForSeconds counts scaled time, so multiplying by Time.timeScale makes
        // each wait last about one real second.
        int retryCount = 0;
        while ((PogsManager.Instance != null && 
        PogsManager.Instance.ClientWaitingForNotifyFlip) || 
        !GameplayStats.Instance.CurrentMatch.IsMatchEnded
        ) {
            yield return new WaitForSeconds (1f * Time.timeScale);
            retryCount ++;
            if (retryCount > 5) {
               break;
            }
        }

        // The bool passed to the callback is ignored, and the routine carries on without waiting
        // for the callback. The offers are tried in order: enough caps gives a plain rematch;
        // otherwise enough Bills for the street's rematch_coupon gives buy-and-rematch with the
        // price shown; otherwise the accept button is disabled.
        UserManager.Instance.User.RefreshCollection((bool b) => {
            CollectionController.Instance.RefreshData();
            if (HasEnoughPogsForRematch()) {
                RematchText.SetParameterValue ("_D_P_", AskForRematchString, true);
            } else if(CanBuyCapsToRematch()) {
                buyRematchPack = true;
                ShowRematchPrice();
                RematchText.SetParameterValue ("_D_P_", BuyCapsAndRematchString, true);
            } else {
                DisableRematchButton();
                notEnoughCapsToRematch = true;
                RematchText.SetParameterValue ("_D_P_", NotEnoughCapsForRematchString, true);
            }
        });

        if(GameplayStats.Instance.CurrentMatch.GameType == PogsManager.GameType.PvP) {
            // The local id counts as host when it equals hostId and as client otherwise; the
            // opponent is the other of the two.
            string playerId = UserManager.Instance.User.PlayerID == hostId? hostId: clientId;
            string opponentId = playerId == hostId? clientId : hostId;

            currentGameState = UserManager.Instance.User.PVP.LastReconnectionData;
            // Without cached reconnection data, retrieve the current match state from remote
            if(currentGameState == null) {
                // Polls once a second until the remote callback stores the state and clears this
                // flag.
                bool waiting = true;

                UserManager.Instance.User.PVP.GetCurrentGameState (playerId, opponentId, (PVPReconnectData gameStateData) => {
                    currentGameState = gameStateData;
                    waiting = false;
                });

                while(waiting) {
                    yield return new WaitForSeconds (1f);
                }
            }
        }

        // The buttons get their handlers only here, after both waits above have finished.
        setupPopupButton();
        
        setupPlayerInfo();
        setupOpponentInfo();
        // Host first, then client. Each call stores that side's score, so the winner, mission and
        // won-caps steps below run only after both totals are stored.
        getFlippedCaps();
        createTexRimList(flippedByHost, flippedByHostTexRim);

        getFlippedCaps(false);
        createTexRimList(flippedByClient, flippedByClientTexRim);

        setWinnerIcon();
        setRematchButtons();
        updateMission();
        displayCaps();
        setWonCapsText();

        // Either a new cap of the top rarity or the total-win condition makes rate-us wait.
        setShouldRateUs();

        RateUsController.Instance.SetWaitToSpawnPopup(RateUsController.Instance.NewCapCondition
        || (TutorialManager.Instance.IsTutorialComplete && RateUsController.Instance.CheckTotalWinCondition ()));
    }

    /// <summary>
    /// Asks whether the user holds the caps needed for another match of this match type; the out
    /// value is discarded.
    /// </summary>
    private bool HasEnoughPogsForRematch() {
        return MultiplayerStackData.Instance.HasRequiredPogForMatch(UserManager.Instance.User, GameplayStats.Instance.CurrentMatch.MatchType, false, out _);
    }

    private bool CanBuyCapsToRematch() {
        // MatchType is parsed as a street id, so a non-numeric value throws FormatException. The
        // user can buy in when Bills is at least that street's rematch_coupon; for example, 5
        // Bills against a coupon of 5 qualifies.
        int couponRequired = GlobalDataManager.Data.GetStreetByStreetID(
            int.Parse(GameplayStats.Instance.CurrentMatch.MatchType)).rematch_coupon;
        return UserManager.Instance.User.Bills >= couponRequired;
    }
    void Update () {
        UpdateRematch ();
    }

    void UpdateRematch () {
        // Runs every frame. When PogsManager is gone or fewer than two network players remain,
        // accept is disabled and the opponent-left message replaces any other message, again on
        // every frame.
        if (PogsManager.Instance == null || NetworkPogPlayer.Players.Count < 2) {
            DisableRematchButton ();
            RematchText.SetParameterValue ("_D_P_", OpponentLeftString, true);
        } else {
            // This message appears only when the opponent has asked, this side has not answered
            // yet, and this side can take part in the rematch.
            if (PogsManager.Instance.RematchRequestReceived && !PogsManager.Instance.RematchRequestSent && !notEnoughCapsToRematch) {
                RematchText.SetParameterValue ("_D_P_", OpponentWaitToRematch, true);
            }

            if (PogsManager.Instance.RematchRequestSent && PogsManager.Instance.RematchRequestReceived && !rematchStarted) {
                // Runs once, as soon as both sides have asked, whichever side asked last.
                StartRematch ();
            }
        }
    }

    void StartRematch () {
        // The flag is set first, so later frames in UpdateRematch skip this method.
        rematchStarted = true;
        if (buyRematchPack) {
            // The pack is opened with an empty callback, and the rematch setup goes on without
            // waiting for it.
            UserManager.Instance.User.OpenRematchPack(GameplayStats.Instance.CurrentMatch.MatchType,(bool finished) => {});
        }
        Debug.Log ("start rematch");
        SpaceController.Instance.SetRematch();
        // ClosePopup also exits multiplayer and ends the PvP flow; this happens after SetRematch
        // has been called.
        ClosePopup ();
    }

    private void HandleRequestRematch () {
        // Acts only on the first press, and only while an opponent is still connected. When the
        // opponent has already asked, the waiting message is skipped; UpdateRematch starts the
        // rematch once RematchRequestSent is also true.
        if (PogsManager.Instance.RematchRequestSent == false && NetworkPogPlayer.Players.Count > 1) {

            DisableRematchButton ();

            if (!PogsManager.Instance.RematchRequestReceived) {
                RematchText.SetParameterValue ("_D_P_", WaitingForOpponentString, true);
            }
            
            PogsManager.Instance.WantRematch ();

            SendAccpetRematchAnalytic ();
        }
    }

    private void HandleLeaveRematch () {
        if (TutorialManager.Instance.IsTutorialComplete) {
            SendLeaveRematchAnalytic ();
        }
        ClosePopup ();
    }

    private void SendAccpetRematchAnalytic () {
        // Reports Accept with reason WantARematch. When the caps are short it reports BuyCaps with
        // reason BuyNRematch and the street's coupon cost.
        GameplayStats.MatchDetail matchInfo = GameplayStats.Instance.CurrentMatch;
        string button = "Accept";
        string reason = "WantARematch";
        int coupon = 0;
        if (!HasEnoughPogsForRematch()) {
            button = "BuyCaps";
            reason = "BuyNRematch";
            coupon = GlobalDataManager.Data.GetStreetByStreetID(
                int.Parse(matchInfo.MatchType)).rematch_coupon;
        }
        ATManager.Instance.RecordRematchRespond(matchInfo.MatchType, matchInfo.MatchId, button, reason, coupon);
    }

    private void SendLeaveRematchAnalytic () {
        GameplayStats.MatchDetail matchInfo = GameplayStats.Instance.CurrentMatch;
        string button = "Leave";
        string reason = "WantARematch";
        int coupon = 0;
        // Reasons are checked in order: a missing opponent gives OpponentLeave; short caps give
        // BuyNRematch or NotEnoughCoupon depending on Bills; an unanswered request of this side's
        // own gives WaitOpponent; otherwise WantARematch stays. For example, opponent present,
        // caps short, 3 Bills and a coupon of 5 gives NotEnoughCoupon. The coupon is reported as 0
        // in every case.
        if (PogsManager.Instance == null || NetworkPogPlayer.Players.Count < 2) {
            reason = "OpponentLeave";
        } else if (!HasEnoughPogsForRematch()) {
            reason = CanBuyCapsToRematch() ? "BuyNRematch" : "NotEnoughCoupon";
        } else if (PogsManager.Instance.RematchRequestSent) {
            reason = "WaitOpponent";
        }
        ATManager.Instance.RecordRematchRespond(matchInfo.MatchType, matchInfo.MatchId, button, reason, coupon);
    }

    private void DisableRematchButton () {
        // A button that is already disabled returns early, so the per-frame calls from
        // UpdateRematch stop at this check. The label is faded to half alpha as the disabled look.
        if (AcceptButton.interactable == false) {
            return;
        }
        AcceptButton.interactable = false;
        var alpha = AcceptButtonText.color;
        alpha.a = 0.5f;
        AcceptButtonText.color = alpha;
    }

    private void ShowRematchPrice () {
        // Shows the street's rematch coupon price and the EmergencyInfo object in place of the
        // accept label.
        CostText.text = GlobalDataManager.Data.GetStreetByStreetID(
            int.Parse(GameplayStats.Instance.CurrentMatch.MatchType)).rematch_coupon.ToString ();
        EmergencyInfo.SetActive (true);
        AcceptButtonText.gameObject.SetActive (false);
    }

    private void setShouldRateUs() {
        // Picks the local player's own credited list, by comparing its id with hostId, for the
        // new-cap rate-us check.
        if (UserManager.Instance.User.PlayerID == hostId) {
            checkToRateUs (flippedByHost);
        } else {
            checkToRateUs (flippedByClient);
        }
    }

    private void checkToRateUs(List<string> capIds) {
        RateUsController.Instance.SetNewCapCondition(capIds);
        RateUsController.Instance.SetWaitToSpawnPopup (RateUsController.Instance.NewCapCondition);
    }

    private void displayCaps() {
        // The player-side grid shows the host's caps and the opponent-side grid shows the
        // client's, whichever side the local player is. Names, levels, avatars and the
        // LeftWin/RightWin triggers follow the same layout, host left and client right.
        playerCapController.Init (flippedByHostTexRim);
        opponentCapController.Init (flippedByClientTexRim);
    }

    private void debugAsserts() {

    }

    private void setupPlayerInfo() {
        setupProfileName();
        setupProfileLevel();
        setupAvatar();
    }

    private void setupOpponentInfo() {
        setupProfileName(false);
        setupProfileLevel(false);
        setupAvatar(false);
    }

    private void setScoreText(int score, bool forHost = true) {
        if (forHost) {
            // The score goes into its field as well as the label, because getMatchResult reads the
            // field.
            hostScore = score;
            playerScoreText.SetParameterValue ("_SCORE_", score.ToString(), true);
        } else {
            clientScore = score;
            opponentScoreText.SetParameterValue ("_SCORE_", score.ToString(), true);
        }
    }

    private void getFlippedCaps(bool forHost = true) {
        // With currentGameState (PvP), the side's flipped caps come from FlippedCaps keyed by its
        // id and the leftovers from RemainingCaps. Otherwise they come from FlippedPogs and
        // UnflippedPogs in GameplayStats. The score counts flipped caps only, so leftovers
        // credited to a sole winner raise the won-caps count but not the score.
        bool hostWon, clientWon;
        getMatchResult (out hostWon, out clientWon);
        
        if (currentGameState != null) {
            if (forHost) {
                var flippedCaps = currentGameState.FlippedCaps[hostId];
                int totalScore = 0;
                foreach (var flippedCap in flippedCaps) {
                    flippedByHost.Add (flippedCap.id);
                    totalScore += PogsManager.GetScoreForPog (flippedCap.id);
                }
                // add remaining to host if host is winner
                if (hostWon && !clientWon) {
                    foreach (var remainingCap in currentGameState.RemainingCaps) {
                        flippedByHost.Add (remainingCap.id);
                    }
                }
                setScoreText (totalScore, forHost);
            } else {
                var flippedCaps = currentGameState.FlippedCaps[clientId];
                int totalScore = 0;
                foreach (var flippedCap in flippedCaps) {
                    flippedByClient.Add (flippedCap.id);
                    totalScore += PogsManager.GetScoreForPog (flippedCap.id);
                }
                // add remaining to client if client is winner
                if (clientWon && !hostWon) {
                    foreach (var remainingCap in currentGameState.RemainingCaps) {
                        flippedByClient.Add (remainingCap.id);
                    }
                }
                setScoreText (totalScore, forHost);
            }
        } else {
            if (forHost) {
                int totalScore = 0;
                foreach (var pogId in GameplayStats.Instance.CurrentMatch.FlippedPogs (hostId)) {
                    flippedByHost.Add (pogId);
                    totalScore += PogsManager.GetScoreForPog (pogId);
                }
                // add remaining to host if host is winner
                if (hostWon && !clientWon) {
                    foreach (string pogId in GameplayStats.Instance.CurrentMatch.UnflippedPogs ()) {
                        flippedByHost.Add (pogId);
                    }
                }
                setScoreText (totalScore, forHost);
                Debug.Log ("<color=yellow>Flipped By: host</color>");
                debugFlippedPogs (flippedByHost);
            }
            else {
                // On the client side without game state, ClientCachedPogsExchange runs before the
                // flipped pogs are read.
                PogsManager.ClientCachedPogsExchange ();

                int totalScore = 0;
                foreach (var pogId in GameplayStats.Instance.CurrentMatch.FlippedPogs (clientId)) {
                    flippedByClient.Add (pogId);
                    totalScore += PogsManager.GetScoreForPog (pogId);
                }
                // add remaining to client if client is winner
                if (clientWon && !hostWon) {
                    foreach (string pogId in GameplayStats.Instance.CurrentMatch.UnflippedPogs ()) {
                        flippedByClient.Add (pogId);
                    }
                }
                setScoreText (totalScore, forHost);
                Debug.Log ("<color=yellow>Flipped By: client</color>");
                debugFlippedPogs (flippedByClient);
            }
        }
    }

    private void debugFlippedPogs(List<string> flippedPogs) {
        foreach (string pogId in flippedPogs) {
            Debug.Log ("<color=yellow>FlippedPogs: " + pogId + "</color>");
        }
    }

    private void setWonCapsText() {
        playerWonCapsText.SetParameterValue ("_POGS_AMOUNT_", flippedByHost.Count.ToString (), true);
        opponentWonCapsText.SetParameterValue ("_POGS_AMOUNT_", flippedByClient.Count.ToString (), true);
    }

    private void getMatchResult(out bool hostWon, out bool clientWon) {
        // Any end other than StackEmpty is judged from the local player's view: the local player
        // wins only when the opponent left or timed out idle. For example, a client whose opponent
        // left gets hostWon false and clientWon true; any other end reason makes the local player
        // the loser. With StackEmpty the stored scores decide, and equal scores leave both flags
        // false as a draw.
        if (PogsManager.MatchEndReason != PogsManager.EndMatchReason.StackEmpty) {
            bool oppoenetLose = PogsManager.MatchEndReason == PogsManager.EndMatchReason.OpponentLeft
            || PogsManager.MatchEndReason == PogsManager.EndMatchReason.OpponentIdleTimeout;
            bool isHost = UserManager.Instance.User.PlayerID == MainScene.Instance.HostId;
            hostWon = (isHost && oppoenetLose) || (!isHost && !oppoenetLose);
            clientWon = !hostWon;
        } else if (hostScore == clientScore) {
            hostWon = false;
            clientWon = false;
        } else {
            hostWon = hostScore > clientScore;
            clientWon = !hostWon;
        }
    }

    private void setRematchButtons() {
        if (TutorialManager.Instance.IsTutorialComplete) {
            resultAnimator.SetTrigger ("IsPVP");
        } else {
            resultAnimator.SetTrigger ("IsTutorial");
        }
    }

    private void setWinnerIcon() {
        bool hostWon, clientWon;
        getMatchResult (out hostWon, out clientWon);

        // The two flags are equal only in the draw case, because every other branch of
        // getMatchResult sets clientWon to the opposite of hostWon.
        if (hostWon == clientWon) {
            displayDraw ();
        } else {
            displayWinnerIcon (hostWon);
        }
    }

    private void updateMission() {
        bool hostWon, clientWon;
        getMatchResult(out hostWon, out clientWon);

        // Mission progress is recorded only for a decisive result that the local player won, keyed
        // by the match type parsed as a street id.
        if (hostWon != clientWon) {
            bool isHost = UserManager.Instance.User.PlayerID == MainScene.Instance.HostId;
            bool wonFlag = (isHost && hostWon) || (!isHost && clientWon);
            if (wonFlag) {
                UserManager.Instance.User.Missions.OnWinPVP (int.Parse (GameplayStats.Instance.CurrentMatch.MatchType));
            }
        }
    }

    /// <summary>
    /// Plays the draw, win or lose track, judged from the local player's side of the result.
    /// </summary>
    public void PlayResultSound () {
        bool hostWon, clientWon;
        getMatchResult (out hostWon, out clientWon);
        if (hostWon == clientWon) {
            BGMController.Instance.PlayBGM (DrawSound);
        } else {
            bool isHost = UserManager.Instance.User.PlayerID == MainScene.Instance.HostId;
            bool wonFlag = (isHost && hostWon) || (!isHost && clientWon);

            BGMController.Instance.PlayBGM (wonFlag ? WinSound : LoseSound);
        }
    }

    private void displayDraw() {
        resultAnimator.SetTrigger("Draw");
    }

    private void displayWinnerIcon(bool hostWon) {
        if (hostWon) {
            resultAnimator.SetTrigger("LeftWin");
        } else {
            resultAnimator.SetTrigger("RightWin");
        }
    }

    private void setupProfileName(bool forHost = true) {
        if(forHost) {
            playerName.text = UserDataHelper.Instance.GetPlayerById(hostId).ProfileName;
        } else {
            opponentName.text = UserDataHelper.Instance.GetPlayerById(clientId).ProfileName;
        }
    }

    private void setupAvatar(bool forHost = true) {
        if (forHost) {
            Texture2D profilePic = UserDataHelper.Instance.GetPlayerById (hostId).ProfilePic;
            createProfilePic(hostId, profilePic, playerProfileObject);
        } else {
            Texture2D profilePic = UserDataHelper.Instance.GetPlayerById (clientId).ProfilePic;
            createProfilePic(clientId, profilePic, opponentProfileObject);
        }
    }

    private void createProfilePic(string userId, Texture2D profileTexture, RectTransform profileObject) {
        // Each call builds a new Image child. With a texture, the whole texture becomes a sprite
        // with a centered pivot at one pixel per unit. Without one, a face sprite and material are
        // used, tinted with the color CreateRandomColor gives for this user id.
        GameObject profilePicObject = new GameObject("ProfilePic");
        profilePicObject.AddComponent<Image>();
        Image image = profilePicObject.GetComponent<Image>();
        
        // set Avatar
        if(profileTexture != null) {
            Sprite userSprite = Sprite.Create(profileTexture, new Rect(0, 0, profileTexture.width, profileTexture.height), new Vector2(0.5f, 0.5f), 1);
            userSprite.name = "UserImage";
            image.sprite = userSprite;
        } else {
            image.color = ProfilePicFactory.Instance.CreateRandomColor (userId);
            image.sprite = ProfilePicFactory.Instance.FaceSprite;
            image.material = ProfilePicFactory.Instance.FaceMaterial;
        }

        // add children to parent
        profilePicObject.transform.SetParent(profileObject.transform);
        // SetParent keeps the world transform by default, so local position, rotation and scale
        // are reset afterwards. This centers the picture in its parent at userProfileScale, which
        // is 0.9 by default.
        profilePicObject.transform.localPosition = Vector3.zero;
        profilePicObject.transform.localRotation = Quaternion.identity;
        profilePicObject.transform.localScale = Vector3.one * userProfileScale;
    }

    private void setupProfileLevel(bool forHost = true) {
        if(forHost) {
            playerLevelText.text = UserDataHelper.Instance.GetPlayerById(hostId).Level.ToString();
        } else {
            opponentLevelText.text = UserDataHelper.Instance.GetPlayerById(clientId).Level.ToString();
        }
    }

    private void createTexRimList(List<string> flippedPogs, List<TextureRimColor> texRim) {
        foreach (string pogId in flippedPogs) {
            // The rarity color comes from PogDataLookup and the texture from the spawner's cache.
            // Only a non-null texture gets Point filtering, but the entry is added either way, so
            // the list stays aligned with the ids.
            PogData cap = PogsDatabase.Instance.PogDataLookup [pogId];
            var texRimCol = new TextureRimColor ();
            texRimCol.Tex  = PogsSpawner.GetPogTextureFromCache (pogId);
            if (texRimCol.Tex != null) {
                texRimCol.Tex.filterMode = FilterMode.Point;
            }
            texRimCol.Col = PogsDatabase.Instance.GetColorFromRarity (cap.Rarity);
            texRim.Add (texRimCol);
        }    
    }


    private void disableAnimator() {
        resultAnimator.Stop();
    }

    private void setupPopupButton() {
        // OK and Close both leave through ClosePopup; the two share buttons only log a message.
        setupOnClickEventforButton("OkButton", ClosePopup);
        setupOnClickEventforButton("CloseButton", ClosePopup);
        setupOnClickEventforButton("FBShareButton", debugButton);
        setupOnClickEventforButton("TWShareButton", debugButton);
        setupOnClickEventforButton("AcceptButton", HandleRequestRematch);
        setupOnClickEventforButton ("LeaveButton", HandleLeaveRematch);
    }

    public override void ClosePopup () {
        // Every way out, whether OK, Close, Leave or a started rematch, exits multiplayer and the
        // PvP flow. Reward packs are refreshed only when their manager exists.
        base.ClosePopup ();

        SpaceController.Instance.ExitMultiplayer();
        if (RewardPacksManager.Instance != null) {
            RewardPacksManager.Instance.NotifyDataChanged ();
        }
        UserManager.Instance.User.PVP.OnMultiplayerFlowExit ();
    }

    private void handleSearchButton() {
        Debug.Log("<color=lime>SearchButton is clicked</color>");
    }

    private void debugButton() {
        Debug.Log("<color=lime>Button is clicked</color>");
    }
}
