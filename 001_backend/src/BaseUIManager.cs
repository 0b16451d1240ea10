using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Splits the buttons under the serialized panels into name-keyed groups, plays a click sound for
/// each group button and forwards input disabling to subscribers. Buttons are keyed by GameObject
/// name, so names must be unique within a panel.
/// </summary>
public class BaseUIManager : MonoBehaviour
{
    public enum UIElementPanel
    {
        Top,
        Bottom,
        Popup
    }

    /// <summary>
    /// Store All UI buttons that is not currently under Init panels
    /// Key=ButtonName, Value=Button
    /// </summary>
    protected Dictionary<string, Button> topUIButtons = new Dictionary<string, Button>();
    /// <summary>
    /// Store All UI buttons that is currently under Init panels
    /// Key=ButtonName, Value=Button
    /// </summary>
    protected Dictionary<string, Button> bottomUIButtons = new Dictionary<string, Button>();
    /// <summary>
    /// Store Cached UI that are not buttons
    /// Key=UIName, Value=RectTransform
    /// </summary>
    protected Dictionary<string, RectTransform> otherTopUIElements = new Dictionary<string, RectTransform>();
    /// <summary>
    /// Store Cached UI that are not buttons
    /// Key=UIName, Value=RectTransform
    /// </summary>
    protected Dictionary<string, RectTransform> otherBottomUIElements = new Dictionary<string, RectTransform>();

    /// <summary>
    /// Index0 = Top and Index1 = Bottom
    /// </summary>
    [SerializeField]
    private RectTransform[] uiElements;

    [SerializeField]
    private ClickSoundSetting[] buttonSoundSettings;

    protected Dictionary<IPointerClickHandler, ClickSoundSetting> clickSoundsLookup;
    protected Dictionary<Button, UnityAction> defaultOnClickButtonsLookup;

    private Action<bool> disableInput;
    public event Action<bool> DisableInput
    {
        add
        {
            lock (this)
            {
                disableInput += value;
            }
        }

        remove
        {
            lock (this)
            {
                disableInput -= value;
            }
        }
    }

    /// <summary>
    /// Order matters. The later steps read topUIButtons and bottomUIButtons, so with setupUIButtons
    /// moved after them no button would get a click sound or a sound setting.
    /// </summary>
    public virtual void Init()
    {
        //At Start SetupUIButtons
        setupUIButtons();

        setupSpaceManagerEvent();

        attachDefaultOnClickEvent();

        setupAllClickSoundSettings();
    }

    /// <summary>
    /// Without a SpaceManager instance nothing re-attaches the default listeners on a space change.
    /// </summary>
    private void setupSpaceManagerEvent() {
        if (SpaceManager.Instance == null) {
            return;
        }

        SpaceManager.Instance.OnSpaceChanged.AddListener(HandleOnSpaceChanged);
    }

    private void setupAllClickSoundSettings() {
        // Rebuilt on every Init, so this must run before setupClickSoundSettings adds to it.
        clickSoundsLookup = new Dictionary<IPointerClickHandler, ClickSoundSetting> ();
        //Handle specific ClickSoundSettings for some buttons	
        //Add any other UI elements in with other if statements
        setupClickSoundSettings<Button>(buttonSoundSettings, topUIButtons);
        // Dictionary.Add throws if one Button is in both groups. That happens when
        // uiElements[0] and uiElements[1] share a button, such as when one panel is nested in the other.
        setupClickSoundSettings<Button>(buttonSoundSettings, bottomUIButtons);
    }

    /// <summary>
    /// Settings whose buttonName is not in the group are skipped. Two settings that share one
    /// buttonName make Add throw.
    /// </summary>
    private void setupClickSoundSettings<T>(ClickSoundSetting[] clickSoundSettings, Dictionary<string, T> popupClickUIs)
        where T: IPointerClickHandler
    {
        //Handle specific ClickSoundSettings for some buttons	
        //Add any other UI elements in with other if statements
        if (clickSoundSettings == null || clickSoundSettings.Length == 0) {
            return;
        }

        foreach (ClickSoundSetting soundSetting in clickSoundSettings) {
            if (!popupClickUIs.ContainsKey(soundSetting.buttonName)) {
                continue;
            }
            T clickUI = popupClickUIs[soundSetting.buttonName];
            clickSoundsLookup.Add(clickUI, soundSetting);
        }
    }

    /// <summary>
    /// Disables the installed button based on buttonName
    /// </summary>
    /// <param name="buttonName">Button name.</param>
    protected void disableButton(Dictionary<string, Button> uiButtonPanel, string buttonName, bool disable = true)
    {
        if (uiButtonPanel == null || !uiButtonPanel.ContainsKey(buttonName))
            return;
        
        uiButtonPanel[buttonName].interactable = !disable;
    }

    /// <summary>
    /// Hide the installed button based on buttonName
    /// </summary>
    /// <param name="buttonName">Button name.</param>
    protected void hideButton(Dictionary<string, Button> uiButtonPanel, string buttonName, bool hide = true)
    {
        if (uiButtonPanel == null || !uiButtonPanel.ContainsKey(buttonName))
            return;
        
        uiButtonPanel[buttonName].gameObject.SetActive(!hide);
    }

    /// <summary>
    /// Hight the installed button based on buttonName
    /// </summary>
    /// <param name="buttonName">Button name.</param>
    protected void hightLightButton(Dictionary<string, Button> uiButtonPanel, string buttonName, bool hide = true)
    {
        if (uiButtonPanel == null || !uiButtonPanel.ContainsKey(buttonName))
            return;
        
        uiButtonPanel[buttonName].Select();

    }


    /// <summary>
    /// The parameter hides the field of the same name; here uiElements is the argument.
    /// </summary>
    protected void hidePanel(RectTransform uiElements, bool hide = true){
        if (uiElements == null) {
            return;
        }

        uiElements.gameObject.SetActive(!hide);
    }

    #region UI Setup
    /// <summary>
    /// Setup the "topUIButtons" and "bottomUIButtons" dictionaries
    /// Initlaized for when all buttons are avaliable during the Start()
    /// </summary>
    public virtual void setupUIButtons()
    {
        //Make sure number of panels are correct
        if (uiElements.Length > 0)
        {
            // Also fills otherTopUIElements or otherBottomUIElements through SetOtherUIElement.
            // The other-element dictionaries are never cleared, so a second call throws on Add for
            // repeated names.
            topUIButtons = getButtonsFromUIPanel(uiElements[0]);
            if (uiElements.Length > 1)
                bottomUIButtons = getButtonsFromUIPanel(uiElements[1]); //Bottom UI is always on index 1
        }
    }
    /// <summary>
    /// A panel that is neither uiElements[0] nor uiElements[1] is ignored. Two items with
    /// the same name under one panel make Add throw.
    /// </summary>
    public virtual void SetOtherUIElement(RectTransform panel, RectTransform item) {
        if (panel == uiElements [0]) {
            otherTopUIElements.Add (item.name, item);
        } else if (uiElements.Length > 1 && panel == uiElements [1]) {
            otherBottomUIElements.Add (item.name, item);
        } 
    }

    /// <summary>
    /// Setups the onclick event for button.
    /// This should be called AFTER setupUIButtons()
    /// </summary>
    /// <param name="buttonName">Button name to query in "uiButtons" dictionary.</param>
    /// <param name="callbackMethod">Callback method.</param>
    public virtual void setupOnClickEventforButton(Dictionary<string, Button> uiButtonPanel, string buttonName, UnityAction callbackMethod)
    {
        // Unknown names are ignored without warning. The callback runs alongside the default
        // click-sound listener, not instead of it.
        if (uiButtonPanel == null || !uiButtonPanel.ContainsKey(buttonName))
            return;

        attachOnClickEventToButton(uiButtonPanel[buttonName], callbackMethod);
    }

    /// <summary>
    /// Fixed indices 0, 1 and 2, so Popup needs at least three entries.
    /// </summary>
    public RectTransform getUIPanel(UIElementPanel panel)
    {
        switch (panel)
        {
            case UIElementPanel.Top:
                    return uiElements[0];
            case UIElementPanel.Bottom:
                return uiElements[1];
            case UIElementPanel.Popup:
                return uiElements[2];
            default:
                return null;
        }
    }

    /// <summary>
    /// Iterates through all children under parent and get all types of type "Button"
    /// </summary>
    /// <returns> Key=Name of button, Value=Component of type Button.</returns>
    /// <param name="panel">Panel.</param>
    private Dictionary<string, Button> getButtonsFromUIPanel(RectTransform panel)
    {
        Dictionary<string, Button> buttons = new Dictionary<string, Button>();
        List<RectTransform> theRest = new List<RectTransform> ();
        // Includes inactive buttons, buttons nested at any depth and a Button on the panel itself.
        // Two buttons with the same name anywhere under the panel make Add throw.
        Button[] buttonComponents = panel.GetComponentsInChildren<Button>(true);
        if (buttonComponents != null)
        {
            foreach (Button button in buttonComponents)
            {
                buttons.Add(button.name, button);
            }
        }
        else {
            Debug.Log ("<color=red>CAn't find any buttons</color>");
        }
        // Only direct children are considered here. A child without its own Button counts as an
        // "other" element even if it holds buttons deeper down.
        for (int i =0; i< panel.childCount; i++) {
            theRest.Add(panel.GetChild (i) as RectTransform);
        }
        // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
        for (int i = theRest.Count - 1; i >= 0; i--) {
            if (theRest [i].GetComponent<Button> () != null) {
                theRest.RemoveAt (i);
            }
        }
        foreach (RectTransform item in theRest) {
            SetOtherUIElement (panel, item);
        }

        return buttons;
    }

    /// <summary>
    /// Adding a default OnclickEvent to all button
    /// </summary>
    protected void attachDefaultOnClickEvent()
    {
        // Recreated first so a debug main scene still gets an empty, non-null lookup. In that mode
        // no default listener is attached, so buttons play no default click sound.
        defaultOnClickButtonsLookup = new Dictionary<Button, UnityAction> ();

        if (MainScene.Instance.DebugMainScene) {
            return;
        }
        
        foreach (var buttonInfo in topUIButtons) {
            addDefaultOnClickToButton (buttonInfo.Value);
        }

        foreach (var buttonInfo in bottomUIButtons) {
            addDefaultOnClickToButton (buttonInfo.Value);
        }
    }

    private void addDefaultOnClickToButton(Button button) {
        // Stops a button that is in both groups from getting two sound listeners.
        if (defaultOnClickButtonsLookup.ContainsKey (button)) {
            return;
        }

        //Create specific type of UnityAction			
        UnityAction defaultClickCallback = new UnityAction (() => {
            playButtonOnClickSound(button);
        });

        //Actually attach event
        button.onClick.AddListener(defaultClickCallback);

        //Add to looup
        defaultOnClickButtonsLookup.Add(button, defaultClickCallback);
    }

    /// <summary>
    /// Removes only the stored default callbacks and leaves every other listener in place.
    /// </summary>
    private void detachDefaultOnclickEvent() {
        foreach (var item in defaultOnClickButtonsLookup) {
            Button button = item.Key;
            UnityAction callback = item.Value;

            button.onClick.RemoveListener(callback);
        }
    }

    /// <summary>
    /// Determines how to play a sound that is mapped up in the ClickSoundsLookup
    /// </summary>
    /// <param name="clickedUI">Clicked UI.</param>
    public virtual void playButtonOnClickSound(IPointerClickHandler clickedUI) {
        if (SoundManager.Instance == null) {
            return;
        }

        // clickSoundsLookup is null until Init runs, so this must not be called earlier.
        if (clickSoundsLookup.ContainsKey (clickedUI)) {
            //NOTE: This is assuming that the sounds are in the root of the SoundManager
            SoundManager.Instance.Play(clickSoundsLookup[clickedUI].soundName);
        }
        //Play the default button click if none was queried
        else {
            // Fallback for buttons with no ClickSoundSetting.
            SoundManager.Instance.Play("ButtonClick");
        }
    }

    /// <summary>
    /// Adds a method that will be called when a button is clicked
    /// </summary>
    /// <param name="callbackMethod">Method to call when button is clicked.</param>
    private void attachOnClickEventToButton(Button button, UnityAction callbackMethod)
    {
        if (button != null)
            button.onClick.AddListener(callbackMethod);
    }

    /// <summary>
    /// Removes the callback method from button.
    /// </summary>
    /// <param name="button">Button.</param>
    /// <param name="callbackMethod">Callback method.</param>
    private void detachOnClickEventToButton(Button button, UnityAction callbackMethod)
    {
        if (button != null)
            button.onClick.RemoveListener(callbackMethod);
    }

    /// <summary>
    /// Removes all the listeners for all UI buttons. If there are no listners for an object, do nothing
    /// </summary>
    protected void detachOnClickEventOnAllButtons()
    {
        // RemoveAllListeners removes every runtime listener, including callbacks from
        // setupOnClickEventforButton. Listeners set in the inspector are not affected.
        if (topUIButtons == null || bottomUIButtons == null) {
            return;
        }

        if (topUIButtons.Count > 0)
        {
            foreach (KeyValuePair<string, Button> entry in topUIButtons)
            {
                entry.Value.onClick.RemoveAllListeners();
            }
        }

        if (bottomUIButtons.Count > 0)
        {
            foreach (KeyValuePair<string, Button> entry in bottomUIButtons)
            {
                entry.Value.onClick.RemoveAllListeners();
            }
        }

        //Clear Default
        if (defaultOnClickButtonsLookup != null) {
            // Cleared because the callbacks it held are no longer attached; otherwise
            // addDefaultOnClickToButton would skip these buttons and they would lose their sound.
            defaultOnClickButtonsLookup.Clear ();
        }
    }

    /// <summary>
    /// Iterates through the dictionary to find out all the buttons in it
    /// </summary>
    /// <returns>The buttons as array.</returns>
    /// <param name="uiButtonPanel">Ui button panel.</param>
    protected string[] getButtonsFromUIPanel(Dictionary<string, Button> uiButtonPanel)
    {
        // Returns null, not an empty array, for a missing or empty group.
        if (uiButtonPanel == null || uiButtonPanel.Count == 0)
            return null;

        List<string> buttonNames = new List<string>();

        foreach (KeyValuePair<string, Button> entry in uiButtonPanel)
        {
            buttonNames.Add(entry.Key);
        } 
        return buttonNames.ToArray();
    }

    /// <summary>
    /// Returns the count of buttons
    /// </summary>
    /// <returns>The number of buttons from user interface panel.</returns>
    private int getNumberOfButtonsFromUIPanel(Dictionary<string, Button> uiButtonPanel)
    {
        if (uiButtonPanel == null)
            return 0;

        return uiButtonPanel.Count;
    }
    #endregion

    /// <summary>
    /// After a space change only the default sound listeners are attached again. Callbacks added
    /// through setupOnClickEventforButton are gone and must be added again.
    /// </summary>
    public virtual void HandleOnSpaceChanged() {
        //detach input
        detachOnClickEventOnAllButtons();
        //Attach buttons
        attachDefaultOnClickEvent();
    }

    /// <summary>
    /// With no subscribers nothing happens. Passing false asks subscribers to re-enable input.
    /// </summary>
    public virtual void DisableAllButtons(bool disable = true) {
        if (disableInput != null) {
            disableInput.Invoke(disable);
        }
    }

    private void OnDestroy()
    {
        detachOnClickEventOnAllButtons();
    }

    protected void printDebugRegisteredUI()
    {
        Debug.Log("<color=lime>=======================OtherTOP_UI==============================</color>");
        foreach (KeyValuePair<string, RectTransform> entry in otherTopUIElements)
        {
            Debug.Log("<color=lime>" + entry.Key + "</color>");
        }

        Debug.Log("<color=yellow>=======================OtherBOTTOM_UI==============================</color>");
        foreach (KeyValuePair<string, RectTransform> entry in otherBottomUIElements)
        {
            Debug.Log("<color=yellow>" + entry.Key + "</color>");
        }

        Debug.Log("<color=orange>=======================TOP_BUTTONS==============================</color>");
        foreach (KeyValuePair<string, Button> entry in topUIButtons)
        {
            Debug.Log("<color=orange>" + entry.Key + "</color>");
        }

        Debug.Log("<color=white>=======================BOTTOM_BUTTONS==============================</color>");
        foreach (KeyValuePair<string, Button> entry in bottomUIButtons)
        {
            Debug.Log("<color=white>" + entry.Key + "</color>");
        }

        Debug.Log("<color=blue>=========================END================================</color>");
    }

    protected void debugDisplayButtons()
    {
        foreach (KeyValuePair<string, Button> entry in topUIButtons)
        {
            Debug.Log("<color=yellow>" + entry.Key + ":  "+ entry.Value+"</color>");
        }
        foreach (KeyValuePair<string, Button> entry in bottomUIButtons)
        {
            Debug.Log("<color=aqua>" + entry.Key + ":  " + entry.Value + "</color>");
        }
        foreach (KeyValuePair<string, RectTransform> entry in otherTopUIElements)
        {
            Debug.Log("<color=lime>" + entry.Key + ":  " + entry.Value + "</color>");
        }
    }
}
