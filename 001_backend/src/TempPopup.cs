/*
 * OpenButton hides this popup and, through the HidePopup override, spawns TempPopup2. CloseButton
 * just closes it.
 */
using UnityEngine;

public class TempPopup : BasePopup {
	public override void Start () {
		base.Start();

		setupOnClickEventforButton("OpenButton", HidePopup);
		setupOnClickEventforButton("CloseButton", ClosePopup);
	}
	
	public override void HidePopup() {
		base.HidePopup();

		PopupManager.Instance.SpawnPopup("TempPopup2");
	}
}
