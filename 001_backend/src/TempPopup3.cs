/*
 * Ends the chain: its only button, CloseButton, closes it.
 */
using UnityEngine;

public class TempPopup3 : BasePopup {
	public override void Start () {
		base.Start();

		setupOnClickEventforButton("CloseButton", ClosePopup);
	}
}
