using UnityEngine.UI;

/// <summary>
/// Feedback Sent Popup script
/// This popup tells the player that the rating form they submitted
/// has been sent succesfully and they will be notifed once the we get
/// the necessary update for the game.
/// </summary>
public class FeedbackSentPopup : BasePopup
{
	#region Inspector Variables
	[UnityEngine.SerializeField]
	private Text mainText;
	#endregion

	/// <summary>
	/// Only sends analytics: true records store-rating thanks, false records feedback thanks.
	/// </summary>
	public void Init (bool isRateUs)
	{
		sendAnalyticEvent (isRateUs);
	}

	private void sendAnalyticEvent (bool isRateUs)
	{
		if (isRateUs) {
			ATManager.Instance.RecordRateUsThanksStore ();
		} else {
			ATManager.Instance.RecordRateUsThanksFeedback ();
		}
	}

	/// <summary>
	/// Wired during base.Start, before the default click sounds.
	/// </summary>
	public override void SetupButtons ()
	{
		base.SetupButtons ();

		setupOnClickEventforButton ("OkButton", ClosePopup);

		setupOnClickEventforButton ("CloseButton", ClosePopup);
	}
}
