using UnityEngine;
using DeltaDNA;
using backend;

using System;
using System.Collections.Generic;
using Analytics;
using UnityEngine.SceneManagement;

public class DDNAManager : MonoBehaviour
{
	public const string DDNA_LIVE_ENV_KEY = "YOUR_DDNA_LIVE_ENV_KEY"; // Live
	public const string DDNA_LIVE_HASH = "YOUR_DDNA_LIVE_HASH";
	public const string DDNA_DEV_ENV_KEY = "YOUR_DDNA_DEV_ENV_KEY"; // Dev
	public const string DDNA_DEV_HASH = "YOUR_DDNA_DEV_HASH";
	public const string DDNA_COLLECT_URL = "https://collect9552sprsl.deltadna.net/collect/api";
	public const string DDNA_ENGAGE_URL = "https://engage9552sprsl.deltadna.net";
	public const string DDNA_ENGAGE_TEST_URL = "https://www.deltadna.net/qa/engage";

	public static DDNAManager Instance;

	private string bundleVersion = "";

	#region MONO_BEHAVIOUR

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(this);
	}

	// Use this for initialization
	void Start()
	{

	}

	void OnDestroy()
	{
		Instance = null;
	}

	#endregion // MONO_BEHAVIOUR

	/// -----------------------------------------------------------------------------------------------
	/// Init function:

	public void Init(string userID)
	{
		// always debug log for testing:
		DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.DEBUG);

		if (ATManager.IsTest)
		{
			DDNA.Instance.HashSecret = DDNA_DEV_HASH;
		}
		else
		{
			DDNA.Instance.HashSecret = DDNA_LIVE_HASH;
		}

		DDNA.Instance.ClientVersion = NPBinding.Utility.GetBundleVersion();
		bundleVersion = NPBinding.Utility.GetBundleVersion();

		// every 40 seconds will auto upload data to DDNA:
		DDNA.Instance.Settings.BackgroundEventUploadRepeatRateSeconds = 40;

		// Turn off to automatically send gameStarted event:
		DDNA.Instance.Settings.OnInitSendClientDeviceEvent = false;
		DDNA.Instance.Settings.OnInitSendGameStartedEvent = false;
		DDNA.Instance.Settings.OnFirstRunSendNewPlayerEvent = true;

		// Remote notifcation for android:
		RegisterRemotePush();

		if (ATManager.IsTest)
		{
			DDNA.Instance.StartSDK(DDNA_DEV_ENV_KEY, DDNA_COLLECT_URL, DDNA_ENGAGE_URL, userID);

			Debug.Log("DDNA UID: " + DDNA.Instance.UserID);
			Debug.Log("DDNA SessionID: " + DDNA.Instance.SessionID);
			Debug.Log("DDNA Platform: " + DDNA.Instance.Platform);
		}
		else
		{
			DDNA.Instance.StartSDK(DDNA_LIVE_ENV_KEY, DDNA_COLLECT_URL, DDNA_ENGAGE_URL, userID);
		}
	}

	private void RegisterRemotePush()
	{
		DDNA.Instance.AndroidNotifications.OnDidRegisterForPushNotifications += (string n) => { };
		DDNA.Instance.AndroidNotifications.OnDidFailToRegisterForPushNotifications += (string n) => { };

		// Register for remote notifications
		DDNA.Instance.AndroidNotifications.RegisterForPushNotifications();
	}

	/// -----------------------------------------------------------------------------------------------
	/// DeltaDNA SDK functions:

	public string UserID()
	{
		return DDNA.Instance.UserID;
	}

	public string SessionID()
	{
		return DDNA.Instance.SessionID;
	}

	public void NewSession()
	{
		DDNA.Instance.NewSession();
	}

	public void Upload()
	{
		DDNA.Instance.Upload();
	}

	public bool HasStarted()
	{
		return DDNA.Instance.HasStarted;
	}

	/// -----------------------------------------------------------------------------------------------
	/// Utils functions:

	static string GetDeviceUTCTimestamp()
	{
		return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
	}

	float GetDeviceFPS()
	{
		double fps = 0.0;

		if (Time.deltaTime > 0)
		{
			fps = 1.0 / Time.deltaTime;
		}

		return (float)Math.Round(fps, 3, MidpointRounding.AwayFromZero);
	}

	string GetCurrentSpaceId()
	{
		SpaceManager mgr = SpaceManager.Instance; 
		if (!mgr || mgr.CurrentSpace == null || string.IsNullOrEmpty(mgr.CurrentSpace.SpaceId))
		{ 
			return null;
		}
		
		return mgr.CurrentSpace.SpaceId;
	}

	string GetPreviousSpaceId()
	{
		SpaceManager mgr = SpaceManager.Instance; 
		if (!mgr || mgr.PreviousSpace == null || string.IsNullOrEmpty(mgr.PreviousSpace.SpaceId))
		{ 
			return null;
		}

		return mgr.PreviousSpace.SpaceId;
	}

	string GetCurrentSceneName()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}

	string GetMusic()
	{
		return SoundManager.Instance.BGMMuted ? "Off" : "On";
	}

	string GetSoundEffects()
	{
		return SoundManager.Instance.SFXMuted ? "Off" : "On";
	}

	string GetAmbience()
	{
		return SoundManager.Instance.AmbienceMuted ? "Off" : "On";
	}

	string GetServerTimestamp()
	{
		return ATManager.Instance.ServerTimestamp();
	}

	string GetClientTimestamp()
	{
		return ATManager.Instance.DeviceTimestamp();
	}

	bool IsServerDateTime()
	{
		return ATManager.Instance.IsServerDateTime;
	}

	string GetStringValue(string str)
	{
		return !string.IsNullOrEmpty(str) ? str : string.Empty;
	}

	string GetConnectionType()
	{
		// wi-fi = 2
		if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			return "Wifi";
		}
		// 3G 4G = 1
		else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			return "Carrier";
		}
		// offline = 0
		else
		{
			return "Offline";
		}
	}

	bool HasUserLogin()
	{
		return UserManager.Instance != null && UserManager.Instance.User != null && Main.Instance.AccountLogin;
	}

	void RecordEvent(string eventName, Dictionary<string, object> parameters)
	{
		DDNA.Instance.RecordEvent(eventName, parameters);

		if (ATManager.IsTest)
		{
			Debug.Log(string.Format("[DDNA:U{0}:S{1}] Recorded '{2}' event",
				this.UserID(), this.SessionID(), eventName));
		}
	}

	Dictionary<string, object> CreateGenericParams()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		#if !(UNITY_EDITOR)
		data.Add("unityDeviceID", SystemInfo.deviceUniqueIdentifier);
		#endif

		if (HasUserLogin())
		{
			User user = UserManager.Instance.User;
			if (!string.IsNullOrEmpty(user.FacebookID))
			{
				data.Add("facebookID", user.FacebookID);
			}

			if (!string.IsNullOrEmpty(user.PlayerID))
			{
				data.Add("playerID", user.PlayerID);
			}
		}

		if (!string.IsNullOrEmpty(GetServerTimestamp()))
		{
			data.Add("serverTimestamp", GetServerTimestamp());
		}

		data.Add("store", Main.appStore);
		data.Add("clientVersion", bundleVersion);

		return data;
	}

	Dictionary<string, object> AddUserIDs(Dictionary<string, object> param)
	{
		#if !(UNITY_EDITOR)
		param.Add("unityDeviceID", SystemInfo.deviceUniqueIdentifier);
		#endif

		if (!string.IsNullOrEmpty(UniqueIdentifiers.Inst.GetAdvertisingID()))
		{
			param.Add("advertisingID", UniqueIdentifiers.Inst.GetAdvertisingID());
		}

		if (HasUserLogin())
		{
			User user = UserManager.Instance.User;
			param.Add("isGuest", user.IsGuest);

			if (!string.IsNullOrEmpty(user.FacebookID))
			{
				param.Add("facebookID", user.FacebookID);
			}

			if (!string.IsNullOrEmpty(user.PlayerID))
			{
				param.Add("playerID", user.PlayerID);
			}
		}

		param.Add("appsflyerID", AppsFlyer.getAppsFlyerId());

		return param;
	}

	Dictionary<string, object> NewEventParams()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data = this.AddUserIDs(data);
		data.Add("clientVersion", bundleVersion);
		data.Add("deviceFPS", this.GetDeviceFPS());
		data.Add("systemMemorySize", SystemInfo.systemMemorySize);
		data.Add("store", Main.appStore);

		if (!string.IsNullOrEmpty(ATManager.Instance.CustomSessionID))
		{
			data.Add("customSessionID", ATManager.Instance.CustomSessionID);
		}

		if (!string.IsNullOrEmpty(ATManager.Instance.SessionStartedAtServerTime))
		{
			data.Add("sessionStartTimestamp", ATManager.Instance.SessionStartedAtServerTime);
		}

		ATMFirstLaunch firstLaunch = ATManager.Instance.firstLaunchData;
		if (firstLaunch.Status == ATMDataLoadingStatus.LOADED && !string.IsNullOrEmpty(firstLaunch.ServerTimestamp))
		{
			data.Add("firstLaunchTimestamp", firstLaunch.ServerTimestamp);
		}

		string serverTimestamp = this.GetServerTimestamp();
		if (this.IsServerDateTime() && !string.IsNullOrEmpty(serverTimestamp))
		{
			data.Add("serverTimestamp", serverTimestamp);
		}
		data.Add("deviceTimestamp", this.GetClientTimestamp());

		if (UserManager.Instance != null && UserManager.Instance.User != null)
		{
			User user = UserManager.Instance.User;

			if (!string.IsNullOrEmpty(user.GlobalDataVersion))
			{
				data.Add("dataVersion", user.GlobalDataVersion);
			}
		}

		return data;
	}

	Dictionary<string, object> AddDeviceInfo(Dictionary<string, object> param)
	{
		param.Add("deviceName", this.GetStringValue(ClientInfo.DeviceName));
		param.Add("deviceType", this.GetStringValue(ClientInfo.DeviceType));
		param.Add("hardwareVersion", this.GetStringValue(ClientInfo.DeviceModel));
		param.Add("operatingSystem", this.GetStringValue(ClientInfo.OperatingSystem));
		param.Add("operatingSystemVersion", this.GetStringValue(ClientInfo.OperatingSystemVersion));
		param.Add("timezoneOffset", this.GetStringValue(ClientInfo.TimezoneOffset));
		param.Add("userLanguage", this.GetStringValue(ClientInfo.LanguageCode));
		param.Add("userLocale", this.GetStringValue(ClientInfo.Locale));
		param.Add("screenWidth", Screen.width);
		param.Add("screenHeight", Screen.height);

		return param;
	}

	Dictionary<string, object> AddAFAttribution(Dictionary<string, object> param, bool needAll = false)
	{
		ATMAppsFlyer data = ATManager.Instance.afConversionData;
		if (data.Status == ATMDataLoadingStatus.LOADED)
		{
			param.Add("afAgency", GetStringValue(data.Agency));
			param.Add("afCampaign", GetStringValue(data.Campaign));
			param.Add("afMediaSource", GetStringValue(data.MediaSource));
			param.Add("afStatus", GetStringValue(data.AfStatus));

			if (!string.IsNullOrEmpty(data.InstallTime))
			{
				param.Add("afInstallTime", data.InstallTime);
			}

			if (needAll)
			{
				param.Add("afAdgroupName", GetStringValue(data.Adgroup));
				param.Add("afAdID", GetStringValue(data.AdID));
				param.Add("afAdsetName", GetStringValue(data.Adset));
				param.Add("afClickID", GetStringValue(data.ClickID));

				if (!string.IsNullOrEmpty(data.ClickTime))
				{
					param.Add("afClickTime", data.ClickTime);
				}

				param.Add("afSiteID", GetStringValue(data.AfSiteID));
				param.Add("afAdsetID", GetStringValue(data.AdsetID));
				param.Add("afClickLookback", GetStringValue(data.AfClickLookback));
				param.Add("afCpi", GetStringValue(data.AfCpi));
				param.Add("afMessage", GetStringValue(data.AfMessage));
				param.Add("afSub1", GetStringValue(data.AfSub1));
				param.Add("afSub2", GetStringValue(data.AfSub2));
				param.Add("afSub3", GetStringValue(data.AfSub3));
				param.Add("afSub4", GetStringValue(data.AfSub4));
				param.Add("afSub5", GetStringValue(data.AfSub5));
				param.Add("afCampaignID", GetStringValue(data.CampaignID));
			}
		}

		return param;
	}

	Dictionary<string, object> AddUserProgress(Dictionary<string, object> param)
	{
		if (this.HasUserLogin())
		{
			User user = UserManager.Instance.User;
			param.Add("userCoins", user.Coins);
			param.Add("userCoupons", user.Bills);
			param.Add("userSlams", user.Slams);
			param.Add("userSlammer", user.SlammerID);
			param.Add("userLevel", user.Level);
			param.Add("userTier", user.Tier);
			param.Add("userTotalUSD", user.TotalSpendUSD);
		}

		return param;
	}

	Dictionary<string, object> AddUserCreatedTimestamp(Dictionary<string, object> param)
	{
		if (this.HasUserLogin())
		{
			User user = UserManager.Instance.User;
			string createdAt = user.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss.fff").Replace(".1000", ".999"); // DDNA don't accept .1000
			param.Add("userCreatedTimestamp", createdAt);
		}

		return param;
	}

	Dictionary<string, object> AddCollectionInfo(Dictionary<string, object> param)
	{
		if (this.HasUserLogin() && PogsDatabase.Instance != null)
		{
			User user = UserManager.Instance.User;
			param.Add("userRarity1", user.GetAmountOfCapsByRarity(1));
			param.Add("userRarity2", user.GetAmountOfCapsByRarity(2));
			param.Add("userRarity3", user.GetAmountOfCapsByRarity(3));
			param.Add("userRarity4", user.GetAmountOfCapsByRarity(4));
			param.Add("userRarity5", user.GetAmountOfCapsByRarity(5));
			param.Add("userRarity6", user.GetAmountOfCapsByRarity(6));
			param.Add("userRarity7", user.GetAmountOfCapsByRarity(7));
			param.Add("userCollectionVal", CollectionSummary.GetTotalPogsValue());
			param.Add("userUnlockedSlammers", user.UnlockedSlammersCount);
		}

		return param;
	}

	Dictionary<string, object> AddUserGameStats(Dictionary<string, object> param)
	{
		if (this.HasUserLogin())
		{
			User user = UserManager.Instance.User;
			param.Add("userTotalDraws", user.TotalDraws);
			param.Add("userTotalLoses", user.TotalLoses);
			param.Add("userTotalWins", user.TotalWins);
			param.Add("userCombo", user.Combo);
		}

		return param;
	}

	Dictionary<string, object> AddLocation(Dictionary<string, object> param)
	{
		param.Add("connType", this.GetConnectionType());

		ATMLocation data = ATManager.Instance.locationData;
		if (data.Status == ATMDataLoadingStatus.LOADED)
		{
			param.Add("ipAddress", this.GetStringValue(data.Ip));
			param.Add("userCity", this.GetStringValue(data.City));
			param.Add("userCountry", this.GetStringValue(data.CountryCode));
			param.Add("userCountryName", this.GetStringValue(data.CountryName));
		}

		return param;
	}

	Dictionary<string, object> AddUILocation(Dictionary<string, object> param)
	{
		string spaceId = this.GetCurrentSpaceId();
		if (!string.IsNullOrEmpty(spaceId))
		{
			param.Add("currentSpace", spaceId);
		}

		string sceneName = this.GetCurrentSceneName();
		if (!string.IsNullOrEmpty(sceneName))
		{
			param.Add("currentScene", sceneName);
		}

		return param;
	}

	Dictionary<string, object> AddSoundStatus(Dictionary<string, object> param)
	{
		param.Add("music", this.GetMusic());
		param.Add("soundEffects", this.GetSoundEffects());
		param.Add("ambience", this.GetAmbience());

		return param;
	}

	Dictionary<string, object> AddFacebookProfile(Dictionary<string, object> param, ATMFacebookProfile profile)
	{
		if (!string.IsNullOrEmpty(profile.FirstName))
		{
			param.Add("firstName", profile.FirstName);
		}

		if (!string.IsNullOrEmpty(profile.LastName))
		{
			param.Add("lastName", profile.LastName);
		}

		param.Add("age", profile.Age);

		if (!string.IsNullOrEmpty(profile.Birthday))
		{
			param.Add("birthday", profile.Birthday);
		}

		if (!string.IsNullOrEmpty(profile.Email))
		{
			param.Add("email", profile.Email);
		}

		if (!string.IsNullOrEmpty(profile.Gender))
		{
			string val = profile.Gender.ToUpper();
			if (val == "MALE" || val == "FEMALE")
			{
				param.Add("gender", val);
			}
		}

		if (profile.Year > 0)
		{
			param.Add("birthYear", profile.Year);
		}

		if (!string.IsNullOrEmpty(profile.Locale))
		{
			param.Add("fbLocale", profile.Locale);
		}

		if (!string.IsNullOrEmpty(profile.ThirdPartyID))
		{
			param.Add("fbThirdPartyID", profile.ThirdPartyID);
		}

		param.Add("fbTimezone", profile.TimeZone);

		if (!string.IsNullOrEmpty(profile.TokenForBusiness))
		{
			param.Add("fbTokenForBusiness", profile.TokenForBusiness);
		}

		if (!string.IsNullOrEmpty(profile.UpdatedTime))
		{
			param.Add("fbUpdatedTime", profile.UpdatedTime);
		}

		param.Add("fbTotalFriends", profile.TotalFriends);

		return param;
	}

	Dictionary<string, object> AddUserData(Dictionary<string, object> param, User user, string namePrefix)
	{
		param.Add(string.Format("{0}PlayerID", namePrefix), user.PlayerID);
		param.Add(string.Format("{0}Coins", namePrefix), user.Coins);
		param.Add(string.Format("{0}Coupons", namePrefix), user.Bills);
		param.Add(string.Format("{0}Slams", namePrefix), user.Slams);
		param.Add(string.Format("{0}Level", namePrefix), user.Level);
		param.Add(string.Format("{0}Tier", namePrefix), user.Tier);
		param.Add(string.Format("{0}TotalUSD", namePrefix), user.TotalSpendUSD);
		param.Add(string.Format("{0}TotalDraws", namePrefix), user.TotalDraws);
		param.Add(string.Format("{0}TotalLoses", namePrefix), user.TotalLoses);
		param.Add(string.Format("{0}TotalWins", namePrefix), user.TotalWins);
		param.Add(string.Format("{0}Combo", namePrefix), user.Combo);

		return param;
	}

	/// -----------------------------------------------------------------------------------------------
	/// Record event functions:

	public void RecordDDNAClientDevice()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);

		this.RecordEvent("clientDevice", eventParams);
	}

	public void RecordDDNAGameStarted()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams.Add("userLocale", this.GetStringValue(ClientInfo.Locale));
		if (!string.IsNullOrEmpty(DDNA.Instance.AndroidRegistrationID))
		{
			eventParams.Add("androidRegistrationID", DDNA.Instance.AndroidRegistrationID);
		}
		if (!string.IsNullOrEmpty(DDNA.Instance.PushNotificationToken))
		{
			eventParams.Add("pushNotificationToken", DDNA.Instance.PushNotificationToken);
		}

		this.RecordEvent("gameStarted", eventParams);
	}

	public void RecordBuyPack(backend.GlobalData.Kiosk product)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("productID", product.product_id);
		eventParams.Add("productType", product.pack_type);
		eventParams.Add("amount", product.pack_amount);
		eventParams.Add("priceCoin", product.price_coin);
		eventParams.Add("priceCoupon", product.price_coupon);

		this.RecordEvent("buyPack", eventParams);
	}

	public void RecordRateUsFiveStarsYes()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rateUs5StarsYes", eventParams);
	}

	public void RecordRateUsFiveStarsNo()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rateUs5StarsNo", eventParams);
	}

	public void RecordRateUsFeedbackSend()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rateUsFeedbackSend", eventParams);
	}

	public void RecordRateUsFeedbackCancel()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rateUsFeedbackCancel", eventParams);
	}

	public void RecordRateUsThanksFeedback()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rateUsThanksFeedback", eventParams);
	}

	public void RecordRateUsThanksStore()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rateUsThanksStore", eventParams);
	}

	public void RecordSessionInit()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);

		this.RecordEvent("sessionInit", eventParams);
	}

	public void RecordSessionStart()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddSoundStatus(eventParams);

		eventParams = this.AddCollectionInfo(eventParams);
		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("sessionStart", eventParams);
	}

	public void RecordInitSoloLoadingTime(long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("totalSec", totalSec);

		this.RecordEvent("initSoloLoadingTime", eventParams);
	}

	public void RecordWelcomeStartupTime(long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("totalSec", totalSec);

		this.RecordEvent("welcomeStartupTime", eventParams);
	}

	public void RecordWelcomeSoloLoadingTime(long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("totalSec", totalSec);

		this.RecordEvent("welcomeSoloLoadingTime", eventParams);
	}

	public void RecordSessionRestart(string reason)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams.Add("reason", reason);

		this.RecordEvent("sessionRestart", eventParams);
	}

	public void RecordSessionPause()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);

		this.RecordEvent("sessionPause", eventParams);
	}

	public void RecordSessionContinue()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);

		this.RecordEvent("sessionContinue", eventParams);
	}

	public void RecordSessionEnd(string reason, string customSessionID)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams.Add("reason", reason);

		string customSessionIDKey = "customSessionID";
		if (!eventParams.ContainsKey(customSessionIDKey))
		{
			eventParams.Add(customSessionIDKey, this.GetStringValue(customSessionID));
		}
		else
		{
			eventParams[customSessionIDKey] = this.GetStringValue(customSessionID);
		}

		this.RecordEvent("sessionEnd", eventParams);
	}

	public void RecordAppsFlyerAttribution()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, true);
		eventParams = this.AddDeviceInfo(eventParams);

		this.RecordEvent("appsflyerAttr", eventParams);
	}

	public void RecordAddButtonTapped(string name)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", name);

		this.RecordEvent("addButtonTapped", eventParams);
	}

	public void RecordButtonTapped(string name, string currentPopup = null)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", name);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("buttonTapped", eventParams);
	}

	public void RecordCustomButtonTapped(string name, string currentPopup = null)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("tap" + name, eventParams);
	}

	public void RecordChooseGuestProgress(User guestUser, User facebookUser)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserData(eventParams, guestUser, "guest");
		eventParams = this.AddUserData(eventParams, facebookUser, "facebook");

		if (!eventParams.ContainsKey("facebookID"))
		{
			eventParams.Add("facebookID", facebookUser.FacebookID);
		}

		this.RecordEvent("chooseGuestProgress", eventParams);
	}

	public void RecordChooseFacebookProgress(User guestUser, User facebookUser)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserData(eventParams, guestUser, "guest");
		eventParams = this.AddUserData(eventParams, facebookUser, "facebook");

		if (!eventParams.ContainsKey("facebookID"))
		{
			eventParams.Add("facebookID", facebookUser.FacebookID);
		}

		this.RecordEvent("chooseFacebookProgress", eventParams);
	}

	public void RecordCollectionSetTapped(int setID, int tier, int slammerID, 
		bool setUnlocked, int newCaps, int unlockedCaps)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("setID", setID);
		eventParams.Add("tier", tier);

		backend.GlobalData.Slammer slammer = GlobalDataManager.Data.GetSlammerBySlammerID(slammerID);
		eventParams.Add("slammerID", slammer.slammer_id);
		if (!string.IsNullOrEmpty(slammer.texture)) eventParams.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) eventParams.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) eventParams.Add("material", slammer.material);

		eventParams.Add("unlocked", setUnlocked);
		eventParams.Add("newCaps", newCaps);
		eventParams.Add("unlockedCaps", unlockedCaps);

		this.RecordEvent("clnSetTapped", eventParams);
	}

	public void RecordCollectionSlammerTapped(backend.GlobalData.Slammer slammer, bool slammerUnlocked, int unlockedCaps)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("setID", slammer.set_id);
		eventParams.Add("slammerID", slammer.slammer_id);
		eventParams.Add("unlocked", slammerUnlocked);
		eventParams.Add("unlockedCaps", unlockedCaps);
		if (!string.IsNullOrEmpty(slammer.texture)) eventParams.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) eventParams.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) eventParams.Add("material", slammer.material);

		this.RecordEvent("clnSlammerTapped", eventParams);
	}

	public void RecordCollectionSlammerUnlocked(backend.GlobalData.Slammer slammer)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddCollectionInfo(eventParams);
		eventParams.Add("setID", slammer.set_id);
		eventParams.Add("slammerID", slammer.slammer_id);
		if (!string.IsNullOrEmpty(slammer.texture)) eventParams.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) eventParams.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) eventParams.Add("material", slammer.material);
		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("clnSlammerUnlocked", eventParams);
	}

	public void RecordCollectionSlammerEquipped(backend.GlobalData.Slammer slammer)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams.Add("setID", slammer.set_id);
		eventParams.Add("slammerID", slammer.slammer_id);
		if (!string.IsNullOrEmpty(slammer.texture)) eventParams.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) eventParams.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) eventParams.Add("material", slammer.material);

		this.RecordEvent("clnSlammerEquipped", eventParams);
	}

	public void RecordCollectionCapTapped(backend.GlobalData.Cap cap, bool capUnlocked)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("setID", cap.set_id);
		eventParams.Add("rarity", cap.rarity);
		eventParams.Add("capID", cap.cap_id);
		eventParams.Add("unlocked", capUnlocked);
		if (!string.IsNullOrEmpty(cap.cap_name)) eventParams.Add("name", cap.cap_name);
		if (!string.IsNullOrEmpty(cap.texture_front)) eventParams.Add("texture", cap.texture_front);

		this.RecordEvent("clnCapTapped", eventParams);
	}

	public void RecordCollectionPageSwiped(int pageIndex)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams.Add("pageIndex", pageIndex);

		this.RecordEvent("clnPageSwiped", eventParams);
	}

	public void RecordCollectionSetSwiped(int pageIndex)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams.Add("pageIndex", pageIndex);

		this.RecordEvent("clnSetSwiped", eventParams);
	}

	public void RecordCollectionComingSoonShown()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);

		this.RecordEvent("clnComingSoonShown", eventParams);
	}

	public void RecordErrorPopupOpened(ErrorPopup.ErrorMessage errorMessage, bool needStart)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		if (!string.IsNullOrEmpty(errorMessage.Title)) eventParams.Add("name", errorMessage.Title);
		if (!string.IsNullOrEmpty(errorMessage.Message)) eventParams.Add("note", errorMessage.Message);
		eventParams.Add("errorCode", errorMessage.ErrorCode);
		eventParams.Add("needRestart", needStart);

		this.RecordEvent("errorPopupOpened", eventParams);
	}

	public void RecordErrorPopupClosed(string reason, string action)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams.Add("reason", reason);
		eventParams.Add("action", action);

		this.RecordEvent("errorPopupClosed", eventParams);
	}

	public void RecordSendFacebookInvite(string currentPopup)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddLocation(eventParams);
		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("sendFacebookInvite", eventParams);
	}

	public void RecordCancelFacebookInvite(string currentPopup)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("cancelFacebookInvite", eventParams);
	}

	public void RecordFacebookShareButtonTapped(string share, string currentPopup = null)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", share);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("tapFacebookShare", eventParams);
	}

	public void RecordFacebookShareStatus(string share, bool isSuccess, string currentPopup = null)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", share);
		eventParams.Add("isSuccess", isSuccess);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("facebookShareStatus", eventParams);
	}

	public void RecordFollowUsButtonTapped(string name, string currentPopup = null)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", name);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("followUsButtonTapped", eventParams);
	}

	public void RecordGoogleServicesLogin()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("googleServicesLogin", eventParams);
	}

	public void RecordGoogleServicesLogout()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();

		this.RecordEvent("googleServicesLogout", eventParams);
	}

	public void RecordGoogleServicesShowAchievements()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();

		this.RecordEvent("googleServicesShowAchievements", eventParams);
	}

	public void RecordGoogleServicesUnlockAchievement(string id)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", id);

		this.RecordEvent("googleServicesUnlockAchievement", eventParams);
	}

	public void RecordGuestToNewFacebook()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("guestToNewFacebook", eventParams);
	}

	public void RecordIAPChooseProduct(string productId, float localPrice, string localCurrency)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams.Add("productID", productId);
		eventParams.Add("localPrice", localPrice);
		eventParams.Add("localCurrency", localCurrency);

		this.RecordEvent("iapChooseProduct", eventParams);
	}

	public void RecordIAPPurchased(string sessionStartTimestamp, string customSessionID, string transactionID, string productID, float localPrice, string localCurrency)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddCollectionInfo(eventParams);
		eventParams.Add("orderID", transactionID);
		eventParams.Add("productID", productID);
		eventParams.Add("localPrice", localPrice);
		eventParams.Add("localCurrency", localCurrency);

		if (!eventParams.ContainsKey("customSessionID"))
		{
			eventParams.Add("customSessionID", customSessionID);
		}

		if (!eventParams.ContainsKey("sessionStartTimestamp"))
		{
			eventParams.Add("sessionStartTimestamp", sessionStartTimestamp);
		}

		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("iapPurchased", eventParams);
	}

	public void RecordIAPFail(string productId, int errorCode)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams.Add("productID", productId);
		eventParams.Add("errorCode", errorCode);

		this.RecordEvent("iapFail", eventParams);
	}

	public void RecordNewInstall()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);

		this.RecordEvent("newInstall", eventParams);
	}

	public void RecordTapPackButton(backend.GlobalData.Kiosk product, bool enoughCurrency)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("productID", product.product_id);
		eventParams.Add("productType", product.pack_type);
		eventParams.Add("amount", product.pack_amount);
		eventParams.Add("priceCoin", product.price_coin);
		eventParams.Add("priceCoupon", product.price_coupon);
		eventParams.Add("enoughCurrency", enoughCurrency);

		this.RecordEvent("tapPackButton", eventParams);
	}

	public void RecordPackInfoButtonTapped(string buttonName)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", buttonName);

		this.RecordEvent("packInfoButtonTapped", eventParams);
	}

	public void RecordLocalPushScheduled(ATMLocalPush push)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams.Add("pushID", push.pushID);
		eventParams.Add("language", push.pushLanguage);
		eventParams.Add("scheduledLocalTimestamp", push.pushSetAt);
		eventParams.Add("triggeredLocalTimestamp", push.pushTriggerAt);
		eventParams.Add("timeOffset", push.pushTimeOffset);

		if (!string.IsNullOrEmpty(push.pushTargetSpace))
		{
			eventParams.Add("targetSpace", push.pushTargetSpace);
		}

		if (!string.IsNullOrEmpty(push.pushTargetPopup))
		{
			eventParams.Add("targetPopup", push.pushTargetPopup);
		}

		this.RecordEvent("localPushScheduled", eventParams);
	}

	public void RecordLocalPushOpened(ATMLocalPush push, string pushOpenedTimestamp)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("pushID", push.pushID);
		eventParams.Add("language", push.pushLanguage);
		eventParams.Add("scheduledLocalTimestamp", push.pushSetAt);
		eventParams.Add("triggeredLocalTimestamp", push.pushTriggerAt);
		eventParams.Add("timeOffset", push.pushTimeOffset);

		if (!string.IsNullOrEmpty(push.pushTargetSpace))
		{
			eventParams.Add("targetSpace", push.pushTargetSpace);
		}

		if (!string.IsNullOrEmpty(push.pushTargetPopup))
		{
			eventParams.Add("targetPopup", push.pushTargetPopup);
		}

		eventParams.Add("openedLocalTimestamp", pushOpenedTimestamp);

		this.RecordEvent("localPushOpened", eventParams);
	}

	public void RecordLocalPushScheduleCancelled(ATMLocalPush push)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams.Add("pushID", push.pushID);
		eventParams.Add("language", push.pushLanguage);
		eventParams.Add("scheduledLocalTimestamp", push.pushSetAt);
		eventParams.Add("triggeredLocalTimestamp", push.pushTriggerAt);
		eventParams.Add("timeOffset", push.pushTimeOffset);

		if (!string.IsNullOrEmpty(push.pushTargetSpace))
		{
			eventParams.Add("targetSpace", push.pushTargetSpace);
		}

		if (!string.IsNullOrEmpty(push.pushTargetPopup))
		{
			eventParams.Add("targetPopup", push.pushTargetPopup);
		}

		this.RecordEvent("localPushCancelled", eventParams);
	}

	public void RecordNewGuest()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddSoundStatus(eventParams);
		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("newGuest", eventParams);
	}

	public void RecordNewFacebook(ATMFacebookProfile profile)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddSoundStatus(eventParams);
		eventParams = this.AddFacebookProfile(eventParams, profile);

		string facebookIDKey = "facebookID";
		if (!eventParams.ContainsKey(facebookIDKey))
		{
			eventParams.Add(facebookIDKey, profile.Id);
		}
		else
		{
			eventParams[facebookIDKey] = profile.Id;
		}

		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("newFacebook", eventParams);
	}

	public void RecordLoginGuest()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddSoundStatus(eventParams);
		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("loginGuest", eventParams);
	}

	public void RecordLoginFacebook(ATMFacebookProfile profile)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddDeviceInfo(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddSoundStatus(eventParams);
		eventParams = this.AddFacebookProfile(eventParams, profile);

		string facebookIDKey = "facebookID";
		if (!eventParams.ContainsKey(facebookIDKey))
		{
			eventParams.Add(facebookIDKey, profile.Id);
		}
		else
		{
			eventParams[facebookIDKey] = profile.Id;
		}

		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("loginFacebook", eventParams);
	}

	public void RecordPopupOpened(string name)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams.Add("name", name);

		this.RecordEvent("popupOpened", eventParams);
	}

	public void RecordPopupClosed(string name)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams.Add("name", name.Replace("(Clone)", string.Empty));

		this.RecordEvent("popupClosed", eventParams);
	}

	public void RecordRewardedVideoAdAvailability(string placementName, bool videoAdAvailable, bool placementAvailable)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", placementName);
		eventParams.Add("videoAdAvailable", videoAdAvailable);
		eventParams.Add("placementAvailable", placementAvailable);

		this.RecordEvent("rwVDOAdAvailability", eventParams);
	}

	public void RecordRewardedVideoInitSuccess()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);

		this.RecordEvent("rwVDOAdInitSuccess", eventParams);
	}

	public void RecordRewardedVideoInitFail(int errorCode, string errorMessage, int code)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("errorCode", errorCode);
		eventParams.Add("note", errorMessage);
		eventParams.Add("code", code);

		this.RecordEvent("rwVDOAdInitFail", eventParams);
	}

	public void RecordRewardedVideoAdViewOpened(string placementName)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", placementName);

		this.RecordEvent("rwVDOAdViewOpened", eventParams);
	}

	public void RecordRewardedVideoAdViewClosed(string placementName, long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", placementName);
		eventParams.Add("totalSec", totalSec);

		this.RecordEvent("rwVDOAdViewClosed", eventParams);
	}

	public void RecordRewardedVideoAdRewarded(string placementName, string rewardName, int rewardAmount)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", placementName);
		eventParams.Add("rewardName", rewardName);
		eventParams.Add("rewardAmount", rewardAmount);

		this.RecordEvent("rwVDOAdRewarded", eventParams);
	}

	public void RecordRewardedVideoAdButtonShown(string placementName, string rewardName, int rewardAmount)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", placementName);
		eventParams.Add("rewardName", rewardName);
		eventParams.Add("rewardAmount", rewardAmount);

		this.RecordEvent("rwVDOAdButtonShown", eventParams);
	}

	public void RecordRewardedVideoAdButtonTapped(string placementName, string rewardName, int rewardAmount)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", placementName);
		eventParams.Add("rewardName", rewardName);
		eventParams.Add("rewardAmount", rewardAmount);

		this.RecordEvent("rwVDOAdButtonTapped", eventParams);
	}

	public void RecordSoloNoSlamAlert()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);

		this.RecordEvent("soloNoSlamAlert", eventParams);
	}

	public void RecordSoloStackCreated(int stackSize, int[] raritiesAmount, int stackVal)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("stackSize", stackSize);

		for (int i = 0; i < raritiesAmount.Length; i++)
		{
			eventParams.Add(string.Format("r{0}Amount", i + 1), raritiesAmount[i]);
		}

		eventParams.Add("stackVal", stackVal);

		this.RecordEvent("soloStackCreated", eventParams);
	}

	public void RecordSoloSlamUsed(GameplayStats.FlipDetail flipData, string slamResult, int stackBeforeSlam)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);

		backend.GlobalData.Slammer usedSlammer = GlobalDataManager.Data.GetSlammerBySlammerID(int.Parse(flipData.SlammerUsed));
		eventParams.Add("slammerID", usedSlammer.slammer_id);
		if (!string.IsNullOrEmpty(usedSlammer.texture)) eventParams.Add("texture", usedSlammer.texture);
		if (!string.IsNullOrEmpty(usedSlammer.slammer_name)) eventParams.Add("name", usedSlammer.slammer_name);
		if (!string.IsNullOrEmpty(usedSlammer.material)) eventParams.Add("material", usedSlammer.material);

		eventParams.Add("slammerAngle", flipData.SlamAngle);
		eventParams.Add("coins", flipData.CoinsEarned);
		eventParams.Add("xp", flipData.ExpEarned);
		eventParams.Add("coupons", 0);
		eventParams.Add("flippedCaps", flipData.PogsFlipped.Count);
		eventParams.Add("isPreFlip", flipData.IsPreFlip);
		eventParams.Add("slamResult", slamResult);
		eventParams.Add("stackBeforeSlam", stackBeforeSlam);

		this.RecordEvent("soloSlamUsed", eventParams);
	}

	public void RecordSoloStackCleared(int stackSize, int stackVal, int usedSlams,
		int missCount, int earnedCoins, int earnedXP, int earnedCoupons)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("coins", earnedCoins);
		eventParams.Add("xp", earnedXP);
		eventParams.Add("coupons", earnedCoupons);
		eventParams.Add("stackSize", stackSize);
		eventParams.Add("stackVal", stackVal);
		eventParams.Add("usedSlams", usedSlams);
		eventParams.Add("missCount", missCount);

		this.RecordEvent("soloStackCleared", eventParams);
	}

	public void RecordSoloStackClearedReward(int capsFlippedCoinBonus, int skillRatingCoinBonus, int firstDailyStackCoupons)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("capsFlippedCoins", capsFlippedCoinBonus);
		eventParams.Add("skillRatingCoins", skillRatingCoinBonus);
		eventParams.Add("firstDailyStackCoupons", firstDailyStackCoupons);

		this.RecordEvent("soloStackClearedReward", eventParams);
	}

	public void RecordSpaceChanged()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUILocation(eventParams);
		eventParams.Add("prevSpace", this.GetPreviousSpaceId());

		this.RecordEvent("spaceChanged", eventParams);
	}

	public void RecordStoreOpened(string storeName)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams.Add("name", storeName);

		this.RecordEvent("storeOpened", eventParams);
	}

	public void RecordToggleSound(string name, string currentPopup = null)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddSoundStatus(eventParams);
		eventParams.Add("name", name);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			eventParams.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("toggleSound", eventParams);
	}

	public void RecordTutorialStart(string tutCode)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("tutCode", tutCode);

		this.RecordEvent("tutorialStart", eventParams);
	}

	public void RecordTutorialStepStart(string tutCode, string tutStep)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("tutCode", tutCode);
		eventParams.Add("tutStep", tutStep);

		this.RecordEvent("tutorialStepStart", eventParams);
	}

	public void RecordTutorialStepComplete(string tutCode, string tutStep, long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("tutCode", tutCode);
		eventParams.Add("tutStep", tutStep);
		eventParams.Add("totalSec", totalSec);

		this.RecordEvent("tutorialStepComplete", eventParams);
	}

	public void RecordTutorialStepLeave(string tutCode, string tutStep)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("tutCode", tutCode);

		if (!string.IsNullOrEmpty(tutStep))
		{
			eventParams.Add("tutStep", tutStep);
		}

		this.RecordEvent("tutorialStepLeave", eventParams);
	}

	public void RecordTutorialComplete(string tutCode)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("tutCode", tutCode);

		this.RecordEvent("tutorialComplete", eventParams);
	}

	public void RecordUnlockTier()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddCollectionInfo(eventParams);
		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("unlockTier", eventParams);
	}

	public void RecordUnlockLevel()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams = this.AddCollectionInfo(eventParams);
		eventParams = this.AddUserCreatedTimestamp(eventParams);

		this.RecordEvent("unlockLevel", eventParams);
	}

	public void RecordChallengeTauntEmoticonReceive(string matchId, string emoticonName)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", emoticonName);
		eventParams.Add("matchID", matchId);

		this.RecordEvent("challengeTauntEmoticonReceive", eventParams);
	}

	public void RecordChallengeTauntEmoticonSubmit(string matchId, string emoticonName, int attemptTapChat)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("name", emoticonName);
		eventParams.Add("matchID", matchId);
		eventParams.Add("attempts", attemptTapChat);

		this.RecordEvent("challengeTauntEmoticonSubmit", eventParams);
	}

	public void RecordChallengeTapBattleNowButton(int[] currentRarities, string streetId, int availableStreetCount)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			eventParams.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		eventParams.Add("streetID", streetId);
		eventParams.Add("availableStreetCount", availableStreetCount);

		this.RecordEvent("challengeTapBattleNowButton", eventParams);
	}

	public void RecordChallengeCancelSentInvitation(int[] currentRarities, string streetId, int availableStreetCount)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			eventParams.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		eventParams.Add("streetID", streetId);
		eventParams.Add("availableStreetCount", availableStreetCount);

		this.RecordEvent("challengeCancelSentInvitation", eventParams);
	}

	public void RecordChallengeReceiveInvitation(int[] currentRarities, string streetId, string inviterId)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			eventParams.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		eventParams.Add("streetID", streetId);
		eventParams.Add("inviterID", inviterId);

		this.RecordEvent("challengeReceiveInvitation", eventParams);
	}

	public void RecordChallengeAcceptInvitation(int[] currentRarities, string streetId, string inviterId)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			eventParams.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		eventParams.Add("streetID", streetId);
		eventParams.Add("inviterID", inviterId);

		this.RecordEvent("challengeAcceptInvitation", eventParams);
	}

	public void RecordChallengeDeclineInvitation(int[] currentRarities, string streetId, string inviterId, string reason)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			eventParams.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		eventParams.Add("streetID", streetId);
		eventParams.Add("inviterID", inviterId);
		eventParams.Add("reason", reason);

		this.RecordEvent("challengeDeclineInvitation", eventParams);
	}

	public void RecordChallengeCapsShuffled(int priceCoin)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("priceCoin", priceCoin);

		this.RecordEvent("challengeCapsShuffled", eventParams);
	}

	private Dictionary<string, object> AddChallengeSlammerDetail(int hostSlammerId, int clientSlammerId, Dictionary<string, object> param)
	{
		backend.GlobalData.Slammer hostSlammer = GlobalDataManager.Data.GetSlammerBySlammerID(hostSlammerId);
		param.Add("hostSlammerID", hostSlammer.slammer_id);
		if (!string.IsNullOrEmpty(hostSlammer.texture)) param.Add("hostSlammerTexture", hostSlammer.texture);
		if (!string.IsNullOrEmpty(hostSlammer.slammer_name)) param.Add("hostSlammerName", hostSlammer.slammer_name);
		if (!string.IsNullOrEmpty(hostSlammer.material)) param.Add("hostSlammerMaterial", hostSlammer.material);

		backend.GlobalData.Slammer clientSlammer = GlobalDataManager.Data.GetSlammerBySlammerID(clientSlammerId);
		param.Add("clientSlammerID", clientSlammer.slammer_id);
		if (!string.IsNullOrEmpty(clientSlammer.texture)) param.Add("clientSlammerTexture", clientSlammer.texture);
		if (!string.IsNullOrEmpty(clientSlammer.slammer_name)) param.Add("clientSlammerName", clientSlammer.slammer_name);
		if (!string.IsNullOrEmpty(clientSlammer.material)) param.Add("clientSlammerMaterial", clientSlammer.material);

		return param;
	}

	public void RecordChallengeMatchStart(ATMatchStart match)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("isHost", match.hostUserId == UserManager.Instance.User.PlayerID);
		eventParams.Add("matchID", match.matchId);
		eventParams.Add("streetID", match.streetId);
		eventParams.Add("hostUserID", match.hostUserId);
		eventParams.Add("hostLevel", match.hostLevel);
		eventParams.Add("hostTier", match.hostTier);
		eventParams.Add("clientUserID", match.clientUserId);
		eventParams.Add("clientLevel", match.clientLevel);
		eventParams.Add("clientTier", match.clientTier);
		eventParams = this.AddChallengeSlammerDetail(int.Parse(match.hostSlammer), int.Parse(match.clientSlammer), eventParams);

		this.RecordEvent("challengeMatchStart", eventParams);
	}

	public void RecordChallengeMatchComplete(ATMatchEnd match, string hostResult, string clientResult, long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("isHost", match.hostUserId == UserManager.Instance.User.PlayerID);
		eventParams.Add("matchID", match.matchId);
		eventParams.Add("streetID", match.streetId);
		eventParams.Add("hostUserID", match.hostUserId);
		eventParams.Add("hostLevel", match.hostLevel);
		eventParams.Add("clientUserID", match.clientUserId);
		eventParams.Add("clientLevel", match.clientLevel);
		eventParams.Add("turns", match.turns);
		eventParams.Add("hostGainedXP", match.hostGainedXP);
		eventParams.Add("hostGotCaps", match.hostGotCaps);
		eventParams.Add("hostLostCaps", match.hostLostCaps);
		eventParams.Add("hostGotCapsVal", match.hostGotCapsVal);
		eventParams.Add("hostLostCapsVal", match.hostLostCapsVal);
		eventParams.Add("clientGainedXP", match.clientGainedXP);
		eventParams.Add("clientGotCaps", match.clientGotCaps);
		eventParams.Add("clientLostCaps", match.clientLostCaps);
		eventParams.Add("clientGotCapsVal", match.clientGotCapsVal);
		eventParams.Add("clientLostCapsVal", match.clientLostCapsVal);
		eventParams.Add("hostResult", hostResult);
		eventParams.Add("clientResult", clientResult);
		eventParams.Add("totalSec", totalSec);
		eventParams.Add("hostTier", match.hostTier);
		eventParams.Add("clientTier", match.clientTier);
		eventParams = this.AddChallengeSlammerDetail(int.Parse(match.hostSlammer), int.Parse(match.clientSlammer), eventParams);

		this.RecordEvent("challengeMatchComplete", eventParams);
	}

	public void RecordChallengeSlamUsed(string matchId, GameplayStats.FlipDetail flipData, string slamResult, int stackBeforeSlam)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("matchID", matchId);

		backend.GlobalData.Slammer usedSlammer = GlobalDataManager.Data.GetSlammerBySlammerID(int.Parse(flipData.SlammerUsed));
		eventParams.Add("slammerID", usedSlammer.slammer_id);
		if (!string.IsNullOrEmpty(usedSlammer.texture)) eventParams.Add("texture", usedSlammer.texture);
		if (!string.IsNullOrEmpty(usedSlammer.slammer_name)) eventParams.Add("name", usedSlammer.slammer_name);
		if (!string.IsNullOrEmpty(usedSlammer.material)) eventParams.Add("material", usedSlammer.material);

		eventParams.Add("slammerAngle", flipData.SlamAngle);
		eventParams.Add("userScore", flipData.TotalScore);
		eventParams.Add("flippedCaps", flipData.PogsFlipped.Count);
		eventParams.Add("isPreFlip", flipData.IsPreFlip);
		eventParams.Add("slamResult", slamResult);
		eventParams.Add("stackBeforeSlam", stackBeforeSlam);

		this.RecordEvent("challengeSlamUsed", eventParams);
	}

	public void RecordChallengeOpponentLeaveMatch(ATMatchLeave match, string reason, long totalSec)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("isHost", match.isHost);
		eventParams.Add("matchID", match.matchId);
		eventParams.Add("streetID", match.streetId);
		eventParams.Add("turns", match.turns);
		eventParams.Add("opponentID", match.opponentUserId);
		eventParams.Add("opponentLevel", match.opponentLevel);
		eventParams.Add("opponentTier", match.opponentTier);
		eventParams.Add("reason", reason);
		eventParams.Add("totalSec", totalSec);

		this.RecordEvent("challengeOpponentLeaveMatch", eventParams);
	}

	public void RecordChallengeMatchReconnected(ATMatchStart match)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams.Add("isHost", match.hostUserId == UserManager.Instance.User.PlayerID);
		eventParams.Add("matchID", match.matchId);
		eventParams.Add("streetID", match.streetId);
		eventParams.Add("hostUserID", match.hostUserId);
		eventParams.Add("hostLevel", match.hostLevel);
		eventParams.Add("hostTier", match.hostTier);
		eventParams.Add("clientUserID", match.clientUserId);
		eventParams.Add("clientLevel", match.clientLevel);
		eventParams.Add("clientTier", match.clientTier);
		eventParams = this.AddChallengeSlammerDetail(int.Parse(match.hostSlammer), int.Parse(match.clientSlammer), eventParams);

		this.RecordEvent("challengeMatchReconnected", eventParams);
	}

	public void RecordKioskOpened(string reason)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams.Add("reason", reason);

		this.RecordEvent("kioskOpened", eventParams);
	}

	public void RecordVerCheckNeedUpdateAlert()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);

		this.RecordEvent("verCheckNeedUpdateAlert", eventParams);
	}

	public void RecordVerCheckMaintenanceBreakAlert()
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);

		this.RecordEvent("verCheckMaintenanceBreakAlert", eventParams);
	}

	public void RecordVirtualCurrenciesEarned(int earnedCoins, int earnedSlams, int earnedCoupons, string reason)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams.Add("coins", earnedCoins);
		eventParams.Add("coupons", earnedCoupons);
		eventParams.Add("slams", earnedSlams);
		eventParams.Add("reason", reason);

		this.RecordEvent("virtualCurrenciesEarned", eventParams);
	}

	public void RecordVirtualCurrenciesUsed(int usedCoins, int usedSlams, int usedCoupons, string reason)
	{
		Dictionary<string, object> eventParams = this.NewEventParams();
		eventParams = this.AddAFAttribution(eventParams, false);
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddUserGameStats(eventParams);
		eventParams = this.AddLocation(eventParams);
		eventParams = this.AddUILocation(eventParams);
		eventParams.Add("coins", usedCoins);
		eventParams.Add("coupons", usedCoupons);
		eventParams.Add("slams", usedSlams);
		eventParams.Add("reason", reason);
		
		this.RecordEvent("virtualCurrenciesUsed", eventParams);
	}

	public void RecordLeaderboardViewed(long totalTimeSpentInSecond)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("totalSec", totalTimeSpentInSecond);

		this.RecordEvent("leaderboardViewed", eventParams);
	}

	public void RecordFreePackOpened()
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("name", "FreePackOpened");

		this.RecordEvent("popupOpened", eventParams);
	}

	public void RecordPrizePackOpened()
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("name", "PrizePackOpened");

		this.RecordEvent("popupOpened", eventParams);
	}

	public void RecordMissionGotNew(int missionId, int missionSlot, string reason)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("missionID", missionId.ToString());
		eventParams.Add("missionSlot", missionSlot);
		eventParams.Add("reason", reason);

		this.RecordEvent("missionGotNew", eventParams);
	}

	public void RecordMissionClaimed(int missionId, int missionSlot, int coins, int coupons, int slams)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("missionID", missionId.ToString());
		eventParams.Add("missionSlot", missionSlot);

		if (coins > 0) eventParams.Add("coins", coins);
		if (coupons > 0) eventParams.Add("coupons", coupons);
		if (slams > 0) eventParams.Add("slams", slams);

		this.RecordEvent("missionClaimed", eventParams);
	}

	public void RecordMissionChanged(int missionId, int missionSlot, int coins, int coupons, int slams, float progress)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("missionID", missionId.ToString());
		eventParams.Add("missionSlot", missionSlot);

		if (coins > 0) eventParams.Add("coins", coins);
		if (coupons > 0) eventParams.Add("coupons", coupons);
		if (slams > 0) eventParams.Add("slams", slams);

		eventParams.Add("percentProgress", progress * 100f);

		this.RecordEvent("missionChanged", eventParams);
	}

	public void RecordMissionSlotUnlocked(int missionSlot)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("missionSlot", missionSlot);

		this.RecordEvent("missionSlotUnlocked", eventParams);
	}

	public void RecordTrophyButtonTapped(bool hasNotification)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("hasNotification", hasNotification);
		eventParams.Add("name", "Trophy");

		this.RecordEvent("buttonTapped", eventParams);
	}

	public void RecordLeaderboardButtonTapped()
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("name", "Leaderboard");

		this.RecordEvent("buttonTapped", eventParams);
	}

	public void RecordFBInviteFriends(int totalFriends, int slamReward)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("totalFriends", totalFriends);
		eventParams.Add("slams", slamReward);
		
		this.RecordEvent("fbInviteFriends", eventParams);
	}

	public void RecordReferralInstall(int coinsReward, string inviters)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("coins", coinsReward);
		eventParams.Add("note", inviters);

		this.RecordEvent("fbReferralInstall", eventParams);
	}

	public void RecordReferrerReward(int coinsReward)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("coins", coinsReward);

		this.RecordEvent("fbReferrerReward", eventParams);
	}

	public void RecordChangeLanguage(string newLanguage)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams.Add("userLanguage", this.GetStringValue(ClientInfo.LanguageCode));
		eventParams.Add("userLocale", this.GetStringValue(ClientInfo.Locale));

		ATMLocation data = ATManager.Instance.locationData;
		eventParams.Add("userCountryName", this.GetStringValue(data.CountryName));

		eventParams.Add("gameLanguage", newLanguage);

		this.RecordEvent("changeLanguage", eventParams);
	}

	public void RecordRematchRespond(string streetId, string matchId, string reason, string note, int priceCoupon)
	{
		Dictionary<string, object> eventParams = this.CreateGenericParams();
		eventParams = this.AddUserProgress(eventParams);
		eventParams = this.AddCollectionInfo(eventParams);
		eventParams.Add("streetID", streetId);
		eventParams.Add("matchID", matchId);
		eventParams.Add("reason", reason);
		eventParams.Add("note", note);
		if (reason == "BuyCaps")
		{
			eventParams.Add("priceCoupon", priceCoupon);
		}

		this.RecordEvent("rematchRespond", eventParams);
	}
}
