/*
 * Builds a scrollable checklist of invitable friends and sends invites for the checked ones. Start
 * collects the list rows already placed under listElement and uses the first row as a template. It
 * then asks FacebookManager for friends, and showFriends handles the reply. updateContentItems
 * clones one row per extra friend and ties every toggle to the selection bar, so row i must always
 * stand for invitableFriends[i]. The bar, the counter text and the invite button all recount
 * checked toggles rather than keep a running total.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using backend;
public class InviteForSlamsPopup : BasePopup
{
    [SerializeField]
    private RectTransform listElement;
    [SerializeField]
    private int MaximumFriends;
    private int currentFriend;
    private InvitableFriendList invitableFriendList;
    private List<InvitableFriend> invitableFriends;
    [SerializeField]
    private float spawnContentYOffset;
    private ScrollRect listScrollRect;
    private bool loading;

    public InviteForSlamsPopup() { }

    /// <summary>
    /// Row i holds the toggle for invitableFriends[i]; index 0 is the template that every clone
    /// copies.
    /// </summary>
    private List<RectTransform> contentsList = new List<RectTransform>();
    public override void Start()
    {
        base.Start();
        // Must run first, because the next line and every later lookup read contentsList[0].
        registerListItems();
        // Content 1 button (Toggle) set it to be always unchecked
        (contentsList[0].transform.Find("Toggle")).GetComponent<Toggle>().isOn = false;
        invitableFriends = new List<InvitableFriend>();
        listScrollRect = transform.FindChild("ListPanel").GetComponent<ScrollRect>();
        // setStartUpValues sets loading back to true, so paging in Update stays off until the
        // first reply arrives.
        loading = false;
        setStartUpValues();
        registerMainButtons();
        // showFriends runs as the callback once the load finishes.
        FacebookManager.Instance.LoadInvitableFriends(showFriends);
    }

    /// <summary>
    /// The template row shows the first friend and the clones the others. A failed load leaves
    /// the list empty.
    /// </summary>
    private void showFriends(InvitableFriendList friendList)
    {
        // Unity reports a destroyed object as equal to null, so a reply that arrives after the
        // popup is gone is dropped.
        if (friendList == null || this == null)
        {
            return;
        }
        invitableFriendList = friendList;
        // Appends rather than replaces, so a later page extends the list and updateContentItems
        // clones only the rows still missing.
        invitableFriends.AddRange(friendList.invitableFriends);
        contentsList[0].gameObject.SetActive(invitableFriends.Count > 0);
        updateContentItems();
        loading = false;
    }

    void Update()
    {
        // A normalized position of 0 is the bottom of a ScrollRect, so this fires once the user
        // scrolls to within 1% of the end and nextUrl shows another page exists.
        if(!loading && invitableFriendList.nextUrl != null && listScrollRect.verticalNormalizedPosition < 0.01f){
            LoadMoreUser();
        }
    }

    void LoadMoreUser(){
        // While loading is true, Update stops calling here again until showFriends clears it.
        loading = true;
    }

    private void setStartUpValues()
    {
        Text itemForSlamsText = getUITextComponent("AmountText");
        itemForSlamsText.text = "0/" + "350";
        contentsList[0].gameObject.SetActive(false); // Content 1 is replacable.
        loading = true;

        // The invitable friends are part of invitable friend list object
        invitableFriendList = new InvitableFriendList();
        // Overrides any value set in the Inspector, so every clone after the first sits 70 units
        // below the previous one.
        spawnContentYOffset = -70f;
    }

    private void registerListItems()
    {
        if (listElement.childCount > 0)
        {
            for (int i = 0; i < listElement.childCount; i++)
            {
                contentsList.Add((listElement.GetChild(i).GetComponent<RectTransform>()) as RectTransform);
            }
        }
    }

    private void updateContentItems()
    {
        //Figure out where to spawn new content
        Vector3 spawnPosition = contentsList[0].transform.position;

        Vector3 newPosition = spawnPosition;

        // For example, a template at y = 0 puts the first clone at -68.45 and the next at -138.45.
        newPosition.y += -68.45f;

        int currentContentNumber = 0;
        if (contentsList.Count > 0)
        {
            // Rows that already exist are reused, so clones start at the first friend index that
            // has no row yet.
            currentContentNumber = contentsList.Count;
            for (int i = currentContentNumber; i < invitableFriends.Count; ++i)
            {
                //create clone of original content
                RectTransform newContent = Instantiate(contentsList[0], newPosition, Quaternion.identity) as RectTransform;
                newContent.SetParent(listElement.transform);
                // Also need to set local sacle to 1 or you're going to have a bad time
                newContent.localScale = contentsList[0].localScale;
                // Rename it
                newContent.name = ("Content " + (i + 2));
                // Moves the next clone down by spawnContentYOffset.
                newPosition.y += spawnContentYOffset;

                // Add content to the list
                contentsList.Add(newContent);
            }
        }

        Text nameLabel;

        for (int i = 0; i < invitableFriends.Count; ++i)
        {
            nameLabel = contentsList[i].transform.Find("Toggle").Find("NameLabel").GetComponent<Text>();
            nameLabel.text = invitableFriends[i].name;
            Toggle toggle = contentsList[i].transform.Find("Toggle").GetComponent<Toggle>();
            // Remove listener if there is one
            toggle.onValueChanged.RemoveListener(OnListCheckChanged);
            // Add new listener
            toggle.onValueChanged.AddListener(OnListCheckChanged);
        }

        // Only rows created in this call are cleared; rows that were already there keep their
        // check state.
        for (int i = currentContentNumber; i < contentsList.Count; ++i)
        {
            contentsList[i].transform.Find("Toggle").GetComponent<Toggle>().isOn = false;
        }
    }

    private void OnListCheckChanged(bool selected)
    {
        // The argument only moves the unused running counter; both bar parts recount checked rows
        // themselves.
        updateBarStatus(selected ? 1 : -1);
    }

    private void printDebugItems()
    {
        if (contentsList.Count > 0)
        {
            foreach (RectTransform obj in contentsList)
            {
                Debug.Log("<color=yellow>" + obj.name + "</color>");
            }
        }
    }

    private void registerMainButtons()
    {
        // Register close button
        setupOnClickEventforButton("CloseButton", ClosePopup);
        // Register invite button
        setupOnClickEventforButton("InviteButton", handleInviteButton);
        // Register select all button
        setupOnClickEventforButton("SelectAllButton", handleSelectAllButton);
    }

    private void handleSelectAllButton()
    {
        List<RectTransform> checkedItems = getCheckedItems();
        // Checks every row unless all rows are already checked. For example, 3 of 5 checked gives
        // select all, and 5 of 5 gives clear all. Each toggle change fires OnListCheckChanged,
        // which refreshes the bar.
        bool shouldSelectAll = !(checkedItems.Count >= contentsList.Count);
        for (int i = 0; i < contentsList.Count; ++i)
        {
            // Select all item if number of selected item is small than total number of contents item
            setCheckMarkStatusOnItem(i, shouldSelectAll);
        }
    }

    private void handleInviteButton()
    {
        InvitableFriend[] ids = GetSelectedFriends();
        // With nothing selected the popup stays open and nothing is sent.
        if(ids.Length > 0){
           UserManager.Instance.User.InviteFriend(ids);
           ClosePopup();
        }
    }

    private void updateBarStatus(int number)
    {
        setBarLevel(number);
        setBarText(number);
    }

    private void setBarLevel(int number)
    {
        Image barImage = gameObject.transform.FindChild("BarImage").GetComponent<Image>();
        // For example, 35 selected with MaximumFriends at 350 fills the bar to 0.1.
        float val = (float)GetSelectedFriends().Length / (float)MaximumFriends;
        barImage.fillAmount = val;
    }

    private void setBarText(int invites)
    {
        Text itemForSlamsText = getUITextComponent("AmountText");
        currentFriend += invites;
        // Caps the running count at MaximumFriends. The text below shows the recounted selection
        // instead.
        currentFriend = currentFriend <= MaximumFriends ? currentFriend : MaximumFriends;
        itemForSlamsText.text = string.Format("{0} / {1}", GetSelectedFriends().Length, MaximumFriends);
    }

    private Text getUITextComponent(string childPath)
    {
        Text textComponent = gameObject.transform.FindChild(childPath).GetComponent<Text>();
        return textComponent;
    }

    private RectTransform getIndividualItem(int index = 0)
    {
        // Returns null when there are no rows or the index is past the end.
        if (contentsList == null || contentsList.Count <= 0 || index >= contentsList.Count)
        {
            return null;
        }

        return contentsList[index];
    }

    private InvitableFriend[] GetSelectedFriends()
    {
        List<InvitableFriend> returnValue = new List<InvitableFriend>();
        for (int i = 0; i < contentsList.Count; ++i)
        {
            // Check status of toggle
            if(contentsList[i].Find("Toggle").GetComponent<Toggle>().isOn){
                // Relies on row i matching friend i, as updateContentItems arranges.
                returnValue.Add(invitableFriends[i]);
            }
        }

        return returnValue.ToArray();
    }

    private List<RectTransform> getCheckedItems()
    {
        if (contentsList == null || contentsList.Count <= 0)
        {
            return null;
        }

        List<RectTransform> checkedItems = new List<RectTransform>();

        for (int i = 0; i < contentsList.Count; ++i)
        {
            if (getCheckMarkStatusOnItem(i))
            {
                checkedItems.Add(getIndividualItem(i));
            }
        }

        return checkedItems;
    }

    private void setNameLabelText(int index, string name)
    {
        Text nameText = getUITextComponent("Toggle/NameLabel");
        nameText.text = name;
    }

    private void setCheckMarkStatusOnItem(int index, bool check = false)
    {
        Toggle checkMark = getIndividualItem(index).FindChild("Toggle").GetComponent<Toggle>();
        checkMark.isOn = check;
    }

    private bool getCheckMarkStatusOnItem(int index)
    {
        Toggle checkMark = getIndividualItem(index).FindChild("Toggle").GetComponent<Toggle>();
        return checkMark.isOn;
    }
}
