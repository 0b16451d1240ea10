// Stand-in for the AppsFlyer Unity plugin (AppsFlyer): plain; each tracked event is one JSON line in appsflyer-events.jsonl under Application.persistentDataPath, and conversion data is organic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class AppsFlyer : MonoBehaviour
{
    internal const string EventsFile = "appsflyer-events.jsonl";

    private static readonly object fileLock = new object();

    public static void setCustomerUserID(string customerUserID)
    {
    }

    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    public static string getAppsFlyerId()
    {
        return "0000000000000-0000000000000000000";
    }

    // The plugin answers through the named object's methods; here always through
    // AppsFlyerTrackerCallbacks.Instance, on its next Update, as an organic install.
    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        AppsFlyerTrackerCallbacks.Instance.SendNextFrame("{\"af_status\":\"Organic\"}");
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string line = JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "eventName", eventName },
            { "eventTime", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) },
            { "eventValues", eventValues ?? new Dictionary<string, string>() }
        });
        lock (fileLock)
        {
            File.AppendAllText(Path.Combine(Application.persistentDataPath, EventsFile), line + "\n");
        }
    }
}
