// Stand-in for the Unity engine (UnityEngine): application, time, log, player prefs and resources.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static string dataDir;

        public static string persistentDataPath
        {
            get
            {
                if (dataDir == null)
                {
                    dataDir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                        ?? Path.Combine(Path.GetTempPath(), "unity-player-data");
                    Directory.CreateDirectory(dataDir);
                }
                return dataDir;
            }
            internal set
            {
                dataDir = value;
                Directory.CreateDirectory(value);
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory; } }

        public static string version { get; internal set; } = "1.0";

        /// <summary>
        /// Always Android here, where Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        /// <summary>
        /// Fixed here; Unity reports the current connection, which can be NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static void OpenURL(string url)
        {
            // Only logged here; Unity opens the URL in the system browser.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        internal static void Reset(string path)
        {
            logMessageReceived = null;
            persistentDataPath = path;
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// No smoothing in this stub: Unity averages deltaTime over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        private static float fixedTime;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        // The next fixed step, when the frame's time has reached it.
        internal static bool FixedStep()
        {
            if (fixedTime + fixedDeltaTime > time)
            {
                return false;
            }
            fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            fixedTime = 0f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Always false here, where Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            TextWriter writer = Engine.LogWriter;
            if (writer != null)
            {
                writer.WriteLine(type == LogType.Log ? text : type + ": " + text);
            }
            // The stack trace is always empty here, unlike Unity.
            Application.RaiseLog(text, "", type);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static int GetInt(string key)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : 0;
        }

        /// <summary>
        /// Each change is written to PlayerPrefs.json at once; Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) { Values[key] = (long)value; Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        internal static void Reset()
        {
            values = null;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Always null here, where Unity returns the asset found at the path.
        /// </summary>
        public static Object Load(string path) { return null; }
        // No art ships with the project: a texture loads as a blank placeholder named after its path.
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D)))
            {
                return null;
            }
            Texture2D blank = new Texture2D(1, 1, TextureFormat.RGB24, false);
            blank.name = path.Substring(path.LastIndexOf('/') + 1);
            return (T)(Object)blank;
        }
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
