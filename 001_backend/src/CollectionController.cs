/*
 * Lays out the sets from PogsDatabase.SetDataLookup as PogStack objects, StackLocations.Length to
 * a page, on a swiping stackPageController that holds only three page slots (previous, current,
 * next) of instantiated stacks and refills the off-screen slot as pages turn. Selecting a stack
 * moves it to OpenStackPosition and hands it and its neighbouring stacks to capPageController, so
 * swiping cap pages walks set by set across stack page boundaries and turns the stack page along
 * with it. An optional trailing coming-soon page holds no sets and shows one shared text object
 * instead. Coroutines serialize every transition through the shared AnimationBusy flag, and the
 * Can* properties gate input on that flag and on the page controllers' movement. Initialization
 * waits for the database and asset bundles and ends by exiting the collection, so EnterCollection
 * must run before the screen responds to input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CollectionController : MonoBehaviour
{
	#region GAME_OBJECTS
	[Header("Debug")]
	public GameObject TierTestGO;

	[Header("General")]
    public Transform[] StackLocations;
    public GameObject StacksUI;

    [Header("Cap Page")]
    public GameObject EquipButton;
	public GameObject CloseButton;
	public GameObject UnlockSlammerButton;
	public Image SlammerUnlockReadyImage;
	public Image SlammerUnlockNotReadyImage;
	public GameObject StackProgress;
	public Image StackProgressBar;
	public Image StackProgressUnlockedIcon;
	public Image StackProgressLockedIcon;
	public Text StackProgressText;
	public PageIndicator DotsIndicator;
	public RectTransform CollectionDisplay;
	public PageController stackPageController;
	public PageController capPageController;

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so other components can reach the controller
	/// only while it is alive; if several exist, the last to wake wins.
	/// </summary>
	public static CollectionController Instance;

	[Header("Pogs' Stuff")]
    public PogStackUI[] PogStacksUI;
    public PogStack PogStackPrefab;
	/// <summary>
	/// Shown instead of the "owned/total" progress text once every cap of the set is owned.
	/// </summary>
	public string StackProgressReadyText = "Ready";

    public Transform OpenStackPosition;

	[Header("Cap Details")]
	public Text CapNameText;
	public Text CapCreditText;
    public Text CapDetailText;

	[Header("Coming Soon")]
	public bool ShowComingSoonPage = true;
	public GameObject ComingSoonTextPrefab;

	[Header("Unlock Tier")]
	public NewTierController UnlockTierPrefab;

	[Header("Tier Logo")]
	public GameObject TierLogoPrefab;

	public UnityEvent OnStartLoading;
	public UnityEvent OnFinishedLoading;
	public UnityEvent OnStackOpenBegin;
	public UnityEvent OnStackOpenEnd;
	public UnityEvent OnStackCloseBegin;
	public UnityEvent OnStackCloseEnd;
	public UnityEvent OnSetSlammerSuccess;
	public UnityEvent OnSetSlammerFailed;
	public UnityEvent OnUpdateTotalNotification;
	public UnityEvent OnUpdateTotalSlamerReadyToUnlock;

    #endregion

    #region PRIVATE_VARIABLES

    /// <summary>
    /// Null while browsing stack pages and set while cap pages are open; most checks branch on this
    /// to tell the two modes apart.
    /// </summary>
    private PogStack selectedStack;
    /// <summary>
    /// Location index of the selected stack within the current logical page, or -1 with no
    /// selection; the neighbour lookups step from this value.
    /// </summary>
    private int selectedStackIndex;
    /// <summary>
    /// Index of the zoomed-in cap, or -1; IsCapZoomingIn reads it, so it stays set until the
    /// zoom-out has fully finished.
    /// </summary>
    private int selectedPogIndex;
    /// <summary>
    /// Logical set page (0 = first sets), distinct from the page controllers' slot indices such as
    /// CurrentPageIndex, which only name which of the three instantiated slots is meant.
    /// </summary>
    private int currentPageIndex;
    /// <summary>
    /// Set when a cap swipe crosses into another stack page and cleared when the cap page change
    /// finishes; while set, UpdateBackground follows the cap swipe.
    /// </summary>
    private bool needUpdateCapPageBg;
	/// <summary>
	/// Marks a mouse release that happened while a popup was shown, so that release cannot also
	/// select a cap or slammer; cleared only on frames where stack input is handled.
	/// </summary>
	private bool isInputDownOnUI;
	/// <summary>
	/// Set at the start and cleared at the end of each transition coroutine; the Can* properties
	/// and SetCapPage read it to keep two transitions from overlapping.
	/// </summary>
	private bool AnimationBusy;
	private GameObject comingSoonText;

	#endregion

	#region PUBLIC_PROPERTIES

	public bool Loading { get; private set; }

	public int TotalNotificationCount { get; private set; }

	/// <summary>
	/// Last page index when counting the coming-soon page, else -1. Example: 10 sets over 4
	/// locations gives ceil(2.5) = 3 set pages plus 1, so the coming-soon page is index 3.
	/// </summary>
	public int ComingSoonPageIndex { get { return ShowComingSoonPage ? GetPageCount (includeComingSoonPage: true) - 1 : -1; } }

	public int TotalReadyToUnlockSlamer { get; private set; }

	/// <summary>
	/// True while this controller runs a transition or the open stack is animating by itself.
	/// </summary>
	public bool IsSelectedStackAnimationBusy { get { return AnimationBusy || (selectedStack != null && selectedStack.IsAnimationBusy); } }

	public bool IsStackSelected { get { return selectedStack != null; } }

	/// <summary>
	/// True from the start of a cap zoom-in until DeselectPogRoutine resets the index after the
	/// zoom-out.
	/// </summary>
	public bool IsCapZoomingIn { get { return selectedPogIndex != -1; } }

	public bool IsSlammerZoomingIn { get { return selectedStack != null && selectedStack.IsSlammerZoomingIn; } }

	public bool IsEnabled { get; set; }

	public bool ShouldHandleInputUpdate
	{
		get
		{
			// Per-frame pog and slammer input only runs with a stack open, nothing animating and
			// no popup shown.
			return IsStackSelected && !IsSelectedStackAnimationBusy && !PopupManager.Instance.IsDisplayingPopup ();
		}
	}

	public bool CanSelectPog
	{
		get
		{
			// Includes Input.GetMouseButtonUp, so it can only be true on the frame the primary
			// button is released.
			return IsEnabled && !AnimationBusy && Input.GetMouseButtonUp (0) && !IsCapZoomingIn && !IsSlammerZoomingIn && !capPageController.IsMoving && !isInputDownOnUI && !IsTutorialBlocked;
		}
	}

	public bool CanSelectSlammer
	{
		get
		{
			return !AnimationBusy && !IsCapZoomingIn && !IsSlammerZoomingIn && !capPageController.IsMoving && !isInputDownOnUI && !IsTutorialBlocked;
		}
	}

	public bool CanGoToPage
	{
		get
		{
			return !AnimationBusy && !stackPageController.IsMoving && !IsStackSelected && !IsTutorialBlocked;
		}
	}

	public bool CanSelectStack
	{
		get
		{
			return !AnimationBusy && !stackPageController.IsMoving && !IsStackSelected;
		}
	}

	public bool CanCloseStack
	{
		get
		{
            return !AnimationBusy && IsStackSelected && !IsSlammerZoomingIn && !IsCapZoomingIn;
		}
	}

	public bool CanEquipSlammer
	{
		get
		{
            return !capPageController.IsMoving && !IsSelectedStackAnimationBusy && !IsCapZoomingIn && !IsSlammerZoomingIn;
		}
	}

	public bool CanUnlockSlammer
	{
		get
		{
            return !IsSelectedStackAnimationBusy && !capPageController.IsMoving && !IsCapZoomingIn && !IsSlammerZoomingIn;
		}
	}

	public bool IsTutorialBlocked
	{
		get
		{
            // With no TutorialManager present the tutorial never blocks input.
            return TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete;
		}
	}

	public bool IsExiting { get; private set; }

	public bool IsEntering { get; private set; }

	#endregion

	#region UNITY_CALLBACKS

	void Awake()
	{
		// Set in Awake so other components' Start can already find the instance.
		Instance = this;

		// init
		selectedStackIndex = -1;
		// -1 marks "no stack" and "no cap" selected; IsCapZoomingIn and the neighbour lookups
		// depend on it.
		selectedPogIndex = -1;
		currentPageIndex = 0;
	}

	void Start()
	{
		InitPogStacks();
	}

    #endregion

    #region CORE_FUNCTIONS

    public void InitPogStacks()
    {
        StartCoroutine(InitPogStacksRoutine());
    }

	private IEnumerator InitPogStacksRoutine()
	{
		StartLoading();

		// Polls once a second until both the set data and all asset bundles are ready, since page
		// counts and stack data come from the database.
		while (!PogsDatabase.Instance.IsDataLoaded || !AssetBundleManager.Instance.FinishedDownloadingAllBundles)
		{
			yield return new WaitForSeconds(1.0f);
		}

        // Both page controllers must be initialized before their slot indices are used to place
        // stacks below.
        stackPageController.Initialize();
		capPageController.Initialize();

		SetupComingSoonText();

		// stop input untill initialization finished
		stackPageController.Interactable = false;
		capPageController.Interactable = false;

		// load position data first. use instantiated PogStack
		SetupPogStackToPage(stackPageController.PreviousPageIndex, false);
		// Only the current slot positions the stack UIs; the other two slots just get their own
		// stack instances.
		SetupPogStackToPage(stackPageController.CurrentPageIndex, true);
		SetupPogStackToPage(stackPageController.NextPageIndex, false);

		// set stack data after pogstacks are initialized and added to page
		SetupStackInEachPage();

		// Init position of each StackUI, shown only over the page's sets
		SetupStackUIsPosition();
		ShowOnlyStackUIsBefore(GetMaxLocationCount(currentPageIndex));

		// dot indicator init
		SetupDotIndicator();

		// android back button event
		SetupAndroidBackButtonHandler();

		UpdateTotalNotificationCount();
		UpdateReadyToUnlockCount();

		IsEnabled = true;

		FinishLoading();

		// Ends in the exited state, which turns IsEnabled back off and disables the page
		// controllers until EnterCollection runs.
		ExitCollection ();
	}

	private void SetupStackInEachPage()
    {
		// Counts the coming-soon page too, so the previous slot of page 0 wraps to the very last
		// page.
		int maxPage = GetPageCount(true);

		// The current slot shows page 0 with visible caps; the neighbours get caps hidden.
		SetupStackPage(0, stackPageController.CurrentPageIndex);
		// Next slot gets page 1, or page 0 again when there is only one page. Example: 4 pages
		// gives next = 1 and previous = 3.
		SetupStackPage(Mathf.Min(maxPage - 1, 1), stackPageController.NextPageIndex, true);
		SetupStackPage(Mathf.Max(maxPage - 1, 0), stackPageController.PreviousPageIndex, true);

		// From here on, turning a stack page refills the slot that came off screen and turning a
		// cap page moves the open selection.
		stackPageController.OnSetNextPageData.AddListener(OnSetNextStackPage);
		stackPageController.OnSetPreviousPageData.AddListener(OnSetPreviousStackPage);

		stackPageController.OnFinishChangePage.AddListener(OnFinishChangingStackPage);
		stackPageController.OnStartChangePage.AddListener(OnStartChangeStackPage);

		capPageController.OnStartChangePage.AddListener(OnStartChangeCapPage);
		capPageController.OnSetNextPageData.AddListener(OnSetNextCapPage);
		capPageController.OnSetPreviousPageData.AddListener(OnSetPreviousCapPage);
		capPageController.OnFinishChangePage.AddListener(OnFinishChangingCapPage);
	}

	private void SetupComingSoonText()
	{
		// One shared instance that SetParentToPage later moves to whichever stack or cap page
		// needs it.
		comingSoonText = Instantiate(ComingSoonTextPrefab, stackPageController.transform.position + Vector3.up, Quaternion.Euler(new Vector3(90.0f, 270.0f, 0.0f))) as GameObject;
		comingSoonText.transform.SetParent(stackPageController.transform);
		comingSoonText.SetActive(false);
	}

	private void SetupPogStackToPage(int pageControllerIndex, bool includeUI = false)
    {
        // create and setup stacks in specific page
        int stackUIIndex = 0;
        List<PogStack> tempStacks = new List<PogStack>();
        // One new stack per location; these instances stay with this page slot and are refilled
        // with data as pages turn.
        foreach (Transform location in StackLocations)
        {
            CreatePogStackAt(location, tempStacks);
            if (includeUI)
            {
                // stack UI
                SetupPogStackUIPosition(stackUIIndex++, location.position + new Vector3(0.0f, 3.0f, 0.0f));
            }
        }

        // set created stacks to page
        stackPageController.SetPageItems(pageControllerIndex, tempStacks);

        // tier logo
        GameObject logo = Instantiate (TierLogoPrefab, Vector3.zero, TierLogoPrefab.transform.rotation) as GameObject;
		// Each slot keeps its logo under the "TierLogo" key, which SetupTierUIs and the select and
		// close routines read back.
		stackPageController.SetExtraItem (pageControllerIndex, "TierLogo", logo);
    }

	private PogStack CreatePogStackAt(Transform stackLocation, List<PogStack> stacks)
	{
		// create pogstack and set position
		PogStack stack = Instantiate(PogStackPrefab, stackLocation.position, stackLocation.rotation) as PogStack;
		// Stacks are parented to this controller; the page controller receives them as page items
		// separately.
		stack.transform.parent = transform;

		// save to list
		stacks.Add(stack);

		return stack;
	}

	private void LoadStackData(List<PogStack> stacks, int pageIndex, bool isCapHidden = false)
	{
		int maxStackCount = StackLocations.Length;
		// Skips this many sets in lookup enumeration order. Example: 4 locations on page 2 skips 8
		// sets and fills stacks 0..3 with the 9th to 12th; with only 10 sets just stacks 0 and 1
		// receive data here.
		int startIndex = maxStackCount * pageIndex;
		int locCount = 0;
		foreach (KeyValuePair<string, SetData> pair in PogsDatabase.Instance.SetDataLookup)
		{
			// skip start index number of stacks at first page(PogsStack)
			if (startIndex > 0)
			{
				--startIndex;
				continue;
			}

			PogStack stack = stacks[locCount];
			stack.SetStackData(pair.Value, updateUI: true);

			// update pogstackUI
			stack.UpdatePogStackUI();
			stack.UpdateSlammerEquipState ();

			// While a stack is open the refilled page's stacks stay as they are; only in browsing
			// mode are they shown instantly.
			stack.SetCapFaceHidden (isCapHidden);

			// just set cap face hidden when selecting stack
			if (selectedStack == null)
				stack.InstantShow();

			++locCount;

			// Stops once every location is filled; stacks past the last set are left untouched by
			// this method.
			if (locCount == maxStackCount)
				break; // all stacks is loaded before changing page
		}
	}

	private void OnStartChangeStackPage()
	{
		stackPageController.Interactable = false;
	}

	/// <summary>
	/// Runs when the stack controller recycles a slot after moving forward: currentPageIndex
	/// advances with wrap, then the page after the new current one is loaded into the next slot.
	/// Example: 4 pages on page 3 becomes page 0, and page 1 goes into the next slot.
	/// </summary>
	private void OnSetNextStackPage()
	{
        // compute next pogstackUI index
        int pageIndex = GetNextPageIndex();
        currentPageIndex = pageIndex;
        pageIndex = GetNextPageIndex();
        // set new stack location information from next -> next page
        SetupStackPage(pageIndex, stackPageController.NextPageIndex, true);
		stackPageController.Interactable = true;
    }

	/// <summary>
	/// Mirror of the forward case. Example: 4 pages on page 0 becomes page 3, and page 2 goes into
	/// the previous slot.
	/// </summary>
	private void OnSetPreviousStackPage()
	{
        // compute previous pogstackUI index
        int pageIndex = GetPreviousPageIndex();
        currentPageIndex = pageIndex;
        pageIndex = GetPreviousPageIndex();
        // set new stack location information from previous -> previous page
        SetupStackPage(pageIndex, stackPageController.PreviousPageIndex, true);
		stackPageController.Interactable = true;
    }

	private void SetupStackPage(int pageIndex, int pageCtrlIndex, bool isCapHidden = false)
	{
		List<PogStack> stacks = stackPageController.GetPageItems (pageCtrlIndex);
		// The coming-soon page hides every stack in the slot; its text is placed only while
		// browsing, since an open stack attaches it to cap pages instead.
		if (pageIndex == ComingSoonPageIndex)
		{
			// hide all
			HideAllStacks(stacks);

			if (selectedStack == null)
            {
				ShowComingSoonTextToPage (pageCtrlIndex);
			}
		}
		else
		{
			// set all stacks for each locations
			LoadStackData(stacks, pageIndex, isCapHidden);
		}

		// set Tier logo for page
		SetupTierUIs(pageIndex, pageCtrlIndex);
	}

	private void SetupTierUIs(int pageIndex, int pageCtrlIndex)
	{
		GameObject tierLogoGO = stackPageController.GetExtraItem (pageCtrlIndex, "TierLogo");
		// A logo without TierLogoController is skipped; otherwise the tier UI gets the sprite with
		// the logical page index, coming-soon page included.
		TierLogoController tierLogo = tierLogoGO.GetComponent<TierLogoController>();
		if (tierLogo == null)
		{
			return;
		}

		TierUIController.Instance.SetTierLogo (tierLogo.logoSprite, pageIndex);
	}

	private void OnFinishChangingStackPage()
	{
        // restore active state
		StacksUI.SetActive (true);
        ShowOnlyStackUIsBefore(GetMaxLocationCount(currentPageIndex));

		int comingSoonPageIndex = ComingSoonPageIndex;
		// The text stays active if it belongs to the current or an adjacent page, since an
		// adjacent page can still be seen during a swipe.
		if (currentPageIndex != comingSoonPageIndex && 
		    GetNextPageIndex() != comingSoonPageIndex && 
		    GetPreviousPageIndex() != comingSoonPageIndex)
		{
			comingSoonText.SetActive(false);
		}

		// update dot indicator
		DotsIndicator.SetCurrentPage(currentPageIndex);

		// notify analytics
		if (ATManager.Instance != null) {
			ATManager.Instance.RecordCollectionPageSwiped (currentPageIndex);
		}
		if (currentPageIndex == comingSoonPageIndex && ATManager.Instance != null)
		{
			ATManager.Instance.RecordCollectionComingSoonShown();
		}

		// Stack swiping is turned back on only in browsing mode; a stack page turned by a cap
		// swipe leaves it off.
		stackPageController.Interactable = !IsStackSelected;
	}

	/// <summary>
	/// stackPage is the logical page, used to skip expanding on the coming-soon page, while the two
	/// control indices pick the slots in each controller.
	/// </summary>
	private void MoveStackToPageAndExpand(int stackPage, int stackIndex, int stackPageCtrlIndex, int capPageCtrlIndex)
    {
        // get pogstack in specified page
		PogStack stack = stackPageController.GetPageItems (stackPageCtrlIndex)[stackIndex];

		capPageController.SetPageItem (capPageCtrlIndex, stack, OpenStackPosition);

        // hide specified stackUI
        stack.ShowStackUI(false);

		if (stackPage != ComingSoonPageIndex)
		{
			// stack cap expand
			stack.InstantExpand(true);
		}
    }

	/// <summary>
	/// Moves the shared text onto the given stack page slot and restores its upright rotation after
	/// reparenting.
	/// </summary>
	private void ShowComingSoonTextToPage(int pageCtrlIndex)
	{
		comingSoonText.gameObject.SetActive(true);
		stackPageController.SetParentToPage(comingSoonText.transform, pageCtrlIndex);
		comingSoonText.transform.localRotation = Quaternion.Euler(new Vector3(90.0f, 270.0f, 0.0f));
	}

	private void OnStartChangeCapPage()
	{
		HideEquipAndUnlockButton ();
	}

	private void OnSetNextCapPage()
	{
		SetCapPage(1);
	}

	private void OnSetPreviousCapPage()
	{
		SetCapPage(-1);
	}

	private void SetCapPage(int direction)
	{
		// A cap page change during another transition is dropped, so the cap selection only moves
		// when the previous move has finished.
		if (AnimationBusy)
			return;

		StartCoroutine(SetCapPageRoutine(direction));
	}

	private IEnumerator SetCapPageRoutine(int direction)
	{
		// Swiping stays off until the new neighbours have been placed and the cap face is shown.
		AnimationBusy = true;
		capPageController.Interactable = false;

		HideEquipAndUnlockButton ();

		// stack leaving the cap pages on the opposite side
		int lastPrevStackIndex = -1;
		// The stack on the side opposite the move (the previous one when moving forward) leaves
		// the three cap slots and must be returned to its location.
		int lastPrevPageIndex = direction == 1 ? GetPreviousPageAndStackIndex(out lastPrevStackIndex) : GetNextPageAndStackIndex(out lastPrevStackIndex);
		// That stack's stack controller slot: the current slot if it sits on the current logical
		// page, else the slot GetPageIndex returns for this direction.
		int lastPageCtrlIndex = lastPrevPageIndex != currentPageIndex ? stackPageController.GetPageIndex(direction) : stackPageController.CurrentPageIndex;

		// stack arriving in the moving direction
		int nextStackIndex = -1;
		int nextPageIndex = direction == 1 ? GetNextPageAndStackIndex(out nextStackIndex) : GetPreviousPageAndStackIndex(out nextStackIndex);

		// Crossing a page boundary turns the stack page too. Example: 4 locations, page 0,
		// selected index 3, moving forward gives page 1 index 0, so the stack page moves and the
		// background follows the cap swipe.
		needUpdateCapPageBg = nextPageIndex != currentPageIndex;
		if (currentPageIndex != nextPageIndex)
		{
			// change stack page together with the cap page
			if (direction == 1)
				stackPageController.Next(true);
			else
				stackPageController.Previous(true);

			needUpdateCapPageBg = true;
		}

		// close the stack leaving the cap pages
		PogStack lastPrevStack = capPageController.GetPageItems(capPageController.GetPageIndex(direction))[0];
		lastPrevStack.InstantClose(false);

		// set Selected index before update
		selectedStackIndex = nextStackIndex;
		PogStack lastSelectedStack = selectedStack;
		// The new selection is whatever stack now sits in the cap controller's current slot.
		selectedStack = capPageController.GetCurrentPageItems()[0];

		yield return new WaitUntil(() => !lastPrevStack.IsAnimationBusy);

		// The stack that was selected before becomes a neighbour, so its cap textures are dropped
		// and its faces hidden; only the centred stack keeps them loaded.
		if (lastSelectedStack != selectedStack)
		{
			lastSelectedStack.ClearPogTextures();
			lastSelectedStack.SetCapFaceHidden(true);
		}

		// The leaving stack has to finish closing, then hiding, each followed by a half-second
		// pause, before it is moved back to its location.
		yield return new WaitForSeconds(0.5f);

		lastPrevStack.InstantHide();

		yield return new WaitUntil(() => !lastPrevStack.IsAnimationBusy);

		yield return new WaitForSeconds(0.5f);

		// put the closed stack back to its location
		stackPageController.ResetItemPosition(lastPageCtrlIndex, lastPrevStackIndex);

		// get next cap page stack and setup
		nextPageIndex = direction == 1 ? GetNextPageAndStackIndex(out nextStackIndex) : GetPreviousPageAndStackIndex(out nextStackIndex);
		// The new neighbour in the moving direction is one step past the new selection: it comes
		// from the current stack slot when on the same page, else from the adjacent slot, and goes
		// into the cap slot on that side.
		MoveStackToPageAndExpand(nextPageIndex, nextStackIndex,
			nextPageIndex == currentPageIndex ? stackPageController.CurrentPageIndex : stackPageController.GetPageIndex(direction), capPageController.GetPageIndex(direction));

		// setup coming soon text if page is coming soon
		bool isComingSoonPage = IsComingSoonPage (currentPageIndex);
		if (!isComingSoonPage)
		{
			// setup equip / unlock buttons
			SetupEquipAndUnlockButtons ();
		}
		comingSoonText.SetActive (false);

		// The text is hidden first, then attached to any adjacent cap slot whose stack lies on the
		// coming-soon page, and shown again when the current page itself is that page.
		CheckAndAttachComingSoonTextToCapPage (1);
		CheckAndAttachComingSoonTextToCapPage (-1);

		if (currentPageIndex == ComingSoonPageIndex)
			comingSoonText.SetActive (true);

		// pause while slammer is being loaded
		while (selectedStack.IsLoading)
			yield return null;

		// The coming-soon page has no set, so it gets neither slammer buttons nor a cap face
		// reveal.
		if (!isComingSoonPage)
		{
			// stack cap show with animation
			selectedStack.SetCapFaceShownAnimated ();
		}

		// set Previous page activated back
		capPageController.Interactable = true;
		AnimationBusy = false;
	}

	private void OnFinishChangingCapPage()
	{
		// The background goes back to following cap swipes only when a neighbour lies on another
		// page.
		needUpdateCapPageBg = false;

		// load cap images on current page(previous uses direct UI manipulation on view - update cap page)
		if (currentPageIndex != ComingSoonPageIndex && selectedStack != null)
        {
            // The centred stack reloads its cap textures and is marked as viewed, which refreshes
            // its UI and the notification count once the server answers.
            selectedStack.ClearPogTextures();
			selectedStack.LoadPogTextures ();

            UnnewSelectedPogStack();
		}

		// Only recorded when a stack is selected; -1 means the cap pages are not in use.
		if (ATManager.Instance != null && selectedStackIndex >= 0) {
			ATManager.Instance.RecordCollectionSetSwiped (selectedStackIndex);
		}
	}

	private void CheckAndAttachComingSoonTextToCapPage(int direction)
    {
        // Attaches the shared text to the cap slot on that side when the neighbour there is on the
        // coming-soon page.
        if (IsNextStackInComingSoonPage(direction))
        {
			capPageController.SetParentToPage(comingSoonText.transform, capPageController.GetPageIndex(direction));
			comingSoonText.SetActive(true);
        }
    }

    private bool IsNextStackInComingSoonPage(int direction)
    {
        int nextStackIndex = -1;
        int nextPageIndex = direction == 1 ? GetNextPageAndStackIndex(out nextStackIndex) : GetPreviousPageAndStackIndex(out nextStackIndex);
        // A neighbour on the current page never counts, even if the current page is the
        // coming-soon page.
        return currentPageIndex != nextPageIndex && nextPageIndex == ComingSoonPageIndex;
    }

    private void ShowOnlyStackUIsBefore(int maxLocationCount)
    {
        // Hides every stack UI at or past maxLocationCount, so 0 hides all and a partly filled
        // last page only shows UIs for its filled locations.
        for (int i = 0; i < PogStacksUI.Length; ++i)
        {
            PogStacksUI[i].gameObject.SetActive(i < maxLocationCount);
        }
    }

    private int GetNextPageIndex()
	{
		int nextIndex = currentPageIndex + 1;
		// Wraps using the count that includes the coming-soon page. Example: 4 pages, page 3 goes
		// to 0.
		if (nextIndex >= GetPageCount(true))
		{
			nextIndex = 0;
		}

		return nextIndex;
	}

	private int GetPreviousPageIndex()
	{
		int prevIndex = currentPageIndex - 1;
		// Example: 4 pages, page 0 goes to 3.
		if (prevIndex < 0)
		{
			prevIndex = GetPageCount(true) - 1;
		}

		return prevIndex;
	}

	private int GetNextPageAndStackIndex(out int stackIndex)
    {
		// next index computed after the last loaded index in the next pages
        int nextIndex = currentPageIndex;

		// From the coming-soon page the next neighbour is always the first stack of page 0.
		if (ShowComingSoonPage && nextIndex == ComingSoonPageIndex)
		{
			stackIndex = 0;
			return 0;
		}

		// Steps one location forward; past the filled locations of the page it moves to the next
		// page's first stack. Example: 10 sets, 4 locations, page 2 holds 2; selected 1 gives page
		// 3 (coming soon) index 0. With no selection (-1) the result is index 0 on the current
		// page.
		stackIndex = selectedStackIndex + 1;
		if (stackIndex >= GetMaxLocationCount(currentPageIndex))
		{
			nextIndex = GetNextPageIndex();
			stackIndex = 0;
		}

        return nextIndex;
    }

	private int GetPreviousPageAndStackIndex(out int stackIndex)
    {
		// previous index computed after the first loaded index in the previous pages
		int prevIndex = currentPageIndex;

		// Steps one location back; on the coming-soon page it always moves to the previous page.
		stackIndex = selectedStackIndex - 1;

		if (currentPageIndex == ComingSoonPageIndex)
		{
			stackIndex = -1;
		}

		if (stackIndex < 0)
		{
			prevIndex = GetPreviousPageIndex();
			// Takes the last filled location of the previous page. Example: from page 3 with 10
			// sets over 4 locations, page 2 holds 2, so index 1; from page 0 the previous page is
			// coming soon with 0 filled, so -1 is clamped to 0.
			stackIndex = GetMaxLocationCount(prevIndex) - 1;
			if (stackIndex < 0)
				stackIndex = 0;
		}

        return prevIndex;
    }

    /*
     *	Setup UI position at specific stackUIIndex
     */
    private void SetupPogStackUIPosition(int stackUIIndex, Vector3 position)
    {
        PogStacksUI[stackUIIndex].GetComponent<RectTransform>().position = position;
    }

	private void SetupDotIndicator()
	{
		// One dot per page, coming-soon page included; a tapped dot goes through GoTo and its
		// CanGoToPage check.
		DotsIndicator.SetNumberOfPages(GetPageCount(true));
		DotsIndicator.OnPageChanged.AddListener(HandleDotIndicatorClicked);
	}

    /*
     * 	Setup position of each StackUI according to each stack location
     */
    private void SetupStackUIsPosition()
    {
		for (int i = 0; i < StackLocations.Length; ++i)
        {
			Transform loc = StackLocations[i];
            PogStackUI stackUI = PogStacksUI[i];

            // Places each UI at its stack location; only the first StackLocations.Length UIs are
            // moved.
            stackUI.transform.position = loc.position;
        }
    }

	/*
	 * 	Add android back button event handler
	 */
	private void SetupAndroidBackButtonHandler()
	{
		// Registration is skipped when no handler exists; OnDestroy detaches the same delegate.
		if (AndroidBackButtonHandler.Instance != null)
		{
            AndroidBackButtonHandler.Instance.AttachOnBackButtonPressed(HandleBackButton);
		}
	}

	private bool HandleBackButton()
	{
		// Returning false leaves the press unhandled here: the collection is off or no stack is
		// open.
		if (!IsEnabled || selectedStack == null)
			return false;

		// While anything moves, the press is swallowed without acting on it.
		if (AnimationBusy || stackPageController.IsMoving || capPageController.IsMoving)
			return true;

		// Backs out one level at a time: cap zoom first, then slammer zoom, and only then the open
		// stack.
		if (selectedPogIndex != -1)
		{
			DeselectPog();
			return true;
		}
		if (selectedStack.IsSlammerZoomingIn)
		{
			DeselectSlammer();
			return true;
		}

		CloseStack();
		return true;
	}

    #region UTILITY_FUNCTIONS

    private void ResetStacksPosition(List<PogStack> stacks)
    {
		SetStacksToLocations (stacks, Vector3.zero);
    }

	private void SetStacksToLocations(List<PogStack> stacks, Vector3 offset)
	{
		// Expects at least as many stacks as locations; stack i goes to location i plus the
		// offset.
		for (int i = 0; i < StackLocations.Length; ++i)
		{
			PogStack stack = stacks[i];
			Transform stackLocation = StackLocations[i];

			stack.transform.position = stackLocation.position + offset;
			stack.transform.rotation = stackLocation.rotation;
		}
	}

    /*
     * 	Get the center of all locations
     */
    private Vector3 GetAverageStackLocation()
    {
        Vector3 val = Vector3.zero;
        foreach (Transform loc in StackLocations)
        {
            val += loc.position;
        }

        // With no locations the zero vector is returned rather than dividing by zero.
        if (StackLocations.Length > 0)
            val /= StackLocations.Length;

        return val;
    }

    #endregion

    private void Update()
    {
		if (!IsEnabled)
			return;
		
        // The background updates every enabled frame, even while popups or animations block input.
        UpdateBackground();

		// Runs before the gate below so a release over a popup is noted even on frames that skip
		// stack input.
		UpdateButtonDownOnUIStatus();

		if (!ShouldHandleInputUpdate)
			return;
		
        // Deselect checks fire on button press and selection on release, so one click first closes
        // an open zoom and cannot also reselect on the same press.
        CheckAndDeselectPog();
        CheckAndSelectPog();
		CheckAndDeselectSlammer();

        // Cleared only here, so a release noted over a popup keeps blocking selection until a
        // frame where stack input is handled.
        isInputDownOnUI = false;
    }

	private void UpdateBackground()
	{
		// update background
		float pageNum = 0.0f;
		bool needUpdateBg = false;
		if (selectedStack == null)
		{
			// stackPage's NormalPosition ranges from [0.0f ~ 1.0f]
			pageNum = currentPageIndex + stackPageController.NormalizedContainerPosition;
			needUpdateBg = true;
		}
		else
		{
			float capPageNormPos = capPageController.NormalizedContainerPosition;
			// The sign of the cap position picks which neighbour to test; the background only
			// moves when that neighbour lies on another page or the cap swipe crosses pages.
			// Example: page 1 swiped back to -0.3 sets page 0.7.
			int capDirection = capPageNormPos > 0.0f ? 1 : -1;

			// capPageController's NormalPosition ranges from [-1.0f ~ 1.0f]
			// update background if cap page is changing page or next stack is is next page
			if (needUpdateCapPageBg || (!stackPageController.ChangingPage && IsNextStackInOtherPage(capDirection)))
			{
				pageNum = currentPageIndex + capPageNormPos;
				needUpdateBg = true;
			}
		}
		if (needUpdateBg)
			CollectionBackgroundController.Instance.SetPage (pageNum);
	}

	private void UpdateButtonDownOnUIStatus()
	{
		// A release while a popup is shown belongs to the popup, so CanSelectPog and
		// CanSelectSlammer ignore it.
		if (!isInputDownOnUI && Input.GetMouseButtonUp (0) && PopupManager.Instance.IsDisplayingPopup ())
		{
			isInputDownOnUI = true;
		}
	}

	private bool IsNextStackInOtherPage(float direction)
    {
        int nextIndex = currentPageIndex;
        int nextStackIndex = 0;
        if (direction > 0.0f)
        {
            nextIndex = GetNextPageAndStackIndex(out nextStackIndex);
        }
        else
        {
            nextIndex = GetPreviousPageAndStackIndex(out nextStackIndex);
        }

        return nextIndex != currentPageIndex;
    }

	private void CheckAndSelectPog()
    {
		if (CanSelectPog)
		{
			// A negative index means the release hit no cap.
			int index = selectedStack.GetSelectedPog();
			if (index >= 0)
			{
				SelectPog(index);
			}
			// StartCoroutine runs SelectPogRoutine up to its first yield at once, so a cap
			// selected just above already sets AnimationBusy and SelectSlammer then declines.
			if (selectedStack.GetSelectedSlammer())
            {
                SelectSlammer();
            }
		}
    }

    private void CheckAndDeselectPog()
    {
		// Any press zooms out an open cap; DeselectPog itself does nothing without a cap zoom.
		if (Input.GetMouseButtonDown (0))
        {
            DeselectPog();
        }
    }

	private void CheckAndDeselectSlammer()
	{
		if (Input.GetMouseButtonDown (0))
		{
			DeselectSlammer ();
		}
	}

	void OnDestroy()
	{
		// Detaches the back-button delegate registered during initialization before the static
		// reference is cleared.
		if (AndroidBackButtonHandler.Instance != null)
		{
            AndroidBackButtonHandler.Instance.DetachOnBackButtonPressed(HandleBackButton);
		}

		Instance = null;
	}

	private bool CanPlayerSwipe()
	{
		// Swiping is refused while the popup instantiated from the "StillLockedPopup" prefab
		// (Unity appends "(Clone)") is displayed, while slammer input is blocked, during
		// transitions and during a slammer zoom.
		return IsEnabled && !PopupManager.Instance.PopupDidDisplay ("StillLockedPopup(Clone)") && !IsInputBlocked () && !AnimationBusy && !(selectedStack != null && selectedStack.IsSlammerZoomingIn);
	}

	private bool IsInputBlocked()
	{
        return PogSlammer.Instance != null && (PogSlammer.Instance.DisablePlayerInput || PogSlammer.Instance.TutorialBlockingInput);
	}

	private int GetPageCount(bool includeComingSoonPage = false)
	{
		int itemCount = PogsDatabase.Instance.SetDataLookup.Count;
		// Sets per location as a float, so a partly filled page still counts. Example: 10 sets
		// over 4 locations gives 2.5, rounded up to 3 pages, plus 1 when the coming-soon page is
		// counted.
		float locGap = (float)itemCount / (float)StackLocations.Length;

		return (int)Mathf.Ceil (locGap) + (ShowComingSoonPage && includeComingSoonPage ? 1 : 0);
	}

	private int GetOnlyStackPageCount()
	{
		return GetPageCount (false) - 1;
	}

	/// <summary>
	/// When ShowComingSoonPage is false no page is the coming-soon page.
	/// </summary>
	private bool IsComingSoonPage(int pageIndex)
	{
		return pageIndex == ComingSoonPageIndex;
	}

	private int GetEnabledPogStackCount(List<PogStack> stacks)
	{
		// Returns the length of the leading run of enabled stacks, i.e. the index of the first
		// disabled one.
		for (int i = 0; i < stacks.Count; ++i)
		{
			if (!stacks[i].IsEnabled)
				return i;
		}

		return stacks.Count;
	}

	private void StartLoading()
	{
		Loading = true;
		OnStartLoading.Invoke();
	}

	private void FinishLoading()
	{
		Loading = false;
		OnFinishedLoading.Invoke();
	}
	#endregion

	#region PUBLIC_FUNCTIONS

	public void UpdateReadyToUnlockCount()
	{
		// With no UserManager or no user the count is reset to zero and no update event is raised.
		if (backend.UserManager.Instance == null || backend.UserManager.Instance.User == null)
		{
			TotalReadyToUnlockSlamer = 0;
			return;
		}

		int readyToUnlockCount = 0;

		foreach(KeyValuePair<string, SlammerData> pair in PogsDatabase.Instance.SlammerDataLookup)
		{
			backend.SlammerStatus status = backend.UserManager.Instance.User.GetSlammerStatus (pair.Value.Id);
			// Counts the slammers whose status is Locked.
			if (status == backend.SlammerStatus.Locked)
			{
				++readyToUnlockCount;
			}
		}

		TotalReadyToUnlockSlamer = readyToUnlockCount;
		OnUpdateTotalSlamerReadyToUnlock.Invoke ();
	}

	public void RefreshData()
	{
		StartLoading();

		UpdateTotalNotificationCount();
		UpdateReadyToUnlockCount();

		StartCoroutine (WaitForRefreshRoutine ());
	}

	private IEnumerator WaitForRefreshRoutine()
	{
		// refresh all cap pages
		RefreshStacksData(stackPageController.GetCurrentPageItems());
		RefreshStacksData(stackPageController.GetNextPageItems());
		RefreshStacksData(stackPageController.GetPreviousPageItems());

		// Loading stays true until every stack in the three slots finishes refreshing, checked
		// every half second.
		while (IsPogStacksLoading (stackPageController.GetCurrentPageItems()) || 
			   IsPogStacksLoading (stackPageController.GetPreviousPageItems()) || 
			   IsPogStacksLoading (stackPageController.GetNextPageItems())) {
			yield return new WaitForSeconds (0.5f);
		}

		FinishLoading();
	}

	private void RefreshStacksData(List<PogStack> stacks)
	{
		foreach(PogStack stack in stacks)
		{
			stack.RefreshStackData ();
		}
	}

	private bool IsPogStacksLoading(List<PogStack> stacks)
	{
		foreach (PogStack stack in stacks)
		{
			if (stack.IsLoading)
				return true;
		}

		return false;
	}

	public void UpdateTotalNotificationCount()
	{
		// With no UserManager or no user the previous count is kept and no update event is raised.
		if (!backend.UserManager.Instance || backend.UserManager.Instance.User == null)
			return;

		int totalNotificationCount = 0;
		foreach(KeyValuePair<string, PogData> pair in PogsDatabase.Instance.PogDataLookup)
		{
			backend.CapStatus capStatus = backend.UserManager.Instance.User.GetCapStatus (pair.Value.Id);
			if (capStatus == backend.CapStatus.New)
			{
				++totalNotificationCount;
			}
		}

		TotalNotificationCount = totalNotificationCount;
		OnUpdateTotalNotification.Invoke ();
	}
    #endregion

    #region SWIPING

	/// <summary>
	/// The number of sets on the page: every location on a full page, the remainder on the last,
	/// partly filled one and none past it, e.g. 10 sets over 4 locations gives 4, 4, 2, then 0 on
	/// the coming-soon page.
	/// </summary>
	private int GetMaxLocationCount(int pageIndex)
	{
		int locCount = StackLocations.Length;
		return Mathf.Max(0, Mathf.Min(locCount, PogsDatabase.Instance.SetDataLookup.Count - pageIndex * locCount));
    }

	private void ShowStacks(List<PogStack> stacks)
	{
		foreach (PogStack stack in stacks)
		{
			stack.InstantShow ();
		}
	}

	private void HideStacks(List<PogStack> stacks)
	{
		foreach (PogStack stack in stacks)
		{
			stack.InstantHide ();
		}
	}

	private bool IsStacksAnimationBusy(List<PogStack> stacks)
	{
		foreach (PogStack stack in stacks)
		{
			if (stack.IsAnimationBusy)
				return true;
		}

		return false;
	}

    private void HandleDotIndicatorClicked(int index)
    {
        GoTo(index);
    }

    #endregion

    #region DOT_INDICATOR

    public void GoTo(int pageIndex)
	{
		if (!CanGoToPage)
			return;

		StartCoroutine(GoToRoutine(pageIndex));
	}

	private IEnumerator GoToRoutine(int pageIndex)
	{
		AnimationBusy = true;

		// Signed page distance. Example: going from page 0 to page 3 gives 3.
		int direction = pageIndex - currentPageIndex;

		// wait a little bit
		yield return new WaitForSeconds(0.5f);

		// The page controller moves by the whole distance; AnimationBusy stays set until its
		// movement stops.
		stackPageController.ChangePage(direction, forceChange: false);

		while (stackPageController.IsMoving)
		{
			yield return null;
		}

		AnimationBusy = false;
	}

    #endregion
	
	#region Stack_Actions

	private IEnumerator MoveStackToLocation(PogStack stack, Vector3 position)
    {
		stack.MoveTo(position);
		yield return new WaitForSeconds (0.5f);
    }

    public void SelectStack(int stackIndex)
	{
		if (!CanSelectStack)
			return;

		StartCoroutine(SelectRoutine(stackIndex));
	}

	private IEnumerator SelectRoutine(int stackIndex)
	{
		// AnimationBusy stays set through the whole opening sequence, so CanSelectStack,
		// CanCloseStack and CanGoToPage all refuse until it ends.
		AnimationBusy = true;

		// The dots, stack swiping and every stack UI are hidden for as long as a stack is open;
		// CloseRoutine restores them.
		DotsIndicator.gameObject.SetActive(false);

		stackPageController.Interactable = false;

		OnStackOpenBegin.Invoke();

		ShowOnlyStackUIsBefore(0);

        // temporarily hide all containers
		if (IsEnabled)
        {
			CollectionDisplay.gameObject.SetActive(false);
        }

		// Must be set before the neighbour lookups below, which step from this index.
		selectedStackIndex = stackIndex;

        // ref pogstack lists
		List<PogStack> currentPageStacks = stackPageController.GetCurrentPageItems();

		// ref pogstack
		selectedStack = currentPageStacks[stackIndex];

		// record analytics
		selectedStack.RecordSetTapped ();

		// hide all stacks
		HideAllStacks(currentPageStacks, stackIndex);

		// hide clicked stack's UI
		selectedStack.ShowStackUI(false);

		// move selected stack position
		selectedStack.MoveTo(OpenStackPosition.position);

		// tier logo update
        for (int i = -1; i <= 1; ++i)
		{
			// Each of the three slots' logos moves up; CloseRoutine moves them back down.
			TierLogoController tierLogo = stackPageController.GetExtraItem (stackPageController.GetPageIndex (i), "TierLogo").GetComponent<TierLogoController>();
			tierLogo.MoveUp ();
		}

		// wait until stack movement to position ends (before expand)
        ObjectMovement stackMovement = selectedStack.GetComponent<ObjectMovement>();
        // The selected stack must reach OpenStackPosition and the other stacks finish hiding
        // before it is put into the cap controller and expanded.
        while (stackMovement.IsMoving)
		{
			yield return null;
		}

		// wait until all stacks's animation finished
		while (IsStacksAnimationBusy(currentPageStacks))
		{
			yield return new WaitForSeconds(0.2f);
		}

		// add stack to CapPageController list
		capPageController.SetPageItem (capPageController.CurrentPageIndex, selectedStack, OpenStackPosition);

        // cap face hidden not use animation
        selectedStack.SetCapFaceHidden (false);

		// stack cap expand
		selectedStack.Expand();

		// prev stack
		int prevStackIndex = -1;
		// The previous neighbour comes from the previous stack slot when it lies on another page,
		// else from the current slot. Example: 4 locations on page 1, selecting index 0 gives page
		// 0 index 3; selecting index 2 gives index 1 on the same page.
		int prevPageIndex = GetPreviousPageAndStackIndex(out prevStackIndex);
		// ref pogstack
		PogStack prevStack = prevPageIndex != currentPageIndex ? stackPageController.GetPreviousPageItems()[prevStackIndex] : stackPageController.GetCurrentPageItems()[prevStackIndex];

		// add pogstacks to CapPageController list
		capPageController.SetPageItem (capPageController.PreviousPageIndex, prevStack, OpenStackPosition);

		// Expanded unless it is the coming-soon page on another page; in that case there is no set
		// to show and the coming-soon text is attached to that cap slot instead.
		if (prevPageIndex == currentPageIndex || prevPageIndex != ComingSoonPageIndex)
		{
			// stack instant expands
			prevStack.InstantExpand (true);
		} 
		else
		{
			CheckAndAttachComingSoonTextToCapPage (-1);
		}

		// hide others' stackUI
		prevStack.ShowStackUI(false);

		// Everything on the previous stack slot is hidden except the stack that became the
		// neighbour, if it came from there.
		if (currentPageIndex != prevPageIndex)
			HideAllStacks (stackPageController.GetPreviousPageItems(), prevStackIndex);
		else
			HideAllStacks (stackPageController.GetPreviousPageItems());

		// next stack
		int nextStackIndex = -1;
		// The next neighbour follows the same rules on the forward side.
		int nextPageIndex = GetNextPageAndStackIndex(out nextStackIndex);
		// ref pogstack
		PogStack nextStack = nextPageIndex != currentPageIndex ? stackPageController.GetNextPageItems()[nextStackIndex] : stackPageController.GetCurrentPageItems()[nextStackIndex];

		// add pogstacks to CapPageController list
		capPageController.SetPageItem (capPageController.NextPageIndex, nextStack, OpenStackPosition);

		if (nextPageIndex == currentPageIndex || nextPageIndex != ComingSoonPageIndex)
		{
			// stack instant expands
			nextStack.InstantExpand (true);
		}
		else
		{
			CheckAndAttachComingSoonTextToCapPage (1);
		}

		// hide others' stackUI
		nextStack.ShowStackUI(false);

		// Mirrors the previous side: only the neighbour taken from the next slot stays visible
		// there.
		if (currentPageIndex != nextPageIndex)
			HideAllStacks (stackPageController.GetNextPageItems(), nextStackIndex);
		else
			HideAllStacks (stackPageController.GetNextPageItems());

		// wait until animation is done
		while (selectedStack.IsAnimationBusy) {
			yield return null;
		}

		yield return new WaitForSeconds (0.5f);

		// Buttons appear only after the selected stack's expand animation and a half-second pause.
		SetupEquipAndUnlockButtons ();

		// setup buttons
		if (TutorialManager.Instance.IsTutorialComplete)
		{
			CloseButton.SetActive(true);
		}

        // The coming-soon page has no set to mark as viewed.
        if (currentPageIndex != ComingSoonPageIndex)
        {
			// unnew this set
			UnnewSelectedPogStack ();
		}

		// Cap swiping turns on only now, when all three cap slots are filled.
		capPageController.Interactable = true;

		OnStackOpenEnd.Invoke();
		AnimationBusy = false;
    }

	private void ShowAllStacks(List<PogStack> stacks, int exceptIndex = -1)
	{
		for (int i = 0; i < stacks.Count; ++i)
		{
			// An exceptIndex of -1 skips nothing.
			if (exceptIndex != -1 && i == exceptIndex)
				continue;
			
			stacks [i].Show ();
		}
	}

	private void HideAllStacks(List<PogStack> stacks, int exceptIndex = -1)
	{
		// hide all other stacks
		for (int i = 0; i < stacks.Count; ++i)
		{
			if (exceptIndex != -1 && i == exceptIndex)
				continue;
			
			stacks[i].Hide();
		}
	}

	private void SetupEquipAndUnlockButtons()
	{
		// Equip follows the stack's own check; the unlock button appears only while the slammer is
		// still locked.
		bool canEquipSlammer = selectedStack.CanEquipSlammer();
		bool isSlammerUnlocked = selectedStack.IsSlammerUnlocked ();
		EquipButton.SetActive(canEquipSlammer);
		UnlockSlammerButton.SetActive(!isSlammerUnlocked);

		if (!isSlammerUnlocked)
		{
			// check if there is enough cap and slammer synth is met
			// if so, player can unlock the slammer
			bool canUnlockSlammer = selectedStack.CanUnlockSlammer();
			SlammerUnlockReadyImage.gameObject.SetActive (canUnlockSlammer);
			SlammerUnlockNotReadyImage.gameObject.SetActive (!canUnlockSlammer);
			StackProgress.SetActive (!canUnlockSlammer);

			// update progress bar
			int totalCaps;
			int caps = selectedStack.GetNumberOfPogsOwned(out totalCaps);

			// Example: owning 7 of 10 caps shows "7/10" with a 0.7 fill and the locked icon; 10 of
			// 10 shows the ready text, a full bar and the unlocked icon.
			StackProgressText.text = caps == totalCaps ? StackProgressReadyText : string.Format ("{0}/{1}", caps, totalCaps);
			StackProgressBar.fillAmount = (float)caps / (float)totalCaps;
			StackProgressLockedIcon.gameObject.SetActive (caps < totalCaps);
			StackProgressUnlockedIcon.gameObject.SetActive (caps >= totalCaps);
		}

	}

	private void HideEquipAndUnlockButton()
	{
		EquipButton.SetActive (false);
		UnlockSlammerButton.SetActive (false);
	}

	#endregion

	#region Ssembler_Navigation

	/// <summary>
	/// True when any of the stacks is in the named state on its first Animator layer.
	/// </summary>
	private bool ifAnimationPlaying(List<PogStack> pogStacks, string animName)
	{
		bool isPlaying = false;
		foreach (PogStack stack in pogStacks)
		{
			Animator stackAnimator = stack.GetComponent<Animator>();

            AnimatorStateInfo state = stackAnimator.GetCurrentAnimatorStateInfo(0);
			isPlaying = isPlaying || state.IsName(animName);
		}

		return isPlaying;
	}

	#endregion

	#region Entering_and_Exiting
	public void EnterCollection()
	{
		if (IsEntering)
			return;

		StartCoroutine (EnterRoutine ());
	}

	private IEnumerator EnterRoutine()
	{
		IsEntering = true;

		// An exit still running must finish before entering turns the collection back on.
		yield return new WaitWhile (() => IsExiting);

		IsEnabled = true;

		// Start update pogstacksUI
		UpdateAllPogStacksUI ();

		// Off-screen pages and both page controllers come back only after the camera has stopped
		// moving.
		while (CameraMovement.Instance.IsMoving)
		{
			yield return null;
		}

		SetOffScreenPages (show: true);
		
		stackPageController.enabled = true;
		stackPageController.Interactable = true;
		capPageController.enabled = true;

		IsEntering = false;
	}

	public void ExitCollection()
	{
		if (IsExiting)
			return;

		StartCoroutine (ExitRoutine ());
	}

	private IEnumerator ExitRoutine()
	{
		// The display is made visible before waiting, so it is shown again even if a stack was
		// open.
		IsExiting = true;

		// show display
		CollectionDisplay.gameObject.SetActive (true);

		yield return new WaitWhile (() => IsEntering);

		// Disabling first stops Update and CanSelectPog, so no new input starts while the screen
		// winds down.
		IsEnabled = false;

		// disable off screen pages
		SetOffScreenPages (show: false);

		// set page controller off
		stackPageController.enabled = false;
		capPageController.enabled = false;

		// Zoom-outs run only after any running animation ends, and the stack closes only after
		// they finish.
		while (IsSelectedStackAnimationBusy)
		{
			yield return null;
		}

		DeselectPog ();
		DeselectSlammer ();

		while (IsSelectedStackAnimationBusy)
		{
			yield return null;
		}

		if (IsStackSelected)
		{
			// Closed without sound, and the exit waits for the close to complete before IsExiting
			// clears.
			yield return StartCoroutine(CloseRoutine(false));
		}

		IsExiting = false;
	}

	/// <summary>
	/// Only the two off-screen slots of each controller are toggled; the current pages stay active.
	/// </summary>
	private void SetOffScreenPages(bool show)
	{
		stackPageController.ShowActivePage (stackPageController.PreviousPageIndex, show);
		stackPageController.ShowActivePage (stackPageController.NextPageIndex, show);
		capPageController.ShowActivePage (capPageController.PreviousPageIndex, show);
		capPageController.ShowActivePage (capPageController.NextPageIndex, show);
	}
	#endregion

	#region CLOSE_STACK

	public void CloseStack()
	{
		if (!CanCloseStack)
			return;

		// Sound plays unless the open page is the coming-soon page.
		StartCoroutine(CloseRoutine(!IsComingSoonPage(currentPageIndex)));
	}

	private IEnumerator CloseRoutine(bool playSound)
	{
		// selectedStack stays set until the very end, so IsStackSelected and the neighbour lookups
		// keep working throughout the close.
		AnimationBusy = true;

		capPageController.Interactable = false;

		OnStackCloseBegin.Invoke();
		
		EquipButton.SetActive(false);
		UnlockSlammerButton.SetActive(false);
		CloseButton.SetActive(false);

		// selected stack
		if (!IsComingSoonPage(currentPageIndex))
        {
        	selectedStack.Close(playSound);
		}

		// prev stack
		int prevStackIndex = -1;
		// The neighbours are found from the current selection with the same rules used while
		// opening, then closed at once.
		int prevPageIndex = GetPreviousPageAndStackIndex(out prevStackIndex);
		PogStack prevStack = prevPageIndex != currentPageIndex ? stackPageController.GetPreviousPageItems()[prevStackIndex] : stackPageController.GetCurrentPageItems()[prevStackIndex];
		prevStack.InstantClose(false);

		// next stack
		int nextStackIndex = -1;
		int nextPageIndex = GetNextPageAndStackIndex(out nextStackIndex);
		PogStack nextStack = nextPageIndex != currentPageIndex ? stackPageController.GetNextPageItems()[nextStackIndex] : stackPageController.GetCurrentPageItems()[nextStackIndex];
		nextStack.InstantClose(false);

		yield return new WaitForSeconds (0.5f);

		// wait until selected pogstack finishes animation
		while (selectedStack.IsAnimationBusy)
		{
			yield return null;
		}
		
		// move to location
		selectedStack.MoveTo(StackLocations[selectedStackIndex].position, playSound);

		// tier logo update
		for (int i = -1; i <= 1; ++i)
		{
			TierLogoController tierLogo = stackPageController.GetExtraItem (stackPageController.GetPageIndex (i), "TierLogo").GetComponent<TierLogoController>();
			tierLogo.MoveDown ();
		}

		// wait until selected stack is in location
		yield return new WaitForSeconds (0.5f);

		// Waits for the selected stack to reach its location and for both neighbours to finish
		// closing before the three slots' items are put back in place.
		while (selectedStack.IsAnimationBusy || prevStack.IsAnimationBusy || nextStack.IsAnimationBusy)
		{
			yield return null;
		}

		stackPageController.ResetItemsPositions (stackPageController.CurrentPageIndex);
		stackPageController.ResetItemsPositions (stackPageController.PreviousPageIndex);
		stackPageController.ResetItemsPositions (stackPageController.NextPageIndex);

		// show all stacks back
		int maxLocationCount = GetMaxLocationCount(currentPageIndex);
		List<PogStack> currentPageStacks = stackPageController.GetCurrentPageItems();
		// Only locations that hold a set are shown again; the selected stack is skipped here
		// because its own Close and MoveTo already handle it.
		for (int i = 0; i < maxLocationCount; ++i)
		{
			PogStack stack = currentPageStacks[i];
			if (stack != selectedStack)
				stack.Show();
		}

		// show others' stackUI
		selectedStack.ShowStackUI(true);
		// An adjacent coming-soon page gets the text back instead of its hidden stacks.
		if (GetPreviousPageIndex() != ComingSoonPageIndex)
			ShowAllStacks(stackPageController.GetPreviousPageItems());
		else
			ShowComingSoonTextToPage(stackPageController.PreviousPageIndex);
		if (GetNextPageIndex() != ComingSoonPageIndex)
			ShowAllStacks(stackPageController.GetNextPageItems());
		else
			ShowComingSoonTextToPage(stackPageController.NextPageIndex);

		if (currentPageIndex == ComingSoonPageIndex)
			ShowComingSoonTextToPage(stackPageController.CurrentPageIndex);

		StacksUI.SetActive(true);

		// wait until all stacks's animation finished
		yield return new WaitForSeconds(0.5f);
		while (IsStacksAnimationBusy(currentPageStacks))
		{
			yield return new WaitForSeconds(0.2f);
		}

		DotsIndicator.gameObject.SetActive(true);

        // show all containers
		if (IsEnabled)
        {
			CollectionDisplay.gameObject.SetActive(true);
        }

		// Selection state is reset only after every animation has settled; AnimationBusy kept
		// other input out until now.
		selectedStack = null;
		selectedStackIndex = -1;

		stackPageController.Interactable = true;

        // Stack UIs for the filled locations come back after SelectRoutine hid them all.
        ShowOnlyStackUIsBefore(GetMaxLocationCount(currentPageIndex));
        OnStackCloseEnd.Invoke();
		AnimationBusy = false;
    }

	/// <summary>
	/// Waits the given time first, then waits each frame until the condition turns false.
	/// </summary>
	private IEnumerator waitTimeAndCond(float time, System.Func<bool> condition)
	{
		yield return new WaitForSeconds(time);
		while (condition ())
		{
			yield return null;
		}
	}

	#endregion

	#region CARD_ZOOMS
	public void SelectPog(int index)
	{
		if (AnimationBusy)
			return;

		StartCoroutine(SelectPogRoutine(index));
	}

	private IEnumerator SelectPogRoutine(int index)
	{
		AnimationBusy = true;

		capPageController.Interactable = false;

		// Set before the zoom starts, so IsCapZoomingIn already blocks closing and new selections
		// during it.
		selectedPogIndex = index;
		selectedStack.ZoomIn(index);
		selectedStack.RecordCapTapped (index);
		CapNameText.text = selectedStack.GetCapName(selectedPogIndex);
		string artistName = selectedStack.GetSetArtistName();
		// With no artist the credit line is emptied; otherwise the artist description is used as a
		// format string with the name.
		if (string.IsNullOrEmpty(artistName))
			CapCreditText.text = string.Empty;
		else
        {
			// If formatting throws, the message is logged and the credit text keeps its previous
			// value.
			try
            {
				CapCreditText.text = string.Format(PogsArtistData.Instance.SetArtistDescription, selectedStack.GetSetArtistName());
			}
			catch (System.Exception e)
			{
				Debug.LogError (e.Message);
			}
		}

		while(selectedStack.IsAnimationBusy)
		{
			yield return null;
		}

		// The name and credit texts animate in only after the zoom has finished.
		SetTriggerCapTexts("Show");
		AnimationBusy = false;
	}

	private void SetTriggerCapTexts(string triggerName)
	{		
        CapNameText.GetComponent<Animator>().SetTrigger(triggerName);
        CapCreditText.GetComponent<Animator>().SetTrigger(triggerName);
    }

	public void DeselectPog()
	{
		if (!IsCapZoomingIn)
			return;
		
		StartCoroutine(DeselectPogRoutine());
	}

	private IEnumerator DeselectPogRoutine()
	{
		AnimationBusy = true;

		selectedStack.ZoomOut(selectedPogIndex);
		SetTriggerCapTexts("Hide");

		while (selectedStack.IsAnimationBusy)
		{
			yield return null;
		}

		yield return new WaitForSeconds (0.2f);

		// Cleared only after the zoom-out and a short pause, so IsCapZoomingIn blocks closing the
		// stack until then.
		selectedPogIndex = -1;

		capPageController.Interactable = true;

		AnimationBusy = false;
	}
	#endregion

	#region SLAMMER_ZOOMS

	public void SelectSlammer()
	{
		if (!CanSelectSlammer)
			return;

		StartCoroutine(SelectSlammerRoutine());
	}

	private IEnumerator SelectSlammerRoutine()
	{
		AnimationBusy = true;

		capPageController.Interactable = false;

		selectedStack.SlammerZoomIn();
		selectedStack.RecordSlammerTapped ();
		CapNameText.text = selectedStack.GetSlammerName();
		// Unlike the cap view, the credit line shows the raw artist name.
		CapCreditText.text = selectedStack.GetSetArtistName();

		while(selectedStack.IsAnimationBusy)
		{
			yield return null;
		}

		SetTriggerCapTexts("Show");
		AnimationBusy = false;
	}

	public void DeselectSlammer()
	{
		if (!IsSlammerZoomingIn)
			return;	

		StartCoroutine(DeselectSlammerRoutine());
	}

	private IEnumerator DeselectSlammerRoutine()
	{
		AnimationBusy = true;
		
		selectedStack.SlammerZoomOut();
		SetTriggerCapTexts("Hide");

		while(selectedStack.IsAnimationBusy)
		{
			yield return null;
		}

		yield return new WaitForSeconds (0.2f);

		capPageController.Interactable = true;

		AnimationBusy = false;
	}

	public void SetCurrentSlammer()
	{
		if (!CanEquipSlammer)
			return;

		StartCoroutine(SetCurrentSlammerRoutine());
	}

	private IEnumerator SetCurrentSlammerRoutine()
	{
		AnimationBusy = true;

		capPageController.Interactable = false;

		CloseButton.gameObject.SetActive (false);

		// wait until receive response from server
		bool isWaitingForResponse = true;
		EquipButton.SetActive(false);
		// Called on the stack before the request is sent.
		selectedStack.AnimationBusy();
		selectedStack.SetCurrentSlammer(success => 
			{
				if (success)
				{
					Debug.Log("slammer equipped success");
					// On success every stack in the three slots refreshes its equip state; on
					// failure the equip button returns so the player can try again.
					UpdateAllSlammersEquipState ();
					OnSetSlammerSuccess.Invoke ();
				}
				else
				{
					Debug.Log("slammer equipped fail");
					EquipButton.SetActive (true);
					OnSetSlammerFailed.Invoke ();
				}
                isWaitingForResponse = false;
            }
		);

		// wait until response is received
		yield return new WaitUntil(() => !isWaitingForResponse);
		// wait until slammer loads
		yield return new WaitUntil(() => selectedStack.IsAnimationBusy == false);

		// Swiping returns only after the server answered and the stack stopped animating.
		capPageController.Interactable = true;

		if (TutorialManager.Instance.IsTutorialComplete)
		{
			CloseButton.gameObject.SetActive (true);
		}

		AnimationBusy = false;
	}

	private void UpdateAllSlammersEquipState()
	{
		// Start update pogstacksUI
		UpdateSlammersEquipState (stackPageController.GetCurrentPageItems());
		UpdateSlammersEquipState (stackPageController.GetPreviousPageItems());
		UpdateSlammersEquipState (stackPageController.GetNextPageItems());
	}

	private void UpdateSlammersEquipState(List<PogStack> stacks)
	{
		foreach (PogStack stack in stacks)
        {
            stack.UpdateSlammerEquipState ();
        }
	}

	public void UnlockSlammer()
	{
		if (!CanUnlockSlammer)
			return;

		StartCoroutine(UnlockSlammerRoutine());
	}

	private void ShowStillLockedPopup()
	{
		// Spawn StillLockedPopup
		RectTransform popup = PopupManager.Instance.SpawnPopup("StillLockedPopup", false, false);

        var stillLockedPopup = popup.GetComponent<StillLockedPopup>();

		int totalCaps;
		int currCaps = selectedStack.GetNumberOfPogsOwned (out totalCaps);
		// The popup is given how many caps are still missing. Example: 7 of 10 owned gives 3.
		stillLockedPopup.setDisplayText(totalCaps - currCaps, selectedStack.GetSetData().Name);
	}

	private IEnumerator UnlockSlammerRoutine()
	{
		// PVP stays unavailable for the whole routine and is set back at the end on every path.
		backend.UserManager.Instance.User.PVP.IsAvailable = false;
		// The unlock is asked for only when the stack reports it can unlock; otherwise the
		// still-locked popup explains what is missing.
		if (selectedStack.CanUnlockSlammer())
		{
			SetData setData = selectedStack.GetSetData();

			AnimationBusy = true;
			capPageController.Interactable = false;
			UnlockSlammerButton.SetActive(false);
			CloseButton.SetActive(false);

			// Captured before the request so the tier after a successful unlock can be compared to
			// it.
			int tierBeforeUnlock = backend.UserManager.Instance.User.Tier;

			// wait until receive response from server
			bool waitingForResponse = true;
			bool unlockSuccess = false;
			backend.UserManager.Instance.User.UnlockSlammer(setData.SlammerId, success =>
			{
				unlockSuccess = success;
				waitingForResponse = false;
			});

			// The server callback only sets the two flags; the routine polls them every 0.2
			// seconds.
			while (waitingForResponse)
			{
				yield return new WaitForSeconds (0.2f);
			}

			if (unlockSuccess)
			{
				selectedStack.UnlockSlammer ();

				if (AchievementManager.GetInstance () != null) 
				{
					AchievementManager.GetInstance ().SaveAndUnlockAllAchievement ();
				}

				// Counts and the stack UI are refreshed before the tier check, which waits for the
				// stack's animation.
				UpdateReadyToUnlockCount ();
				selectedStack.UpdatePogStackUI ();

				// determine if tier unlock ready
				yield return StartCoroutine (CheckAndShowTierUnlockAnimRoutine (tierBeforeUnlock, backend.UserManager.Instance.User.Tier));

				if (TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete)
				{
					TutorialManager.Instance.TriggerEvent("OnboardingSlammerUnlocked");
				}

				EnableEquipButton ();
			}
			else
			{
				// On failure the unlock and close buttons and the swipe come back so the player can
				// retry or leave.
				UnlockSlammerButton.SetActive(true);
				CloseButton.SetActive(true);
				capPageController.Interactable = true;
			}

			AnimationBusy = false;
		}
		else 
		{
			ShowStillLockedPopup();
		}
		backend.UserManager.Instance.User.PVP.IsAvailable = true;
	}

	private IEnumerator CheckAndShowTierUnlockAnimRoutine(int currentTier, int newTier)
	{
		// wait until stack's animation is done
		while (selectedStack.IsAnimationBusy)
		{
			yield return null;
		}

		// show tier unlock animation if tier increased
		if (newTier > currentTier)
		{
			// A higher tier plays the tier unlock prefab; the routine waits for its
			// OnAnimationEnded and then destroys it.
			NewTierController unlockTier = Instantiate(UnlockTierPrefab) as NewTierController;

			if (ATManager.Instance != null) {
				ATManager.Instance.RecordUnlockTier (newTier);
			}

			bool finishUnlockTier = false;
			unlockTier.OnAnimationEnded.AddListener(() => finishUnlockTier = true);

			while (!finishUnlockTier)
			{
				yield return null;
			}

			Destroy(unlockTier.gameObject);
		}
		else
		{
			// The rate-us popup is only considered when no tier was gained.
			displayRateUsPopup();
		}

		// Both paths bring back the close button and cap swiping, which UnlockSlammerRoutine
		// turned off.
		CloseButton.SetActive(true);

		capPageController.Interactable = true;
	}
	
	private void displayRateUsPopup ()
	{
		// Flags the rate-us controller first; the popup spawns only if its own check passes.
		RateUsController.Instance.SetWaitToSpawnPopup (true);

		//Added a checker if it's time to display popup
		if (RateUsController.Instance.CheckShouldRateUs ())
			RateUsController.Instance.SpawnRateUsPopup ();
	}
	
	public void EnableEquipButton()
	{
		EquipButton.SetActive (true);

		// During the tutorial the close button stays hidden so the player cannot leave the stack.
		if (TutorialManager.Instance.IsTutorialComplete)
        {
            CloseButton.SetActive(true);
        }
	}
	#endregion

    #region POGSTACK_UI

    private void UpdateAllPogStacksUI()
    {
        // All three slots are refreshed, so the pages next to the current one show correct UI as
        // soon as they come into view.
        UpdatePogStacksUI(stackPageController.GetCurrentPageItems());
        UpdatePogStacksUI(stackPageController.GetPreviousPageItems());
        UpdatePogStacksUI(stackPageController.GetNextPageItems());
    }

    private void UpdatePogStacksUI(List<PogStack> stacks)
    {
        foreach (PogStack stack in stacks)
        {
            stack.UpdatePogStackUI();
        }
    }

    #endregion

    #region CAP_PRESENTATION_MODE

    private void UnnewSelectedPogStack()
    {
        SetData setData = selectedStack.GetSetData();
        // The callback refreshes this captured stack, so the set that was viewed is updated even
        // if the selection changed before the server answered.
        var localSelectedStack = selectedStack;
        if (backend.UserManager.Instance != null && backend.UserManager.Instance.User != null)
        {
            backend.UserManager.Instance.User.MarkSetView(setData.Id, success =>
            {
                Debug.Log("unnew success: " + success);
                if (success)
                {
                    localSelectedStack.UpdatePogStackUI();
                    UpdateTotalNotificationCount();
                }
            });
        }
    }
    #endregion

    public void TierTest()
    {
        // Spawns the debug object for manual tier testing.
        Instantiate(TierTestGO);
    }
}
