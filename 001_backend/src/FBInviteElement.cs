using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One friend's row in FBInvitePopup: the friend's name and a toggle, on at first, that reports
/// each change through OnSelectValueChanged.
/// </summary>
public class FBInviteElement : MonoBehaviour
{
    [SerializeField]
    private Toggle selectToggle;
    [SerializeField]
    private Text nameText;

    public event Action<bool> OnSelectValueChanged;

    public backend.InvitableFriend Friend { get; private set; }

    public bool IsSelected { get { return selectToggle.isOn; } }

    public void SetData(backend.InvitableFriend friend, int index)
    {
        Friend = friend;
        // Named by index, as the popup registers its toggles by name.
        selectToggle.name = "FriendToggle" + index;
        nameText.text = friend.name;
        selectToggle.isOn = true;
        selectToggle.onValueChanged.AddListener(isOn => {
            if (OnSelectValueChanged != null)
            {
                OnSelectValueChanged(isOn);
            }
        });
    }
}
