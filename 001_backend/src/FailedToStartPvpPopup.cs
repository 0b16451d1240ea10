using UnityEngine;

/// <summary>
/// Special popup to force the player to return to main in case the server does not
/// respond in time.
/// Used as fallback
/// </summary>
public class FailedToStartPvpPopup : BasePopup {

    public override void Start()
    {
        base.Start();
        setupOnClickEventforButton("OkButton", HandleOkay);
    }

    private void HandleOkay()
    {
        ClosePopup();
        SpaceController.Instance.ExitMultiplayer();
    }

    /// <summary>
    /// Back acts like OK, so the popup can only be left by exiting multiplayer.
    /// </summary>
    public override void HandleBackButton()
    {
        HandleOkay();
    }
}
