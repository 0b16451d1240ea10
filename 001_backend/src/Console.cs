/*
 * Shows an in-game log viewer in debug builds only. OnEnable subscribes HandleLog to
 * Application.logMessageReceived, which appends entries to a capped list. OnGUI draws a toggle
 * button and, when that button is on, a draggable IMGUI window. The window lists the entries with
 * per-type filters, collapse, clear and record controls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Console : MonoBehaviour
{
    struct Log
    {
        public string message;
        public string stackTrace;
        public LogType type;

        /// <summary>
        /// Only errors, exceptions and asserts get their stack trace printed under the message.
        /// </summary>
        public bool ShouldShowStackTrace
        {
            get
            {
                return type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
            }
        }
    }
    private const int margin = 20;
    /// <summary>
    /// Sized once from the screen at creation time, using integer division, so it covers the lower
    /// half of the screen. For example, a 1080x1920 screen gives x 20, y 960, width 1040 and height
    /// 960.
    /// </summary>
    Rect windowRect = new Rect(margin, Screen.height / 2, Screen.width - (margin * 2), Screen.height / 2);
    /// <summary>
    /// Used as the drag handle, so the 20-pixel strip across the top of the window moves it.
    /// </summary>
    Rect titleBarRect = new Rect(0, 0, 10000, 20);
    /// <summary>
    /// Integer division, so a 1080-pixel-wide screen gives font size 36.
    /// </summary>
    private int fontSize = Screen.width / 30;
    private Rect buttonRect = new Rect(0, 0, Screen.width * 0.25f, Screen.height * 0.05f);


    GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");
    GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");
    GUIContent recordLabel = new GUIContent("Record", "Record and display logs.");



    /// <summary>
    /// Covers all five LogType values, so the lookup in ConsoleWindow finds a color for every
    /// entry.
    /// </summary>
    static readonly Dictionary<LogType, Color> logTypeColors = new Dictionary<LogType, Color>{
		{ LogType.Assert, Color.red },
		{ LogType.Error, Color.red },
		{ LogType.Exception, Color.red }, 
		{ LogType.Log, Color.white }, 
		{ LogType.Warning, Color.yellow }
	};

    const int MAX_LOG_COUNT = 300;
    const int MAX_MESSAGE_LENGTH = 400;

    List<Log> logs = new List<Log>();
    Vector2 scrollPosition;
    bool show = false;
    bool collapse;

    // Visual elements:
    GUIContent[] showLogLabels;
    bool record = true;
    /// <summary>
    /// Indexed by (int)LogType, so each of the five flags matches one LogType value.
    /// </summary>
    bool[] showLogTypes = new bool[] { true, true, true, true, true };


    // Called on load
    private void OnEnable()
    {
        // Release builds never subscribe, so nothing is recorded and OnGUI draws nothing.
        if (Debug.isDebugBuild)
        {
            showLogLabels = new GUIContent[showLogTypes.Length];
            // Mirrors the LogType names.
            for (int x = 0; x < showLogTypes.Length; ++x)
            {
                LogType lt = (LogType)x;
                string name = lt.ToString();
                showLogLabels[x] = new GUIContent(name, "Show " + name + " message");
            }

            Application.logMessageReceived += HandleLog;
        }
    }


    // Called on delete
    private void OnDisable()
    {
        if (Debug.isDebugBuild)
        {
            Application.logMessageReceived -= HandleLog;
        }
    }


    private void OnGUI()
    {
        if (Debug.isDebugBuild && this.isActiveAndEnabled)
        {
            GUI.skin.label.fontSize = fontSize;
            GUI.skin.button.fontSize = fontSize;
            GUI.skin.toggle.fontSize = fontSize;

            if (GUI.Button(buttonRect, "Toggle Console"))
            {
                show = !show;
            }

            if (!show)
            {
                return;
            }
            // Storing the returned rect keeps the position after the user drags the window.
            windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, "Console");
        }
    }


    void ConsoleWindow(int windowID)
    {
        GUILayout.BeginHorizontal();
        for (int i = 0; i < showLogTypes.Length; i++)
        {
            showLogTypes[i] = GUILayout.Toggle(showLogTypes[i], showLogLabels[i]);
        }
        GUILayout.EndHorizontal();

        // Iterate through the recorded logs.
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        for (int i = 0; i < logs.Count; i++)
        {
            var log = logs[i];

            // Check if this log type is allowed to be shown.
            int logTypeIndex = (int)log.type;
            if (!showLogTypes[logTypeIndex])
            {
                continue;
            }

            // Combine identical messages if collapse option is chosen.
            if (collapse)
            {
                // Compares only with the entry directly before it in the list. For example, A, A,
                // B, A shows as A, B, A.
                var match = i > 0 && log.message == logs[i - 1].message;
                if (match)
                {
                    continue;
                }
            }

            GUI.contentColor = logTypeColors[log.type];
            GUILayout.Label(TrimMessage(log.message));

            if (log.ShouldShowStackTrace)
            {
                GUILayout.Label(TrimMessage(log.stackTrace));
            }
        }

        GUILayout.EndScrollView();

        // Resets the tint so that the buttons below and later GUI code are not drawn in the last
        // entry's color.
        GUI.contentColor = Color.white;

        GUILayout.BeginHorizontal();

        if (GUILayout.Button(clearLabel))
        {
            logs.Clear();
        }

        collapse = GUILayout.Toggle(collapse, collapseLabel, GUILayout.ExpandWidth(false));
        record = GUILayout.Toggle(record, recordLabel, GUILayout.ExpandWidth(false));

        GUILayout.EndHorizontal();

        GUI.DragWindow(titleBarRect);
    }


    // Trim the message if it exceeds the length.
    string TrimMessage(string message)
    {
        // A 401-character message becomes its first 400 characters followed by "...".
        return message.Length <= MAX_MESSAGE_LENGTH ? message : message.Substring(0, MAX_MESSAGE_LENGTH) + "...";
    }


    void HandleLog(string message, string stackTrace, LogType type)
    {
        if (!record)
        {
            return;
        }

        // Remove old logs when over the limit.
        if (logs.Count > MAX_LOG_COUNT)
        {
            logs.RemoveRange(0, 150);
        }

        logs.Add(new Log
        {
            message = message,
            stackTrace = stackTrace,
            type = type,

        });
        // Infinity is clamped by the scroll view, so the view jumps to the newest entry on the
        // next draw.
        scrollPosition.y = Mathf.Infinity;
    }
}
