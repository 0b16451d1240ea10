using UnityEngine;
using backend;

/// <summary>
/// Offers free slams for inviting friends, after OutOfSlamsPopup closes. Inviting logs in to
/// Facebook first when needed (ReplaceAccountsPopup when that Facebook id has an account), then
/// opens the friend list, InviteForSlamsPopup. Once it has shown, no invite reminder is scheduled.
/// </summary>
public class InvitePopup : BasePopup
{
    public static bool DidShow;

    public override void Start()
    {
        base.Start();
        DidShow = true;
        setupOnClickEventforButton("CloseButton", ClosePopup);
        setupOnClickEventforButton("InviteButton", handleInviteButton);
    }

    private void handleInviteButton()
    {
        ClosePopup();
        if (FacebookManager.Instance.IsLoggedIn)
        {
            PopupManager.Instance.SpawnPopup("InviteForSlamsPopup");
            return;
        }
        if (ATManager.Instance != null)
        {
            ATManager.Instance.RecordTapLoginFacebook("InvitePopup");
        }
        UserManager.Instance.User.LoginFacebookAsGuest((result, user) => {
            if (result == User.LoginResult.SwitchAccount)
            {
                ReplaceAccountsPopup replaceAccounts = PopupManager.Instance.SpawnPopup("ReplaceAccountsPopup").GetComponent<ReplaceAccountsPopup>();
                replaceAccounts.SetUsers(UserManager.Instance.User, user);
                replaceAccounts.FacebookNameText.text = user.DisplayName;
                replaceAccounts.FacebookLevelAmount.text = user.Level.ToString();
                replaceAccounts.FacebookCoinAmount.text = user.Coins.ToString();
                replaceAccounts.FacebookCouponAmount.text = user.Bills.ToString();
                replaceAccounts.FacebookCapsAmount.text = user.CapsSum.ToString();
                replaceAccounts.OldPlayerId = user.PlayerID;
                replaceAccounts.GuestCapsAmount.text = UserManager.Instance.User.CapsSum.ToString();
                replaceAccounts.GuestCoinAmount.text = UserManager.Instance.User.Coins.ToString();
                replaceAccounts.GuestCouponAmount.text = UserManager.Instance.User.Bills.ToString();
                replaceAccounts.GuestLevelAmount.text = UserManager.Instance.User.Level.ToString();
            }
            // A guest newly linked restarts the game (GuestLinkWithFacebook); the friend list is
            // offered again the next time slams run out.
        });
    }
}
