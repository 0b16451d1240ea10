/*
 * Shows the rewards for reaching the player's current level and keeps PVP unavailable while it is
 * open. Start reads the level and takes the matching reward row from global data. It then fills
 * the level and tip texts and shows or hides the coin, coupon and slam amounts. Closing through
 * the close or OK button makes PVP available again, advances the player through MainScene and
 * refreshes the main UI.
 */
using UnityEngine;
using UnityEngine.UI;
using backend;
using I2.Loc;

public class LevelUpPopup : BasePopup
{
    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Text couponAmountText;

    [SerializeField]
    private Text coinAmountText;

    [SerializeField]
    private Text slamAmountText;

    [SerializeField]
    private LocalizationParamsManager tipText;

    [SerializeField]
    private RectTransform couponIcon;

    [SerializeField]
    private RectTransform coinIcon;

    [SerializeField]
    private RectTransform slamIcon;

    [SerializeField]
    private Button shareButton;

    GlobalData.SinglePlayer userInfo;

    int currentLevel;

    public LevelUpPopup() { }

    public override void Start()
    {
        base.Start();

        // Must run first, since every later step reads currentLevel or userInfo.
        setUserInfo();

        setupPopupButton();

        setPlayerLevelText();

        setTipText();

        handleDisplayCoin();

        handleDisplayCoupon();

        handleDisplaySlam();

        // Turned back on in ClosePopup.
        if (UserManager.Instance != null)
        {
            UserManager.Instance.User.PVP.IsAvailable = false;
        }
    }

    void setUserInfo()
    {
        currentLevel = 0;

        userInfo = null;

        if (UserManager.Instance != null && UserManager.Instance.User != null)
        {
            currentLevel = UserManager.Instance.User.Level;
        }

        if (GlobalDataManager.Data != null && GlobalDataManager.Data.SinglePlayers != null)
        {
            // Reward rows start at level 1, so level 5 reads index 4.
            userInfo = GlobalDataManager.Data.SinglePlayers[currentLevel - 1];
        }
    }

    void handleDisplayCoupon()
    {
        // Without reward data the texts and icons stay as authored.
        if (userInfo == null) { return; }

        // A reward of zero or less hides its icon instead of showing an amount. Slam and coin
        // follow the same rule below.
        if (userInfo.lv_up_coupon > 0)
        {
            couponAmountText.text = userInfo.lv_up_coupon.ToString();
        }
        else
        {
            couponIcon.gameObject.SetActive(false);
        }
    }

    void handleDisplaySlam()
    {
        if (userInfo == null) { return; }

        if (userInfo.lv_up_slam > 0)
        {
            slamAmountText.text = userInfo.lv_up_slam.ToString();
        }
        else
        {
            slamIcon.gameObject.SetActive(false);
        }
    }

    void handleDisplayCoin()
    {
        if (userInfo == null) { return; }

        if (userInfo.lv_up_coin > 0)
        {
            coinAmountText.text = userInfo.lv_up_coin.ToString();
        }
        else
        {
            coinIcon.gameObject.SetActive(false);
        }
    }

    void setupPopupButton()
    {
        setupOnClickEventforButton("CloseButton", ClosePopup);

        setupOnClickEventforButton("OkButton", ClosePopup);

        setupShareButton();
    }

    void setupShareButton()
    {
        // The button stays hidden without a ShareManager, when ShareManager says not to show it,
        // or at levels 2 and 3. Level 4, for example, shows it when sharing is allowed.
        if (ShareManager.Instance == null || !ShareManager.Instance.ShouldShowShareButton || currentLevel == 2 || currentLevel == 3)
        {
            shareButton.gameObject.SetActive(false);

            return;
        }

        shareButton.gameObject.SetActive(true);

        setupOnClickEventforButton("ShareButton", handleShareButton);
    }

    /// <summary>
    /// Both the close and OK buttons route here.
    /// </summary>
    public override void ClosePopup()
    {
        base.ClosePopup();

        MainScene.Instance.LevelUpUser();

        MainSceneUIManager.Instance.UpdateAllUIElements(false);

        if (UserManager.Instance != null)
        {
            UserManager.Instance.User.PVP.IsAvailable = true;
        }
    }

    void handleShareButton()
    {
        Debug.Log("<color=yellow>ShareButton is clicked</color>");

        if (ATManager.Instance != null)
        {
            ATManager.Instance.RecordFacebookShareButtonTapped(Analytics.ATMShare.FacebookShareLevelUp, "LevelUpPopup");
        }

        // Shares the level read from the user at click time, not currentLevel.
        ShareManager.Instance.ShareLevelUp(UserManager.Instance.User.Level);
    }

    void setPlayerLevelText()
    {
        levelText.text = UserManager.Instance.User.Level.ToString();
    }

    void setTipText()
    {
        if (tipText != null)
        {
            // Replaces the "_D_P_" placeholder in the tip text with the tip chosen for
            // currentLevel.
            tipText.SetParameterValue("_D_P_", TipsSetting.Instance.GetLevelUpTip(currentLevel), true);
        }
    }

}
