using UnityEngine;

/// <summary>
/// Special popup for when the pvp match timeout for idleness
/// Only used by admins for now
/// </summary>
public class IdleTimeoutPopup : BasePopup {

    public override void Start()
    {
        base.Start();
        setupOnClickEventforButton("OkButton", HandleOkay);
    }

    private void HandleOkay()
    {
        ClosePopup();
        // In the normal main scene, the results popup is shown. In the debug main scene, the
        // player leaves multiplayer directly.
        if (!MainScene.Instance.DebugMainScene)
        {
            PopupManager.Instance.SpawnPopup("ResultPopup", false, false, false);
        }
        else
        {
            SpaceController.Instance.ExitMultiplayer();
        }
    }

    /// <summary>
    /// Back behaves exactly like OK.
    /// </summary>
    public override void HandleBackButton()
    {
        HandleOkay();
    }
}
