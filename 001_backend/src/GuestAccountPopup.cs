/*
 * Lets the player continue as a guest or register with Facebook, then loads the main scene on
 * success or returns to the welcome popup on failure. The Facebook path is deferred: the button
 * only sets login_facebook, and the next OnGUI call does the work.
 */
using UnityEngine;

public class GuestAccountPopup : BasePopup {
	/// <summary>
	/// Set by the play button and cleared by OnGUI once registration starts; while it is set,
	/// further taps record no analytics.
	/// </summary>
	private bool login_facebook = false;

	public override void Start () {
		base.Start ();
		setupOnClickEventforButton ("PlayButton", handlePlayButton);
		setupOnClickEventforButton ("ContinueButton", handleContinueButton);
	}

	/// <summary>
	/// Closing with the back button also reopens the welcome popup.
	/// </summary>
	public override void HandleBackButton(){
		base.HandleBackButton ();
		PopupManager.Instance.SpawnPopup ("WelcomeGUI", false, true, false);
	}

	private void handlePlayButton () {
		if (!login_facebook) {
			login_facebook = true;

			if (ATManager.Instance != null) {
				ATManager.Instance.RecordTapLoginFacebook ("GuestAccountPopup");
			}
		}

	}

	private void OnGUI () {
		if (login_facebook) {
			ClosePopup ();
			MiniLoaderController.Instance.SpawnInGameLoader (true);
			backend.AnalyticsHelper.Instance.StartTimer (backend.AnalyticsHelper.TimerReason.Welcome);
			backend.UserManager.Instance.User.RegisterFacebook (result => {
				if (result == backend.User.LoginResult.Success) {
					Main.Instance.AccountLogin = true;					
					SceneManager.Instance.LoadScene (SceneManager.SceneToLoad.MainScene, true);
				} else {
					MiniLoaderController.Instance.HandleDestroyMiniLoader ();
					PopupManager.Instance.SpawnPopup ("WelcomeGUI", false, true, false);
				}
			});

			// Cleared right after the request so later OnGUI calls do not start it again.
			login_facebook = false;
		}
	}

	private void handleContinueButton () {
		if (ATManager.Instance != null) {
			ATManager.Instance.RecordTapLoginGuest ("GuestAccountPopup");
		}

		ClosePopup ();
		MiniLoaderController.Instance.SpawnInGameLoader (true);
		backend.AnalyticsHelper.Instance.StartTimer (backend.AnalyticsHelper.TimerReason.Welcome);
		backend.UserManager.Instance.User.RegisterGuest (result => {
			// On success, the account login is marked and the main scene loads. Failure is
			// logged and the player returns to the welcome screen.
			if (result == backend.User.LoginResult.Success) {
				Main.Instance.AccountLogin = true;
				SceneManager.Instance.LoadScene (SceneManager.SceneToLoad.MainScene, true);
			} else {
				Debug.LogWarning("Cannot log in as guest!");
				MiniLoaderController.Instance.HandleDestroyMiniLoader ();
				PopupManager.Instance.SpawnPopup ("WelcomeGUI", false, true, false);
			}
		});
	}
}
