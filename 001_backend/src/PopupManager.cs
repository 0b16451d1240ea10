/*
 * Keeps every open popup in a stack where the last element is the top. Spawning a popup hides the
 * current top through its CanvasGroup, or fully closes it if its name contains "TutorialText".
 * Each spawned popup's closing, deactivate and activate events route back into the handlers here.
 * A closed popup leaves the stack at once but sits in waitForDestroyPopup until Update sees its
 * animation finish and destroys it. After a close, the new top is shown again. PopupIsSpawned and
 * PopupIsClosed report these changes with trimmed names. A scene load clears both lists.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;


public class PopupManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the last PopupManager to wake wins.
	/// </summary>
	public static PopupManager Instance { get { return instance; } }
    public Canvas PopupCanvas { get { return popupCanvas; } }

    /// <summary>
    /// Selects which prefab array GetAvailablePopupInPopupManager reads.
    /// </summary>
    public enum PopupType
    {
        Normal,
        Text
    }

    /// <summary>
    /// Replaces the alpha of filterColor on every spawned filter.
    /// </summary>
    [SerializeField]
    private float alphaColor = 0.3f;
    [SerializeField]
    private Color filterColor;

    /// <summary>
    /// SpawnPopup matches these by exact GameObject name, without trimming.
    /// </summary>
    [SerializeField]
    public RectTransform[] popupPrefabs; // Assign this at inspector
    [SerializeField]
    public RectTransform[] tutorialTextPopupPrefabs;

    //what canvas should we spawn the popup to?
    private Canvas popupCanvas;
	private static PopupManager instance;
	/// <summary>
	/// Used as a stack: the last element is the top popup.
	/// </summary>
	private List<RectTransform> openedPopup = new List<RectTransform>();

	/// <summary>
	/// Holds popups already removed from openedPopup whose close animation may still be running.
	/// </summary>
	private List<RectTransform> waitForDestroyPopup = new List<RectTransform>();

	// Set while a covered tutorial text popup is closed, so the popup below it stays hidden.
	private bool skipActivateOnClose = false;
	
	//Use when game resume
	public event Action<string, bool> PopupIsSpawned;
	/// <summary>
	/// Receives the trimmed popup name and whether Time.timeScale was 0 at that moment.
	/// </summary>
	public event Action<string, bool> PopupIsClosed;

    /// <summary>
    /// Unity appends this suffix to the names of instantiated objects, so names are trimmed before
    /// comparison.
    /// </summary>
    private readonly string cloneKeyword = "(Clone)";

    void Awake()
	{
		instance = this;
		// The manager outlives scene loads, which is why Start hooks LoadNewScene to clear its
		// lists.
		DontDestroyOnLoad(this);
	}

	void Start()
	{
		// The hook is made only if SceneManager.Instance already exists when Start runs.
		if (SceneManager.Instance != null)
		{
			SceneManager.Instance.LoadNewScene += handleClearPopupStack;
		}
	}

	void Update()
	{
		if (waitForDestroyPopup.Count > 0)
		{
			// Iterates backwards so RemoveAt does not shift entries that have not been visited
			// yet.
			for (var i = waitForDestroyPopup.Count - 1; i >= 0; --i)
			{
				RectTransform popup = waitForDestroyPopup[i];

				if (checkToDestroy(popup.gameObject))
				{
					waitForDestroyPopup.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Returns false while the popup's animation is busy, so the popup is retried on the next
	/// frame.
	/// </summary>
	private bool checkToDestroy(GameObject popup)
	{
		if (popup != null && !popup.GetComponent<BasePopup>().IsAnimationBusy)
		{
			Destroy(popup);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// SpawnPopup and SpawnTextPopup parent new popups under popupCanvas.transform, so this must be
	/// called before any spawn.
	/// </summary>
	public void setupPopupCanvas(Canvas canvas) { popupCanvas = canvas; }

	#region Spawn popup

	//Spawn new popup
	public RectTransform SpawnPopup( string popupName, bool debug = false, bool hideFilter = false, bool shouldPause = false)
    {
		RectTransform res = GetPopupByName(popupName);
		// A second spawn of the same name returns the existing instance and fires no events.
		if (res != null)
		{
			Debug.LogErrorFormat("{0} is already spawned. Ignore spawning", popupName);
			return res;
		}

		// Find popup
		RectTransform popup = Array.Find(popupPrefabs, p => p.name == popupName);

		// The current top is hidden before the new popup is added, so only the newest one stays
		// interactable.
		if (IsDisplayingPopup())
		{
			Debug.Log("<color=lime>Want to spawn : " + popupName + "</color>");
			if ( GetCurrentOpenedPopup() != null)
				handleDeactivatePopup(GetCurrentOpenedPopup().name);
		}

		//Spawn
		RectTransform newPopup = Instantiate(popup, Vector3.zero, Quaternion.identity) as RectTransform;
		// Passing false keeps the prefab's local layout instead of preserving world position.
		newPopup.SetParent(popupCanvas.transform, false);

		if (!hideFilter)
			spawnFilter(newPopup);

		//Add CanvasGroup component for popup
		addCanvasGroupComponent(newPopup);

		//Add popup to queue
		openedPopup.Add(newPopup);

		// With debug set, no events are wired, so closing this popup never reaches
		// handleClosingPopup and it stays in openedPopup.
		if (!debug)
		{
			var popupComponent = newPopup.GetComponent<BasePopup>();
			
			popupComponent.PopupIsClosing += handleClosingPopup;
			popupComponent.DeactivatePopup += handleDeactivatePopup;
			popupComponent.ActivatePopup += handleActivatePopup;

            if (PopupIsSpawned != null)
                PopupIsSpawned(popupName, shouldPause);

			Debug.Log("<color=yellow>Spawned: " + popupName + "</color>");
		}

		return newPopup;
	}

	/// <summary>
	/// Works like SpawnPopup but reads tutorialTextPopupPrefabs. It has no already-spawned check
	/// and always wires events.
	/// </summary>
	public RectTransform SpawnTextPopup(string textPopup, bool hideFilter = false, bool shouldPause = false)
	{

		RectTransform currentPopup = getCurrentPopup(textPopup);

        // Find popup
        RectTransform popup = Array.Find(tutorialTextPopupPrefabs, p => p.name == textPopup);

        if (IsDisplayingPopup())
            handleDeactivatePopup(GetCurrentOpenedPopup().name);

        //Spawn
        RectTransform newPopup = Instantiate(popup, Vector3.zero, Quaternion.identity) as RectTransform;
        newPopup.SetParent(popupCanvas.transform, false);

        if (!hideFilter)
            spawnFilter(newPopup);

        //Add CanvasGroup component for popup
        addCanvasGroupComponent(newPopup);

        //Add popup to queue
        openedPopup.Add(newPopup);


        var popupComponent = newPopup.GetComponent<BasePopup>();

        popupComponent.PopupIsClosing += handleClosingPopup;
        popupComponent.DeactivatePopup += handleDeactivatePopup;
        popupComponent.ActivatePopup += handleActivatePopup;

        if (PopupIsSpawned != null)
            PopupIsSpawned(textPopup, shouldPause);

        return newPopup;
	}

	/// <summary>
	/// Null text or callback arguments leave whatever the prefab already shows or has attached.
	/// </summary>
	public ConfirmPopup SpawnConfirmPopup(string headline = null, string info = null,
										  PopupStyle style = PopupStyle.YesNo, 
										  UnityEngine.Events.UnityAction yesOrOKCallback = null,
                                          string popupName = "ConfirmPopup", bool debug = false, 
										  bool hideFilter = false, bool shouldPause = false)
	{
		RectTransform confirmPopup = SpawnPopup(popupName, debug, hideFilter, shouldPause);
		ConfirmPopup confirmComponent = confirmPopup.GetComponent<ConfirmPopup>();

		confirmComponent.SetStyle(style);

		if (headline != null)
		{
			confirmComponent.SetHeadlineText(headline);
		}
		if (info != null)
		{
			confirmComponent.SetInfoText(info);
		}
		if (yesOrOKCallback != null)
		{
			confirmComponent.AttachOnClickEventToYesOrOKButton(yesOrOKCallback);
		}

		return confirmComponent;
	}

    /// <summary>
    /// Does nothing when the stack is empty; otherwise the top popup decides how to handle the back
    /// button.
    /// </summary>
    public void CloseTopPopupByBackButton()
    {
        if (openedPopup.Count > 0)
        {
            RectTransform popup = openedPopup[openedPopup.Count - 1];
            BasePopup basePopup= popup.GetComponent<BasePopup>();

            //Call close popup by back button
            basePopup.HandleBackButton();
        }
    }

	#endregion

	#region Handle popup

	/// <summary>
	/// Acts only if the name matches the current top. It restores the default visible CanvasGroup
	/// state and re-sends PopupIsSpawned with the current pause state.
	/// </summary>
	private void handleActivatePopup(string popupName)
	{
		popupName = TrimPopupName(popupName);
		
		RectTransform popup = getCurrentPopup(popupName);

		if (popup == null)
			return;

		//Check is this game is pause or not
		bool shouldPause = Time.timeScale == 0;

		if (PopupIsSpawned != null)
			PopupIsSpawned(popupName, shouldPause);

		setCanvasGroupConfig(popup);
	}

	private void handleClosingPopup(string popupName)
	{
		handleClosingPopup(popupName, false);
	}
	
	/// <summary>
	/// The order matters. The popup is queued for destruction and removed from the stack before
	/// PopupIsClosed fires and the new top is reactivated. The Contains check makes a second close
	/// of the same popup a no-op. specialCase is only logged.
	/// </summary>
	private void handleClosingPopup(string popupName, bool specialCase)
	{
		popupName = TrimPopupName(popupName);

		// Compares against the already trimmed name, so popups in openedPopup must keep their
		// "(Clone)" suffix or plain name intact.
		RectTransform popup = getPopupRecTransform(popupName);

		bool shouldPause = Time.timeScale == 0;

		if (popup == null)
		{
			Debug.LogErrorFormat("{0} has already been destroyed!", popupName);
			return;
		}
		if (waitForDestroyPopup.Contains(popup))
		{
			Debug.LogFormat("{0} has already been in the waitForDestroy list!", popupName);
			return;
		}
		waitForDestroyPopup.Add(popup);

		// IndexOf finds the same instance that getPopupRecTransform returned, so the index is
		// valid here.
		int popupIndex = openedPopup.IndexOf(popup);

		openedPopup.RemoveAt(popupIndex);

		Debug.LogFormat("<color=lime>Close: {0}, special close?: {1} </color>", popupName, specialCase);
		if (PopupIsClosed != null)
			PopupIsClosed(popupName, shouldPause);

		// Unless a covered tutorial text popup is being closed, the new top is shown again and
		// PopupIsSpawned fires for it.
		if (openedPopup.Count != 0 && !skipActivateOnClose)
		{
			//Activate popup that is at the top of stack
			handleActivatePopup(openedPopup[openedPopup.Count - 1].name);
		}
	}
	
	/// <summary>
	/// Called on the current top when another popup is spawned over it. A TutorialText popup is
	/// closed instead of hidden.
	/// </summary>
	private void handleDeactivatePopup(string popupName)
	{
		popupName = TrimPopupName(popupName);

		RectTransform popup = getPopup(popupName);
		BasePopup basePopup = popup != null ? popup.GetComponent<BasePopup>() : null;

		if (popup == null || basePopup == null)
			return;
		if (popupName.Contains("TutorialText")) {
			// The flag stops handleClosingPopup from reactivating the popup below, which
			// SpawnPopup is about to cover. The finally block resets the flag even if the close
			// throws.
			skipActivateOnClose = true;
			try {
				SpecialClosePopup (popupName);
			} finally {
				skipActivateOnClose = false;
			}
		} else {
			// alwaysDisplayOnHide keeps the popup drawn at full alpha but takes away its input and
			// raycasts.
			if (!basePopup.alwaysDisplayOnHide) {
				//Hide popup
				setCanvasGroupConfig (popup, alpha: 0f, interactable: false, blockRaycasts: false);
			} else {
				//Hide popup but popup is still bound with raycast
				setCanvasGroupConfig (popup, alpha: 1f, interactable: false, blockRaycasts: false);
			}
		}

		Debug.Log("<color=red>Deactivated: " + popupName + "</color>");
	}

	#endregion

	#region Popup function

	/// <summary>
	/// The defaults give a fully shown, interactive popup. The CanvasGroup must already exist,
	/// which addCanvasGroupComponent ensures at spawn.
	/// </summary>
	private void setCanvasGroupConfig(RectTransform popup, float alpha = 1f, bool interactable = true,
		bool blockRaycasts = true, bool ignoreParentGroup = false)
	{
		CanvasGroup canvasGroup = popup.GetComponent<CanvasGroup>();
		canvasGroup.alpha = alpha;
		canvasGroup.interactable = interactable;
		canvasGroup.blocksRaycasts = blockRaycasts;
		canvasGroup.ignoreParentGroups = ignoreParentGroup;
	}

	/// <summary>
	/// Looks only at the top of the stack and returns null when the name belongs to a lower popup.
	/// </summary>
	private RectTransform getCurrentPopup(string popupName)
	{
		if (openedPopup == null || openedPopup.Count == 0)
			return null;

		if (openedPopup[openedPopup.Count - 1] != null 
			&& popupName == TrimPopupName(openedPopup[openedPopup.Count - 1].name))
		{
			return openedPopup[openedPopup.Count - 1];
		}

		return null;
	}

	public RectTransform GetPopupByName(string popupName)
	{
		return getPopup(popupName);
	}

	/// <summary>
	/// Searches the whole stack from the bottom and returns the first trimmed-name match.
	/// </summary>
	private RectTransform getPopup(string popupName)
	{
		if (openedPopup.Count == 0)
			return null;

		popupName = TrimPopupName(popupName);
		for (int i = 0; i < openedPopup.Count; i++)
		{
			if (openedPopup[i] != null
				&& popupName == TrimPopupName(openedPopup[i].name))
			{
				return openedPopup[i];
			}
		}
		return null;
	}

	private void addCanvasGroupComponent(RectTransform popup)
	{
		CanvasGroup cGroup = popup.GetComponent<CanvasGroup>();

		if (cGroup == null)
			popup.gameObject.AddComponent<CanvasGroup>();
	}

	/// <summary>
	/// As first sibling the filter draws behind the popup's own content. raycastTarget false lets
	/// clicks pass through it. It is scaled to 1.5 times the screen, so a 1920x1080 screen gives
	/// localScale (2880, 1620, 1).
	/// </summary>
	private void spawnFilter(RectTransform popup)
	{
		if (popup == null)
			return;
		
		//Filter the whole screen
		GameObject filter = new GameObject();
		filter.name = "Filter";
		filter.transform.SetParent(popup.transform);
		filter.transform.SetAsFirstSibling();
		filter.AddComponent<Image>();

		Image img = filter.GetComponent<Image>();
		img.color = filterColor;
		Color color = img.color;
		color.a = alphaColor;
		img.color = color;
		img.raycastTarget = false;
		
		img.transform.localScale = new Vector3(Screen.width * 1.5f, Screen.height * 1.5f, 1);
	}

	private RectTransform getPopupRecTransform(string popupName)
	{
		if (openedPopup.Count == 0)
		{
			Debug.LogErrorFormat("Opened popup list is empty! (trying to get {0})", popupName);
			return null;
		}

		foreach (RectTransform popup in openedPopup)
			if (TrimPopupName(popup.name) == popupName)
				return popup;

		return null;
	}

    /// <summary>
    /// Clears only the bookkeeping lists; the popup objects themselves are not destroyed here.
    /// </summary>
    private void handleClearPopupStack(SceneManager.SceneToLoad sceneName)
    {
        openedPopup.Clear();
        waitForDestroyPopup.Clear();
    }

    public void ShowExitPopup()
    {
        SpawnConfirmPopup("Exit Game", "Do you really want to exit?", PopupStyle.YesNo, SceneManager.Instance.ExitGame);
    }

	/// <summary>
	/// Returns true if a popup with this trimmed name is anywhere in the stack, not only on top.
	/// </summary>
	public bool PopupDidDisplay(string popupName)
	{
		if (openedPopup.Count == 0)
			return false;

		RectTransform currentPopup = getPopup(popupName);
		if (currentPopup != null) {
			return true;
		}
		return false;
	}

	#endregion
	/// <summary>
	/// Returns null when nothing is open; callers such as SpawnPopup check for that.
	/// </summary>
	public RectTransform GetCurrentOpenedPopup()
	{
		if (openedPopup.Count == 0)
		{
			Debug.Log("<color=red>OpenedPopup list is empty</color>");
            return null;
		}
		return openedPopup[openedPopup.Count-1];
	}

     public void listAllPopupInPopupManager()
    {
        for(int i=0; i < popupPrefabs.Length; i++)
        {
            Debug.Log("<color=yellow>Popup in popup manager"+ i+ ". "+popupPrefabs[i].name+"</color>" );
        }
    }
    /// <summary>
    /// Returns the prefab names for the chosen type, or an empty list for any other value.
    /// </summary>
    public List<string> GetAvailablePopupInPopupManager(PopupType type)
    {
        List<string> popupList = new List<string>();
        if (type == PopupType.Normal)
        {
            for (int i = 0; i < popupPrefabs.Length; i++)
            {
                popupList.Add(popupPrefabs[i].name);
            }
        }
        else if(type == PopupType.Text)
        {
            for (int i = 0; i < tutorialTextPopupPrefabs.Length; i++)
            {
                popupList.Add(tutorialTextPopupPrefabs[i].name);
            }
        }

        return popupList;
    }
    public bool IsPopupInPopupManger(string popupName, PopupType type)
    {
        if (GetAvailablePopupInPopupManager(type).Contains(popupName))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays the popup's "Close" animation directly and then runs the closing bookkeeping, without
    /// going through the popup's own ClosePopup. Update destroys it once the animation is no longer
    /// busy.
    /// </summary>
    public void SpecialClosePopup(string popupName)
    {
        RectTransform popup = getPopup(popupName);

        if(popup != null)
        {
            popup.GetComponent<BasePopup>().CheckAndTriggerAnimation("Close");
            handleClosingPopup(popupName, true);
        }
    }

    public bool IsDisplayingPopup()
    {
        return openedPopup.Count > 0;
    }

    public RectTransform GetPopupFromPopupManager(string popupName)
    {
        for (int i = 0; i < popupPrefabs.Length; i++)
        {
            if(popupPrefabs[i].name == popupName)
            {
                return popupPrefabs[i];
            }
        }

        Debug.Log("<color=red>Popup: " + popupName + " is not in popup manager</color>");

        return null;
    }

    /// <summary>
    /// Removes the last seven characters when "(Clone)" occurs after the first position; for
    /// example "ShopPopup(Clone)" becomes "ShopPopup". A name that starts with "(Clone)" is
    /// returned unchanged.
    /// </summary>
    public string TrimPopupName(string popupName)
    {
        int clonePos = popupName.LastIndexOf(cloneKeyword);

        if(clonePos > 0)
        {
            //Trim
            popupName = popupName.Substring(0, popupName.Length - cloneKeyword.Length);
        }

        return popupName;
    }

    public void DebugPrintingPopupInOpenedList()
    {
        foreach (RectTransform popup in openedPopup)
            Debug.Log("<color=aquar>" + popup.name + "</color>");
    }
}
