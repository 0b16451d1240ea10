/*
 * Tells the player that the opponent left; OK and the back button both close the popup, then open
 * ResultPopup, or exit multiplayer in the debug main scene.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.Events;
using UnityEngine.UI;

public class OpponentGonePopup : BasePopup {
    public override void Start() {
        base.Start();
        setupOnClickEventforButton("OkButton",  HandleOkay);
    }

    private void HandleOkay() {
        ClosePopup();
        if (!MainScene.Instance.DebugMainScene) {
            PopupManager.Instance.SpawnPopup("ResultPopup");
        } else {
            SpaceController.Instance.ExitMultiplayer();
        }
    }

    public override void HandleBackButton() {
        HandleOkay();
    }
}
