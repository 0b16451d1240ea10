using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when a slam refill bought from OutOfSlamsPopup has been credited: the slams before and
/// after it. OK closes it.
/// </summary>
public class PurchaseConfirmationForOutOfSlamPopup : BasePopup
{
	[SerializeField]
	private Text slamsBeforeText;
	[SerializeField]
	private Text slamsAfterText;

	public void SetSlamAmount(int before, int after)
	{
		slamsBeforeText.text = before.ToString();
		slamsAfterText.text = after.ToString();
	}

	public override void SetupButtons()
	{
		base.SetupButtons();

		setupOnClickEventforButton("OkButton", ClosePopup);
	}
}
