/*
 * Drives the bottom navigation bar: it maps space ids to button names, marks the button of the
 * current space, and shows or clears badges through four notification controllers. Init must run
 * first, because SetButtonState quietly ignores any name not yet in buttonDic, and setupButtonDic
 * fills buttonDic from the serialized navigationButton array, keyed by GameObject name. Start
 * subscribes to MainSceneUIManager's DisableInput event so that each navigation button's
 * interactable follows it, and OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BottomNavigationController : MonoBehaviour {

	[SerializeField]
	private NavigationButton[] navigationButton;

	[SerializeField]
	private KioskButtonNotificationController kioskButtonNotificationController;

	[SerializeField]
	private CollectionsButtonNotificationController collectionsButtonNotificationController;

	[SerializeField]
	private BattleButtonNotificationController battleButtonNotificationController;

	[SerializeField]
	private TrophyButtonNotificationController trophyNotificationController;
	
	public enum ButtonNotification
	{
		NewCoin,
		NewCoupon,
		NewCaps,
		NewUnlock,
		NewFreePack,
		NewPrizePack,
		MissionComplete
	}

	public static BottomNavigationController Instance;

	public bool Inited { get; private set; }

	private Dictionary<string,NavigationButton> buttonDic;

	private Dictionary<string,string> navigationDic;

	/// <summary>
	/// Both dictionaries are built here, before Awake runs. navigationDic maps a space id to a
	/// button name; for example, "Streets" maps to "ButtonBattle".
	/// </summary>
	public BottomNavigationController()
	{
		buttonDic = new Dictionary<string,NavigationButton>();

		var dic = new Dictionary<string, string>();
		dic.Add("Solo", "ButtonSolo");
		dic.Add("Streets", "ButtonBattle");
		dic.Add("Collection", "ButtonCollections");
		dic.Add("Kiosk", "ButtonKiosk");

		navigationDic = dic;
	}

	void Awake()
	{
		Instance = this;
	}

	// Use this for initialization
	private void Start () {
		//Handle when InputManager is disable globally
		MainSceneUIManager.Instance.DisableInput += handleDisableInput;
	}

	public void Init(){
		if(!Inited){
			// The guard matters because Dictionary.Add throws on a repeated key, so a second setup
			// would fail. Two buttons with the same name would also throw.
			setupButtonDic();
		}
		Inited = true;
	}

	public void SetCurrentSpaceNavigation(){
		// CurrentSpace must be non-null here, because this line reads SpaceId without a check.
		string currentSpaceId = SpaceManager.Instance.CurrentSpace.SpaceId;

		// When the current space has no entry, no button changes, so any earlier highlight stays.
		if(navigationDic.ContainsKey(currentSpaceId))
		{
			//Only High light and save the state
			foreach(KeyValuePair<string, string> nav in navigationDic)
			{
				if(nav.Key == currentSpaceId){
					SetButtonState(nav.Value, NavigationButton.NavigationState.Navigation);
				}
				else{
					SetButtonState(nav.Value, NavigationButton.NavigationState.Normal);
				}
			}
		}
	}

	public void ResetNavigationButtonStateToNormal(){
		foreach(KeyValuePair<string, string> nav in navigationDic)
		{
			SetButtonState (nav.Value, NavigationButton.NavigationState.Normal);
		}
	}

	public void ResetButtonState(string buttonName){
		//If it's a nav button then it will set it to hightLight else it will just reset the button
		if (SpaceManager.Instance.CurrentSpace == null || !navigationDic.ContainsKey (SpaceManager.Instance.CurrentSpace.SpaceId)) {
			return;
		}

		// Example: if the space is "Streets", then "ButtonBattle" goes to Navigation and
		// "ButtonKiosk" goes to Normal.
		if (buttonName == navigationDic[SpaceManager.Instance.CurrentSpace.SpaceId]) {
			SetButtonState (buttonName, NavigationButton.NavigationState.Navigation);
		} else {
			SetButtonState (buttonName, NavigationButton.NavigationState.Normal);
		}
	}

	public void ResetNotification(string buttonName){
		// Only these three names clear a badge, and any other name does nothing. "ButtonTrophy"
		// has no space entry, so ResetButtonState always leaves it unchanged.
		switch (buttonName) {
			case "ButtonKiosk":
				kioskButtonNotificationController.DisplayNewCouponNotification (false);
				break;

			case "ButtonCollections":
				collectionsButtonNotificationController.DisplayNewCapsNotification (false);
				break;
			
			case "ButtonTrophy":
				trophyNotificationController.DisplayMissionNotification (false);
				break;
		}
	}

	public void SetNotification(string buttonName, ButtonNotification type, bool notify){
		// The button state is set before the badge. When notify is false, the state falls back to
		// Navigation or Normal through ResetButtonState.
		if (notify) {
			SetButtonState (buttonName, NavigationButton.NavigationState.Notification);
		} else {
			ResetButtonState(buttonName);
		}

		switch(type){
			case ButtonNotification.NewCaps:
				collectionsButtonNotificationController.DisplayNewCapsNotification(notify);
				// The badge count is read from CollectionController on every call, so it shows the
				// total at that moment.
				collectionsButtonNotificationController.SetCapNotificationText(CollectionController.Instance.TotalNotificationCount);
				break;

			case ButtonNotification.NewCoin:
				kioskButtonNotificationController.DisplayNewCoinNotification(notify);
				break;

			case ButtonNotification.NewCoupon:
				kioskButtonNotificationController.DisplayNewCouponNotification(notify);
				break;

			case ButtonNotification.NewUnlock:
				collectionsButtonNotificationController.DisplayNewSlammerReadyToUnlockNotification(notify);
				break;

			case ButtonNotification.NewFreePack:
				battleButtonNotificationController.DisplayFreePackNotification(notify);
				break;

			case ButtonNotification.NewPrizePack:
				battleButtonNotificationController.DisplayPrizePackNotification(notify);
				break;
			
			case ButtonNotification.MissionComplete:
				trophyNotificationController.DisplayMissionNotification(notify);
				break;
		}
	}

	public void SetButtonState(string buttonName, NavigationButton.NavigationState state)
	{ 
		if (buttonDic != null && buttonDic.ContainsKey(buttonName))
		{
			buttonDic[buttonName].SetState(state);
		}
	}

	public NavigationButton GetNavigationButton(string buttonName)
	{
		// The indexer throws KeyNotFoundException for an unknown name, or for any name before
		// Init.
		return buttonDic[buttonName];
	}

	public List<NavigationButton> GetNavigationButtons(){
		List<NavigationButton> buttons = new List<NavigationButton> ();
		// Returns a new list in array order, so callers can change it without touching the
		// serialized array.
		buttons.AddRange (navigationButton);

		return buttons;
	}

	private void handleDisableInput(bool disable) {
		for(int i =0; i < navigationButton.Length; i++){
			navigationButton [i].interactable = !disable;
		}
	}

	private void setupButtonDic()
	{
		foreach (NavigationButton nav in navigationButton){
			buttonDic.Add(nav.name, nav);
		}
	}

	private void debugPrintButton()
	{
		foreach (KeyValuePair<string, NavigationButton> entry in buttonDic)
		{
			Debug.Log("<color=orange>" + entry.Key + "</color>");
		}
	}

	/// <summary>
	/// While the tutorial is incomplete, each enable clears these badges. If this runs before Init,
	/// the button states stay as they are, but the controller badges are still hidden.
	/// </summary>
	void OnEnable(){
		if (TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete) {
			SetNotification ("ButtonKiosk", ButtonNotification.NewCoupon, false);
			SetNotification ("ButtonCollections", ButtonNotification.NewCaps, false);
			SetNotification ("ButtonCollections", ButtonNotification.NewUnlock, false);
		}
	}

	void OnDestroy(){
		// The null check is needed because the manager instance may already be gone when this
		// object is destroyed.
		if (MainSceneUIManager.Instance != null) {
			MainSceneUIManager.Instance.DisableInput -= handleDisableInput;
		}
	}
}
