using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The log store behind ConsoleUIController: it keeps what Debug writes while recording, and raises
/// OnUpdateLogDisplay with the logs to show, one a line, as rich text coloured by type (as Console
/// draws them): only the types shown, only those containing the filter text, and with collapse a
/// message identical to the one before it left out.
/// </summary>
public class NewConsole : MonoBehaviour
{
    struct Log
    {
        public string message;
        public string stackTrace;
        public LogType type;
    }

    const int MAX_LOG_COUNT = 300;

    static readonly Dictionary<LogType, string> logTypeColors = new Dictionary<LogType, string>
    {
        { LogType.Assert, "red" },
        { LogType.Error, "red" },
        { LogType.Exception, "red" },
        { LogType.Log, "white" },
        { LogType.Warning, "yellow" }
    };

    public event Action<string> OnUpdateLogDisplay;

    readonly List<Log> logs = new List<Log>();
    readonly HashSet<LogType> hiddenLogTypes = new HashSet<LogType>();
    string filterText = "";
    bool collapse;
    bool record = true;
    bool autoCopyToClipboard;

    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    public void SetShowLog(LogType type, bool show)
    {
        if (show)
            hiddenLogTypes.Remove(type);
        else
            hiddenLogTypes.Add(type);
        UpdateLogDisplay();
    }

    public void SetFilterText(string filter)
    {
        filterText = filter ?? "";
        UpdateLogDisplay();
    }

    public void SetCollapse(bool collapse)
    {
        this.collapse = collapse;
        UpdateLogDisplay();
    }

    /// <summary>
    /// While off, new logs are not kept; those kept stay.
    /// </summary>
    public void SetRecord(bool record)
    {
        this.record = record;
    }

    /// <summary>
    /// While on, the logs shown are copied to the clipboard at each change of the display.
    /// </summary>
    public void SetAutoCopyToClipboard(bool value)
    {
        autoCopyToClipboard = value;
        if (value)
            CopyLogToClipboard();
    }

    /// <summary>
    /// The logs shown, as plain text.
    /// </summary>
    public void CopyLogToClipboard()
    {
        GUIUtility.systemCopyBuffer = BuildText(false);
    }

    public void ClearLogs()
    {
        lock (logs)
            logs.Clear();
        UpdateLogDisplay();
    }

    void HandleLog(string message, string stackTrace, LogType type)
    {
        if (!record)
            return;

        lock (logs)
        {
            // As Console does: past the limit the oldest half goes.
            if (logs.Count > MAX_LOG_COUNT)
                logs.RemoveRange(0, MAX_LOG_COUNT / 2);
            logs.Add(new Log { message = message, stackTrace = stackTrace, type = type });
        }
        UpdateLogDisplay();
    }

    void UpdateLogDisplay()
    {
        if (autoCopyToClipboard)
            CopyLogToClipboard();
        if (OnUpdateLogDisplay != null)
            OnUpdateLogDisplay(BuildText(true));
    }

    string BuildText(bool richText)
    {
        StringBuilder text = new StringBuilder();
        lock (logs)
        {
            for (int i = 0; i < logs.Count; i++)
            {
                Log log = logs[i];
                if (hiddenLogTypes.Contains(log.type) || (filterText != "" && log.message.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) < 0))
                    continue;
                if (collapse && i > 0 && log.message == logs[i - 1].message)
                    continue;

                string line = log.message;
                // Errors, asserts and exceptions show their stack trace too.
                if (log.type != LogType.Log && log.type != LogType.Warning && !string.IsNullOrEmpty(log.stackTrace))
                    line += "\n" + log.stackTrace.TrimEnd();
                text.Append(richText ? "<color='" + logTypeColors[log.type] + "'>" + line + "</color>" : line).Append('\n');
            }
        }
        return text.ToString();
    }
}
