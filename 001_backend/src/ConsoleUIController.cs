/*
 * Connects a uGUI console panel to a NewConsole. Setup stores the console and hooks the filter
 * field and every toggle to handlers that forward their values to the console's setters. Setup
 * also subscribes UpdateText to the console's OnUpdateLogDisplay event, and OnDestroy removes all
 * of these hooks. Setup has to run before any handler fires, since the handlers call into the
 * console.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsoleUIController : MonoBehaviour
{
    public GameObject consoleButton;
    public GameObject consoleAlphaSlider;
    public GameObject consolePanel;
    public Toggle toggleGetInput;

    public Text logText;
    public ScrollRect logScrollRect;
    public InputField filterInputField;

    public Toggle toggleLog;
    public Toggle toggleWarning;
    public Toggle toggleAssert;
    public Toggle toggleError;
    public Toggle toggleException;

    public Toggle toggleRecord;
    public Toggle toggleCollapse;
    public Toggle toggleToBottom;
    public Toggle toggleAutoCopyToClipboard;

    NewConsole console;
    bool shouldMoveScrollToBottom = true;

    /// <summary>
    /// The displayed text is cut down to its last 16000 characters.
    /// </summary>
    const int MAX_STRING_LENGTH = 16000;

    public void Setup(NewConsole console)
    {
        this.console = console;
        AttachLiseners();
    }

    void AttachLiseners()
    {
        // The filter is applied only when editing ends, not on every keystroke.
        filterInputField.onEndEdit.AddListener(OnFilterTextChanged);

        // Type filter
        toggleLog.onValueChanged.AddListener(OnToggleShowLog);
        toggleWarning.onValueChanged.AddListener(OnToggleShowWarning);
        toggleAssert.onValueChanged.AddListener(OnToggleShowAssert);
        toggleError.onValueChanged.AddListener(OnToggleShowError);
        toggleException.onValueChanged.AddListener(OnToggleShowException);

        // Misc
        toggleRecord.onValueChanged.AddListener(OnToggleRecord);
        toggleCollapse.onValueChanged.AddListener(OnToggleCollapse);
        toggleToBottom.onValueChanged.AddListener(OnToggleToBottom);
        toggleAutoCopyToClipboard.onValueChanged.AddListener(OnToggleAutoCopyToClipboard);

        // Without a console, the panel's toggles are still wired but the text is never updated.
        if (console != null)
            console.OnUpdateLogDisplay += UpdateText;
    }

    void DetachLiseners()
    {
        filterInputField.onEndEdit.RemoveListener(OnFilterTextChanged);

        // Type filter
        toggleLog.onValueChanged.RemoveListener(OnToggleShowLog);
        toggleWarning.onValueChanged.RemoveListener(OnToggleShowWarning);
        toggleAssert.onValueChanged.RemoveListener(OnToggleShowAssert);
        toggleError.onValueChanged.RemoveListener(OnToggleShowError);
        toggleException.onValueChanged.RemoveListener(OnToggleShowException);

        // Misc
        toggleRecord.onValueChanged.RemoveListener(OnToggleRecord);
        toggleCollapse.onValueChanged.RemoveListener(OnToggleCollapse);
        toggleToBottom.onValueChanged.RemoveListener(OnToggleToBottom);
        toggleAutoCopyToClipboard.onValueChanged.RemoveListener(OnToggleAutoCopyToClipboard);

        if (console != null)
            console.OnUpdateLogDisplay -= UpdateText;
    }

    void LateUpdate()
    {
        if (shouldMoveScrollToBottom)
        {
            // A value of 0 is the bottom of the scroll area. Because this is set every frame while
            // the flag is on, the user cannot stay scrolled up.
            logScrollRect.verticalNormalizedPosition = 0.0f;
        }
    }

    void OnDestroy()
    {
        DetachLiseners();
    }

    public void UpdateText(string text)
    {
        if (text.Length > MAX_STRING_LENGTH)
        {
            // Keeps the newest end. For example, 20000 characters keep indices 4000 to 19999.
            text = text.Substring(text.Length - MAX_STRING_LENGTH, MAX_STRING_LENGTH);
            // If the first opening tag comes after the first closing tag, the cut started inside a
            // colored span. An opening white tag is added so that the leftover closing tag has a
            // partner.
            if (text.IndexOf("<color") > text.IndexOf("</color>"))
            {
                text = "<color='white'>" + text;
            }
        }
        logText.text = text;
    }

    public void Clear()
    {
        console.ClearLogs();
    }

    public void OnFilterTextChanged(string filterText)
    {
        console.SetFilterText(filterText);
    }

    public void OnToggleConsole()
    {
        // Each of the three objects flips on its own, so they stay in step only if they start in
        // the same state.
        consolePanel.SetActive(!consolePanel.activeSelf);
        consoleAlphaSlider.SetActive(!consoleAlphaSlider.activeSelf);
        toggleGetInput.gameObject.SetActive(!toggleGetInput.gameObject.activeSelf);
    }

    public void OnToggleShowLog(bool value)
    {
        // Each type toggle forwards its value with the matching LogType.
        console.SetShowLog(LogType.Log, value);
    }

    public void OnToggleShowWarning(bool value)
    {
        console.SetShowLog(LogType.Warning, value);
    }

    public void OnToggleShowAssert(bool value)
    {
        console.SetShowLog(LogType.Assert, value);
    }

    public void OnToggleShowError(bool value)
    {
        console.SetShowLog(LogType.Error, value);
    }

    public void OnToggleShowException(bool value)
    {
        console.SetShowLog(LogType.Exception, value);
    }

    public void OnToggleCollapse(bool value)
    {
        console.SetCollapse(value);
    }

    public void OnToggleRecord(bool value)
    {
        console.SetRecord(value);
    }

    public void OnToggleToBottom(bool value)
    {
        // This setting lives only here and is not passed to the console.
        shouldMoveScrollToBottom = value;
    }

    public void OnToggleAutoCopyToClipboard(bool value)
    {
        console.SetAutoCopyToClipboard(value);
    }

    public void CopyLogToClipboard()
    {
        console.CopyLogToClipboard();
    }
}
