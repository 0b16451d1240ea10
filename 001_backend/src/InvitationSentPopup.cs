using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "InviteSentPopup" prefab: tells the slams the invite earned.
/// </summary>
public class InvitationSentPopup : BasePopup
{
    [SerializeField]
    private Text slamsText;

    public override void Start()
    {
        base.Start();
        setupOnClickEventforButton("OkButton", ClosePopup);
    }

    public void SetText(int slams)
    {
        slamsText.text = string.Format("You got {0} slams from inviting friends!", slams);
    }
}
