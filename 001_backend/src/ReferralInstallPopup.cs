using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the coins claimed for Facebook invites (the install reward or the referral reward); on
/// closing, the coins reach the top panel and the closing is reported.
/// </summary>
public class ReferralInstallPopup : BasePopup
{
    [SerializeField]
    private Text rewardText;

    public event Action OnPopupClosed;

    public override void Start()
    {
        base.Start();
        setupOnClickEventforButton("OkButton", ClosePopup);
    }

    public void SetupTexts(int rewardAmount)
    {
        rewardText.text = string.Format("You got {0} coins from Facebook invites!", rewardAmount);
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
        MainSceneUIManager.Instance.UpdateAllUIElements(false);
        if (OnPopupClosed != null)
        {
            OnPopupClosed();
        }
    }
}
