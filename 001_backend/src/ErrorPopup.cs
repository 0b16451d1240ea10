using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using backend;

/// <summary>
/// An error with one button. For a fatal server error (see ErrorCodes) the button restarts the
/// game, after opening the store link for FORCE_UPDATE; for any other error it only closes.
/// </summary>
public class ErrorPopup : BasePopup
{
    public class ErrorMessage
    {
        public string Title;
        public string Message;
        public string ButtonText;
        public string URL;
        public int ErrorCode;
    }

    private const string PopupName = "ErrorPopup";

    private static readonly Dictionary<int, SceneManager.RestartReason> RestartReasons = new Dictionary<int, SceneManager.RestartReason>
    {
        { ErrorCodes.DOUBLE_LOGIN, SceneManager.RestartReason.DoubleLogin },
        { ErrorCodes.MAINTENANCE_MODE, SceneManager.RestartReason.MaintenanceMode },
        { ErrorCodes.FORCE_UPDATE, SceneManager.RestartReason.ForceUpdate },
        { ErrorCodes.SESSION_TIMEOUT, SceneManager.RestartReason.SessionTimeout },
        { ErrorCodes.DISCONNECTED_FROM_SERVER, SceneManager.RestartReason.DisconnectedFromServer },
        { ErrorCodes.CONNECTION_TIMEOUT, SceneManager.RestartReason.ConnectionTimeout },
        { ErrorCodes.CONNECTION_SEVERED, SceneManager.RestartReason.ConnectionSevered },
        { ErrorCodes.CUSTOM_FATAL_ERROR, SceneManager.RestartReason.CustomFatalError },
        { ErrorCodes.SERVER_SHUTTING_DOWN, SceneManager.RestartReason.ServerShuttingDown },
    };

    // The open popup; a destroyed one compares equal to null.
    private static ErrorPopup current;

    public Text titleText;
    public Text messageText;
    public Text buttonText;
    public Button okButton;

    private ErrorMessage error;

    /// <summary>
    /// An open error popup is reused (SpawnPopup returns it) and shows the newer message.
    /// </summary>
    public static void Create(ErrorMessage message)
    {
        current = PopupManager.Instance.SpawnPopup(PopupName).GetComponent<ErrorPopup>();
        current.Show(message);
    }

    public static bool IsErrorPopupDisplayed()
    {
        return current != null;
    }

    private static bool NeedsRestart(ErrorMessage message)
    {
        return RestartReasons.ContainsKey(message.ErrorCode);
    }

    public override void Start()
    {
        base.Start();
        AttachOnClickEventToButton(okButton, HandleButton);
    }

    /// <summary>
    /// Back does what the button does, so a fatal error cannot be left without the restart.
    /// </summary>
    public override void HandleBackButton()
    {
        HandleButton();
    }

    public override void ClosePopup()
    {
        if (ReferenceEquals(current, this))
        {
            current = null;
        }
        base.ClosePopup();
    }

    private void Show(ErrorMessage message)
    {
        error = message;
        titleText.text = message.Title ?? "";
        messageText.text = message.Message ?? "";
        buttonText.text = string.IsNullOrEmpty(message.ButtonText) ? "OK" : message.ButtonText;

        if (ATManager.Instance != null)
        {
            ATManager.Instance.RecordErrorPopupOpened(message, NeedsRestart(message));
        }
    }

    /// <summary>
    /// Records the close as (reason, action): reason is the restart reason for a fatal error and
    /// the error code otherwise; action is "Update" (store link, then restart), "Restart" or
    /// "Close".
    /// </summary>
    private void HandleButton()
    {
        ErrorMessage message = error;
        if (message == null)
        {
            return;
        }
        error = null;

        SceneManager.RestartReason restartReason;
        bool restart = RestartReasons.TryGetValue(message.ErrorCode, out restartReason);
        bool update = message.ErrorCode == ErrorCodes.FORCE_UPDATE;

        if (ATManager.Instance != null)
        {
            string reason = restart ? restartReason.ToString() : message.ErrorCode.ToString();
            string action = update ? "Update" : restart ? "Restart" : "Close";
            ATManager.Instance.RecordErrorPopupClosed(reason, action);
        }

        if (update && !string.IsNullOrEmpty(message.URL))
        {
            Application.OpenURL(message.URL);
        }

        ClosePopup();

        if (restart && SceneManager.Instance != null)
        {
            SceneManager.Instance.RestartGame(restartReason);
        }
    }
}
