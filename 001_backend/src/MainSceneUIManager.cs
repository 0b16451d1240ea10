using System;
using System.Collections;
using System.Collections.Generic;
using backend;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main screen's panels: the top panel shows level, EXP, coins, coupons and slams with the
/// refill countdown, kept current from MainScene's events; the menu button opens MenuPopup and the
/// counters' + buttons StorePopup; the tabs of the bottom panel change space. Also the tutorial's
/// hooks on the panels' buttons and elements, and the two player avatars of a multiplayer match.
/// </summary>
public class MainSceneUIManager : BaseUIManager
{
    private const string MenuButtonName = "MenuButton";

    public static MainSceneUIManager Instance;

    /// <summary>
    /// True once Init has run: the panels' buttons are registered and MainScene's events are
    /// listened to.
    /// </summary>
    public bool Inited { get; private set; }

    public CarouselRig carouselRig;

    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text expText;
    [SerializeField]
    private Image expBar;
    [SerializeField]
    private Text coinText;
    [SerializeField]
    private Text couponText;
    [SerializeField]
    private Text slamText;
    [SerializeField]
    private Text slamTimerText;
    /// <summary>
    /// Parent of the multiplayer avatars.
    /// </summary>
    [SerializeField]
    private RectTransform multiplayerAvatarPanel;

    /// <summary>
    /// The level shown. It follows the user's level only on LevelUp and full refreshes, so a
    /// level gained during a slam shows once the level-up is handled.
    /// </summary>
    private int displayedLevel;

    /// <summary>
    /// UpdateCoinAmount shows the amount before the gain, and the counter counts up to the amount
    /// after it, one a frame; UpdateCoinDisplay, as coins reach the counter, shows it at once. Same
    /// for coupons.
    /// </summary>
    private int shownCoins;
    private int coinTarget;
    private int shownCoupons;
    private int couponTarget;

    private readonly List<GameObject> highLights = new List<GameObject>();

    private GameObject hostAvatar;
    private GameObject clientAvatar;
    private string avatarHostId;
    private string avatarClientId;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Waits a frame, so that every Start of the scene has run first: MainScene sets
    /// DebugMainScene, read by the base Init, and SpaceManager sets its current space.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;

        while (MainScene.Instance == null)
        {
            yield return null;
        }

        Init();
    }

    void Update()
    {
        if (!Inited)
        {
            return;
        }

        refreshSlams();
        updateMultiplayerAvatars();

        if (shownCoins != coinTarget)
        {
            setCoins(shownCoins + Math.Sign(coinTarget - shownCoins));
        }

        if (shownCoupons != couponTarget)
        {
            setCoupons(shownCoupons + Math.Sign(couponTarget - shownCoupons));
        }
    }

    public override void Init()
    {
        base.Init();

        attachButtonCallbacks();

        MainScene.Instance.UpdateUserData += handleUpdateUserData;
        MainScene.Instance.UpdateUserExp += refreshExp;
        MainScene.Instance.UpdateCoinAmount += handleUpdateCoinAmount;
        MainScene.Instance.UpdateCouponAmount += handleUpdateCouponAmount;
        MainScene.Instance.UpdateCoinDisplay += handleUpdateCoinDisplay;
        MainScene.Instance.UpdateCouponDisplay += handleUpdateCouponDisplay;
        MainScene.Instance.LevelUp += handleLevelUp;
        MainScene.Instance.SwicthPlayer += refreshTurnIndicators;
        MainScene.Instance.StartSlamCounterTimer += refreshSlams;

        if (BottomNavigationController.Instance != null)
        {
            BottomNavigationController.Instance.Init();
        }
        // The world canvas's space buttons, the kiosk's offers among them.
        foreach (WorldUICanvas worldUICanvas in FindObjectsOfType<WorldUICanvas>())
        {
            worldUICanvas.Init();
        }
        // The free and prize packs' readiness lights the Battle tab.
        if (RewardPacksManager.Instance != null)
        {
            RewardPacksManager.Instance.OnFreePackStatusUpdated += ready => setBattleNotification(BottomNavigationController.ButtonNotification.NewFreePack, ready);
            RewardPacksManager.Instance.OnPrizePackStatusUpdated += ready => setBattleNotification(BottomNavigationController.ButtonNotification.NewPrizePack, ready);
            RewardPacksManager.Instance.Initialize();
        }
        setCurrentSpaceNavigation();

        UpdateAllUIElements(true);

        Inited = true;
    }

    /// <summary>
    /// Space changes clear the buttons' listeners (see BaseUIManager), so the menu, + and tab
    /// callbacks are attached again, and the tab of the new space is highlighted.
    /// </summary>
    public override void HandleOnSpaceChanged()
    {
        base.HandleOnSpaceChanged();

        attachButtonCallbacks();
        setCurrentSpaceNavigation();
    }

    /// <summary>
    /// Shows the user's level, EXP and slams. Coins and coupons are set to the user's amounts too,
    /// except, unless force is true, while coins or coupons are on their way to the counter: the
    /// counter then ends at the amount UpdateCoinAmount or UpdateCouponAmount gave.
    /// </summary>
    public void UpdateAllUIElements(bool force)
    {
        User user = currentUser();
        if (user == null)
        {
            return;
        }

        displayedLevel = user.Level;
        levelText.text = displayedLevel.ToString();
        refreshExp();
        refreshSlams();

        if (force || shownCoins == coinTarget)
        {
            coinTarget = user.Coins;
            setCoins(coinTarget);
        }

        if (force || shownCoupons == couponTarget)
        {
            couponTarget = user.Bills;
            setCoupons(couponTarget);
        }
    }

    public void UpdateTrophyNotification(bool show)
    {
        if (BottomNavigationController.Instance != null)
        {
            BottomNavigationController.Instance.SetNotification("ButtonTrophy", BottomNavigationController.ButtonNotification.MissionComplete, show);
        }
    }

    private void setBattleNotification(BottomNavigationController.ButtonNotification notification, bool ready)
    {
        if (BottomNavigationController.Instance != null)
        {
            BottomNavigationController.Instance.SetNotification("ButtonBattle", notification, ready);
        }
    }

    public void DeleteMultiplayerAvatars()
    {
        if (hostAvatar != null)
        {
            Destroy(hostAvatar);
        }

        if (clientAvatar != null)
        {
            Destroy(clientAvatar);
        }

        hostAvatar = null;
        clientAvatar = null;
        avatarHostId = null;
        avatarClientId = null;
    }

    /// <summary>
    /// Undoes the tutorial's changes: every button of the panels is shown and enabled, every other
    /// element shown, the highlights removed, and the displays refreshed.
    /// </summary>
    public void ResetUI()
    {
        removeHighLights();

        foreach (Dictionary<string, Button> buttons in new[] { topUIButtons, bottomUIButtons })
        {
            foreach (Button button in buttons.Values)
            {
                button.gameObject.SetActive(true);
                button.interactable = true;
            }
        }

        foreach (Dictionary<string, RectTransform> elements in new[] { otherTopUIElements, otherBottomUIElements })
        {
            foreach (RectTransform element in elements.Values)
            {
                element.gameObject.SetActive(true);
            }
        }

        DisableAllButtons(false);

        UpdateAllUIElements(true);
    }

    /// <summary>
    /// While the tutorial overrides the UI, every button of the panels, and those of the
    /// DisableInput listeners (tab bar, world canvas), is disabled; SpecialButtonHandler then
    /// enables the ones a step uses. False enables them all again.
    /// </summary>
    public void SetupOverrideUIController(bool overrideUI)
    {
        foreach (Dictionary<string, Button> buttons in new[] { topUIButtons, bottomUIButtons })
        {
            foreach (string buttonName in buttons.Keys)
            {
                disableButton(buttons, buttonName, overrideUI);
            }
        }

        DisableAllButtons(overrideUI);
    }

    /// <summary>
    /// panel is "TopPanel", "BottomPanel" or "WorldUICanvas" (the buttons of the current space on
    /// the world canvas). Null when the panel or the button is unknown.
    /// </summary>
    public Button GetButtonByButtonName(string panel, string buttonName)
    {
        Dictionary<string, Button> buttons = getPanelButtons(panel);
        if (buttons != null)
        {
            Button button;
            return buttons.TryGetValue(buttonName, out button) ? button : null;
        }

        if (panel == "WorldUICanvas" && SpaceManager.Instance != null && SpaceManager.Instance.CurrentSpace != null)
        {
            WorldUICanvas[] worldUICanvases = FindObjectsOfType<WorldUICanvas>();
            if (worldUICanvases.Length > 0)
            {
                return worldUICanvases[0].GetAvailableButton(SpaceManager.Instance.CurrentSpace.SpaceId, buttonName);
            }
        }

        return null;
    }

    /// <summary>
    /// Spawns the tutorial text popup of that name (PopupManager.tutorialTextPopupPrefabs) at the
    /// position, with the text in its first Text.
    /// </summary>
    public RectTransform SpawnTutorialTextPopup(string name, string text, Vector3 position)
    {
        RectTransform popup = PopupManager.Instance.SpawnTextPopup(name);

        Text popupText = popup.GetComponentInChildren<Text>();
        if (popupText != null)
        {
            popupText.text = text;
        }

        popup.localPosition = position;

        return popup;
    }

    /// <summary>
    /// Hides or shows an element of the panel that is not a button (a direct child of the panel),
    /// and highlights it.
    /// </summary>
    public void SpecialUIElementHandler(string panel, string uiName, bool hide, bool highLight)
    {
        Dictionary<string, RectTransform> elements = panel == "TopPanel" ? otherTopUIElements
            : panel == "BottomPanel" ? otherBottomUIElements
            : null;

        RectTransform element;
        if (elements == null || !elements.TryGetValue(uiName, out element))
        {
            return;
        }

        element.gameObject.SetActive(!hide);

        if (highLight)
        {
            spawnHighLight(element, false, Vector3.zero, Vector3.zero, Vector3.one);
        }
    }

    /// <summary>
    /// Enables or disables, hides or shows and highlights a button of the panel. The highlight is
    /// placed with the given position, rotation (Euler angles) and scale: in world space, or
    /// relative to the button.
    /// </summary>
    public void SpecialButtonHandler(string panel, string buttonName, bool enable, bool hide, bool highLight, bool highLightInWorldSpace, Vector3 highLightPosition, Vector3 highLightRotation, Vector3 highLightScale)
    {
        Button button = GetButtonByButtonName(panel, buttonName);
        if (button == null)
        {
            return;
        }

        button.interactable = enable;
        button.gameObject.SetActive(!hide);

        if (highLight)
        {
            button.Select();
            spawnHighLight(button.transform, highLightInWorldSpace, highLightPosition, highLightRotation, highLightScale);
        }
    }

    private Dictionary<string, Button> getPanelButtons(string panel)
    {
        switch (panel)
        {
            case "TopPanel":
                return topUIButtons;
            case "BottomPanel":
                return bottomUIButtons;
            default:
                return null;
        }
    }

    /// <summary>
    /// The highlight is an Image object named "HighLight", kept until ResetUI.
    /// </summary>
    private void spawnHighLight(Transform target, bool inWorldSpace, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        GameObject highLight = new GameObject("HighLight");
        highLight.AddComponent<Image>();

        if (inWorldSpace)
        {
            highLight.transform.SetParent(transform, false);
            highLight.transform.position = position;
            highLight.transform.rotation = Quaternion.Euler(rotation);
        }
        else
        {
            highLight.transform.SetParent(target, false);
            highLight.transform.localPosition = position;
            highLight.transform.localRotation = Quaternion.Euler(rotation);
        }
        highLight.transform.localScale = scale;

        highLights.Add(highLight);
    }

    private void removeHighLights()
    {
        foreach (GameObject highLight in highLights)
        {
            if (highLight != null)
            {
                Destroy(highLight);
            }
        }

        highLights.Clear();
    }

    private void attachButtonCallbacks()
    {
        setupOnClickEventforButton(topUIButtons, MenuButtonName, handleMenuButton);
        setupOnClickEventforButton(topUIButtons, "CoinCounterAddCoinButton", StoreManager.Instance.OpenBuyCoinPopup);
        setupOnClickEventforButton(topUIButtons, "CouponDisplayAddCouponButton", StoreManager.Instance.OpenBuyCouponPopup);
        setupOnClickEventforButton(topUIButtons, "SlamCounterAddSlamButton", StoreManager.Instance.OpenBuySlamPopup);

        // A tab's Button is on the NavigationButton's object or on a child of it.
        foreach (Button button in bottomUIButtons.Values)
        {
            NavigationButton navigation = button.GetComponent<NavigationButton>();
            if (navigation == null && button.transform.parent != null)
            {
                navigation = button.transform.parent.GetComponent<NavigationButton>();
            }

            if (navigation != null)
            {
                NavigationButton target = navigation;
                button.onClick.AddListener(() => handleNavigationButton(target));
            }
        }
    }

    private void handleMenuButton()
    {
        // MenuPopup sets the time scale back when it closes.
        PopupManager.Instance.SpawnPopup("MenuPopup", false, false, true);
    }

    private void handleNavigationButton(NavigationButton navigation)
    {
        if (BottomNavigationController.Instance != null)
        {
            BottomNavigationController.Instance.ResetNotification(navigation.name);
        }

        navigation.Navigate();
    }

    private void setCurrentSpaceNavigation()
    {
        if (BottomNavigationController.Instance != null && SpaceManager.Instance != null && SpaceManager.Instance.CurrentSpace != null)
        {
            BottomNavigationController.Instance.SetCurrentSpaceNavigation();
        }
    }

    private User currentUser()
    {
        return UserManager.Instance != null ? UserManager.Instance.User : null;
    }

    private void handleUpdateUserData()
    {
        UpdateAllUIElements(true);
    }

    private void handleLevelUp()
    {
        UpdateAllUIElements(false);
    }

    /// <summary>
    /// The text shows the total EXP and the total needed for the next level; the bar fills over
    /// the EXP between the shown level and the next. Past the table's last level the bar stays
    /// full and only the total shows.
    /// </summary>
    private void refreshExp()
    {
        User user = currentUser();
        UserDataHelper helper = UserDataHelper.Instance;
        if (user == null || helper == null || !helper.EXPTableIsReady)
        {
            return;
        }

        if (displayedLevel >= helper.GetLevelRange())
        {
            expText.text = user.XP.ToString();
            expBar.fillAmount = 1f;
            return;
        }

        int levelExp = helper.GetEXPForLevel(displayedLevel);
        int nextLevelExp = helper.GetEXPForLevel(displayedLevel + 1);

        expText.text = user.XP + "/" + nextLevelExp;
        expBar.fillAmount = nextLevelExp > levelExp ? (float)(user.XP - levelExp) / (nextLevelExp - levelExp) : 1f;
    }

    /// <summary>
    /// The countdown to the next refill (SlamUpdator) shows only while the slams are below the
    /// refillable maximum.
    /// </summary>
    private void refreshSlams()
    {
        User user = currentUser();
        if (user == null)
        {
            return;
        }

        slamText.text = user.Slams.ToString();

        bool refilling = SlamUpdator.Instance != null && MainScene.Instance != null
            && user.Slams < MainScene.Instance.MaximumAvailableSlam;
        slamTimerText.gameObject.SetActive(refilling);

        if (refilling)
        {
            // Whole seconds are rounded up, so the countdown reads 00:00 only when a refill is due.
            double seconds = Math.Max(0, Math.Ceiling(SlamUpdator.Instance.SecondsUntilNextSlam));
            slamTimerText.text = string.Format("{0:00}:{1:00}", (int)(seconds / 60), (int)(seconds % 60));
        }
    }

    private void handleUpdateCoinAmount(int previousAmount, int newAmount)
    {
        coinTarget = newAmount;
        setCoins(previousAmount);
    }

    private void handleUpdateCouponAmount(int previousAmount, int newAmount)
    {
        couponTarget = newAmount;
        setCoupons(previousAmount);
    }

    private void handleUpdateCoinDisplay()
    {
        setCoins(coinTarget);
    }

    private void handleUpdateCouponDisplay()
    {
        setCoupons(couponTarget);
    }

    private void setCoins(int amount)
    {
        shownCoins = amount;
        coinText.text = amount.ToString();
    }

    private void setCoupons(int amount)
    {
        shownCoupons = amount;
        couponText.text = amount.ToString();
    }

    /// <summary>
    /// Once MainScene knows the match's host and client, each gets an avatar: the profile picture,
    /// or the default face, with name and level, and a turn marker. A match with other players
    /// replaces them.
    /// </summary>
    private void updateMultiplayerAvatars()
    {
        if (MainScene.Instance == null || !MainScene.Instance.MultiplayerIdIsReady || UserDataHelper.Instance == null)
        {
            return;
        }

        string hostId = MainScene.Instance.HostId;
        string clientId = MainScene.Instance.ClientId;
        if (hostAvatar != null && hostId == avatarHostId && clientId == avatarClientId)
        {
            return;
        }

        DeleteMultiplayerAvatars();

        avatarHostId = hostId;
        avatarClientId = clientId;
        hostAvatar = createAvatar("HostAvatar", hostId);
        clientAvatar = createAvatar("ClientAvatar", clientId);

        refreshTurnIndicators();
    }

    private GameObject createAvatar(string avatarName, string playerId)
    {
        UserDataHelper.PlayerInfo player = UserDataHelper.Instance.GetPlayerById(playerId);

        GameObject avatar = new GameObject(avatarName);
        avatar.transform.SetParent(multiplayerAvatarPanel, false);

        Image face = avatar.AddComponent<Image>();
        if (player.ProfilePic != null)
        {
            face.sprite = Sprite.Create(player.ProfilePic, new Rect(0, 0, player.ProfilePic.width, player.ProfilePic.height), new Vector2(0.5f, 0.5f), 1);
        }
        else if (ProfilePicFactory.Instance != null)
        {
            face.color = ProfilePicFactory.Instance.CreateRandomColor(playerId);
            face.sprite = ProfilePicFactory.Instance.FaceSprite;
            face.material = ProfilePicFactory.Instance.FaceMaterial;
        }

        createAvatarText(avatar, avatarName + "Name", player.ProfileName);
        createAvatarText(avatar, avatarName + "Level", player.Level.ToString());

        GameObject turn = new GameObject(avatarName + "Turn");
        turn.transform.SetParent(avatar.transform, false);
        turn.AddComponent<Image>();
        turn.SetActive(false);

        return avatar;
    }

    private void createAvatarText(GameObject avatar, string textName, string text)
    {
        GameObject textObject = new GameObject(textName);
        textObject.transform.SetParent(avatar.transform, false);
        textObject.AddComponent<Text>().text = text;
    }

    /// <summary>
    /// Shows the turn marker on the avatar of PogsManager's current player.
    /// </summary>
    private void refreshTurnIndicators()
    {
        if (hostAvatar == null || clientAvatar == null || PogsManager.Instance == null || PogsManager.Instance.CurrentPlayer == null)
        {
            return;
        }

        string currentPlayerId = PogsManager.Instance.CurrentPlayer.Id;
        hostAvatar.transform.Find("HostAvatarTurn").gameObject.SetActive(currentPlayerId == avatarHostId);
        clientAvatar.transform.Find("ClientAvatarTurn").gameObject.SetActive(currentPlayerId == avatarClientId);
    }
}
