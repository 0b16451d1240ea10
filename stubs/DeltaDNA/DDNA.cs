// Stand-in for the deltaDNA analytics SDK (DeltaDNA): plain; each recorded event is one JSON line in deltadna-events.jsonl under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA : MonoBehaviour
    {
        internal const string EventsFile = "deltadna-events.jsonl";

        private static readonly object fileLock = new object();
        private static DDNA instance;
        private AndroidNotifications androidNotifications;

        // Created on first use, like the SDK's singleton, on an object named after the type
        // ("DeltaDNA.DDNA") that survives scene loads.
        public static DDNA Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(DDNA).ToString());
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<DDNA>();
                }
                return instance;
            }
        }

        public Settings Settings { get; private set; } = new Settings();

        public AndroidNotifications AndroidNotifications
        {
            get
            {
                if (androidNotifications == null)
                {
                    androidNotifications = gameObject.AddComponent<AndroidNotifications>();
                }
                return androidNotifications;
            }
        }

        public string HashSecret { get; set; }

        public string ClientVersion { get; set; }

        public string Platform { get; set; } = "ANDROID";

        public string AndroidRegistrationID { get; set; }

        public string PushNotificationToken { get; set; }

        public string UserID { get; private set; }

        public string SessionID { get; private set; }

        public bool HasStarted { get; private set; }

        /// <summary>
        /// Ignored: the stub logs nothing at any level.
        /// </summary>
        public void SetLoggingLevel(Logger.Level level)
        {
        }

        /// <summary>
        /// Connects to nothing, unlike the SDK: envKey and both URLs are ignored, and an empty
        /// userID gets a fresh GUID on every call.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            UserID = string.IsNullOrEmpty(userID) ? Guid.NewGuid().ToString() : userID;
            SessionID = Guid.NewGuid().ToString();
            HasStarted = true;
        }

        public void NewSession()
        {
            SessionID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Empty here, where the SDK sends its queued events to the collect URL; this stub has
        /// already written each event in RecordEvent.
        /// </summary>
        public void Upload()
        {
        }

        public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
        {
            string line = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "eventName", eventName },
                { "userID", UserID },
                { "sessionID", SessionID },
                { "eventTimestamp", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) },
                { "eventParams", eventParams ?? new Dictionary<string, object>() }
            });
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(Application.persistentDataPath, EventsFile), line + "\n");
            }
        }
    }

    public class Settings
    {
        public int BackgroundEventUploadRepeatRateSeconds { get; set; }

        public bool OnInitSendClientDeviceEvent { get; set; }

        public bool OnInitSendGameStartedEvent { get; set; }

        public bool OnFirstRunSendNewPlayerEvent { get; set; }
    }

    public static class Logger
    {
        public enum Level
        {
            DEBUG
        }
    }
}
