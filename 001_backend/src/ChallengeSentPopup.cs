/*
 * Popup whose OK button closes it; the handler is hooked after the base Start.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChallengeSentPopup : BasePopup
{
	public override void Start()
	{
		base.Start();
		this.setupOnClickEventforButton("OKButton", new UnityAction(this.ClosePopup));
	}
}
