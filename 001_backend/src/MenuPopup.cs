/*
 * A settings menu popup that binds named buttons and toggles from the base class's popupButtons
 * registry to handlers for audio muting, Facebook login and logout, Google Play sign-in and
 * achievements, social follow links, a support email and rewarded-ad test placements. Start runs
 * after base.Start and first writes button texts and toggle states from SoundManager and
 * FacebookManager, then attaches toggle handlers, registers Google Play callbacks and syncs those
 * icons with the current sign-in state. While the menu is open the user's PVP flag is cleared;
 * ClosePopup sets it again and restores Time.timeScale. Most handlers record an ATManager event
 * first, when that manager exists, and then act.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using backend;

public class MenuPopup : BasePopup {
	[SerializeField]
	private List<RectTransform> godModeUI;

	[SerializeField]
	private Text versionText;

	[SerializeField]
	private InputField levelUpText;

	[SerializeField]
	private InputField searchPvPText;

	[SerializeField]
	private InputField setPvPText;

	[SerializeField]
	private InputField roomNameText;

	public override void Start() {
		base.Start();
		// The Facebook texts are set while both buttons are still shown: GetComponentInChildren
		// skips the one setLoginLogoutButtons hides.
		setFacebookText();
		setLoginLogoutButtons();

		setMusicButtonText(SoundManager.Instance.BGMMuted);
		setSoundButtonText(SoundManager.Instance.SFXMuted);

		setVersionText();

		// Toggle states are written before the handlers are attached because assigning Toggle.isOn
		// raises onValueChanged, and each handler flips its mute flag without looking at the value
		// it gets. In the other order, opening the menu would invert every audio setting.
		setupToggleStatus();
		setupToggleHandlers();

		setupCallbackForGooglePlay();
		setupGoogleIcon();

		// God-mode controls stay visible only in development builds; every RectTransform in
		// godModeUI is deactivated otherwise.
		if(!Debug.isDebugBuild) {
			hideGodModeButton();
		}


		initVideoAds();

		// Checked through Unity's object-to-bool conversion. PVP stays unavailable while the menu
		// is open and ClosePopup turns it back on.
		if(UserManager.Instance) {
			UserManager.Instance.User.PVP.IsAvailable = false;
		}
	}

	/// <summary>
	/// Hides the button that does not match the current Facebook state: Login when logged in,
	/// Logout when not. It only ever deactivates buttons and never reactivates one. Each key is
	/// checked before lookup, so an unregistered button is skipped.
	/// </summary>
	private void setLoginLogoutButtons() {
		if(popupButtons.ContainsKey("LoginButton") &&
			FacebookManager.Instance.IsLoggedIn) {
			Button btn;
			popupButtons.TryGetValue("LoginButton", out btn);
			btn.gameObject.SetActive(false);
		}

		if(popupButtons.ContainsKey("LogoutButton") &&
			!FacebookManager.Instance.IsLoggedIn) {
			Button btn;
			popupButtons.TryGetValue("LogoutButton", out btn);
			btn.gameObject.SetActive(false);
		}
	}

	private void playSound(string sound) {
		SoundManager.Instance.Play(sound);
	}

	private void OnGUI() {
	}

	public void handleLanguageButton()
	{
		PopupManager.Instance.SpawnPopup("LanguagePopup", false, false, false);
		return;
	}

	/// <summary>
	/// Maps button names to handlers after the base setup. GooglePlay_Login, GooglePlay_Logout and
	/// GooglePlay_Achievement share handlers with SignInGoogle, SignOutGoogle and ShowAchievement,
	/// so each pair of buttons does the same thing.
	/// </summary>
	public override void SetupButtons() {
		base.SetupButtons();

		setupOnClickEventforButton("CloseButton",  ClosePopup);
		setupOnClickEventforButton("LogoutButton", handleLogoutButton);
		setupOnClickEventforButton("LoginButton",  handleLoginButton);
		setupOnClickEventforButton("SupportButton",  handleSupportButton);
		setupOnClickEventforButton("SignInGoogle",  handleSigninGPService);
		setupOnClickEventforButton("SignOutGoogle",  handleSignoutGPService);
		setupOnClickEventforButton("ShowAchievement",  handleShowAchievement);
		setupOnClickEventforButton("UnlockAchievement",  handleUnlockAchievement);

		setupOnClickEventforButton("GooglePlay_Login",  handleSigninGPService);
		setupOnClickEventforButton("GooglePlay_Logout",  handleSignoutGPService);
		setupOnClickEventforButton("GooglePlay_Achievement",  handleShowAchievement);

		setupOnClickEventforButton("LikeButton",  handleFollowFacebookButton);
		setupOnClickEventforButton("TwitterButton",  handleFollowTwitterButton);
		setupOnClickEventforButton("InstragramButton",  handleFollowInstagramButton);
		setupOnClickEventforButton("OutOfSlamsButton", handleOutOfSlamAds);
		setupOnClickEventforButton("ClearStackButton", handleClearStackAds);
		setupOnClickEventforButton("FlyingButton", handleFlyAds);
		setupOnClickEventforButton("LanguageButton", handleLanguageButton);


	}

	private void setupToggleHandlers() {
		SetupOnValueChangeForToggle("ToggleMusic",  handleMusicToggle);

		SetupOnValueChangeForToggle( "ToggleSound",  handleSoundToggle);
		SetupOnValueChangeForToggle( "ToggleAmbience", handleAmbientToggle);
	}

	/// <summary>
	/// Returns without change when no MusicButton is registered. Otherwise it writes "Music On" for
	/// true or "Music Off" for false into the first Text found under the button.
	/// </summary>
	private void setMusicButtonText(bool buttonEnable) {
		if(!popupButtons.ContainsKey("MusicButton")) {
			return;
		}

		string btnText   = string.Empty;
		Text buttonText  = popupButtons["MusicButton"].GetComponentInChildren<Text>();

		btnText	= buttonEnable ? "On" : "Off";
		btnText	= "Music " + btnText;

		buttonText.text	= btnText;
	}

	/// <summary>
	/// Works like setMusicButtonText, for SoundButton, with the prefix "Sound ".
	/// </summary>
	private void setSoundButtonText(bool buttonEnable) {
		if(!popupButtons.ContainsKey("SoundButton")) {
			return;
		}


		string btnText   = string.Empty;
		Text buttonText  = popupButtons["SoundButton"].GetComponentInChildren<Text>();

		btnText 	= buttonEnable ? "On" : "Off";
		btnText 	= "Sound " + btnText;
		buttonText.text = btnText;
	}

	private void setVersionText() {
		versionText.text = Application.version;
	}


	/// <summary>
	/// The analytics tap is recorded, the mail client is opened, and the menu closes before
	/// FeedbackSentPopup spawns. Time scale and PVP availability are therefore restored before the
	/// next popup appears.
	/// </summary>
	private void handleSupportButton() {
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordTapSupport("MenuPopup");
		}
		emailUs();
		ClosePopup();

		PopupManager.Instance.SpawnPopup("FeedbackSentPopup");
	}

	/// <summary>
	/// Returns early when ClearDataButton is not registered; otherwise it relabels that button with
	/// the fixed text "Contact Us".
	/// </summary>
	private void setClearDataButtonText() {
		if(!popupButtons.ContainsKey("ClearDataButton")) {
			return;
		}

		Text buttonText = popupButtons["ClearDataButton"].GetComponentInChildren<Text>();
		buttonText.text = "Contact Us";
	}

	/// <summary>
	/// Both buttons are read with the indexer, so LogoutButton and LoginButton must be registered
	/// or a KeyNotFoundException is thrown. The label goes into the I2 Localization parameter _D_P_
	/// on each button's first LocalizationParamsManager.
	/// </summary>
	private void setFacebookText() {
		I2.Loc.LocalizationParamsManager logoutTextManager = popupButtons["LogoutButton"].GetComponentInChildren<I2.Loc.LocalizationParamsManager>();
		I2.Loc.LocalizationParamsManager loginTextManager = popupButtons["LoginButton"].GetComponentInChildren<I2.Loc.LocalizationParamsManager>();

		string loginBtnText  = string.Empty;
		string logoutBtnText = string.Empty;

		loginBtnText  = "Log in";
		logoutBtnText = "Log out";

		logoutTextManager.SetParameterValue("_D_P_",logoutBtnText, true);
		loginTextManager.SetParameterValue("_D_P_",loginBtnText, true);
	}

	/// <summary>
	/// The analytics event is recorded even when no GooglePlayServiceManager exists; only the
	/// sign-in call itself is skipped.
	/// </summary>
	private void handleSigninGPService() {
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordGoogleServicesLoginButtonTapped("MenuPopup");
		}

		if(GooglePlayServiceManager.Getinstance() == null) {
			return;
		}
		GooglePlayServiceManager.Getinstance().SignIn();
	}

	private void handleSignoutGPService() {
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordGoogleServicesLogoutButtonTapped("MenuPopup");
		}

		if(GooglePlayServiceManager.Getinstance() == null) {
			return;
		}
		GooglePlayServiceManager.Getinstance().SignOut();
	}

	/// <summary>
	/// As with sign-in and sign-out, the tap is recorded first, and the method returns before any
	/// other step when the Google Play manager is absent.
	/// </summary>
	private void handleShowAchievement() {
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordGoogleServicesShowAchievementsButtonTapped("MenuPopup");
		}

		if(GooglePlayServiceManager.Getinstance() == null) {
			return;
		}

		GooglePlayServiceManager.Getinstance().ShowAchievementUI();

		Debug.Log("MenuPopup: Permission: android.permission.GET_ACCOUNTS : " + PermissionCheck.GetInstance().HasPermission("android.permission.GET_ACCOUNTS"));
		Debug.Log("MenuPopup: DeviceID: " + SystemInfo.deviceUniqueIdentifier);
	}

	private void handleUnlockAchievement() {
		if(GooglePlayServiceManager.Getinstance() == null) {
			return;
		}

		GooglePlayServiceManager.Getinstance().UnlockAchievement("YOUR_ACHIEVEMENT_ID");
	}

	/// <summary>
	/// The bool argument is ignored and the mute flag is simply flipped. Toggle and SoundManager
	/// stay in agreement only because setupToggleStatus synced the toggle from the mute flag before
	/// this handler was attached.
	/// </summary>
	private void handleMusicToggle(bool on) {
		SoundManager.Instance.ToggleBGMMute();

		if(ATManager.Instance != null)
		{
			ATManager.Instance.RecordToggleSound("Music", "MenuPopup");
		}
	}

	private void handleSoundToggle(bool on) {
		SoundManager.Instance.ToggleSFXMute();

		if(ATManager.Instance != null)
		{
			ATManager.Instance.RecordToggleSound("SoundEffects", "MenuPopup");
		}
	}

	private void handleAmbientToggle(bool on) {
		SoundManager.Instance.ToggleAmbienceMute();

		if(ATManager.Instance != null)
		{
			ATManager.Instance.RecordToggleSound("Ambience", "MenuPopup");
		}
	}

	/// <summary>
	/// Requests the "adsOutOfSlam" placement. showAdsFail is passed as the failure callback and
	/// receives the placement name.
	/// </summary>
	private void handleOutOfSlamAds() {
		if(AbstractAdsController.GetInstance() != null ) {
			Debug.Log("MenuPopup:handleOutOfSlamAds");
			AbstractAdsController.GetInstance().ShowAds("adsOutOfSlam", showAdsFail);
		}
	}

	private void handleClearStackAds() {
		if(AbstractAdsController.GetInstance() != null ) {
			Debug.Log("MenuPopup:handleClearStackAds");
			AbstractAdsController.GetInstance().ShowAds("adsStackClear", showAdsFail);
		}
	}

	/// <summary>
	/// Only logs the device ID and the player ID; no ad is shown.
	/// </summary>
	private void handleFlyAds() {
		Debug.Log("MenuPopup:handleFlyAds UID: " + UniqueIdentifiers.Inst.GetDeviceID());
		Debug.Log("MenuPopup:handleFlyAds UserID: " + UserManager.Instance.User.PlayerID);
	}


	private void showAdsFail(string placement) {
		Debug.Log("MenuPopup:showAdsFail : " + placement);
	}

	private void initVideoAds() {


	}

	/// <summary>
	/// A ticked toggle means the channel is audible, so each toggle is set to the negation of its
	/// muted flag.
	/// </summary>
	private void setupToggleStatus() {
		setMusicToggle(!SoundManager.Instance.BGMMuted);
		setSoundToggle(!SoundManager.Instance.SFXMuted);
		setAmbientToggle(!SoundManager.Instance.AmbienceMuted);
	}

	/// <summary>
	/// getToggleByName's result is dereferenced without a check, so a toggle named ToggleMusic must
	/// exist. The same applies to the sound and ambience setters.
	/// </summary>
	private void setMusicToggle(bool ticked) {
		Toggle toggle = getToggleByName("ToggleMusic");
		toggle.interactable = false;
		toggle.isOn = ticked;
		toggle.interactable = true;
	}

	private void setSoundToggle(bool tikced) {
		Toggle toggle = getToggleByName("ToggleSound");
		toggle.interactable = false;
		toggle.isOn = tikced;
		toggle.interactable = true;
	}

	private void setAmbientToggle(bool tikced) {
		Toggle toggle = getToggleByName("ToggleAmbience");
		toggle.interactable = false;
		toggle.isOn = tikced;
		toggle.interactable = true;
	}

	/// <summary>
	/// LoginFacebookAsGuest answers through a callback. On SwitchAccount, the user passed to it is
	/// the account already linked to Facebook, and ReplaceAccountsPopup is filled with that account
	/// on the Facebook side and the current guest on the Guest side. OldPlayerId receives the
	/// Facebook account's PlayerID. Any other result just re-applies the Login/Logout visibility.
	/// </summary>
	private void handleLoginButton() {
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordTapLoginFacebook("MenuPopup");
		}

		UserManager.Instance.User.LoginFacebookAsGuest((User.LoginResult result, User user) => {
			if (result == User.LoginResult.SwitchAccount) {
				RectTransform popup = PopupManager.Instance.SpawnPopup("ReplaceAccountsPopup", false, true, false);
				ReplaceAccountsPopup replaceAccountPopup = popup.GetComponent<ReplaceAccountsPopup>();

				replaceAccountPopup.SetUsers(UserManager.Instance.User, user);

				replaceAccountPopup.FacebookNameText.text = user.DisplayName;
				replaceAccountPopup.FacebookLevelAmount.text = user.Level.ToString();
				replaceAccountPopup.FacebookCoinAmount.text = user.Coins.ToString();
				replaceAccountPopup.FacebookCouponAmount.text = user.Bills.ToString();
				replaceAccountPopup.FacebookCapsAmount.text = user.CapsSum.ToString();

				replaceAccountPopup.OldPlayerId = user.PlayerID;

				replaceAccountPopup.GuestCapsAmount.text = UserManager.Instance.User.CapsSum.ToString();
				replaceAccountPopup.GuestCoinAmount.text = UserManager.Instance.User.Coins.ToString();
				replaceAccountPopup.GuestCouponAmount.text = UserManager.Instance.User.Bills.ToString();
				replaceAccountPopup.GuestLevelAmount.text = UserManager.Instance.User.Level.ToString();
			} else {
				setLoginLogoutButtons();
			}
		});
	}

	/// <summary>
	/// Analytics is recorded before UserManager.Reset, while the Facebook analytics data is still
	/// read here. The game is then restarted with reason Logout, and the popup closes last.
	/// </summary>
	private void handleLogoutButton() {
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordTapLogoutFacebook(FacebookManager.Instance.Analytics.data, "MenuPopup");
		}

		UserManager.Instance.Reset();
		SceneManager.Instance.RestartGame(SceneManager.RestartReason.Logout);
		ClosePopup();
	}

	private void hideGodModeButton() {
		for(int i = 0; i < godModeUI.Count; ++i) {
			godModeUI[i].gameObject.SetActive(false);
		}
	}

	private void handleFollowFacebookButton() {
		if(ShareManager.Instance != null) {
			ShareManager.Instance.OpenFollowUsLink(ShareManager.SocialType.Facebook);
		}
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordTapFacebookLike("MenuPopup");
		}
	}

	private void handleFollowTwitterButton() {
		if(ShareManager.Instance != null) {
			ShareManager.Instance.OpenFollowUsLink(ShareManager.SocialType.Twitter);
		}
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordTapFollowTwitter("MenuPopup");
		}
	}

	private void handleFollowInstagramButton() {
		if(ShareManager.Instance != null) {
			ShareManager.Instance.OpenFollowUsLink(ShareManager.SocialType.Instagram);
		}
		if(ATManager.Instance != null) {
			ATManager.Instance.RecordTapFollowInstagram("MenuPopup");
		}
	}

	/// <summary>
	/// Builds a mailto URL whose address, subject and body are each URL-escaped. The body carries
	/// device, player and Facebook IDs, game version, platform, device model and OS version under a
	/// separator line. When there is no Facebook ID, a fixed "No facebook account register" text is
	/// used instead.
	/// </summary>
	private void emailUs() {
		string email = escapeURL("support+SS@helpdesk.example");
		string subject = escapeURL("Super Slam Support");
		string facebookId = string.IsNullOrEmpty( FacebookManager.Instance.FacebookId) ?
	      "No facebook account register" :
		  FacebookManager.Instance.FacebookId;

		string body = "In English, please describe your issue below: \n\n\n" +
				" Please do not delete the text below this line\n" +
				" ==============================================\n" +
				" Device Id: " + SystemInfo.deviceUniqueIdentifier + "\n" +
				" User Id: " + UserManager.Instance.User.PlayerID + "\n" +
				" Facebook Id: " + facebookId + "\n" +
				" Game Version: " + Application.version + "\n" +
				" Platform: " + Application.platform + "\n" +
				" Device Model: " + SystemInfo.deviceModel + "\n" +
				" OS Version: " + SystemInfo.operatingSystem;
		// The DDU line is added only when the ID from UniqueIdentifiers differs from Unity's
		// deviceUniqueIdentifier, so support gets both values only when they differ.
		if(SystemInfo.deviceUniqueIdentifier != UniqueIdentifiers.Inst.GetDeviceID()) {
			body += string.Format("\n DDU: {0}", UniqueIdentifiers.Inst.GetDeviceID());
		}

		string mailTo = "mailto:" + email +
			        "?subject=" + subject +
			        "&body=" + escapeURL(body);
		Application.OpenURL(mailTo);
	}

	private string escapeURL(string url) {
		return WWW.EscapeURL(url).Replace("+","%20");
	}

	/// <summary>
	/// After the base close, the time scale returns to PogsManager's default, or to 1.0 when that
	/// manager is absent. PVP is made available again only when the user and its PVP object exist.
	/// </summary>
	public override void ClosePopup() {
		base.ClosePopup();

		if(PogsManager.Instance != null) {
			Time.timeScale = PogsManager.Instance.DefaultTimeScale;
		} else {
			Time.timeScale = 1.0f;
		}

		if(UserManager.Instance && UserManager.Instance.User != null && UserManager.Instance.User.PVP != null) {
			UserManager.Instance.User.PVP.IsAvailable = true;
		}
	}

	/// <summary>
	/// With these callbacks registered, later sign-in and sign-out results from the manager also
	/// update the three Google Play icons, not only the state read at open.
	/// </summary>
	private void setupCallbackForGooglePlay() {
		if(GooglePlayServiceManager.Getinstance() == null) {
			return;
		}

		GooglePlayServiceManager.Getinstance().SetupLoginLogoutCallback(googlePlayLoginCallback, googlePlayLogoutCallback);
	}

	/// <summary>
	/// Shows the icon set for the sign-in state at the moment the menu opens: a signed-in user is
	/// treated as a successful login callback.
	/// </summary>
	private void setupGoogleIcon() {
		if(GooglePlayServiceManager.Getinstance() == null) {
			return;
		}

		Debug.Log("MenuPopup:setupGoogleIcon");
		if(GooglePlayServiceManager.Getinstance().IsSignin) {
			googlePlayLoginCallback(true);
		} else {
			googlePlayLogoutCallback();
		}
	}

	/// <summary>
	/// Switches to the signed-in set: Logout and Achievement shown, Login hidden (the signed-out set
	/// when the sign-in failed). Nothing changes
	/// unless all three buttons are registered and non-null.
	/// </summary>
	private void googlePlayLoginCallback(bool success) {
		Debug.Log("Menupopup:googlePlayLoginCallback Success: " + success);
		if(popupButtons == null || !popupButtons.ContainsKey("GooglePlay_Login") ||
			!popupButtons.ContainsKey("GooglePlay_Logout") ||
			!popupButtons.ContainsKey("GooglePlay_Achievement")) {
			return;
		}

		Debug.Log("Menupopup:googlePlayLoginCallback SetIcon: " + success);
		if(popupButtons["GooglePlay_Login"] == null || popupButtons["GooglePlay_Logout"] == null ||
			popupButtons["GooglePlay_Achievement"] == null) {
			return;
		}

		popupButtons["GooglePlay_Login"].gameObject.SetActive(!success);
		popupButtons["GooglePlay_Logout"].gameObject.SetActive(success);
		popupButtons["GooglePlay_Achievement"].gameObject.SetActive(success);
	}

	/// <summary>
	/// Shows only the Login icon, with the same guards as the login callback: all three keys must
	/// be registered and their buttons non-null.
	/// </summary>
	private void googlePlayLogoutCallback() {
		Debug.Log("Menupopup:googlePlayLogoutCallback Success");
		if(popupButtons == null || !popupButtons.ContainsKey("GooglePlay_Login") ||
			!popupButtons.ContainsKey("GooglePlay_Logout") ||
			!popupButtons.ContainsKey("GooglePlay_Achievement")) {
			return;
		}

		Debug.Log("Menupopup:googlePlayLogoutCallback SetIcon");
		if(popupButtons["GooglePlay_Login"] == null || popupButtons["GooglePlay_Logout"] == null ||
			popupButtons["GooglePlay_Achievement"] == null) {
			return;
		}

		popupButtons["GooglePlay_Login"].gameObject.SetActive(true);
		popupButtons["GooglePlay_Logout"].gameObject.SetActive(false);
		popupButtons["GooglePlay_Achievement"].gameObject.SetActive(false);
	}

	/// <summary>
	/// Deactivates all three Google Play icons, with the same registry and null guards as the two
	/// callbacks.
	/// </summary>
	private void hideAllGooglePlayIcon() {
		Debug.Log("Menupopup:hideAllGooglePlayIcon");
		if(popupButtons == null || !popupButtons.ContainsKey("GooglePlay_Login") ||
			!popupButtons.ContainsKey("GooglePlay_Logout") ||
			!popupButtons.ContainsKey("GooglePlay_Achievement")) {
			return;
		}

		Debug.Log("Menupopup:googlePlayLogoutCallback SetIcon");
		if(popupButtons["GooglePlay_Login"] == null || popupButtons["GooglePlay_Logout"] == null ||
			popupButtons["GooglePlay_Achievement"] == null) {
			return;
		}

		popupButtons["GooglePlay_Login"].gameObject.SetActive(false);
		popupButtons["GooglePlay_Logout"].gameObject.SetActive(false);
		popupButtons["GooglePlay_Achievement"].gameObject.SetActive(false);

	}
}
