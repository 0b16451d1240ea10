/*
 * Lists invitable friends, one element per friend under the container, and sends invites to
 * whichever elements are selected. SetData must follow Awake, which creates the element list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using backend;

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

        // Starts at the friend count and moves with each element's selection event; SendInvite
        // reads IsSelected directly, so this count only feeds the log.
        selectedCount = len;
    }

    /// <summary>
    /// The selected friends get the invite for slams; with none selected the popup stays open.
    /// </summary>
    public void SendInvite()
    {
        var selected = inviteElements.Where(element => element.IsSelected).Select(element => element.Friend).ToArray();
        if (selected.Length > 0)
        {
            UserManager.Instance.User.InviteFriend(selected);
            ClosePopup();
        }
    }

    void CreateElement(int index)
    {
        // Each clone gets its index and the friend at that index, and reports selection changes
        // back to this popup.
        FBInviteElement clone = Instantiate(inviteElementPrefab) as FBInviteElement;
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
