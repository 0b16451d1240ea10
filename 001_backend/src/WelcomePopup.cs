/*
 * Welcome screen offering Facebook login, guest play and language choice. Start ends the analytics
 * timer and reports the startup time. PlayButton only raises the login_facebook flag, and the next
 * OnGUI call acts on it: it closes the popup, shows a loader, restarts the timer and registers
 * with Facebook. Success loads the main scene, and failure removes the loader and spawns
 * WelcomeGUI again.
 */
using UnityEngine;

public class WelcomePopup : BasePopup
{
	bool login_facebook = false;
	
	public override void Start ()
	{
		base.Start();

		setupOnClickEventforButton("PlayButton", handlePlayButton);
		setupOnClickEventforButton("GuestButton", handleGuestButton);
		setupOnClickEventforButton("ButtonLanguage", handleLanguageButton);
		login_facebook = false;

		// EndTimer's elapsed value is passed on only when the analytics manager exists.
		long welcome_startup_time = backend.AnalyticsHelper.Instance.EndTimer();
		if (ATManager.Instance != null) {
			ATManager.Instance.RecordWelcomeStartupTime(welcome_startup_time);
		}
	}

	public override void HandleBackButton ()
	{
		PopupManager.Instance.ShowExitPopup ();
	}

	public void handleLanguageButton()
	{
		PopupManager.Instance.SpawnPopup("LanguagePopup");
	}

	void handleGuestButton()
	{
		if (ATManager.Instance != null) {
			ATManager.Instance.RecordTapLoginLater("WelcomePopup");
		}
		// Closes the popup before spawning the guest account popup in its place.
		ClosePopup();
		PopupManager.Instance.SpawnPopup("GuestAccountPopup");
	}
	
	void OnGUI()
	{
		if (login_facebook)
		{
			ClosePopup();
			// The flag is cleared at once because OnGUI can run several times per frame, so
			// registration starts only once.
			login_facebook = false;
			MiniLoaderController.Instance.SpawnInGameLoader(true);
			if(LoadingBarController.Instance!=null)
			{
				LoadingBarController.Instance.HideLoadingBar(false);
			}
			backend.AnalyticsHelper.Instance.StartTimer(backend.AnalyticsHelper.TimerReason.Welcome);
			backend.UserManager.Instance.User.RegisterFacebook((backend.User.LoginResult result) =>
			{
				if (result == backend.User.LoginResult.Success)
				{
					Main.Instance.AccountLogin = true;
					SceneManager.Instance.LoadScene(SceneManager.SceneToLoad.MainScene,true);
				}
				else
				{
					MiniLoaderController.Instance.HandleDestroyMiniLoader();
					PopupManager.Instance.SpawnPopup("WelcomeGUI", false, true);
				}

			});
		}
	}
	
	void handlePlayButton()
	{
		// Repeated taps before OnGUI picks up the flag record the analytics event only once.
		if(!login_facebook)
		{
			login_facebook = true;
			if (ATManager.Instance != null) {
				ATManager.Instance.RecordTapLoginFacebook("WelcomePopup");
			}
		}
	}
}
