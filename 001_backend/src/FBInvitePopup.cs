using UnityEngine;
using System.Collections.Generic;

public class FBInvitePopup : BasePopup
{
    public FBInviteElement inviteElementPrefab;
    public RectTransform container;

    private List<FBInviteElement> inviteElements;
    private backend.InvitableFriendList invitableFriendList;
    private int selectedCount;

    void Awake()
    {
        inviteElements = new List<FBInviteElement>();
    }

    public void SetData(backend.InvitableFriendList invitableFriendList)
    {
        this.invitableFriendList = invitableFriendList;
        int len = invitableFriendList.invitableFriends.Length;

        for (int i = 0; i < len; i++)
        {
            CreateElement(i);
        }

        // The count starts at the full list length, so every friend counts as selected. Each
        // element then reports changes as +1 or -1.
        selectedCount = len;
    }

    public void SendInvite()
    {
    }

    void CreateElement(int index)
    {
        FBInviteElement clone = Instantiate(inviteElementPrefab) as FBInviteElement;
        // The scale is copied first. SetParent with false keeps local values, so the clone keeps
        // the container's scale.
        clone.transform.localScale = container.localScale;
        clone.transform.SetParent(container, false);
        inviteElements.Add(clone);
        clone.SetData(invitableFriendList[index], index);
        clone.OnSelectValueChanged += HandleOnSelectStatusChanged;
    }

    void HandleOnSelectStatusChanged(bool isSelected)
    {
        selectedCount += isSelected ? 1 : -1;
        Debug.Log("Selected count: " + selectedCount);

    }
}
