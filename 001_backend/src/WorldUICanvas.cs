/*
 * Groups the UI buttons under two serialized RectTransforms into per-space name-to-button maps and
 * uses them to switch interactivity when the current space or the input lock changes. Init builds
 * the maps, registers them under the keys "Collection" and "Kiosk", hooks the disable-input event
 * and initialises the kiosk controller. Every discovered button also plays a shared click sound.
 * Other code can add or remove click callbacks or fetch a button by space key and button name.
 * OnDestroy removes the event hooks and the click-sound listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using backend;
using UnityEngine.Events;

public class WorldUICanvas : MonoBehaviour
{
    /// <summary>
    /// Outer key is a space id ("Collection" or "Kiosk" after Init) and inner key is a button
    /// GameObject name; the inner dictionaries are the same objects held in the cache fields below.
    /// </summary>
    private Dictionary<string, Dictionary<string, Button>> availableButtons = new Dictionary<string, Dictionary<string, Button>>();

    [SerializeField] private RectTransform collectionSpaceUI;
    [SerializeField] private RectTransform kioskSpaceUI;
    [SerializeField] private KioskItemController kioskItemController;

    [SerializeField] private string defaultButtonClickSound;
    
    //--- Cache ---
    private Dictionary<string, Button> collectionSpaceButtons;
    private Dictionary<string, Button> kioskSpaceButtons;
    //--- Cache ---

    private void Awake()
    {
        // Empty placeholders until Init; setupEachSpaceButtons replaces both with freshly built
        // dictionaries.
        collectionSpaceButtons = new Dictionary<string, Button>();
        kioskSpaceButtons = new Dictionary<string, Button>();
    }

    private void Start()
    {
    }

    /// <summary>
    /// Call once: a second call would re-add "Collection" and "Kiosk", and Dictionary.Add throws
    /// ArgumentException on a duplicate key.
    /// </summary>
    public void Init()
    {
        setupEachSpaceButtons();

        // Must follow setupEachSpaceButtons, otherwise the map would hold the empty dictionaries
        // from Awake rather than the filled ones.
        setAvailableUIs();

        if (MainSceneUIManager.Instance != null)
        {
            MainSceneUIManager.Instance.DisableInput += disableAllButtons;
        }

        kioskItemController.Init();
    }

    /// <summary>
    /// Enables the current space's buttons and disables every other space's, comparing ids
    /// case-insensitively, so a SpaceId of "kiosk" still matches "Kiosk".
    /// </summary>
    public void SetupUIElementForCurrentSpace()
    {
        foreach (KeyValuePair<string, Dictionary<string, Button>> each in availableButtons)
        {
            if (each.Key.ToLower() == SpaceManager.Instance.CurrentSpace.SpaceId.ToLower())
            {
                disableAllButtonsInSpace(each.Value, false);
            }
            else
            {
                disableAllButtonsInSpace(each.Value);
            }
        }
    }

    private void HandleOnSpaceChanged()
    {
        // Passing false makes the current space's buttons interactable again.
        disableAllButtons(false);
    }

    private void setAvailableUIs()
    {
        availableButtons.Add("Collection", collectionSpaceButtons);
        availableButtons.Add("Kiosk", kioskSpaceButtons);
    }

    private void setupEachSpaceButtons()
    {
        collectionSpaceButtons = getButtons(collectionSpaceUI);
        attachDefaultOnClickEvent(collectionSpaceButtons);

        kioskSpaceButtons = getButtons(kioskSpaceUI);
        attachDefaultOnClickEvent(kioskSpaceButtons);
    }

    private void attachDefaultOnClickEvent(Dictionary<string, Button> buttons)
    {
        if (buttons == null)
        {
            return;
        }
        foreach (KeyValuePair<string, Button> each in buttons)
        {
            each.Value.onClick.AddListener(onDefaultButtonClick);
        }
    }

    private void detachDefaultOnClickEvent(Dictionary<string, Button> buttons)
    {
        if (buttons == null)
        {
            return;
        }
        foreach (KeyValuePair<string, Button> each in buttons)
        {
            each.Value.onClick.RemoveListener(onDefaultButtonClick);
        }
    }

    private void onDefaultButtonClick()
    {
        playSound(defaultButtonClickSound);
    }

    private void playSound(string soundName)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(soundName);
        }
    }

    /// <summary>
    /// Handler for DisableInput: touches only the current space's buttons and matches SpaceId
    /// case-sensitively. "Streets" acts only if a "Streets" key exists, which setAvailableUIs does
    /// not add, and any other id falls to default and changes nothing.
    /// </summary>
    private void disableAllButtons(bool disable)
    {
        switch (SpaceManager.Instance.CurrentSpace.SpaceId)
        {
            case "Streets":
                if (availableButtons.ContainsKey("Streets"))
                {
                    disableAllButtonsInSpace(availableButtons["Streets"], disable);
                }
                break;
            case "Collection":
                if (availableButtons.ContainsKey("Collection"))
                {
                    disableAllButtonsInSpace(availableButtons["Collection"], disable);
                }
                break;
            case "Kiosk":
                if (availableButtons.ContainsKey("Kiosk"))
                {
                    disableAllButtonsInSpace(availableButtons["Kiosk"], disable);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Silently does nothing before Init has filled the map or when the button name is absent; only
    /// an unknown space key is logged.
    /// </summary>
    public void SetupOnClickButtonEvent(string spaceName, string buttonName, UnityAction callbackMethod)
    {
        if (availableButtons == null || availableButtons.Count == 0)
        {
            return;
        }

        if (availableButtons.ContainsKey(spaceName))
        {
            Dictionary<string, Button> buttonsInSpace = availableButtons[spaceName];

            if (buttonsInSpace.ContainsKey(buttonName))
            {
                buttonsInSpace[buttonName].onClick.AddListener(callbackMethod);
            }
        }
        else
        {
            Debug.LogError("<color=red>Invalid space name, please recheck!!!</color>");
        }
    }

    /// <summary>
    /// Must be given the same delegate instance that was added, since UnityEvent.RemoveListener
    /// matches by delegate.
    /// </summary>
    public void RemoveOnClickButtonEvent(string spaceName, string buttonName, UnityAction callbackMethod)
    {
        if (availableButtons == null || availableButtons.Count == 0)
        {
            return;
        }

        if (availableButtons.ContainsKey(spaceName))
        {
            Dictionary<string, Button> buttonsInSpace = availableButtons[spaceName];

            if (buttonsInSpace.ContainsKey(buttonName))
            {
                buttonsInSpace[buttonName].onClick.RemoveListener(callbackMethod);
            }
        }
        else
        {
            Debug.LogError("<color=red>Invalid space name, please recheck!!!</color>");
        }
    }

    /// <summary>
    /// The default argument true disables; for example disable=false sets interactable to true.
    /// </summary>
    private void disableAllButtonsInSpace(Dictionary<string, Button> buttons, bool disable = true)
    {
        if (buttons == null)
        {
            return;
        }
        foreach (KeyValuePair<string, Button> each in buttons)
        {
            each.Value.interactable = !disable;
        }
    }

    /// <summary>
    /// Searches inactive children too (the true argument). Button names are used as keys, so two
    /// buttons with the same GameObject name in one space make Dictionary.Add throw. A null or
    /// childless RectTransform yields an empty dictionary, not null.
    /// </summary>
    private Dictionary<string, Button> getButtons(RectTransform space)
    {
        Dictionary<string, Button> buttons = new Dictionary<string, Button>();

        if (space != null && space.childCount != 0)
        {
            Button[] buttonsInSpace = space.GetComponentsInChildren<Button>(true);

            if (buttonsInSpace != null)
            {
                for (int i = 0; i < buttonsInSpace.Length; i++)
                {
                    buttons.Add(buttonsInSpace[i].name, buttonsInSpace[i]);
                }
            }
            else
            {
                Debug.Log("<color=red>Cannot find any buttons in this space: " + space.name + " </color>");
            }
        }
        return buttons;
    }

    /// <summary>
    /// Returns null when the space key or button name is unknown; both lookups are case-sensitive.
    /// </summary>
    public Button GetAvailableButton(string streetName, string buttonName)
    {
        if(!availableButtons.ContainsKey(streetName))
        {
            return null;
        }
        
        Dictionary<string, Button> buttonsInSpace = new Dictionary<string, Button>();
        
        buttonsInSpace = availableButtons[streetName];
        
        if(!buttonsInSpace.ContainsKey(buttonName))
        {
            return null;
        }
        
        foreach (KeyValuePair<string, Button> each in buttonsInSpace)
        {
            if (each.Key == buttonName)
            {
                return each.Value;
            }
        }

        return null;
    }

    private void attachAllButtonsDefaultOnClickEvent()
    {
        attachDefaultOnClickEvent(collectionSpaceButtons);
        attachDefaultOnClickEvent(kioskSpaceButtons);
    }

    private void detachAllButtonsDefaultOnClickEvent()
    {
        detachDefaultOnClickEvent(kioskSpaceButtons);
        detachDefaultOnClickEvent(collectionSpaceButtons);
    }

    private void debugPrintAllButtons(Dictionary<string, Button> buttons) 
    {
        foreach (KeyValuePair<string, Button> each in buttons)
        {
          	Debug.Log("<color=lime>" + each.Key + "</color>");      
        }
    }

    /// <summary>
    /// Unsubscribes from manager events only while those singletons still exist, which avoids
    /// touching them after they are gone during teardown.
    /// </summary>
    private void OnDestroy()
    {
        if (MainSceneUIManager.Instance != null)
        {
            MainSceneUIManager.Instance.DisableInput -= disableAllButtons;
        }

        if (SpaceManager.Instance != null)
        {
            SpaceManager.Instance.OnSpaceChanged.RemoveListener(HandleOnSpaceChanged);
        }

        // The click-sound listeners are detached only when a UserManager instance is present.
        if (UserManager.Instance != null)
        {
            detachAllButtonsDefaultOnClickEvent();
        }
    }

    /// <summary>
    /// Logs each button's GameObject name; a null list logs nothing.
    /// </summary>
    private void debugPrintAvailableButton(List<Button> buttons)
    {
        if (buttons == null)
        {
            return;
        }
        for (int i = 0; i < buttons.Count; i++)
        {
            Debug.Log("<color=teal>Available button: " + buttons[i].name + "</color>");
        }
    }
}
