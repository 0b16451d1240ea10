/*
 * Offers a choice between a Facebook progress and a guest progress through two toggles that are
 * kept opposite, and acts on the choice when OK is pressed. Start makes PvP unavailable and
 * ClosePopup makes it available again. Choosing Facebook sends a data-replacement call and then
 * restarts the game at once. Choosing the guest progress restarts the game only from inside the
 * switch callback. SetUsers supplies the two users, and they are used only in the analytics
 * records.
 */
using UnityEngine;
using UnityEngine.UI;
using backend;

public class ReplaceAccountsPopup : BasePopup {
    private GameObject LoadingBar;

    public Toggle FacebookToggle;
    /// <summary>
    /// Set from outside the popup, and passed together with the Facebook id to ReplaceUserData when
    /// Facebook progress is chosen.
    /// </summary>
    public string OldPlayerId;
    public Text FacebookLastActiveAmount;
    public Text FacebookNameText;
    public Text FacebookLevelAmount;
    public Text FacebookCapsAmount;
    public Text FacebookCoinAmount;
    public Text FacebookCouponAmount;
    
    public Toggle GuestToggle;
    public Text GuestLastActiveAmount;
    public Text GuestLevelAmount;
    public Text GuestCapsAmount;
    public Text GuestCoinAmount;
    public Text GuestCouponAmount;

    private User guestUser;
    private User fbUser;

    public override void Start() {
        base.Start ();
        setupOnClickEventforButton("OKButton", OKButtonClick);
        setupOnClickEventforButton("CloseButton",CloseButtonClick);
        setupOnClickEventforButton("HelpMeButton", HelpMeButtonClick);

        // The initial states are set before the listeners are added, so these assignments raise no
        // change events. Each listener sets the other toggle to the opposite value. The echo stops
        // because setting a Toggle to the value it already has does not raise onValueChanged.
        GuestToggle.isOn  = false;
        FacebookToggle.isOn = true;

        FacebookToggle.onValueChanged.AddListener ((value) => {
            GuestToggle.isOn = !value;
        });

        GuestToggle.onValueChanged.AddListener ((value) => {
            FacebookToggle.isOn = !value;
        });

        UserManager.Instance.User.PVP.IsAvailable = false;
    }

    public void SetUsers(User gUser, User fUser) {
        guestUser = gUser;
        fbUser = fUser;
    }

    public override void ClosePopup() {
        base.ClosePopup ();
        UserManager.Instance.User.PVP.IsAvailable = true;
    }

    void Update () {
    
    }

    private void OKButtonClick() {
        // ClosePopup runs first and restores PvP availability. The toggle states are read
        // afterwards, and the listeners keep them opposite, so one of the two branches below runs.
        ClosePopup ();

        if (FacebookToggle.isOn) {
            // AT
            if(ATManager.Instance != null) { ATManager.Instance.RecordChooseFacebookProgress(guestUser, fbUser); }
            // Send message to server to inform to choose Facebook progress
            UserManager.Instance.User.ReplaceUserData(FacebookManager.Instance.FacebookId, OldPlayerId);
            // Now disconnect backend and retart game to fetch the new data
            BackendService.Instance.Disconnect ();
            SceneManager.Instance.RestartGame (SceneManager.RestartReason.ChooseFacebookProgress);

        }
        if (GuestToggle.isOn) {
            // Send message to server to inform to choose Guest progress
            UserManager.Instance.User.SwitchGuestToFacebook (FacebookManager.Instance.FacebookId, 
                                                             UserManager.Instance.User.PlayerID, (User.LoginResult result) => {
                // Only a Success result restarts the game. On any other result the popup is
                // already closed, nothing restarts, and the toggle choice is lost.
                if(result == User.LoginResult.Success) {
                    if(ATManager.Instance != null) { ATManager.Instance.RecordChooseGuestProgress(guestUser, fbUser); }
                    BackendService.Instance.Disconnect ();
                    SceneManager.Instance.RestartGame (SceneManager.RestartReason.ChooseGuestProgress);
                    Debug.Log ("Switch guest to facebook success");
                }
            });
        }
    }

    private void CloseButtonClick() {
        // Logs out of Facebook and closes without calling either server method and without
        // restarting the game.
        FacebookManager.Instance.Logout ();
        ClosePopup ();
    }

    private void HelpMeButtonClick() {
    
    }
}
