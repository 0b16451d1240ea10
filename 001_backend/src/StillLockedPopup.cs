using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when the player asks to unlock a set's slammer before it can be unlocked: how many of the
/// set's caps are still missing. OK or close closes it.
/// </summary>
public class StillLockedPopup : BasePopup
{
	[SerializeField]
	private Text displayText;

	/// <summary>
	/// {0} is the number of caps still missing, {1} the set's name.
	/// </summary>
	public string DisplayFormat = "Collect {0} more caps of {1} to unlock its slammer.";

	public void setDisplayText(int remainingCaps, string setName)
	{
		displayText.text = string.Format(DisplayFormat, remainingCaps, setName);
	}

	public override void SetupButtons()
	{
		base.SetupButtons();

		setupOnClickEventforButton("OkButton", ClosePopup);
		setupOnClickEventforButton("CloseButton", ClosePopup);
	}
}
