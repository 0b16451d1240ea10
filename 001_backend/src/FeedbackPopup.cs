/*
 * Collects free-text feedback. Send emails it through a mailto link only when it reaches the word
 * minimum, but it always records the send, closes, marks the player as rated and shows
 * FeedbackSentPopup. Close and Cancel record a cancel and close.
 */
using UnityEngine;

public class FeedbackPopup : BasePopup {
#region Inspector Variables
	[SerializeField]
	private UnityEngine.UI.InputField inputField;
	[SerializeField]
	private int minimumWordLimit = 15;
#endregion

	public override void Start () {
		base.Start ();
	}

	public override void SetupButtons ()
	{
		base.SetupButtons ();

		setupOnClickEventforButton ("CloseButton", handleCancelButton);

		setupOnClickEventforButton ("SendButton", handleSendButton);

		setupOnClickEventforButton ("CancelButton", handleCancelButton);
	}

	private void handleCancelButton(){
		ATManager.Instance.RecordRateUsFeedbackCancel ();
		ClosePopup ();
	}

	private void handleSendButton(){
		string inputId = inputField.text;
		if (!string.IsNullOrEmpty (inputId)) {
			// Words are runs between single spaces, so "great game  love it" counts 4; text below
			// minimumWordLimit is dropped without emailing.
			string[] words = inputId.Split (new string[]{ " " }, System.StringSplitOptions.RemoveEmptyEntries);
			if (words.Length >= minimumWordLimit) {
				emailUs (inputId);
			}
		}
		ATManager.Instance.RecordRateUsFeedbackSend ();
		ClosePopup ();

		PlayerPrefs.SetInt ("AlreadyRated", 1);

		RectTransform spawnedPopup = PopupManager.Instance.SpawnPopup("FeedbackSentPopup", false, false, false);
		FeedbackSentPopup feedbackSentPopup = spawnedPopup.GetComponent<FeedbackSentPopup> ();
		feedbackSentPopup.Init (false);
	}

	private void emailUs(string text)
	{
		string emailTo = escapeURL("support+SS@studio.example");
		string subject = escapeURL("Super Slam Feedbacks");
		string facebookId = string.IsNullOrEmpty (backend.FacebookManager.Instance.FacebookId) ?"No facebook account register": backend.FacebookManager.Instance.FacebookId;
		string body = escapeURL(text + "\n ==============================================\n Device Id:"+ SystemInfo.deviceUniqueIdentifier + "\n User Id: " + backend.UserManager.Instance.User.PlayerID + "\n Facebook Id: " + facebookId + "\n Game Version: " + Application.version + "\n Platform: " + Application.platform + "\n Device Model: " + SystemInfo.deviceModel + "\n OS Version: " + SystemInfo.operatingSystem);
		Application.OpenURL("mailto:" + emailTo + "?subject=" + subject + "&body=" + body);	
	}

	private string escapeURL(string url){
		return UnityEngine.WWW.EscapeURL(url).Replace("+","%20");
	}
}
