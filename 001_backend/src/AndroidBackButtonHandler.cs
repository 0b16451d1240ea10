/*
 * Handles the Android back key, which Unity reports as Escape, in a fixed order each frame: it is
 * ignored while a tutorial is unfinished, then it closes the top popup unless that popup is the
 * empty placeholder, then it is offered to every registered callback, and finally it opens the
 * exit popup only if no callback claimed it and the current space allows exiting. Awake sets the
 * shared instance and creates the callback list, and OnDestroy clears the instance, so callers can
 * attach only after Awake has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidBackButtonHandler : MonoBehaviour {

	private static AndroidBackButtonHandler instance;
	private List<HandleBackButtonDelegate> OnBackButtonPressed;

	public static AndroidBackButtonHandler Instance {
		get { return instance; }
	}

	void Awake () {
		instance = this;
		OnBackButtonPressed = new List<HandleBackButtonDelegate>();
	}

	void OnDestroy() {
		// Clearing the static reference makes Instance return null once this object is gone,
		// instead of a destroyed component.
		instance = null;
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// The tutorial check comes before the popup check, so the back key does nothing at all
			// during an unfinished tutorial, even with a popup open.
			if(TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete){
				return;
			}

			if (PopupManager.Instance.IsDisplayingPopup())
			{
				var topPopup = PopupManager.Instance.GetCurrentOpenedPopup();
				// The empty placeholder popup is passed over, so a press with only that popup open
				// goes on to the callbacks and the exit check.
				if (topPopup.name != "EmptyPopup(Clone)")
				{
					PopupManager.Instance.CloseTopPopupByBackButton();
					return;
				}
			}

			bool handled = false;
			// Every callback runs even after one returns true; handled only records whether any of
			// them did.
			foreach (var backButtonAction in OnBackButtonPressed)
			{
				if (backButtonAction())
				{
					handled = true;
				}
			}

			if (!handled && CanShowExitPopup()) {
				PopupManager.Instance.ShowExitPopup ();
			}

		}
	}

	public void AttachOnBackButtonPressed(HandleBackButtonDelegate callbackMethod) {
		OnBackButtonPressed.Add(callbackMethod);
    }

	public void DetachOnBackButtonPressed(HandleBackButtonDelegate callbackMethod) {
		OnBackButtonPressed.Remove(callbackMethod);
    }

	bool CanShowExitPopup()
	{
		// With no SpaceManager present, the exit popup is always allowed.
		if (SpaceManager.Instance == null) {
			return true;
		}
		var currentSpaceId = SpaceManager.Instance.CurrentSpace.SpaceId;
		// Exiting is offered only while the camera is still and the current space is one of the
		// four listed ids.
		return !SpaceManager.Instance.IsCameraMoving () &&
			(currentSpaceId == "Solo" || currentSpaceId == "Collection" ||
			currentSpaceId == "Streets" || currentSpaceId == "Kiosk");
	}

   public delegate bool HandleBackButtonDelegate();
}
