/*
 * Popup whose OK and Close buttons both just close it.
 */
using UnityEngine;

public class InfoPopupPremium : BasePopup {
	public override void Start () {
		base.Start ();
		setupOnClickEventforButton ("OKButton", ClosePopup);
		setupOnClickEventforButton ("CloseButton", ClosePopup);
	}
}
