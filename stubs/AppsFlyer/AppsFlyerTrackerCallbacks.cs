// Stand-in for the AppsFlyer Unity plugin's callback object (AppsFlyerTrackerCallbacks, as modified by the project): plain; made on first use, raises the conversion data it is handed on its next Update.
using System;
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
    private static AppsFlyerTrackerCallbacks instance;
    private string pendingConversionData;

    public static AppsFlyerTrackerCallbacks Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject(typeof(AppsFlyerTrackerCallbacks).ToString());
                DontDestroyOnLoad(go);
                instance = go.AddComponent<AppsFlyerTrackerCallbacks>();
            }
            return instance;
        }
    }

    public event Action<string> DidReceiveConversionData;

    // The stand-in never fails to answer.
    public event Action<string> DidReceiveConversionDataWithError
    {
        add { }
        remove { }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Update()
    {
        if (pendingConversionData != null)
        {
            string conversionData = pendingConversionData;
            pendingConversionData = null;
            if (DidReceiveConversionData != null)
            {
                DidReceiveConversionData(conversionData);
            }
        }
    }

    internal void SendNextFrame(string conversionData)
    {
        pendingConversionData = conversionData;
    }
}
