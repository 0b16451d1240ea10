/*
 * OkayButton hides this popup and, through the HidePopup override, spawns TempPopup3. CloseButton
 * just closes it.
 */
using UnityEngine;

public class TempPopup2 : BasePopup {
	public override void Start () {
		base.Start();

		setupOnClickEventforButton("OkayButton", HidePopup);
		setupOnClickEventforButton("CloseButton", ClosePopup);
	}

	public override void HidePopup() {
		base.HidePopup();

		PopupManager.Instance.SpawnPopup("TempPopup3");
	}
}
