/*
 * Base behaviour for popups: on Start it collects every Button and Toggle under the object,
 * including inactive ones, indexes them by GameObject name, and gives each a click-sound listener
 * before firing an optional "Open" animator trigger and start sound. Subclasses look controls up
 * by name to attach their own handlers, either after base.Start or by overriding SetupButtons so
 * registration happens inside Start. Closing fires an optional "Close" trigger, strips listeners
 * when that trigger exists, and raises PopupIsClosing with the object's name. HidePopup and
 * ShowPopup only raise events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// This is the base popup script, we can use this script for popups that use animation,
/// also this script will automatically set up all the buttons and toggles on scene Start()
/// so people don't need to manually put the buttons on the adding event script.
/// </summary>
public class BasePopup : MonoBehaviour
{
    public bool alwaysDisplayOnHide = false;

    /// <summary>
    /// This delegate is used for notifying <see cref="PopupManager"/> that it is going to close,
    /// and <see cref="PopupManager"/> will remove it's reference from itself
    /// </summary>
    public event Action<String> PopupIsClosing;

    protected int animating = 0;

    /// <summary>
    /// True from the moment CheckAndTriggerAnimation fires a trigger until something calls
    /// NotifyAnimationEnd; nothing in this class clears it on its own.
    /// </summary>
    public bool IsAnimationBusy { get; private set; }

    private Animator popupAnimator;
    /// <summary>
    /// Raw child search results, walked by the detach methods; the name-keyed dictionaries are
    /// built from them.
    /// </summary>
    private Button[] buttons;
    private Toggle[] toggles;
    /// <summary>
    /// Controls keyed by GameObject name; this is the lookup behind setupOnClickEventforButton,
    /// getButtonByName and the click sound settings.
    /// </summary>
    protected Dictionary<String, Button> popupButtons;
    protected Dictionary<String, Toggle> popupToggles;

    public event Action<String> DeactivatePopup;
    public event Action<String> ActivatePopup;

    public String soundOnStart;
    public String soundOnClose;

    [SerializeField]
    ClickSoundSetting[] buttonSoundSettings;
    [SerializeField]
    ClickSoundSetting[] toggleSoundSettings;

    /// <summary>
    /// Maps a control to its inspector-configured sound; controls absent here play the fallback
    /// sound in playOnClickSound.
    /// </summary>
    protected Dictionary<IPointerClickHandler, ClickSoundSetting> clickSoundsLookup; 
    /// <summary>
    /// Records the sound listener given to each control so it is attached once; cleared whenever
    /// listeners are stripped.
    /// </summary>
    protected Dictionary<Button, UnityEngine.Events.UnityAction> defaultOnClickButtonsLookup;
    protected Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>> defaultOnClickTogglesLookup;

    /// <summary>
    /// Order matters: the name dictionaries must exist before the sound settings and default
    /// listeners are built from them.
    /// </summary>
    public virtual void Start()
    {
        SetupButtons();
        SetupToggles();

        setupAllClickSoundSettings();
        attachDefaultOnClickEvent();
     
        CheckAndTriggerAnimation("Open");
        CheckAndPlaySound(soundOnStart);
    }

    public virtual void ClosePopup()
    {
        // Listeners are stripped only when a Close trigger exists, so controls stop responding
        // during the close animation; without the trigger they keep their handlers.
        if (CheckAndTriggerAnimation("Close")) {
            DetachOnClickEventOnAllButtons();
            DetachOnValueChangeOnAllToggles();
        }

        CheckAndPlaySound(soundOnClose);

        // Raised with the GameObject name whether or not an animation ran.
        if (PopupIsClosing != null)
        {
            PopupIsClosing (name);
        }
    }

    /// <summary>
    /// Looks for an Animator parameter of type Trigger with exactly this name. It returns false
    /// without marking the animation busy when there is no Animator or no such trigger; for
    /// example, a controller with only an Open trigger gets false for Close.
    /// </summary>
    public bool CheckAndTriggerAnimation(string triggerName)
    {
        Animator anim = GetComponent<Animator> ();
        if (anim != null) {
            bool found = false;
            foreach (var param in anim.parameters) {
                if (param.type == AnimatorControllerParameterType.Trigger && param.name == triggerName) {
                    found = true;
                    break;
                }
            }

            if (!found) {
                return false;
            }

            anim.SetTrigger (triggerName);
            NotifyAnimationBegin ();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Empty names and a missing SoundManager are both skipped silently.
    /// </summary>
    void CheckAndPlaySound(String soundName){
        if (String.IsNullOrEmpty(soundName)) {
            return;
        }

        if (SoundManager.Instance != null) {
            SoundManager.Instance.Play (soundName);
        }
    }

    /// <summary>
    /// Specially for <see cref="PopupManager.Twitter">,<see cref="PopupManager.Options">
    /// </summary>
    public virtual void HidePopup()
    {
        // Only notifies subscribers; the popup itself is not deactivated here.
        if (DeactivatePopup != null)
        {
            DeactivatePopup(name); 
        }
    }
    /// <summary>
    /// Specially for <see cref="PopupManager.Twitter">,<see cref="PopupManager.Options">
    /// </summary>
    public virtual void ShowPopup()
    {
        if (ActivatePopup != null)
        {
            ActivatePopup(name);
        }
    }

    public virtual void HandleBackButton(){
        ClosePopup ();
    }

    /// <summary>
    /// Overridable so subclasses can register handlers right after base.SetupButtons, which still
    /// runs inside Start before the default sound listeners are added.
    /// </summary>
    public virtual void SetupButtons()
    {
        buttons = getButtons();

        popupButtons = registerButtons();
    }

    public virtual void SetupToggles()
    {
        toggles = getToggles();

        popupToggles = registerToggles();
    }

    void setupAllClickSoundSettings(){
        clickSoundsLookup = new Dictionary<IPointerClickHandler, ClickSoundSetting> ();
        setupClickSoundSettings (buttonSoundSettings, popupButtons);
        setupClickSoundSettings (toggleSoundSettings, popupToggles);    
    }

    /// <summary>
    /// Matches each setting to a control by its buttonName field, for toggles too. An unknown name
    /// logs a warning and is skipped, while two settings naming the same control make
    /// Dictionary.Add throw.
    /// </summary>
    void setupClickSoundSettings<T>(ClickSoundSetting[] clickSoundSettings, Dictionary<String, T> popupClickUIs) 
        where T : IPointerClickHandler{
        if (clickSoundSettings == null || clickSoundSettings.Length == 0) {
            return;
        }

        foreach(var eachCss in clickSoundSettings){
            if (!popupClickUIs.ContainsKey (eachCss.buttonName)) {
                Debug.LogWarning ("Not found button named " + eachCss.buttonName + " specified in click sound setting!");
                continue;
            }

            T clickUI = popupClickUIs [eachCss.buttonName];
            clickSoundsLookup.Add (clickUI, eachCss);
        }
    }

    /// <summary>
    /// Creates fresh lookups and gives every registered button and toggle one sound listener.
    /// </summary>
    protected void attachDefaultOnClickEvent()
    {
        defaultOnClickButtonsLookup = new Dictionary<Button, UnityAction> ();
        defaultOnClickTogglesLookup = new Dictionary<Toggle, UnityAction<bool>> ();
        foreach (var item in popupButtons) {
            attachDefaultOnClickToButton (item.Value);
        }

        foreach (var item in popupToggles) {
            attachDefaultOnValueChangeToToggle (item.Value);
        }
    }

    protected Button[] getButtons()
    {
        Button[] _buttons = GetComponentsInChildren<Button>(true);
        return _buttons;
    }

    protected Toggle[] getToggles()
    {
        Toggle[] _toggles = GetComponentsInChildren<Toggle>(true);
        return _toggles;
    }

    /// <summary>
    /// Needs SetupButtons to have run, since popupButtons is null before it; an unknown name only
    /// logs in red and attaches nothing.
    /// </summary>
    public virtual void setupOnClickEventforButton(String buttonName, UnityAction callbackMethod)
    {
        if (!popupButtons.ContainsKey(buttonName))
        {
            Debug.Log("<color=red>Can't find this button: " + buttonName +"</color>");
            return;
        }
        AttachOnClickEventToButton(popupButtons[buttonName], callbackMethod);
    }

    public virtual void SetupOnValueChangeForToggle(String toggleName, UnityAction<bool> callbackMethod)
    {
        if (!popupToggles.ContainsKey(toggleName))
        {
            Debug.Log("<color=red>Can't find this toggle: " + toggleName + "</color>");
            return;
        }
        AttachOnValueChangeToToggle(popupToggles[toggleName], callbackMethod);
    }

    /// <summary>
    /// Controls with a configured setting play that sound, and others play "ButtonClick". Toggles
    /// pass their interactable state as clicked, so a non-interactable toggle that changes value
    /// stays silent.
    /// </summary>
    public virtual void playOnClickSound(IPointerClickHandler clickedUI, bool clicked = true){
        if (SoundManager.Instance != null) {
            if (clicked) {
                if (clickSoundsLookup.ContainsKey (clickedUI)) {
                    SoundManager.Instance.Play (clickSoundsLookup [clickedUI].soundName);
                } else {
                    SoundManager.Instance.Play ("ButtonClick");
                }
            }
        }
    }

    /// <summary>
    /// Keys are GameObject names, so two buttons with the same name make Add throw.
    /// </summary>
    Dictionary<String, Button> registerButtons()
    {
        Dictionary<String, Button> tempPopupButtons = new Dictionary<String, Button>();
        foreach (Button button in buttons)
        {
            tempPopupButtons.Add(button.name,button);
        }

        return tempPopupButtons;
    }

    /// <summary>
    /// Returns null and logs when the name is not registered; callers must handle the null.
    /// </summary>
    protected Button getButtonByName(String name)
    {
        Button ret = null;
        popupButtons.TryGetValue (name, out ret);
        if (ret != null) {
            return ret;
        }

        Debug.Log("<color=red>Can't find this toggle: " + name +"</color>");
        return null;
    }

    Dictionary<String, Toggle> registerToggles()
    {
        Dictionary<String, Toggle> tempPopupToggles = new Dictionary<String, Toggle>();
        foreach (Toggle toggle in toggles)
        {
            tempPopupToggles.Add(toggle.name, toggle);
        }

        return tempPopupToggles;
    }

    protected Toggle getToggleByName(String name)
    {
        Toggle ret = null;
        popupToggles.TryGetValue (name, out ret);
        if (ret != null)
        {
            return ret;
        }

        Debug.Log("<color=red>Can't find this toggle: " + name + "</color>");
        return null;
    }

    /// <summary>
    /// This function set up a on value change function to the toggle.
    /// </summary>
    public virtual void AttachOnValueChangeToToggle(Toggle toggle, UnityAction<bool> callbackMethod)
    {
        if (toggle == null) return;
        toggle.onValueChanged.AddListener(callbackMethod);
    }

    void attachDefaultOnValueChangeToToggle(Toggle toggle){
        if (defaultOnClickTogglesLookup.ContainsKey (toggle)) {
            return;
        }

        // The lambda captures this toggle and ignores the new value; only interactable decides
        // whether the sound plays.
        UnityAction<bool> defaultOnClickToggleCall = value => playOnClickSound (toggle, toggle.interactable);             
        toggle.onValueChanged.AddListener (defaultOnClickToggleCall);

        defaultOnClickTogglesLookup [toggle] = defaultOnClickToggleCall;
    }

    public virtual void DetachOnValueChangeToToggle(Toggle toggle, UnityAction<bool> callbackMethod)
    {
        if (toggle == null) return;
        toggle.onValueChanged.RemoveListener(callbackMethod);
    }

    /// <summary>
    /// This function set up a click event function to the button object.
    /// </summary>
    public virtual void AttachOnClickEventToButton(Button button, UnityAction callbackMethod)
    {
        if (button == null) return;
        button.onClick.AddListener(callbackMethod);
    }

    void attachDefaultOnClickToButton(Button button){
        if (defaultOnClickButtonsLookup.ContainsKey (button)) {
            return;
        }

        UnityAction defaultOnClickButtonCall = () => playOnClickSound (button); 
        button.onClick.AddListener (defaultOnClickButtonCall);

        defaultOnClickButtonsLookup [button] = defaultOnClickButtonCall;
    }

    /// <summary>
    /// This function removes a click event function to the button object.
    /// </summary>
    public virtual void DetachOnClickEventToButton(Button button, UnityAction callbackMethod)
    {
        if (button == null) return;
        button.onClick.RemoveListener(callbackMethod);
    }

    /// <summary>
    /// This function removes all click events for all buttons
    /// </summary>
    public virtual void DetachOnClickEventOnAllButtons()
    {
        // RemoveAllListeners drops every listener added through AddListener, including subclass
        // handlers and the sound listeners. Clearing the lookup afterwards lets
        // attachDefaultOnClickEvent attach the sound listeners again.
        if (buttons != null && buttons.Length > 0)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] != null)
                {
                    buttons[i].GetComponent<Button>().onClick.RemoveAllListeners();
                }
            }
        }

        if (defaultOnClickButtonsLookup != null) {
            defaultOnClickButtonsLookup.Clear ();
        }
    }

    /// <summary>
    /// This function lift off a on value change events which is attached to toggle.
    /// </summary>
    public virtual void DetachOnValueChangeOnAllToggles()
    {
        // Same as the button version, applied to onValueChanged.
        if (toggles != null && toggles.Length > 0)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i] != null)
                {
                    toggles[i].GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
                }
            }
        }

        if (defaultOnClickTogglesLookup != null) {
            defaultOnClickTogglesLookup.Clear ();
        }
    }

    protected void NotifyAnimationBegin(){
        IsAnimationBusy = true;
    }

    /// <summary>
    /// Public so code outside this class can clear the busy flag; it is the only place
    /// IsAnimationBusy returns to false.
    /// </summary>
    public void NotifyAnimationEnd(){
        IsAnimationBusy = false;
    }

    /// <summary>
    /// Strips listeners from every control found in Start when the popup is destroyed.
    /// </summary>
    void OnDestroy(){
        DetachOnClickEventOnAllButtons ();
        DetachOnValueChangeOnAllToggles ();
    }
}
