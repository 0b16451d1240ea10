/*
 * Collects analytics context for the app and forwards gameplay, UI and session events to
 * DDNAManager and, for some events, to AppsFlyerManager. On Start it launches coroutines that
 * fetch a server clock reference and geo-IP location, fills device info, and loads or creates
 * encrypted JSON caches for install and conversion data. CheckDeviceInfoAvailability then polls
 * the four status fields until each is LOADED or FAILED and raises DeviceInfoReady. Session state
 * is kept in CustomSessionID and the session start stamps, and a pause cache file lets a later
 * resume or the next launch end a session that timed out or was never closed. Most Record methods
 * are thin pass-throughs; the tutorial and match methods also keep GameTimer keys and the tutorial
 * status used on pause and quit.
 */
using Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Object = UnityEngine.Object;

/// <summary>
/// A single persistent component: Awake publishes it through Instance and keeps it across scene
/// loads, and OnDestroy clears Instance again.
/// </summary>
public class ATManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and reset to null in OnDestroy, so callers can read null before Awake or after
    /// teardown.
    /// </summary>
    public static ATManager Instance;

    /// <summary>
    /// Filled from the cached conversion file by LoadAppsFlyerConversion. Its Status stays LOADING
    /// until that file exists or a conversion error arrives, and RecordSessionInit only records
    /// attribution when it is LOADED.
    /// </summary>
    public ATMAppsFlyer afConversionData;
    /// <summary>
    /// Filled from the install file, which SaveFirstLaunchData writes once, on the first launch.
    /// </summary>
    public ATMFirstLaunch firstLaunchData;
    /// <summary>
    /// Filled by GetLocation, which runs at start and again on every reconnect, so its fields and
    /// Status can change during a session.
    /// </summary>
    public ATMLocation locationData;
    /// <summary>
    /// Filled synchronously by LoadDevice, so it is LOADED before Start returns.
    /// </summary>
    public ATMDevice deviceData;

    /// <summary>
    /// Tracks the tutorial in progress. RecordTutorialStart and RecordTutorialStepStart set it,
    /// RecordTutorialComplete clears it, and pause and quit read it to record a tutorial leave.
    /// </summary>
    private ATMTutorialStatus tutorialStatus;
    /// <summary>
    /// Remembers whether the last OnApplicationPause call was a pause, so a resume is only recorded
    /// after a real pause.
    /// </summary>
    private bool isPaused;

    /// <summary>
    /// A fresh GUID string from CreateSessionID. RecordSessionEnd sets it back to null, and
    /// SetPauseSession copies it into the pause cache.
    /// </summary>
    public string CustomSessionID;
    /// <summary>
    /// Set by SetSessionTime when RecordSessionStart runs, cleared by ClearSessionTimeAndID, and
    /// stored in the pause cache alongside the client start stamp.
    /// </summary>
    public string SessionStartedAtServerTime;
    public string SessionStartedAtClientTime;

    #region SDKManager events

    /// <summary>
    /// Raised once by CheckDeviceInfoAvailability, after all four data blocks have left the INITIAL
    /// and LOADING states.
    /// </summary>
    public event Action DeviceInfoReady;
    /// <summary>
    /// Raised from the KeepAlive response handler in SetServerDateTime, whether a real server time
    /// was read or the device clock was used instead.
    /// </summary>
    public event Action ServerStartTimeReady;

    #endregion

    #region First app launach data
    /// <summary>
    /// Raised only on a launch with no install file, after SaveFirstLaunchData has written that
    /// file and before it is loaded.
    /// </summary>
    public event Action FirstAppLaunchEvent;
    #endregion

    #region PropUtils

    /// <summary>
    /// Always false here, so every debug log guarded by it is skipped.
    /// </summary>
    public static bool IsTest
    {
        get { return false; }
    }

    public static string ConnectionType
    {
        // Maps Unity reachability to a label. For example, local-network reachability gives
        // "wifi", a carrier data network gives "carrier", and anything else gives "offline".
        get
        {
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) return "wifi";
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) return "carrier";
            return "offline";
        }
    }

    /// <summary>
    /// Cache of the first conversion payload, written encrypted with
    /// Config.LocalDataEncryptionPasswd by SaveAppsFlyerConversion.
    /// </summary>
    private static string AppsFlyerPath
    {
        get { return Config.LocalDataDirAnalytics + "/af.json"; }
    }

    /// <summary>
    /// Holds the first-launch record. Whether this file exists is what decides, in LoadData, if the
    /// current launch counts as a new install.
    /// </summary>
    private static string InstallPath
    {
        get { return Config.LocalDataDirAnalytics + "/inst.json"; }
    }

    /// <summary>
    /// Exists only between a pause that had server time and the following resume or session end. If
    /// it is present at startup, the last session was never closed.
    /// </summary>
    private static string PausePath
    {
        get { return Config.LocalDataDirAnalytics + "/pause.json"; }
    }

    #endregion

    #region DDNA Access

    /// <summary>
    /// Guards the popup handlers and RecordNewInstall. It checks the DDNAManager instance for null
    /// before asking whether it has started.
    /// </summary>
    public bool HasDDNAStarted()
    {
        return DDNAManager.Instance != null && DDNAManager.Instance.HasStarted();
    }

    /// <summary>
    /// Unlike HasDDNAStarted, this does no null check on DDNAManager.Instance.
    /// </summary>
    public string DDNASessionID()
    {
        return DDNAManager.Instance.SessionID();
    }

    public string DDNAUserID()
    {
        return DDNAManager.Instance.UserID();
    }

    #endregion

    #region Helper Properties

    /// <summary>
    /// Set true by RecordSessionStart and false by RecordSessionEnd. RecordSessionInit does not
    /// change it.
    /// </summary>
    public bool HasSessionStarted { get; private set; }

    /// <summary>
    /// True only when the KeepAlive response carried a server time. SetPauseSession and
    /// UpdateResumeSession use it to decide which clock to trust.
    /// </summary>
    public bool IsServerDateTime { get; private set; }

    /// <summary>
    /// Becomes true once the KeepAlive reply is handled, in either branch. SaveFirstLaunchData and
    /// RecordNewInstall wait on it.
    /// </summary>
    public bool IsServerDateTimeLoaded { get; private set; }

    private static string GeoURL = "https://geoip.example/json/";

    /// <summary>
    /// Server clock captured when the KeepAlive reply arrived. Together with ClientStartDateTime it
    /// forms the reference pair that ServerDateTime projects forward.
    /// </summary>
    DateTime ServerStartDateTime { get; set; }

    /// <summary>
    /// Device UTC time taken at the same moment as ServerStartDateTime.
    /// </summary>
    DateTime ClientStartDateTime { get; set; }

    #endregion

    #region DateTime Functions

    /// <summary>
    /// Formats to millisecond precision with a space between date and time. For example,
    /// 14:05:09.042 on a given day becomes that date followed by "14:05:09.042".
    /// </summary>
    public string ToTimestamp(DateTime dt)
    {
        return dt.ToString("yyyy-MM-dd HH:mm:ss.fff").Replace(".1000", ".999");
    }

    public string DeviceTimestamp()
    {
        return ToTimestamp(DeviceDateTime());
    }

    /// <summary>
    /// Device time is always UTC, so the device and server stamps share a time zone basis.
    /// </summary>
    public DateTime DeviceDateTime()
    {
        return DateTime.UtcNow;
    }

    public string ServerTimestamp()
    {
        return ToTimestamp(ServerDateTime());
    }

    /// <summary>
    /// Adds the device time elapsed since the reference pair was taken to the server start time.
    /// For example, server start 12:00:00.000 and client start 09:00:05.000, with the client now at
    /// 09:00:35.500, gives a 30500 ms difference and a result of 12:00:30.500.
    /// </summary>
    public DateTime ServerDateTime()
    {
        DateTime clientTime = DeviceDateTime();
        double diffMS = (clientTime-ClientStartDateTime).TotalMilliseconds;
        return ServerStartDateTime.AddMilliseconds(diffMS);
    }

    /// <summary>
    /// Polls every frame until the backend is connected, then sends one KeepAlive request. Its
    /// reply sets the clock reference pair that ServerDateTime depends on.
    /// </summary>
    private IEnumerator SetServerDateTime()
    {
        while (BackendService.Instance == null || !BackendService.Instance.IsConnected())
            yield return null;

        BackendService.Instance.SendRequest(new KeepAlive(response =>
        {
            // Any reply that is not a ResponseRequest falls back to the device clock.
            var responseRequest = response as ResponseRequest;
            if (responseRequest != null)
            {
                var responseData = responseRequest.RawData;
                // server_time is read as milliseconds since the 1970 epoch. For example, a value
                // of 90000 is 90 seconds after midnight on the epoch day.
                var jResponse = JObject.Parse(responseData);
                var serverTimeString = jResponse["server_time"].ToString();
                var sinceEpoch = TimeSpan.FromMilliseconds(double.Parse(serverTimeString));
                ServerStartDateTime = (new DateTime(1970, 1, 1) + sinceEpoch);
                // The device time is captured right after parsing, so the offset between the two
                // clocks is fixed at that moment.
                ClientStartDateTime = DeviceDateTime();
                IsServerDateTime = true;
            }
            else
            {
                // Fallback to client timestamp
                ServerStartDateTime = DeviceDateTime();
                // With both reference values equal, ServerDateTime simply tracks device UTC time.
                ClientStartDateTime = ServerStartDateTime;
                IsServerDateTime = false;
            }

            // Set in both branches, so code waiting on the server time is released even when no
            // server time was obtained.
            IsServerDateTimeLoaded = true;

            if (this.ServerStartTimeReady != null) this.ServerStartTimeReady();
        }));
    }

    #endregion

    #region ATmanager Action Functions

    /// <summary>
    /// Clears the tutorial status so that a later pause or quit records no tutorial leave.
    /// </summary>
    private void ResetTutorialStatus()
    {
        tutorialStatus.hasActiveTutorial = false;
        tutorialStatus.tutCode = String.Empty;
        tutorialStatus.tutStep = String.Empty;
    }

    #endregion

    #region Unity Lifecyle Event Handlers

    void Awake()
    {
        // Instance is set here, before any Start runs, so other components can reach this manager
        // in their own Start.
        ATManager.Instance = this;
        DontDestroyOnLoad(this);

        // Called with the path of af.json, before any analytics file is read or written.
        Utils.CreateDirectory(ATManager.AppsFlyerPath);

        IsServerDateTime = false;
        IsServerDateTimeLoaded = false;

        HasSessionStarted = false;

        // Each data block begins as INITIAL, which DataLoading counts as still loading, so
        // DeviceInfoReady cannot fire before every loader has run.
        this.afConversionData = new ATMAppsFlyer();
        this.afConversionData.Status = ATMDataLoadingStatus.INITIAL;
        this.deviceData = new ATMDevice();
        this.deviceData.Status = ATMDataLoadingStatus.INITIAL;
        this.firstLaunchData = new ATMFirstLaunch();
        this.firstLaunchData.Status = ATMDataLoadingStatus.INITIAL;
        this.locationData = new ATMLocation();
        this.locationData.Status = ATMDataLoadingStatus.INITIAL;

        ResetTutorialStatus();
        isPaused = false;
    }

    /// <summary>
    /// Starts the server-time and location coroutines, fills device data right away, and then
    /// branches on whether the install file exists.
    /// </summary>
    void LoadData()
    {
        StartCoroutine(SetServerDateTime());

        //Get location data
        StartCoroutine(GetLocation());

        //Load device data
        LoadDevice();

        //Load first installed data
        bool existInstFile = File.Exists(InstallPath);
        // An existing install file means this is not the first launch, so only the stored record
        // is loaded.
        if (existInstFile)
        {
            LoadFirstLaunchData();
        }
        else
        {
            // On the first launch the file is written only after the server time is available, so
            // its server_timestamp is meaningful.
            StartCoroutine(SaveFirstLaunchData(()=>
            {

                // The event fires before LoadFirstLaunchData, so its handlers see firstLaunchData
                // still unloaded.
                if (this.FirstAppLaunchEvent != null) this.FirstAppLaunchEvent();

                LoadFirstLaunchData();
                // Waits separately for DDNA and for the server time before recording the new
                // install.
                StartCoroutine(RecordNewInstall());
            }));
        }
    }

    /// <summary>
    /// LoadData runs first so its coroutines are already waiting before the DDNA and AppsFlyer
    /// managers are initialised with the same device ID.
    /// </summary>
    void Start()
    {
        LoadData();

        // The same identifier initialises both DDNAManager and AppsFlyerManager.
        string uniqueID = UniqueIdentifiers.Inst.GetDeviceID();

        //DDNA
        DDNAManager.Instance.Init(uniqueID);

        //AppsFlyer
        RegisterAppsFlyerTrackerCallbacks();
        // The callbacks are registered before Init, so a conversion reported during Init is not
        // missed.
        AppsFlyerManager.Instance.Init(uniqueID);
        // Loads any conversion cached by an earlier run. On a first run the status stays LOADING
        // until a conversion callback arrives.
        LoadAppsFlyerConversion();

        //General Callbacks
        StartCoroutine(CheckDeviceInfoAvailability());
        // Registered so that GetLocation runs again each time the network comes back.
        NetworkConnectivity.NetworkConnectivityChangedEvent += onDidNetworkConnectivityChange;
        RegisterPopupManagerEvents();

        //At Manager Session
        CheckAndClearLastSession();
        // CheckAndClearLastSession must run before RecordSessionInit, because RecordSessionEnd
        // nulls CustomSessionID and would otherwise wipe the ID created here.
        RecordSessionInit();
    }

    /// <summary>
    /// Removes every handler that Start added. The helpers check the other singletons for null,
    /// because they may be destroyed first.
    /// </summary>
    void OnDestroy()
    {
        // Deregister events here.
        DeregisterAppsFlyerTrackerCallbacks();
        DeregisterPopupManagerEvents();
        NetworkConnectivity.NetworkConnectivityChangedEvent -= onDidNetworkConnectivityChange;
        ATManager.Instance = null;
    }

    /// <summary>
    /// On pause the session is cached and recorded, and an active tutorial is recorded as left. On
    /// resume, continuation is recorded only if a pause came before. A false call with no pause
    /// before it, which can happen at startup, does nothing.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // The cache is written before the pause event is recorded, and it holds the session ID
            // and the pause time that UpdateResumeSession compares against.
            SetPauseSession();
            RecordSessionPause();
            if (tutorialStatus.hasActiveTutorial)
            {
                RecordTutorialLeave(tutorialStatus.tutCode, tutorialStatus.tutStep);
            }
        }
        else if (isPaused)
        {
            // Continue is recorded before UpdateResumeSession, which may then end the same session
            // as timed out.
            RecordSessionContinue();
            UpdateResumeSession();
        }
        // Updated last, so the branch above sees the previous state.
        isPaused = paused;
    }

    void OnApplicationQuit()
    {
        // Quitting during a tutorial is recorded the same way as pausing during one.
        if (tutorialStatus.hasActiveTutorial)
        {
            RecordTutorialLeave(tutorialStatus.tutCode, tutorialStatus.tutStep);
        }
        // Ending the session here also deletes the pause cache, so the next launch finds no
        // session to clear.
        RecordSessionEnd("ApplicationQuit", CustomSessionID);
    }


    #endregion

    #region PopupSystem LIVE Events

    /// <summary>
    /// PopupManager.Instance is used without a null check, so it must exist before this Start runs.
    /// </summary>
    private void RegisterPopupManagerEvents()
    {
        PopupManager.Instance.PopupIsSpawned += this.HandlePopupIsOpened;
        PopupManager.Instance.PopupIsClosed += this.HandlePopupIsClosed;
    }

    private void DeregisterPopupManagerEvents()
    {
        // Checked for null because PopupManager may already be destroyed during teardown.
        if (PopupManager.Instance != null)
        {
            PopupManager.Instance.PopupIsSpawned -= this.HandlePopupIsOpened;
            PopupManager.Instance.PopupIsClosed -= this.HandlePopupIsClosed;
        }
    }

    #endregion

    #region Device Info Functions

    /// <summary>
    /// INITIAL and LOADING count as still loading; only LOADED or FAILED end the wait.
    /// </summary>
    bool DataLoading(ATMDataLoadingStatus status)
    {
        return (status != ATMDataLoadingStatus.LOADED && status != ATMDataLoadingStatus.FAILED);
    }

    /// <summary>
    /// Polls once per frame, with no time limit. If the conversion data never arrives and never
    /// fails, DeviceInfoReady is not raised.
    /// </summary>
    IEnumerator CheckDeviceInfoAvailability()
    {
        while (DataLoading(afConversionData.Status) ||
                DataLoading(firstLaunchData.Status) ||
                DataLoading(locationData.Status) ||
                DataLoading(deviceData.Status))
        {
            yield return null;    //Wait a frame and check again
        }
        
        // Raised once per run of this coroutine, and Start launches it only once.
        if (this.DeviceInfoReady != null) this.DeviceInfoReady();

        if (ATManager.IsTest)
            Debug.Log(string.Format("<color=aqua>ATM - CheckDeviceInfoAvailability() AFly:{0}, Inst:{1}, Loc:{2} and Device:{3}</color>", 
                afConversionData.Status,
                firstLaunchData.Status,
                locationData.Status,
                deviceData.Status));
    }

    #endregion

    #region Network Reachibility

    /// <summary>
    /// Only a change to connected triggers a lookup, which sets locationData back to LOADING until
    /// the request finishes.
    /// </summary>
    void onDidNetworkConnectivityChange(bool isConnected)
    {
        if (isConnected) StartCoroutine(GetLocation());
    }

    #endregion
    
    #region AppsFlyer Conversion Callbacks and Saving/Loading

    /// <summary>
    /// Registers only when the callbacks object exists at Start; otherwise conversion data is never
    /// received through this path.
    /// </summary>
    void RegisterAppsFlyerTrackerCallbacks()
    {
        if (null != AppsFlyerTrackerCallbacks.Instance)
        {
            AppsFlyerTrackerCallbacks.Instance.DidReceiveConversionData += this.onDidReceiveConversionData;
            AppsFlyerTrackerCallbacks.Instance.DidReceiveConversionDataWithError += this.onDidReceiveConversionDataWithError;
        }
    }

    void DeregisterAppsFlyerTrackerCallbacks()
    {
        // Deregister events here.
        if (null != AppsFlyerTrackerCallbacks.Instance)
        {
            AppsFlyerTrackerCallbacks.Instance.DidReceiveConversionData -= this.onDidReceiveConversionData;
            AppsFlyerTrackerCallbacks.Instance.DidReceiveConversionDataWithError -= this.onDidReceiveConversionDataWithError;
        }
    }

    /// <summary>
    /// Only the first conversion payload is kept. Once af.json exists, later callbacks are ignored,
    /// and the data loaded from the file stays as it is.
    /// </summary>
    private void onDidReceiveConversionData(string conversion)
    {
        //only save first open conversion
        bool exist = File.Exists(ATManager.AppsFlyerPath);
        if (!exist)
        {
            SaveAppsFlyerConversion(conversion);
            // Reloads from the file just written, so the in-memory data also includes the added
            // appsflyer_id and device_timestamp fields.
            LoadAppsFlyerConversion();
        }
    }

    /// <summary>
    /// An error only marks the data FAILED when no cached conversion exists. This lets the
    /// device-info wait finish without conversion data.
    /// </summary>
    void onDidReceiveConversionDataWithError(string error)
    {
        bool exist = File.Exists(ATManager.AppsFlyerPath);
        if (!exist)
        {
            afConversionData.Status = ATMDataLoadingStatus.FAILED;
        }
    }

    #endregion

    #region Location and Network Info

    /// <summary>
    /// Asynchrolous
    /// </summary>
    /// <returns></returns>
    IEnumerator GetLocation(Action<bool, string> callback = null)
    {
        // Marked LOADING at the start of each call, so a reconnect lookup also holds back
        // readiness checks until it finishes.
        locationData.Status = ATMDataLoadingStatus.LOADING;

        // Legacy Unity WWW request; yielding it pauses the coroutine until the request completes.
        var www = new WWW(GeoURL);
        yield return www;
        string responseBody = www.text;
        // A transport error ends the lookup as FAILED and leaves the earlier location fields as
        // they were.
        if (!string.IsNullOrEmpty(www.error))
        {
            if (callback != null) callback(false, www.error);
            locationData.Status = ATMDataLoadingStatus.FAILED;
            yield break;
        }

        // Non-JSON bodies are caught here and end the lookup as FAILED.
        JObject geoPosObject = new JObject();
        try
        {
            geoPosObject = JObject.Parse(responseBody);
        }
        catch
        {
            locationData.Status = ATMDataLoadingStatus.FAILED;
            if (ATManager.IsTest)
                Debug.LogWarning(string.Format("Failed to parse geoip response! Response: '{0}'", responseBody));
            if (callback != null) callback(false, string.Format("Failed to parse geoip response! Response: {0}", responseBody));
            yield break;
        }

        // Any missing key makes the indexer return null, and ToString then throws; a number that
        // will not parse also throws. Either way the catch below marks the lookup FAILED, and
        // fields set before the failure keep their new values.
        try
        {
            locationData.Ip = geoPosObject["ip"].ToString();
            // The connection type comes from Unity reachability at lookup time, not from the geo
            // response.
            locationData.ConnectionType = ATManager.ConnectionType;
            locationData.CountryCode = geoPosObject["country_code"].ToString();
            locationData.CountryName = geoPosObject["country_name"].ToString();
            locationData.RegionCode = geoPosObject["region_code"].ToString();
            locationData.RegionName = geoPosObject["region_name"].ToString();
            locationData.City = geoPosObject["city"].ToString();
            locationData.ZipCode = geoPosObject["zip_code"].ToString();
            locationData.TimeZone = geoPosObject["time_zone"].ToString();
            locationData.Latitude = float.Parse(geoPosObject["latitude"].ToString());
            locationData.Longitude = float.Parse(geoPosObject["longitude"].ToString());
            locationData.MetroCode = int.Parse(geoPosObject["metro_code"].ToString());
        }
        catch
        {
            locationData.Status = ATMDataLoadingStatus.FAILED;
            if (callback != null) callback(false, string.Format("Failed to read geoip response! Response: {0}", responseBody));
            yield break;
        }

        // LOADED only after every field has been read without an exception.
        locationData.Status = ATMDataLoadingStatus.LOADED;

        if (callback != null) callback(true, null);
    }

    #endregion

    #region AppsFlyer Info

    /// <summary>
    /// Adds the AppsFlyer ID and the local save time to the raw conversion JSON before writing it
    /// encrypted. JObject.Add throws if the payload already contains either key.
    /// </summary>
    void SaveAppsFlyerConversion(string conversion)
    {
        var dumpObject = JObject.Parse(conversion);
        dumpObject.Add("appsflyer_id", AppsFlyer.getAppsFlyerId());
        dumpObject.Add("device_timestamp", DeviceTimestamp());
        Utils.WriteJSONFile(AppsFlyerPath, dumpObject, Config.LocalDataEncryptionPasswd);
    }

    /// <summary>
    /// Turns a missing token, an empty value, or the word null in any letter case into an empty
    /// string, and otherwise returns the text unchanged. For example, "NULL" gives "", while "Abc"
    /// stays "Abc".
    /// </summary>
    string AFValue(JToken attr)
    {
        if (attr == null)
        {
            return string.Empty;
        }
        var attrStr = attr.ToString().ToLower();
        if (attrStr == "null" || attrStr == string.Empty)
        {
            return string.Empty;
        }
        return attr.ToString();
    }

    /// <summary>
    /// Does nothing once LOADED. Otherwise it marks the data LOADING and fills every field only if
    /// af.json exists, so with no file the status stays LOADING until a conversion callback
    /// arrives.
    /// </summary>
    void LoadAppsFlyerConversion()
    {
        if(afConversionData.Status != ATMDataLoadingStatus.LOADED)
        {
            afConversionData.Status = ATMDataLoadingStatus.LOADING;
            bool exist = File.Exists(ATManager.AppsFlyerPath);
            if (exist)
            {
                // Reads the file with the same password it was written with in
                // SaveAppsFlyerConversion.
                var dumpObject = Utils.ReadJSONFile<JObject>(AppsFlyerPath, Config.LocalDataEncryptionPasswd);
                afConversionData.AdID = AFValue(dumpObject["ad_id"]);
                afConversionData.Adgroup = AFValue(dumpObject["adgroup"]);
                afConversionData.Adset = AFValue(dumpObject["adset"]);
                afConversionData.AdsetID = AFValue(dumpObject["adset_id"]);
                afConversionData.AfClickLookback = AFValue(dumpObject["af_click_lookback"]);
                afConversionData.AfCpi = AFValue(dumpObject["af_cpi"]);
                afConversionData.AfMessage = AFValue(dumpObject["af_message"]);
                afConversionData.AfSiteID = AFValue(dumpObject["af_siteid"]);
                afConversionData.AfStatus = AFValue(dumpObject["af_status"]);
                afConversionData.AfSub1 = AFValue(dumpObject["af_sub1"]);
                afConversionData.AfSub2 = AFValue(dumpObject["af_sub2"]);
                afConversionData.AfSub3 = AFValue(dumpObject["af_sub3"]);
                afConversionData.AfSub4 = AFValue(dumpObject["af_sub4"]);
                afConversionData.AfSub5 = AFValue(dumpObject["af_sub5"]);
                afConversionData.Agency = AFValue(dumpObject["agency"]);
                afConversionData.Campaign = AFValue(dumpObject["campaign"]);
                afConversionData.CampaignID = AFValue(dumpObject["campaign_id"]);
                afConversionData.ClickID = AFValue(dumpObject["clickid"]);
                afConversionData.ClickTime = AFValue(dumpObject["click_time"]);
                afConversionData.InstallTime = AFValue(dumpObject["install_time"]);
                afConversionData.MediaSource = AFValue(dumpObject["media_source"]);
                afConversionData.AppsFlyerID = AFValue(dumpObject["appsflyer_id"]);
                afConversionData.DeviceTimestamp = AFValue(dumpObject["device_timestamp"]);

                // Set only after every field is read. RecordSessionInit checks this status to
                // decide whether to record attribution.
                afConversionData.Status = ATMDataLoadingStatus.LOADED;
            }
        }
    }

    #endregion

    #region Device Info

    /// <summary>
    /// Fills every device field synchronously from the DeltaDNA client info, Unity Screen, and the
    /// plugin bundle version, so this block is LOADED before Start continues.
    /// </summary>
    void LoadDevice()
    {
        deviceData.Status = ATMDataLoadingStatus.LOADING;
        deviceData.AdvertisingID = UniqueIdentifiers.Inst.GetAdvertisingID();
        deviceData.ClientVersion = NPBinding.Utility.GetBundleVersion();
        deviceData.DDNAPlatform = DeltaDNA.DDNA.Instance.Platform;
        deviceData.DeviceName = DeltaDNA.ClientInfo.DeviceName;
        deviceData.DeviceType = DeltaDNA.ClientInfo.DeviceType;
        deviceData.HardwareVersion = DeltaDNA.ClientInfo.DeviceModel;
        deviceData.OperatingSystem = DeltaDNA.ClientInfo.OperatingSystem;
        deviceData.OperatingSystemVersion = DeltaDNA.ClientInfo.OperatingSystemVersion;
        deviceData.LanguageCode = DeltaDNA.ClientInfo.LanguageCode;
        deviceData.Locale = DeltaDNA.ClientInfo.Locale;
        deviceData.ScreenWidth = Screen.width;
        // The property name ScreenHight is spelled as declared on ATMDevice.
        deviceData.ScreenHight = Screen.height;
        deviceData.TimezoneOffset = DeltaDNA.ClientInfo.TimezoneOffset;

        deviceData.Status = ATMDataLoadingStatus.LOADED;

    }

    #endregion

    #region First Launch related stuff

    /// <summary>
    /// Waits for the server time, in either branch, so that the first-launch record holds both a
    /// device stamp and a server-based stamp.
    /// </summary>
    IEnumerator SaveFirstLaunchData(Action callback)
    {
        while (!IsServerDateTimeLoaded)
            yield return null;

        var dumpObject = new JObject();
        dumpObject.Add("store", Main.appStore);
        dumpObject.Add("device_id", UniqueIdentifiers.Inst.GetDeviceID());
        dumpObject.Add("device_timestamp", DeviceTimestamp());
        dumpObject.Add("server_timestamp", ServerTimestamp());
        dumpObject.Add("unity_device_id", SystemInfo.deviceUniqueIdentifier);
        // Written encrypted under InstallPath. From then on, every launch takes the
        // LoadFirstLaunchData branch in LoadData.
        Utils.WriteJSONFile(InstallPath, dumpObject, Config.LocalDataEncryptionPasswd);

        if (callback != null) callback();
    }

    /// <summary>
    /// Reads back exactly the five keys that SaveFirstLaunchData writes. A missing key would throw
    /// before the status reaches LOADED.
    /// </summary>
    void LoadFirstLaunchData()
    {
        firstLaunchData.Status = ATMDataLoadingStatus.LOADING;
        var dumpObject = Utils.ReadJSONFile<JObject>(InstallPath, Config.LocalDataEncryptionPasswd);
        firstLaunchData.AppStore = dumpObject["store"].ToString();
        firstLaunchData.DeviceID = dumpObject["device_id"].ToString();
        firstLaunchData.DeviceTimestamp = dumpObject["device_timestamp"].ToString();
        firstLaunchData.ServerTimestamp = dumpObject["server_timestamp"].ToString();
        firstLaunchData.UnityDeviceID = dumpObject["unity_device_id"].ToString();

        firstLaunchData.Status = ATMDataLoadingStatus.LOADED;
    }

    #endregion

    #region Session

    /// <summary>
    /// A pause cache found at startup means the last run paused and then neither resumed nor quit
    /// through RecordSessionEnd. That stored session is ended with reason "Clear", which also
    /// deletes the file.
    /// </summary>
    void CheckAndClearLastSession()
    {
        if (File.Exists(PausePath))
        {
            //first unexpected quit
            var quitCache = Utils.ReadJSONFile<JObject>(PausePath, Config.LocalDataEncryptionPasswd);
            var sessionID = quitCache["sessionID"].ToString();
            RecordSessionEnd("Clear", sessionID);
        }
    }

    /// <summary>
    /// Ends the paused session as timed out when more than one minute passed. For example, pausing
    /// at 10:00:00 and resuming at 10:01:30 gives 1.5 minutes and records "SessionTimeout", while a
    /// resume at 10:00:45 records nothing. The cache is removed either way.
    /// </summary>
    void UpdateResumeSession()
    {
        if (File.Exists(PausePath))
        {
            //detect big gap between pause and resume
            var cacheData = Utils.ReadJSONFile<JObject>(PausePath, Config.LocalDataEncryptionPasswd);
            // Both times come from the same clock: server-based when server time was obtained,
            // device time otherwise.
            var currentDateTime = IsServerDateTime ? ServerDateTime() : DeviceDateTime();
            var previousDateTimeString = IsServerDateTime ? cacheData["pauseServerTime"].ToString() : cacheData["pauseClientTime"].ToString();
            var previousDateTime = DateTime.Parse(previousDateTimeString);
            // TotalMinutes is fractional, so the limit is anything over exactly 60 seconds.
            if (currentDateTime.Subtract(previousDateTime).TotalMinutes > 1)
            {
                var sessionID = cacheData["sessionID"].ToString();
                // RecordSessionEnd deletes the pause cache itself, which is why the existence
                // check below is repeated.
                RecordSessionEnd("SessionTimeout", sessionID);
            }

            //clear cache
            if (File.Exists(PausePath)) File.Delete(PausePath);
        }
    }

    /// <summary>
    /// Replaces any earlier cache. When no server time was obtained, no cache is written, so that
    /// pause can neither time out nor be cleared at the next launch.
    /// </summary>
    void SetPauseSession()
    {
        if (File.Exists(PausePath)) File.Delete(PausePath);

        if (IsServerDateTime)
        {
            var cacheData = new JObject();
            cacheData.Add("sessionID", CustomSessionID);
            cacheData.Add("pauseServerTime", ServerTimestamp());
            cacheData.Add("pauseClientTime", DeviceTimestamp());
            cacheData.Add("sessionServerStartTime", SessionStartedAtServerTime);
            cacheData.Add("sessionClientStartTime", SessionStartedAtClientTime);
            Utils.WriteJSONFile(PausePath, cacheData, Config.LocalDataEncryptionPasswd);
        }
    }

    /// <summary>
    /// Both stamps are taken at the same moment, so they describe the same instant on the
    /// server-based and device clocks.
    /// </summary>
    void SetSessionTime()
    {
        SessionStartedAtServerTime = ServerTimestamp();
        SessionStartedAtClientTime = DeviceTimestamp();
    }

    /// <summary>
    /// Called by RecordSessionEnd, so after any session end the ID and start stamps are null until
    /// they are set again.
    /// </summary>
    void ClearSessionTimeAndID()
    {
        SessionStartedAtServerTime = null;
        SessionStartedAtClientTime = null;
        CustomSessionID = null;
    }

    void CreateSessionID()
    {
        CustomSessionID = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// The new session ID is created before the DDNA calls, and attribution is recorded only when
    /// conversion data was already loaded from the cache at Start.
    /// </summary>
    public void RecordSessionInit()
    {
        CreateSessionID();   //first
        DDNAManager.Instance.RecordSessionInit();
        if(afConversionData.Status == ATMDataLoadingStatus.LOADED)
        {
            DDNAManager.Instance.RecordAppsFlyerAttribution();
        }
        DDNAManager.Instance.RecordDDNAClientDevice();
    }

    /// <summary>
    /// Stamps the start times before the DDNA session start is recorded, and sets
    /// HasSessionStarted.
    /// </summary>
    public void RecordSessionStart()
    {
        SetSessionTime();
        DDNAManager.Instance.RecordSessionStart();
        HasSessionStarted = true;
        DDNAManager.Instance.RecordDDNAGameStarted();
    }

    public void RecordSessionRestart(string reason)
    {
        DDNAManager.Instance.RecordSessionRestart(reason);
    }

    /// <summary>
    /// The session ID is passed in by the caller, so an earlier cached session can be ended as well
    /// as the current one. Afterwards the current ID and start stamps are cleared, and the pause
    /// cache is deleted.
    /// </summary>
    public void RecordSessionEnd(string reason, string customSessionID)
    {
        DDNAManager.Instance.RecordSessionEnd(reason, customSessionID);
        HasSessionStarted = false;
        ClearSessionTimeAndID();

        if (File.Exists(PausePath)) File.Delete(PausePath);
    }

    public void RecordInitSoloLoadingTime(long totalSec)
    {
        DDNAManager.Instance.RecordInitSoloLoadingTime(totalSec);
    }

    public void RecordWelcomeStartupTime(long totalSec)
    {
        DDNAManager.Instance.RecordWelcomeStartupTime(totalSec);
    }

    public void RecordWelcomeSoloLoadingTime(long totalSec)
    {
        DDNAManager.Instance.RecordWelcomeSoloLoadingTime(totalSec);
    }

    public void RecordSessionPause()
    {
        DDNAManager.Instance.RecordSessionPause();
    }

    public void RecordSessionContinue()
    {
        DDNAManager.Instance.RecordSessionContinue();
    }


    /// <summary>
    /// Polls every frame until DDNA has started and the server time is loaded. It runs only on the
    /// first-launch path in LoadData.
    /// </summary>
    IEnumerator RecordNewInstall()
    {
        while (!HasDDNAStarted() || !IsServerDateTimeLoaded)
            yield return null;

        DDNAManager.Instance.RecordNewInstall();        
    }

    #endregion

    #region Popup

    /// <summary>
    /// Popups whose names start with TutorialTextPopup or EmptyPopup are skipped, and nothing is
    /// recorded until DDNA has started.
    /// </summary>
    void HandlePopupIsOpened(string popupName, bool shouldPause)
    {
        if (popupName.StartsWith("TutorialTextPopup") || popupName.StartsWith("EmptyPopup")) return;
        if (HasDDNAStarted())
        {
            DDNAManager.Instance.RecordPopupOpened(popupName);
        }
    }

    /// <summary>
    /// Uses the same filter and DDNA check as HandlePopupIsOpened, so open and close events stay
    /// paired.
    /// </summary>
    void HandlePopupIsClosed(string popupName, bool shouldUnpause)
    {
        if (popupName.StartsWith("TutorialTextPopup") || popupName.StartsWith("EmptyPopup")) return;
        if (HasDDNAStarted())
        {
            DDNAManager.Instance.RecordPopupClosed(popupName);
        }
    }

    #endregion

    #region Base Record API

    /// <summary>
    /// The enum name is sent as text to both DDNA and AppsFlyer.
    /// </summary>
    public void RecordAddButtonTapped(ATMStoreAddButton name)
    {
        var nameString = name.ToString();
        DDNAManager.Instance.RecordAddButtonTapped(nameString);
        AppsFlyerManager.Instance.RecordTap(nameString);
    }

    public void RecordButtonTapped(string name, string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped(name, currentPopup);
    }

    public void RecordBuyPack(GlobalData.Kiosk product)
    {
        DDNAManager.Instance.RecordBuyPack(product);
    }

    /// <summary>
    /// Taps during a tutorial are not recorded at all.
    /// </summary>
    public void RecordTapPackButton(bool isTutorial, GlobalData.Kiosk product, bool enoughCurrency)
    {
        if (!isTutorial) DDNAManager.Instance.RecordTapPackButton(product, enoughCurrency);
    }

    public void RecordPackInfoButtonTapped(string buttonName)
    {
        DDNAManager.Instance.RecordPackInfoButtonTapped(buttonName);
    }

    public void RecordCollectionSetTapped(int setID, int tier, int slammerID,
                                          bool setUnlocked, int newCaps, int unlockedCaps)
    {
        DDNAManager.Instance.RecordCollectionSetTapped(setID, tier, slammerID, setUnlocked, newCaps, unlockedCaps);
    }

    public void RecordCollectionSlammerTapped(GlobalData.Slammer slammer, bool slammerUnlocked, int unlockedCaps)
    {
        DDNAManager.Instance.RecordCollectionSlammerTapped(slammer, slammerUnlocked, unlockedCaps);
    }

    /// <summary>
    /// A null material is sent to AppsFlyer as an empty string. The slammers count goes only to
    /// AppsFlyer.
    /// </summary>
    public void RecordCollectionSlammerUnlocked(GlobalData.Slammer slammer, int slammers) 
    {
        DDNAManager.Instance.RecordCollectionSlammerUnlocked(slammer);
        var materialStr = (slammer.material != null) ? slammer.material : string.Empty;
        AppsFlyerManager.Instance.RecordUnlockSlammer(materialStr);
        AppsFlyerManager.Instance.RecordUnlockSlammers(slammers);
    }

    public void RecordCollectionSlammerEquipped(GlobalData.Slammer slammer) 
    {
        DDNAManager.Instance.RecordCollectionSlammerEquipped(slammer);
    }

    public void RecordCollectionCapTapped(GlobalData.Cap cap, bool capUnlocked)
    {
        DDNAManager.Instance.RecordCollectionCapTapped(cap, capUnlocked);
    }

    public void RecordCollectionPageSwiped(int pageIndex)
    {
        DDNAManager.Instance.RecordCollectionPageSwiped(pageIndex);
    }

    public void RecordCollectionSetSwiped(int pageIndex)
    {
        DDNAManager.Instance.RecordCollectionSetSwiped(pageIndex);
    }

    public void RecordCollectionComingSoonShown()
    {
        DDNAManager.Instance.RecordCollectionComingSoonShown();
    }

    public void RecordErrorPopupOpened(ErrorPopup.ErrorMessage errorMessage, bool needRestart)
    {
        DDNAManager.Instance.RecordErrorPopupOpened(errorMessage, needRestart);
    }

    public void RecordErrorPopupClosed(string reason, string action)
    {
        DDNAManager.Instance.RecordErrorPopupClosed(reason, action);
    }

    /// <summary>
    /// The share enum is sent as its name.
    /// </summary>
    public void RecordFacebookShareButtonTapped(ATMShare share, string currentPopup = null)
    {
        DDNAManager.Instance.RecordFacebookShareButtonTapped(share.ToString(), currentPopup);
    }

    public void RecordFacebookShareStatus(ATMShare share, bool isSuccess, string currentPopup = null)
    {
        DDNAManager.Instance.RecordFacebookShareStatus(share.ToString(), isSuccess, currentPopup);
    }

    public void RecordGoogleServicesLogin()
    {
        DDNAManager.Instance.RecordGoogleServicesLogin();
    }

    /// <summary>
    /// Recorded through the generic RecordButtonTapped with a fixed name, as are the other Google
    /// services button taps below.
    /// </summary>
    public void RecordGoogleServicesLoginButtonTapped(string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped("GoogleServicesLogin", currentPopup);
    }
    
    public void RecordGoogleServicesLogout()
    {
        DDNAManager.Instance.RecordGoogleServicesLogout();
    }

    public void RecordGoogleServicesLogoutButtonTapped(string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped("GoogleServicesLogout", currentPopup);
    }
    
    public void RecordGoogleServicesShowAchievements()
    {
        DDNAManager.Instance.RecordGoogleServicesShowAchievements();
    }

    public void RecordGoogleServicesShowAchievementsButtonTapped(string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped("GoogleServicesShowAchievements", currentPopup);
    }

    public void RecordGoogleServicesUnlockAchievement(string id)
    {
        DDNAManager.Instance.RecordGoogleServicesUnlockAchievement(id);
    }

    public void RecordGuestToNewFacebook()
    {
        DDNAManager.Instance.RecordGuestToNewFacebook();
        AppsFlyerManager.Instance.RecordGuestToNewFacebook();
    }

    public void RecordNewGuest()
    {
        DDNAManager.Instance.RecordNewGuest();
        AppsFlyerManager.Instance.RecordNewGuest();
    }

    public void RecordNewFacebook(ATMFacebookProfile profile)
    {
        DDNAManager.Instance.RecordNewFacebook(profile);
        AppsFlyerManager.Instance.RecordNewFacebook();
    }

    public void RecordLoginGuest()
    {
        DDNAManager.Instance.RecordLoginGuest();
        AppsFlyerManager.Instance.RecordLoginGuest();
    }

    public void RecordLoginFacebook(ATMFacebookProfile profile)
    {
        DDNAManager.Instance.RecordLoginFacebook(profile);
        AppsFlyerManager.Instance.RecordLoginFacebook();
    }

	public void RecordTapLoginLater(string currentPopup = null)
	{
		DDNAManager.Instance.RecordButtonTapped("LoginLater", currentPopup);
	}

    /// <summary>
    /// Uses RecordCustomButtonTapped, unlike the plain button taps that call RecordButtonTapped.
    /// </summary>
    public void RecordTapLoginGuest(string currentPopup = null)
    {
        DDNAManager.Instance.RecordCustomButtonTapped("LoginGuest", currentPopup);
        AppsFlyerManager.Instance.RecordTapLoginGuest();
    }

    public void RecordTapLoginFacebook(string currentPopup = null)
    {
        DDNAManager.Instance.RecordCustomButtonTapped("LoginFacebook", currentPopup);
        AppsFlyerManager.Instance.RecordTapLoginFacebook();
    }

    /// <summary>
    /// The profile argument is not passed on to either manager.
    /// </summary>
    public void RecordTapLogoutFacebook(ATMFacebookProfile profile, string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped("LogoutFacebook", currentPopup);
        AppsFlyerManager.Instance.RecordTapFacebookLogout();
    }

    public void RecordChooseGuestProgress(User guestUser, User facebookUser)
    {
        DDNAManager.Instance.RecordChooseGuestProgress(guestUser, facebookUser);
        AppsFlyerManager.Instance.RecordChooseGuestProgress();
    }

    public void RecordChooseFacebookProgress(User guestUser, User facebookUser)
    {
        DDNAManager.Instance.RecordChooseFacebookProgress(guestUser, facebookUser);
        AppsFlyerManager.Instance.RecordChooseFacebookProgress();
    }

    public void RecordRewardedVideoAdAvailability(string placementName, bool videoAdAvailable, bool placementAvailable)
    {
        DDNAManager.Instance.RecordRewardedVideoAdAvailability(placementName, videoAdAvailable, placementAvailable);
    }

    public void RecordRewardedVideoInitSuccess()
    {
        DDNAManager.Instance.RecordRewardedVideoInitSuccess();
    }

    public void RecordRewardedVideoInitFail(int errorCode, string errorMessage, int code)
    {
        DDNAManager.Instance.RecordRewardedVideoInitFail(errorCode, errorMessage, code);
    }

    public void RecordRewardedVideoAdViewOpened(string placementName)
    {
        DDNAManager.Instance.RecordRewardedVideoAdViewOpened(placementName);
    }

    public void RecordRewardedVideoAdViewClosed(string placementName, long totalSec)
    {
        DDNAManager.Instance.RecordRewardedVideoAdViewClosed(placementName, totalSec);
    }

    public void RecordRewardedVideoAdRewarded(string placementName, string rewardName, int rewardAmount)
    {
        DDNAManager.Instance.RecordRewardedVideoAdRewarded(placementName, rewardName, rewardAmount);
    }

    public void RecordRewardedVideoAdButtonShown(string placementName, string rewardName, int rewardAmount)
    {
        DDNAManager.Instance.RecordRewardedVideoAdButtonShown(placementName, rewardName, rewardAmount);
    }

    public void RecordRewardedVideoAdButtonTapped(string placementName, string rewardName, int rewardAmount)
    {
        DDNAManager.Instance.RecordRewardedVideoAdButtonTapped(placementName, rewardName, rewardAmount);
    }

    public void RecordTapInviteFbFriendsButton(string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped("InviteFbFriends", currentPopup);
    }

    public void RecordSendFbInvite(string currentPopup = null)
    {
        DDNAManager.Instance.RecordSendFacebookInvite(currentPopup);
        AppsFlyerManager.Instance.RecordFacebookInvite();
    }

    public void RecordCancelFbInvite(string currentPopup = null)
    {
        DDNAManager.Instance.RecordCancelFacebookInvite(currentPopup);
    }

    public void RecordIAPChooseProduct(string productId, float localPrice, string localCurrency)
    {
        DDNAManager.Instance.RecordIAPChooseProduct(productId, localPrice, localCurrency);
    }

    public void RecordIAPPurchased(string sessionStartTimestamp,
                                    string customSessionID, string transactionID, string productID,
                                    float localPrice, string localCurrency)
    {
        DDNAManager.Instance.RecordIAPPurchased(sessionStartTimestamp,
                                                customSessionID, transactionID, productID,
                                                localPrice, localCurrency);
    }

    public void RecordIAPFail(string productId, int errorCode)
    {
        DDNAManager.Instance.RecordIAPFail(productId, errorCode);
    }

    public void RecordStoreOpened(ATMStoreName storeName)
    {
        var nameString = storeName.ToString();
        DDNAManager.Instance.RecordStoreOpened(nameString);
        AppsFlyerManager.Instance.RecordOpen(nameString);
    }

    /// <summary>
    /// Marks a tutorial as active so that pause and quit record a leave. tutStep is not changed
    /// here.
    /// </summary>
    public void RecordTutorialStart(string tutCode)
    {
        tutorialStatus.hasActiveTutorial = true;
        tutorialStatus.tutCode = tutCode;
        DDNAManager.Instance.RecordTutorialStart(tutCode);
        AppsFlyerManager.Instance.RecordTutorialStart(tutCode);
    }

    /// <summary>
    /// Starts a GameTimer keyed by the tutorial code and step joined together. For example, "T1"
    /// and "S2" give "T1S2", which RecordTutorialStepComplete uses to read the elapsed time.
    /// </summary>
    public void RecordTutorialStepStart(string tutCode, string tutStep)
    {
        tutorialStatus.hasActiveTutorial = true;
        tutorialStatus.tutCode = tutCode;
        tutorialStatus.tutStep = tutStep;
        GameTimer.StartTimer(tutCode + tutStep);
        DDNAManager.Instance.RecordTutorialStepStart(tutCode, tutStep);
        AppsFlyerManager.Instance.RecordTutorialStepStart(tutStep);
    }

    /// <summary>
    /// Reads the elapsed seconds and clears the timer under the same key that
    /// RecordTutorialStepStart used. The tutorial status itself stays active.
    /// </summary>
    public void RecordTutorialStepComplete(string tutCode, string tutStep)
    {
        var timerKey = tutCode + tutStep;
        var totalSec = GameTimer.GetTime(timerKey);
        GameTimer.ClearTimer(timerKey);

        DDNAManager.Instance.RecordTutorialStepComplete(tutCode, tutStep, totalSec);
        AppsFlyerManager.Instance.RecordTutorialStepComplete(tutStep);
    }

    /// <summary>
    /// Called from OnApplicationPause and OnApplicationQuit with the stored tutorial status, as
    /// well as by outside callers.
    /// </summary>
    public void RecordTutorialLeave(string tutCode, string tutStep)
    {
        DDNAManager.Instance.RecordTutorialStepLeave(tutCode, tutStep);
        AppsFlyerManager.Instance.RecordTutorialLeave(tutCode, tutStep);
    }

    public void RecordTutorialComplete(string tutCode)
    {
        DDNAManager.Instance.RecordTutorialComplete(tutCode);
        AppsFlyerManager.Instance.RecordTutorialComplete(tutCode);
        // Cleared after recording, so later pauses no longer report this tutorial as left.
        ResetTutorialStatus();
    }

    public void RecordTapFacebookLike(string currentPopup = null)
    {
        DDNAManager.Instance.RecordFollowUsButtonTapped("FacebookLike", currentPopup);
        // Only these two popup names trigger an AppsFlyer event; any other popup is recorded by
        // DDNA alone.
        if (currentPopup == "CollectionComingSoon")
        {
            AppsFlyerManager.Instance.RecordTapFacebookLikeCollectionComingSoon();
        }
        else if (currentPopup == "MenuPopup")
        {
            AppsFlyerManager.Instance.RecordTapFacebookLikeMenu();
        }
    }

    public void RecordTapFollowTwitter(string currentPopup = null)
    {
        DDNAManager.Instance.RecordFollowUsButtonTapped("FollowTwitter", currentPopup);
        AppsFlyerManager.Instance.RecordTapFollowTwitter();
    }

    public void RecordTapFollowInstagram(string currentPopup = null)
    {
        DDNAManager.Instance.RecordFollowUsButtonTapped("FollowInstagram", currentPopup);
        AppsFlyerManager.Instance.RecordTapFollowInstagram();
    }

    public void RecordRateUsFiveStarsYes()
    {
        DDNAManager.Instance.RecordRateUsFiveStarsYes();
        AppsFlyerManager.Instance.RecordRateUsFiveStarsYes();
    }

    public void RecordRateUsFiveStarsNo()
    {
        DDNAManager.Instance.RecordRateUsFiveStarsNo();
        AppsFlyerManager.Instance.RecordRateUsFiveStarsNo();
    }

    public void RecordRateUsFeedbackSend()
    {
        DDNAManager.Instance.RecordRateUsFeedbackSend();
        AppsFlyerManager.Instance.RecordRateUsFeedbackSend();
    }

    public void RecordRateUsFeedbackCancel()
    {
        DDNAManager.Instance.RecordRateUsFeedbackCancel();
        AppsFlyerManager.Instance.RecordRateUsFeedbackCancel();
    }

    public void RecordRateUsThanksFeedback()
    {
        DDNAManager.Instance.RecordRateUsThanksFeedback();
        AppsFlyerManager.Instance.RecordRateUsThanksFeedback();
    }

    public void RecordRateUsThanksStore()
    {
        DDNAManager.Instance.RecordRateUsThanksStore();
        AppsFlyerManager.Instance.RecordRateUsThanksStore();
    }

    public void RecordSoloNoSlamAlert()
    {
        DDNAManager.Instance.RecordSoloNoSlamAlert();
    }

    /// <summary>
    /// The slam result enum is sent as its name, together with the stack size before the slam.
    /// </summary>
    public void RecordSoloSlamUsed(GameplayStats.FlipDetail flipData, ATMSlamResult slamResult, int stackBeforeSlam)
    {
        DDNAManager.Instance.RecordSoloSlamUsed(flipData, slamResult.ToString(), stackBeforeSlam);
    }

    public void RecordSoloStackCreated(int stackSize, int[] raritiesAmount, int stackVal)
    {
        DDNAManager.Instance.RecordSoloStackCreated(stackSize, raritiesAmount, stackVal);
    }
    public void RecordSoloStackCleared(int stackSize, int stackVal, int usedSlams, int missCount,
                                        int earnedCoins, int earnedXP, int earnedCoupons)
    {
        DDNAManager.Instance.RecordSoloStackCleared(stackSize, stackVal, usedSlams, missCount,
                                                    earnedCoins, earnedXP, earnedCoupons);
    }

    /// <summary>
    /// The AppsFlyer stack-cleared event is sent from this reward call, not from
    /// RecordSoloStackCleared.
    /// </summary>
    public void RecordSoloStackClearedReward(int capsFlippedCoinBonus, int skillRatingCoinBonus, int firstDailyStackCoupons)
    {
        DDNAManager.Instance.RecordSoloStackClearedReward(capsFlippedCoinBonus, skillRatingCoinBonus, firstDailyStackCoupons);
        AppsFlyerManager.Instance.RecordSoloStackCleared();
    }

    public void RecordSpaceChanged() 
    {
        DDNAManager.Instance.RecordSpaceChanged();
    }

    public void RecordTapSupport(string currentPopup = null)
    {
        DDNAManager.Instance.RecordButtonTapped("Support", currentPopup);
        AppsFlyerManager.Instance.RecordTapSupport();
    }

    public void RecordChallengeTauntEmoticonReceive(string matchId, string emoticonName)
    {
        // A null match ID is sent as an empty string.
        DDNAManager.Instance.RecordChallengeTauntEmoticonReceive(matchId ?? string.Empty, emoticonName);
    }

    public void RecordChallengeTauntEmoticonSubmit(string matchId, string emoticonName, int attemptTapChat)
    {
        DDNAManager.Instance.RecordChallengeTauntEmoticonSubmit(matchId ?? string.Empty,
                                                                emoticonName, attemptTapChat);
    }

    public void RecordChallengeTapBattleNowButton(int[] currentRarities, string streetId,
                                                int availableStreetCount)
    {
        DDNAManager.Instance.RecordChallengeTapBattleNowButton(currentRarities,
                                                                streetId, availableStreetCount);
    }

    public void RecordChallengeCancelSentInvitation(int[] currentRarities, string streetId,
                                                    int availableStreetCount)
    {
        DDNAManager.Instance.RecordChallengeCancelSentInvitation(currentRarities,
                                                                streetId, availableStreetCount);
    }

    public void RecordChallengeReceiveInvitation(int[] currentRarities, string streetId,
                                                string inviterPlayerId)
    {
        DDNAManager.Instance.RecordChallengeReceiveInvitation(currentRarities,
                                                            streetId, inviterPlayerId);
    }

    public void RecordChallengeAcceptInvitation(int[] currentRarities, string streetId,
                                                string inviterPlayerId)
    {
        DDNAManager.Instance.RecordChallengeAcceptInvitation(currentRarities,
                                                            streetId, inviterPlayerId);
    }

    /// <summary>
    /// The decline reason enum is sent as its name.
    /// </summary>
    public void RecordChallengeDeclineInvitation(int[] currentRarities, string streetId,
                                                string inviterPlayerId, ATMMatchInviteDeclineReason reason)
    {
        DDNAManager.Instance.RecordChallengeDeclineInvitation(currentRarities,
                                                                streetId, inviterPlayerId, reason.ToString());
    }

    public void RecordChallengeCapsShuffled(int priceCoin)
    {
        DDNAManager.Instance.RecordChallengeCapsShuffled(priceCoin);
    }

    #region Match

    /// <summary>
    /// Joins the three IDs with dashes. For example, "m1", "h2" and "c3" give "m1-h2-c3". Start,
    /// complete, leave and reconnect must build this key in the same host-then-client order.
    /// </summary>
    private string GetMatchTimerID(string matchId, string hostId, string clientId)
    {
        var timerID = string.Format("{0}-{1}-{2}", matchId, hostId, clientId);
        return timerID;
    }

    /// <summary>
    /// Starts the match timer that RecordChallengeMatchComplete later reads and clears.
    /// </summary>
    public void RecordChallengeMatchStart(ATMatchStart match)
    {
        GameTimer.StartTimer(GetMatchTimerID(match.matchId, match.hostUserId, match.clientUserId));
        DDNAManager.Instance.RecordChallengeMatchStart(match);
        AppsFlyerManager.Instance.RecordChallengeMatchStarted();
    }

    public void RecordChallengeMatchComplete(ATMatchEnd match,
                                                ATMMatchResult hostResult, ATMMatchResult clientResult)
    {
        // The elapsed seconds are read before the timer is cleared, and the result enums are sent
        // as names.
        var timerID = GetMatchTimerID(match.matchId, match.hostUserId, match.clientUserId);
        var totalSec = GameTimer.GetTime(timerID);
        GameTimer.ClearTimer(timerID);

        DDNAManager.Instance.RecordChallengeMatchComplete(match, hostResult.ToString(), clientResult.ToString(),
                                                            totalSec);
    }

    public void RecordChallengeSlamUsed(string matchId, GameplayStats.FlipDetail flipData, 
                                                        ATMSlamResult slamResult, int stackBeforeSlam)
    {
        DDNAManager.Instance.RecordChallengeSlamUsed(matchId, flipData,
                                                    slamResult.ToString(), stackBeforeSlam);
    }

    /// <summary>
    /// The match carries only the opponent's ID, so host and client are rebuilt from isHost and the
    /// local player ID to get the same timer key as at match start.
    /// </summary>
    public void RecordChallengeOpponentLeaveMatch(ATMatchLeave match, ATMMatchLeaveReason reason)
    {
        string hostId, clientId;
        if (match.isHost)
        {
            hostId = UserManager.Instance.User.PlayerID;
            clientId = match.opponentUserId;
        }
        else
        {
            clientId = UserManager.Instance.User.PlayerID;
            hostId = match.opponentUserId;
        }
        var timerID = GetMatchTimerID(match.matchId, hostId, clientId);
        // The timer is only read here, not cleared, so it stays registered under this key.
        var totalSec = GameTimer.GetTime(timerID);

        DDNAManager.Instance.RecordChallengeOpponentLeaveMatch(match, reason.ToString(), totalSec);
    }

    /// <summary>
    /// Starts the timer only if none is running under this key, so time already counted before the
    /// reconnect is kept.
    /// </summary>
    public void RecordChallengeMatchReconnected(ATMatchStart match)
    {
        var timerID = GetMatchTimerID(match.matchId, match.hostUserId, match.clientUserId);
        if (!GameTimer.HasTimerStarted(timerID)) GameTimer.StartTimer(timerID);

        DDNAManager.Instance.RecordChallengeMatchReconnected(match);
    }

    #endregion

    public void RecordKioskOpened(ATMKioskOpenedReason reason)
    {
        DDNAManager.Instance.RecordKioskOpened(reason.ToString());
    }

    public void RecordLocalPushScheduled(ATMLocalPush push)
    {
        DDNAManager.Instance.RecordLocalPushScheduled(push);
    }

    public void RecordLocalPushScheduleCancelled(ATMLocalPush push)
    {
        DDNAManager.Instance.RecordLocalPushScheduleCancelled(push);
    }

    public void RecordLocalPushOpened(ATMLocalPush push, string pushOpenedAt)
    {
        DDNAManager.Instance.RecordLocalPushOpened(push, pushOpenedAt);
        // The push ID is the only push detail passed to AppsFlyer.
        AppsFlyerManager.Instance.RecordOpenGameViaLocalPush(push.pushID);
    }

    public void RecordToggleSound(string name, string currentPopup = null)
    {
        DDNAManager.Instance.RecordToggleSound(name, currentPopup);
    }

    /// <summary>
    /// The tier number goes only to AppsFlyer; DDNA receives no argument.
    /// </summary>
    public void RecordUnlockTier(int tier)
    {
        DDNAManager.Instance.RecordUnlockTier();
        AppsFlyerManager.Instance.RecordUnlockTier(tier);
    }

    /// <summary>
    /// The level number goes only to AppsFlyer; DDNA receives no argument.
    /// </summary>
    public void RecordUnlockLevel(int level)
    {
        DDNAManager.Instance.RecordUnlockLevel();
        AppsFlyerManager.Instance.RecordLevelUp(level);
    }

	//원격보드 > 긴급점검/미니멈버전 알림 팝업 등장분석 이벤트
	public void RecordVerCheckNeedUpdateAlert() 
	{
		// Passes the update-required alert straight to DDNA with no arguments.
		DDNAManager.Instance.RecordVerCheckNeedUpdateAlert();
	}

	//원격보드 > 긴급점검/미니멈버전 알림 팝업 등장분석 이벤트
	public void RecordVerCheckMaintenanceBreakAlert()
	{
		// Passes the maintenance alert straight to DDNA with no arguments.
		DDNAManager.Instance.RecordVerCheckMaintenanceBreakAlert();
	}

    public void RecordVirtualCurrenciesEarned(int earnedCoins, int earnedSlams, int earnedCoupons, string reason)
    {
        DDNAManager.Instance.RecordVirtualCurrenciesEarned(earnedCoins, earnedSlams, earnedCoupons, reason);
    }

    public void RecordVirtualCurrenciesUsed(int usedCoins, int usedSlams, int usedCoupons, string reason)
    {
        DDNAManager.Instance.RecordVirtualCurrenciesUsed(usedCoins, usedSlams, usedCoupons, reason);
    }

    public void RecordLeaderboardViewed(long totalTimeSpentInSecond)
    {
        DDNAManager.Instance.RecordLeaderboardViewed(totalTimeSpentInSecond);
    }

    public void RecordFreePackOpened()
    {
        DDNAManager.Instance.RecordFreePackOpened();
    }

    public void RecordPrizePackOpened()
    {
        DDNAManager.Instance.RecordPrizePackOpened();
    }

    public void RecordMissionGotNew(int missionId, int missionSlot, string reason)
    {
        DDNAManager.Instance.RecordMissionGotNew(missionId, missionSlot, reason);
    }

    public void RecordMissionClaimed(int missionId, int missionSlot, int coins, int coupons, int slams)
    {
        DDNAManager.Instance.RecordMissionClaimed(missionId, missionSlot, coins, coupons, slams);
    }

    public void RecordMissionChanged(int missionId, int missionSlot, int coins, int coupons, int slams, float progress)
    {
        DDNAManager.Instance.RecordMissionChanged(missionId, missionSlot, coins, coupons, slams, progress);
    }

    public void RecordMissionSlotUnlocked(int missionSlot)
    {
        DDNAManager.Instance.RecordMissionSlotUnlocked(missionSlot);
    }

    public void RecordTrophyButtonTapped(bool hasNotification)
    {
        DDNAManager.Instance.RecordTrophyButtonTapped(hasNotification);
    }

    public void RecordLeaderboardButtonTapped()
    {
        DDNAManager.Instance.RecordLeaderboardButtonTapped();
    }

    public void RecordFBInviteFriends(int totalFriends, int slamReward)
    {
        DDNAManager.Instance.RecordFBInviteFriends(totalFriends, slamReward);
    }

    /// <summary>
    /// Joins the inviter IDs with commas. For example, ["a","b","c"] gives "a,b,c". An empty list
    /// records nothing, and a null list would throw on Count.
    /// </summary>
    public void RecordReferralInstall(int coinsReward, List<string> inviters)
    {
        if (inviters.Count == 0) return;
        var inviterStr = inviters[0];
        for (var i = 1; i < inviters.Count; i++)
        {
            inviterStr += "," + inviters[i];
        }
        DDNAManager.Instance.RecordReferralInstall(coinsReward, inviterStr);
    }

    #region KC-214
    /// <summary>
    /// Sends only the coin reward; the referral's inviter details are not included.
    /// </summary>
    public void RecordReferrerReward(int coinsReward)
    {
        DDNAManager.Instance.RecordReferrerReward(coinsReward);
    }
    #endregion

    #region NewLanguage

    public void RecordChangeLanguage(string newLanguage) 
    {
        DDNAManager.Instance.RecordChangeLanguage(newLanguage);
    }

    #endregion

    /// <summary>
    /// All five values are passed to DDNA unchanged.
    /// </summary>
    public void RecordRematchRespond(string streetId, string matchId, string reason, string note, int priceCoupon)
    {
        DDNAManager.Instance.RecordRematchRespond(streetId, matchId, reason, note, priceCoupon);
    }

    #endregion

}    
