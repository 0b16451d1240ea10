/*
 * Yes/No or OK confirmation popup: callers fill the localized texts through SetHeadlineText,
 * SetInfoText and the button-text setters, then SetStyle chooses the button layout and makes each
 * shown button close the popup. Extra handlers go on through the two Attach methods and run
 * alongside that close listener.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// A generic Yes / No Confirmation popup
/// </summary>
public class ConfirmPopup : BasePopup
{
	public LocalizationParamsManager headlineText;
	public LocalizationParamsManager infoText;
	public Button yesButton;
	public LocalizationParamsManager yesButtonText;
	public Button noButton;
	public LocalizationParamsManager noButtonText;
	/// <summary>
	/// Stored by SetStyle; a value other than YesNo or OK is kept but changes nothing.
	/// </summary>
	protected PopupStyle style;
	private bool headlineSet;

	public override void Start()
	{
		base.Start ();

		// The headline stays hidden until SetHeadlineText shows it. A headline set before Start is
		// left visible here.
		if (!headlineSet)
			headlineText.gameObject.SetActive(false);	
	}


  
	/// <summary>
	/// Also records headlineSet so that Start, if it runs later, leaves the headline visible.
	/// </summary>
	public void SetHeadlineText(string headline)
	{
		headlineSet = true;
		headlineText.gameObject.SetActive (true);
		headlineText.SetParameterValue("_D_P_", headline, true);
	}
	public void SetInfoText(string info)
	{		
		infoText.SetParameterValue("_D_P_", info, true);
	}
	public void SetYesOrOKButtonText(string text)
	{		
		yesButtonText.SetParameterValue("_D_P_", text, true);
	}
	public void SetNoButtonText(string text)
	{		
		noButtonText.SetParameterValue("_D_P_", text, true);
	}


	public void SetStyle(PopupStyle style)
	{
		this.style = style;
		switch (style)
		{
			case PopupStyle.YesNo:
				SetYesNoStyle();
				break;
			case PopupStyle.OK:
				SetOKStyle();
				break;
		}
	}


	public void AttachOnClickEventToYesOrOKButton(UnityEngine.Events.UnityAction callbackMethod)
	{
		AttachOnClickEventToButton(yesButton, callbackMethod);
	}

	public void AttachOnClickEventToNoButton(UnityEngine.Events.UnityAction callbackMethod)
	{
		AttachOnClickEventToButton(noButton, callbackMethod);
	}
	/// <summary>
	/// Both buttons close the popup, and any caller callback attached to the same button also runs.
	/// </summary>
	protected void SetYesNoStyle()
	{
		noButton.gameObject.SetActive (true);
		SetYesOrOKButtonText ("Yes");
		SetNoButtonText ("No");
		AttachOnClickEventToYesOrOKButton (ClosePopup);
		AttachOnClickEventToNoButton (ClosePopup);
	}
	/// <summary>
	/// Hides the No button, so only the Yes/OK button remains to close the popup.
	/// </summary>
	protected void SetOKStyle()
	{
		noButton.gameObject.SetActive (false);
		SetYesOrOKButtonText ("OK");
		AttachOnClickEventToYesOrOKButton (ClosePopup);
	}
}
