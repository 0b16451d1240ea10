/*
 * Shows the out-of-slams popup, which offers three ways to get more slams: buy the largest slam
 * pack, watch a rewarded video, or wait for the countdown to the next free slam. Start runs base
 * setup, hides the video panel and wires the buttons. It then asks the ads controller whether the
 * "adsOutOfSlam" placement is available; setupWatchVideoButton receives the answer. The close
 * button stays disabled until that answer arrives. Update refreshes the countdown text every frame
 * from SlamUpdator. Every close path through the override may chain into the invite popup, but the
 * buy path skips it by calling base.ClosePopup directly.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using backend;

public class OutOfSlamsPopup : BasePopup
{
    /// <summary>
    /// {1} is replaced with the reward quantity and {2} with the lower-cased reward name by
    /// string.Replace, not string.Format.
    /// </summary>
    private const string WATCH_VIDEO_TEXT = "Watch Video for {1} {2}?";
    private const string WATCH_VIDEO_BUTTON_NAME = "WatchButton";

    [SerializeField]
    private LocalizationParamsManager numberText;
    [SerializeField]
    private Text priceText;

    [SerializeField]
    private Text videoAdsText;
    [SerializeField]
    private RectTransform videoAdsPanel;
	public override void Start()
    {
        base.Start();
        videoAdsPanel.gameObject.SetActive(false);
        setupPopupButtons();
    }

    /// <summary>
    /// Rebuilds the "_D_P_" localization parameter every frame, so the countdown ticks without any
    /// timer of its own.
    /// </summary>
    private void Update()
    {
        if (SlamUpdator.Instance == null)
            return;
        
        double secondsRemaining = SlamUpdator.Instance.SecondsUntilNextSlam;

        // A zero or negative remaining time shows "00:00" instead of a negative span.
        if (secondsRemaining <= 0)
        {
            string minutesText = "00";
            string secondsText = "00";

            numberText.SetParameterValue(
                "_D_P_",
                string.Format("Or Wait {0} in {1}:{2} min",MainScene.Instance.AdditionalSlam, minutesText, secondsText),
                true
            );
        }
        else
        {
            // Only the Minutes and Seconds components are shown, so hours are dropped. For example
            // 125 s gives "02:05", and 3700 s gives "01:40".
            TimeSpan ts = TimeSpan.FromSeconds(secondsRemaining);
            string minutesText = ts.Minutes.ToString("00");
            string secondsText = ts.Seconds.ToString("00");

            numberText.SetParameterValue(
                "_D_P_",
                string.Format("Or Wait {0} in {1}:{2} min", MainScene.Instance.AdditionalSlam, minutesText, secondsText),
                true
            );
        }
    }

    private void setupPopupButtons()
    {
        setupOnClickEventforButton("CloseButton", ClosePopup);
        setupOnClickEventforButton("BuyPriceButton", HandleBuyButton);
        
        setupOnClickEventforButton(WATCH_VIDEO_BUTTON_NAME, handleWatchVideo);
        
        // Picks the first product whose SlamAmount equals MaximumAvailableSlam; if none matches,
        // priceText keeps its prefab text.
        IAPManager.Product[] products = IAPManager.Instance.StoreSlamProducts;
        foreach (var product in products)
        {
            //  Set price to max slam pack
            if (product.SlamAmount != MainScene.Instance.MaximumAvailableSlam)
                continue;
            
            priceText.text = product.LocalPriceString;
            break;
        }
        // The answer arrives through setupWatchVideoButton, which is also the only place the close
        // button is re-enabled.
        AbstractAdsController.GetInstance().IsAdsAvaliable("adsOutOfSlam",
            new AbstractAdsController.RecieveCheckPlacementCallback(setupWatchVideoButton));
        
        popupButtons["CloseButton"].interactable = false;
    }

    private void spawnInvitePopup()
    {
        PopupManager.Instance.SpawnPopup("InvitePopup");
    }
	
	/// <summary>
	/// Uses base.ClosePopup so the invite popup from the override is not spawned. EmptyPopup is
	/// shown while the purchase runs. If no product matches, no purchase starts.
	/// </summary>
	private void HandleBuyButton()
	{
		base.ClosePopup ();

		PopupManager.Instance.SpawnPopup("EmptyPopup");

		var products = IAPManager.Instance.StoreSlamProducts;
		foreach (var product in products)
		{
			//  Set price to max slam pack
			if (product.SlamAmount != MainScene.Instance.MaximumAvailableSlam)
				continue;

		    MainScene.Instance.SlamRefill.PurchaseRefill(product.ProductId);
			break;
		}
	}

    /// <summary>
    /// Re-enables closing before any early return, so the popup can always be dismissed once the
    /// check answers. Example: quantity 3 and name "Slams" give "Watch Video for 3 slams?". The
    /// reward callback is registered only when a video is available.
    /// </summary>
    private void setupWatchVideoButton(string placementName, bool isAvaliable)
    {
        popupButtons["CloseButton"].interactable = true;
        if (transform == null)
            return;
        if (!isAvaliable)
            return;

        AbstractAdsController.RewardData reward = AbstractAdsController.GetInstance().GetRewardTypeAndQuantity(placementName);

        string key = WATCH_VIDEO_TEXT.Replace("{1}", reward.Quantity.ToString()).Replace("{2}", reward.Name.ToLowerInvariant());
        videoAdsText.text = key;
        
        videoAdsPanel.gameObject.SetActive(true);
        
        ATManager.Instance.RecordRewardedVideoAdButtonShown(placementName, reward.Name, reward.Quantity);
                
        AbstractAdsController.GetInstance().SetupRecieveRewardCallback(recieveRewardCallback);
    }
    
    /// <summary>
    /// ShowAds gets no callback here; the reward comes back through recieveRewardCallback, which
    /// setupWatchVideoButton registered.
    /// </summary>
    private void handleWatchVideo()
    {
        AbstractAdsController.RewardData reward = AbstractAdsController.GetInstance().GetRewardTypeAndQuantity("adsOutOfSlam");
        ATManager.Instance.RecordRewardedVideoAdButtonTapped("adsOutOfSlam", reward.Name, reward.Quantity);
        
        AbstractAdsController.GetInstance().ShowAds("adsOutOfSlam", null);
    }
    
    private void recieveRewardCallback(string placementName, string rewardName, int rewardAmount)
    {
        Debug.LogWarning("OutOfSlamsPopup:recieveRewardCallback " +
                         "Placement: " + placementName + " " +
                         "Reward: " + rewardName + " " +
                         "Quantity: " + rewardAmount);

        ClosePopup();
    }

    /// <summary>
    /// Spawns InvitePopup when the player is not logged in through FacebookManager, or when
    /// InviteManager exists and allows an invite.
    /// </summary>
    public override void ClosePopup()
    {
        base.ClosePopup();

        //  Spawn invite popups each time OufOfSlamPopup has been closed
        if (!FacebookManager.Instance.IsLoggedIn
            || (InviteManager.Instance != null && InviteManager.Instance.CanSendFBInvite))
            spawnInvitePopup();
    }
}
