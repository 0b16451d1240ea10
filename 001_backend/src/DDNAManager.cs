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

	Dictionary<string, object> NewDeviceBasic()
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
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);

		this.RecordEvent("clientDevice", newDevice1);
	}

	public void RecordDDNAGameStarted()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1.Add("userLocale", this.GetStringValue(ClientInfo.Locale));
		if (!string.IsNullOrEmpty(DDNA.Instance.AndroidRegistrationID))
		{
			newDevice1.Add("androidRegistrationID", DDNA.Instance.AndroidRegistrationID);
		}
		if (!string.IsNullOrEmpty(DDNA.Instance.PushNotificationToken))
		{
			newDevice1.Add("pushNotificationToken", DDNA.Instance.PushNotificationToken);
		}

		this.RecordEvent("gameStarted", newDevice1);
	}

	public void RecordBuyPack(backend.GlobalData.Kiosk product)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("productID", product.product_id);
		newDevice1.Add("productType", product.pack_type);
		newDevice1.Add("amount", product.pack_amount);
		newDevice1.Add("priceCoin", product.price_coin);
		newDevice1.Add("priceCoupon", product.price_coupon);

		this.RecordEvent("buyPack", newDevice1);
	}

	public void RecordRateUsFiveStarsYes()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rateUs5StarsYes", newDevice1);
	}

	public void RecordRateUsFiveStarsNo()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rateUs5StarsNo", newDevice1);
	}

	public void RecordRateUsFeedbackSend()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rateUsFeedbackSend", newDevice1);
	}

	public void RecordRateUsFeedbackCancel()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rateUsFeedbackCancel", newDevice1);
	}

	public void RecordRateUsThanksFeedback()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rateUsThanksFeedback", newDevice1);
	}

	public void RecordRateUsThanksStore()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rateUsThanksStore", newDevice1);
	}

	public void RecordSessionInit()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);

		this.RecordEvent("sessionInit", newDevice1);
	}

	public void RecordSessionStart()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddSoundStatus(newDevice1);

		newDevice1 = this.AddCollectionInfo(newDevice1);
		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("sessionStart", newDevice1);
	}

	public void RecordInitSoloLoadingTime(long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("totalSec", totalSec);

		this.RecordEvent("initSoloLoadingTime", newDevice1);
	}

	public void RecordWelcomeStartupTime(long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("totalSec", totalSec);

		this.RecordEvent("welcomeStartupTime", newDevice1);
	}

	public void RecordWelcomeSoloLoadingTime(long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("totalSec", totalSec);

		this.RecordEvent("welcomeSoloLoadingTime", newDevice1);
	}

	public void RecordSessionRestart(string reason)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1.Add("reason", reason);

		this.RecordEvent("sessionRestart", newDevice1);
	}

	public void RecordSessionPause()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);

		this.RecordEvent("sessionPause", newDevice1);
	}

	public void RecordSessionContinue()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);

		this.RecordEvent("sessionContinue", newDevice1);
	}

	public void RecordSessionEnd(string reason, string customSessionID)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1.Add("reason", reason);

		string customSessionIDKey = "customSessionID";
		if (!newDevice1.ContainsKey(customSessionIDKey))
		{
			newDevice1.Add(customSessionIDKey, this.GetStringValue(customSessionID));
		}
		else
		{
			newDevice1[customSessionIDKey] = this.GetStringValue(customSessionID);
		}

		this.RecordEvent("sessionEnd", newDevice1);
	}

	public void RecordAppsFlyerAttribution()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, true);
		newDevice1 = this.AddDeviceInfo(newDevice1);

		this.RecordEvent("appsflyerAttr", newDevice1);
	}

	public void RecordAddButtonTapped(string name)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", name);

		this.RecordEvent("addButtonTapped", newDevice1);
	}

	public void RecordButtonTapped(string name, string currentPopup = null)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", name);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("buttonTapped", newDevice1);
	}

	public void RecordCustomButtonTapped(string name, string currentPopup = null)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("tap" + name, newDevice1);
	}

	public void RecordChooseGuestProgress(User guestUser, User facebookUser)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserData(newDevice1, guestUser, "guest");
		newDevice1 = this.AddUserData(newDevice1, facebookUser, "facebook");

		if (!newDevice1.ContainsKey("facebookID"))
		{
			newDevice1.Add("facebookID", facebookUser.FacebookID);
		}

		this.RecordEvent("chooseGuestProgress", newDevice1);
	}

	public void RecordChooseFacebookProgress(User guestUser, User facebookUser)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserData(newDevice1, guestUser, "guest");
		newDevice1 = this.AddUserData(newDevice1, facebookUser, "facebook");

		if (!newDevice1.ContainsKey("facebookID"))
		{
			newDevice1.Add("facebookID", facebookUser.FacebookID);
		}

		this.RecordEvent("chooseFacebookProgress", newDevice1);
	}

	public void RecordCollectionSetTapped(int setID, int tier, int slammerID, 
		bool setUnlocked, int newCaps, int unlockedCaps)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("setID", setID);
		newDevice1.Add("tier", tier);

		backend.GlobalData.Slammer slammer = GlobalDataManager.Data.GetSlammerBySlammerID(slammerID);
		newDevice1.Add("slammerID", slammer.slammer_id);
		if (!string.IsNullOrEmpty(slammer.texture)) newDevice1.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) newDevice1.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) newDevice1.Add("material", slammer.material);

		newDevice1.Add("unlocked", setUnlocked);
		newDevice1.Add("newCaps", newCaps);
		newDevice1.Add("unlockedCaps", unlockedCaps);

		this.RecordEvent("clnSetTapped", newDevice1);
	}

	public void RecordCollectionSlammerTapped(backend.GlobalData.Slammer slammer, bool slammerUnlocked, int unlockedCaps)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("setID", slammer.set_id);
		newDevice1.Add("slammerID", slammer.slammer_id);
		newDevice1.Add("unlocked", slammerUnlocked);
		newDevice1.Add("unlockedCaps", unlockedCaps);
		if (!string.IsNullOrEmpty(slammer.texture)) newDevice1.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) newDevice1.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) newDevice1.Add("material", slammer.material);

		this.RecordEvent("clnSlammerTapped", newDevice1);
	}

	public void RecordCollectionSlammerUnlocked(backend.GlobalData.Slammer slammer)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddCollectionInfo(newDevice1);
		newDevice1.Add("setID", slammer.set_id);
		newDevice1.Add("slammerID", slammer.slammer_id);
		if (!string.IsNullOrEmpty(slammer.texture)) newDevice1.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) newDevice1.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) newDevice1.Add("material", slammer.material);
		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("clnSlammerUnlocked", newDevice1);
	}

	public void RecordCollectionSlammerEquipped(backend.GlobalData.Slammer slammer)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1.Add("setID", slammer.set_id);
		newDevice1.Add("slammerID", slammer.slammer_id);
		if (!string.IsNullOrEmpty(slammer.texture)) newDevice1.Add("texture", slammer.texture);
		if (!string.IsNullOrEmpty(slammer.slammer_name)) newDevice1.Add("name", slammer.slammer_name);
		if (!string.IsNullOrEmpty(slammer.material)) newDevice1.Add("material", slammer.material);

		this.RecordEvent("clnSlammerEquipped", newDevice1);
	}

	public void RecordCollectionCapTapped(backend.GlobalData.Cap cap, bool capUnlocked)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("setID", cap.set_id);
		newDevice1.Add("rarity", cap.rarity);
		newDevice1.Add("capID", cap.cap_id);
		newDevice1.Add("unlocked", capUnlocked);
		if (!string.IsNullOrEmpty(cap.cap_name)) newDevice1.Add("name", cap.cap_name);
		if (!string.IsNullOrEmpty(cap.texture_front)) newDevice1.Add("texture", cap.texture_front);

		this.RecordEvent("clnCapTapped", newDevice1);
	}

	public void RecordCollectionPageSwiped(int pageIndex)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1.Add("pageIndex", pageIndex);

		this.RecordEvent("clnPageSwiped", newDevice1);
	}

	public void RecordCollectionSetSwiped(int pageIndex)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1.Add("pageIndex", pageIndex);

		this.RecordEvent("clnSetSwiped", newDevice1);
	}

	public void RecordCollectionComingSoonShown()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);

		this.RecordEvent("clnComingSoonShown", newDevice1);
	}

	public void RecordErrorPopupOpened(ErrorPopup.ErrorMessage errorMessage, bool needStart)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		if (!string.IsNullOrEmpty(errorMessage.Title)) newDevice1.Add("name", errorMessage.Title);
		if (!string.IsNullOrEmpty(errorMessage.Message)) newDevice1.Add("note", errorMessage.Message);
		newDevice1.Add("errorCode", errorMessage.ErrorCode);
		newDevice1.Add("needRestart", needStart);

		this.RecordEvent("errorPopupOpened", newDevice1);
	}

	public void RecordErrorPopupClosed(string reason, string action)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1.Add("reason", reason);
		newDevice1.Add("action", action);

		this.RecordEvent("errorPopupClosed", newDevice1);
	}

	public void RecordSendFacebookInvite(string currentPopup)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddLocation(newDevice1);
		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("sendFacebookInvite", newDevice1);
	}

	public void RecordCancelFacebookInvite(string currentPopup)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("cancelFacebookInvite", newDevice1);
	}

	public void RecordFacebookShareButtonTapped(string share, string currentPopup = null)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", share);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("tapFacebookShare", newDevice1);
	}

	public void RecordFacebookShareStatus(string share, bool isSuccess, string currentPopup = null)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", share);
		newDevice1.Add("isSuccess", isSuccess);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("facebookShareStatus", newDevice1);
	}

	public void RecordFollowUsButtonTapped(string name, string currentPopup = null)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", name);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("followUsButtonTapped", newDevice1);
	}

	public void RecordGoogleServicesLogin()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("googleServicesLogin", newDevice1);
	}

	public void RecordGoogleServicesLogout()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();

		this.RecordEvent("googleServicesLogout", newDevice1);
	}

	public void RecordGoogleServicesShowAchievements()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();

		this.RecordEvent("googleServicesShowAchievements", newDevice1);
	}

	public void RecordGoogleServicesUnlockAchievement(string id)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", id);

		this.RecordEvent("googleServicesUnlockAchievement", newDevice1);
	}

	public void RecordGuestToNewFacebook()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("guestToNewFacebook", newDevice1);
	}

	public void RecordIAPChooseProduct(string productId, float localPrice, string localCurrency)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1.Add("productID", productId);
		newDevice1.Add("localPrice", localPrice);
		newDevice1.Add("localCurrency", localCurrency);

		this.RecordEvent("iapChooseProduct", newDevice1);
	}

	public void RecordIAPPurchased(string sessionStartTimestamp, string customSessionID, string transactionID, string productID, float localPrice, string localCurrency)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddCollectionInfo(newDevice1);
		newDevice1.Add("orderID", transactionID);
		newDevice1.Add("productID", productID);
		newDevice1.Add("localPrice", localPrice);
		newDevice1.Add("localCurrency", localCurrency);

		if (!newDevice1.ContainsKey("customSessionID"))
		{
			newDevice1.Add("customSessionID", customSessionID);
		}

		if (!newDevice1.ContainsKey("sessionStartTimestamp"))
		{
			newDevice1.Add("sessionStartTimestamp", sessionStartTimestamp);
		}

		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("iapPurchased", newDevice1);
	}

	public void RecordIAPFail(string productId, int errorCode)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1.Add("productID", productId);
		newDevice1.Add("errorCode", errorCode);

		this.RecordEvent("iapFail", newDevice1);
	}

	public void RecordNewInstall()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);

		this.RecordEvent("newInstall", newDevice1);
	}

	public void RecordTapPackButton(backend.GlobalData.Kiosk product, bool enoughCurrency)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("productID", product.product_id);
		newDevice1.Add("productType", product.pack_type);
		newDevice1.Add("amount", product.pack_amount);
		newDevice1.Add("priceCoin", product.price_coin);
		newDevice1.Add("priceCoupon", product.price_coupon);
		newDevice1.Add("enoughCurrency", enoughCurrency);

		this.RecordEvent("tapPackButton", newDevice1);
	}

	public void RecordPackInfoButtonTapped(string buttonName)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", buttonName);

		this.RecordEvent("packInfoButtonTapped", newDevice1);
	}

	public void RecordLocalPushScheduled(ATMLocalPush push)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1.Add("pushID", push.pushID);
		newDevice1.Add("language", push.pushLanguage);
		newDevice1.Add("scheduledLocalTimestamp", push.pushSetAt);
		newDevice1.Add("triggeredLocalTimestamp", push.pushTriggerAt);
		newDevice1.Add("timeOffset", push.pushTimeOffset);

		if (!string.IsNullOrEmpty(push.pushTargetSpace))
		{
			newDevice1.Add("targetSpace", push.pushTargetSpace);
		}

		if (!string.IsNullOrEmpty(push.pushTargetPopup))
		{
			newDevice1.Add("targetPopup", push.pushTargetPopup);
		}

		this.RecordEvent("localPushScheduled", newDevice1);
	}

	public void RecordLocalPushOpened(ATMLocalPush push, string pushOpenedTimestamp)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("pushID", push.pushID);
		newDevice1.Add("language", push.pushLanguage);
		newDevice1.Add("scheduledLocalTimestamp", push.pushSetAt);
		newDevice1.Add("triggeredLocalTimestamp", push.pushTriggerAt);
		newDevice1.Add("timeOffset", push.pushTimeOffset);

		if (!string.IsNullOrEmpty(push.pushTargetSpace))
		{
			newDevice1.Add("targetSpace", push.pushTargetSpace);
		}

		if (!string.IsNullOrEmpty(push.pushTargetPopup))
		{
			newDevice1.Add("targetPopup", push.pushTargetPopup);
		}

		newDevice1.Add("openedLocalTimestamp", pushOpenedTimestamp);

		this.RecordEvent("localPushOpened", newDevice1);
	}

	public void RecordLocalPushScheduleCancelled(ATMLocalPush push)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1.Add("pushID", push.pushID);
		newDevice1.Add("language", push.pushLanguage);
		newDevice1.Add("scheduledLocalTimestamp", push.pushSetAt);
		newDevice1.Add("triggeredLocalTimestamp", push.pushTriggerAt);
		newDevice1.Add("timeOffset", push.pushTimeOffset);

		if (!string.IsNullOrEmpty(push.pushTargetSpace))
		{
			newDevice1.Add("targetSpace", push.pushTargetSpace);
		}

		if (!string.IsNullOrEmpty(push.pushTargetPopup))
		{
			newDevice1.Add("targetPopup", push.pushTargetPopup);
		}

		this.RecordEvent("localPushCancelled", newDevice1);
	}

	public void RecordNewGuest()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddSoundStatus(newDevice1);
		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("newGuest", newDevice1);
	}

	public void RecordNewFacebook(ATMFacebookProfile profile)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddSoundStatus(newDevice1);
		newDevice1 = this.AddFacebookProfile(newDevice1, profile);

		string facebookIDKey = "facebookID";
		if (!newDevice1.ContainsKey(facebookIDKey))
		{
			newDevice1.Add(facebookIDKey, profile.Id);
		}
		else
		{
			newDevice1[facebookIDKey] = profile.Id;
		}

		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("newFacebook", newDevice1);
	}

	public void RecordLoginGuest()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddSoundStatus(newDevice1);
		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("loginGuest", newDevice1);
	}

	public void RecordLoginFacebook(ATMFacebookProfile profile)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddDeviceInfo(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddSoundStatus(newDevice1);
		newDevice1 = this.AddFacebookProfile(newDevice1, profile);

		string facebookIDKey = "facebookID";
		if (!newDevice1.ContainsKey(facebookIDKey))
		{
			newDevice1.Add(facebookIDKey, profile.Id);
		}
		else
		{
			newDevice1[facebookIDKey] = profile.Id;
		}

		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("loginFacebook", newDevice1);
	}

	public void RecordPopupOpened(string name)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1.Add("name", name);

		this.RecordEvent("popupOpened", newDevice1);
	}

	public void RecordPopupClosed(string name)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1.Add("name", name.Replace("(Clone)", string.Empty));

		this.RecordEvent("popupClosed", newDevice1);
	}

	public void RecordRewardedVideoAdAvailability(string placementName, bool videoAdAvailable, bool placementAvailable)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", placementName);
		newDevice1.Add("videoAdAvailable", videoAdAvailable);
		newDevice1.Add("placementAvailable", placementAvailable);

		this.RecordEvent("rwVDOAdAvailability", newDevice1);
	}

	public void RecordRewardedVideoInitSuccess()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);

		this.RecordEvent("rwVDOAdInitSuccess", newDevice1);
	}

	public void RecordRewardedVideoInitFail(int errorCode, string errorMessage, int code)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("errorCode", errorCode);
		newDevice1.Add("note", errorMessage);
		newDevice1.Add("code", code);

		this.RecordEvent("rwVDOAdInitFail", newDevice1);
	}

	public void RecordRewardedVideoAdViewOpened(string placementName)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", placementName);

		this.RecordEvent("rwVDOAdViewOpened", newDevice1);
	}

	public void RecordRewardedVideoAdViewClosed(string placementName, long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", placementName);
		newDevice1.Add("totalSec", totalSec);

		this.RecordEvent("rwVDOAdViewClosed", newDevice1);
	}

	public void RecordRewardedVideoAdRewarded(string placementName, string rewardName, int rewardAmount)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", placementName);
		newDevice1.Add("rewardName", rewardName);
		newDevice1.Add("rewardAmount", rewardAmount);

		this.RecordEvent("rwVDOAdRewarded", newDevice1);
	}

	public void RecordRewardedVideoAdButtonShown(string placementName, string rewardName, int rewardAmount)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", placementName);
		newDevice1.Add("rewardName", rewardName);
		newDevice1.Add("rewardAmount", rewardAmount);

		this.RecordEvent("rwVDOAdButtonShown", newDevice1);
	}

	public void RecordRewardedVideoAdButtonTapped(string placementName, string rewardName, int rewardAmount)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", placementName);
		newDevice1.Add("rewardName", rewardName);
		newDevice1.Add("rewardAmount", rewardAmount);

		this.RecordEvent("rwVDOAdButtonTapped", newDevice1);
	}

	public void RecordSoloNoSlamAlert()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);

		this.RecordEvent("soloNoSlamAlert", newDevice1);
	}

	public void RecordSoloStackCreated(int stackSize, int[] raritiesAmount, int stackVal)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("stackSize", stackSize);

		for (int i = 0; i < raritiesAmount.Length; i++)
		{
			newDevice1.Add(string.Format("r{0}Amount", i + 1), raritiesAmount[i]);
		}

		newDevice1.Add("stackVal", stackVal);

		this.RecordEvent("soloStackCreated", newDevice1);
	}

	public void RecordSoloSlamUsed(GameplayStats.FlipDetail flipData, string slamResult, int stackBeforeSlam)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);

		backend.GlobalData.Slammer usedSlammer = GlobalDataManager.Data.GetSlammerBySlammerID(int.Parse(flipData.SlammerUsed));
		newDevice1.Add("slammerID", usedSlammer.slammer_id);
		if (!string.IsNullOrEmpty(usedSlammer.texture)) newDevice1.Add("texture", usedSlammer.texture);
		if (!string.IsNullOrEmpty(usedSlammer.slammer_name)) newDevice1.Add("name", usedSlammer.slammer_name);
		if (!string.IsNullOrEmpty(usedSlammer.material)) newDevice1.Add("material", usedSlammer.material);

		newDevice1.Add("slammerAngle", flipData.SlamAngle);
		newDevice1.Add("coins", flipData.CoinsEarned);
		newDevice1.Add("xp", flipData.ExpEarned);
		newDevice1.Add("coupons", 0);
		newDevice1.Add("flippedCaps", flipData.PogsFlipped.Count);
		newDevice1.Add("isPreFlip", flipData.IsPreFlip);
		newDevice1.Add("slamResult", slamResult);
		newDevice1.Add("stackBeforeSlam", stackBeforeSlam);

		this.RecordEvent("soloSlamUsed", newDevice1);
	}

	public void RecordSoloStackCleared(int stackSize, int stackVal, int usedSlams,
		int missCount, int earnedCoins, int earnedXP, int earnedCoupons)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("coins", earnedCoins);
		newDevice1.Add("xp", earnedXP);
		newDevice1.Add("coupons", earnedCoupons);
		newDevice1.Add("stackSize", stackSize);
		newDevice1.Add("stackVal", stackVal);
		newDevice1.Add("usedSlams", usedSlams);
		newDevice1.Add("missCount", missCount);

		this.RecordEvent("soloStackCleared", newDevice1);
	}

	public void RecordSoloStackClearedReward(int capsFlippedCoinBonus, int skillRatingCoinBonus, int firstDailyStackCoupons)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("capsFlippedCoins", capsFlippedCoinBonus);
		newDevice1.Add("skillRatingCoins", skillRatingCoinBonus);
		newDevice1.Add("firstDailyStackCoupons", firstDailyStackCoupons);

		this.RecordEvent("soloStackClearedReward", newDevice1);
	}

	public void RecordSpaceChanged()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1.Add("prevSpace", this.GetPreviousSpaceId());

		this.RecordEvent("spaceChanged", newDevice1);
	}

	public void RecordStoreOpened(string storeName)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1.Add("name", storeName);

		this.RecordEvent("storeOpened", newDevice1);
	}

	public void RecordToggleSound(string name, string currentPopup = null)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddSoundStatus(newDevice1);
		newDevice1.Add("name", name);

		if (!string.IsNullOrEmpty(currentPopup))
		{
			newDevice1.Add("currentPopup", currentPopup);
		}

		this.RecordEvent("toggleSound", newDevice1);
	}

	public void RecordTutorialStart(string tutCode)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("tutCode", tutCode);

		this.RecordEvent("tutorialStart", newDevice1);
	}

	public void RecordTutorialStepStart(string tutCode, string tutStep)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("tutCode", tutCode);
		newDevice1.Add("tutStep", tutStep);

		this.RecordEvent("tutorialStepStart", newDevice1);
	}

	public void RecordTutorialStepComplete(string tutCode, string tutStep, long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("tutCode", tutCode);
		newDevice1.Add("tutStep", tutStep);
		newDevice1.Add("totalSec", totalSec);

		this.RecordEvent("tutorialStepComplete", newDevice1);
	}

	public void RecordTutorialStepLeave(string tutCode, string tutStep)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("tutCode", tutCode);

		if (!string.IsNullOrEmpty(tutStep))
		{
			newDevice1.Add("tutStep", tutStep);
		}

		this.RecordEvent("tutorialStepLeave", newDevice1);
	}

	public void RecordTutorialComplete(string tutCode)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("tutCode", tutCode);

		this.RecordEvent("tutorialComplete", newDevice1);
	}

	public void RecordUnlockTier()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddCollectionInfo(newDevice1);
		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("unlockTier", newDevice1);
	}

	public void RecordUnlockLevel()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1 = this.AddCollectionInfo(newDevice1);
		newDevice1 = this.AddUserCreatedTimestamp(newDevice1);

		this.RecordEvent("unlockLevel", newDevice1);
	}

	public void RecordChallengeTauntEmoticonReceive(string matchId, string emoticonName)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", emoticonName);
		newDevice1.Add("matchID", matchId);

		this.RecordEvent("challengeTauntEmoticonReceive", newDevice1);
	}

	public void RecordChallengeTauntEmoticonSubmit(string matchId, string emoticonName, int attemptTapChat)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("name", emoticonName);
		newDevice1.Add("matchID", matchId);
		newDevice1.Add("attempts", attemptTapChat);

		this.RecordEvent("challengeTauntEmoticonSubmit", newDevice1);
	}

	public void RecordChallengeTapBattleNowButton(int[] currentRarities, string streetId, int availableStreetCount)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			newDevice1.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		newDevice1.Add("streetID", streetId);
		newDevice1.Add("availableStreetCount", availableStreetCount);

		this.RecordEvent("challengeTapBattleNowButton", newDevice1);
	}

	public void RecordChallengeCancelSentInvitation(int[] currentRarities, string streetId, int availableStreetCount)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			newDevice1.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		newDevice1.Add("streetID", streetId);
		newDevice1.Add("availableStreetCount", availableStreetCount);

		this.RecordEvent("challengeCancelSentInvitation", newDevice1);
	}

	public void RecordChallengeReceiveInvitation(int[] currentRarities, string streetId, string inviterId)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			newDevice1.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		newDevice1.Add("streetID", streetId);
		newDevice1.Add("inviterID", inviterId);

		this.RecordEvent("challengeReceiveInvitation", newDevice1);
	}

	public void RecordChallengeAcceptInvitation(int[] currentRarities, string streetId, string inviterId)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			newDevice1.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		newDevice1.Add("streetID", streetId);
		newDevice1.Add("inviterID", inviterId);

		this.RecordEvent("challengeAcceptInvitation", newDevice1);
	}

	public void RecordChallengeDeclineInvitation(int[] currentRarities, string streetId, string inviterId, string reason)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		for (int i = 0; i < currentRarities.Length; i++)
		{
			newDevice1.Add(string.Format("r{0}Amount", i + 1), currentRarities[i]);
		}
		newDevice1.Add("streetID", streetId);
		newDevice1.Add("inviterID", inviterId);
		newDevice1.Add("reason", reason);

		this.RecordEvent("challengeDeclineInvitation", newDevice1);
	}

	public void RecordChallengeCapsShuffled(int priceCoin)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("priceCoin", priceCoin);

		this.RecordEvent("challengeCapsShuffled", newDevice1);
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
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("isHost", match.hostUserId == UserManager.Instance.User.PlayerID);
		newDevice1.Add("matchID", match.matchId);
		newDevice1.Add("streetID", match.streetId);
		newDevice1.Add("hostUserID", match.hostUserId);
		newDevice1.Add("hostLevel", match.hostLevel);
		newDevice1.Add("hostTier", match.hostTier);
		newDevice1.Add("clientUserID", match.clientUserId);
		newDevice1.Add("clientLevel", match.clientLevel);
		newDevice1.Add("clientTier", match.clientTier);
		newDevice1 = this.AddChallengeSlammerDetail(int.Parse(match.hostSlammer), int.Parse(match.clientSlammer), newDevice1);

		this.RecordEvent("challengeMatchStart", newDevice1);
	}

	public void RecordChallengeMatchComplete(ATMatchEnd match, string hostResult, string clientResult, long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("isHost", match.hostUserId == UserManager.Instance.User.PlayerID);
		newDevice1.Add("matchID", match.matchId);
		newDevice1.Add("streetID", match.streetId);
		newDevice1.Add("hostUserID", match.hostUserId);
		newDevice1.Add("hostLevel", match.hostLevel);
		newDevice1.Add("clientUserID", match.clientUserId);
		newDevice1.Add("clientLevel", match.clientLevel);
		newDevice1.Add("turns", match.turns);
		newDevice1.Add("hostGainedXP", match.hostGainedXP);
		newDevice1.Add("hostGotCaps", match.hostGotCaps);
		newDevice1.Add("hostLostCaps", match.hostLostCaps);
		newDevice1.Add("hostGotCapsVal", match.hostGotCapsVal);
		newDevice1.Add("hostLostCapsVal", match.hostLostCapsVal);
		newDevice1.Add("clientGainedXP", match.clientGainedXP);
		newDevice1.Add("clientGotCaps", match.clientGotCaps);
		newDevice1.Add("clientLostCaps", match.clientLostCaps);
		newDevice1.Add("clientGotCapsVal", match.clientGotCapsVal);
		newDevice1.Add("clientLostCapsVal", match.clientLostCapsVal);
		newDevice1.Add("hostResult", hostResult);
		newDevice1.Add("clientResult", clientResult);
		newDevice1.Add("totalSec", totalSec);
		newDevice1.Add("hostTier", match.hostTier);
		newDevice1.Add("clientTier", match.clientTier);
		newDevice1 = this.AddChallengeSlammerDetail(int.Parse(match.hostSlammer), int.Parse(match.clientSlammer), newDevice1);

		this.RecordEvent("challengeMatchComplete", newDevice1);
	}

	public void RecordChallengeSlamUsed(string matchId, GameplayStats.FlipDetail flipData, string slamResult, int stackBeforeSlam)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("matchID", matchId);

		backend.GlobalData.Slammer usedSlammer = GlobalDataManager.Data.GetSlammerBySlammerID(int.Parse(flipData.SlammerUsed));
		newDevice1.Add("slammerID", usedSlammer.slammer_id);
		if (!string.IsNullOrEmpty(usedSlammer.texture)) newDevice1.Add("texture", usedSlammer.texture);
		if (!string.IsNullOrEmpty(usedSlammer.slammer_name)) newDevice1.Add("name", usedSlammer.slammer_name);
		if (!string.IsNullOrEmpty(usedSlammer.material)) newDevice1.Add("material", usedSlammer.material);

		newDevice1.Add("slammerAngle", flipData.SlamAngle);
		newDevice1.Add("userScore", flipData.TotalScore);
		newDevice1.Add("flippedCaps", flipData.PogsFlipped.Count);
		newDevice1.Add("isPreFlip", flipData.IsPreFlip);
		newDevice1.Add("slamResult", slamResult);
		newDevice1.Add("stackBeforeSlam", stackBeforeSlam);

		this.RecordEvent("challengeSlamUsed", newDevice1);
	}

	public void RecordChallengeOpponentLeaveMatch(ATMatchLeave match, string reason, long totalSec)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("isHost", match.isHost);
		newDevice1.Add("matchID", match.matchId);
		newDevice1.Add("streetID", match.streetId);
		newDevice1.Add("turns", match.turns);
		newDevice1.Add("opponentID", match.opponentUserId);
		newDevice1.Add("opponentLevel", match.opponentLevel);
		newDevice1.Add("opponentTier", match.opponentTier);
		newDevice1.Add("reason", reason);
		newDevice1.Add("totalSec", totalSec);

		this.RecordEvent("challengeOpponentLeaveMatch", newDevice1);
	}

	public void RecordChallengeMatchReconnected(ATMatchStart match)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1.Add("isHost", match.hostUserId == UserManager.Instance.User.PlayerID);
		newDevice1.Add("matchID", match.matchId);
		newDevice1.Add("streetID", match.streetId);
		newDevice1.Add("hostUserID", match.hostUserId);
		newDevice1.Add("hostLevel", match.hostLevel);
		newDevice1.Add("hostTier", match.hostTier);
		newDevice1.Add("clientUserID", match.clientUserId);
		newDevice1.Add("clientLevel", match.clientLevel);
		newDevice1.Add("clientTier", match.clientTier);
		newDevice1 = this.AddChallengeSlammerDetail(int.Parse(match.hostSlammer), int.Parse(match.clientSlammer), newDevice1);

		this.RecordEvent("challengeMatchReconnected", newDevice1);
	}

	public void RecordKioskOpened(string reason)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1.Add("reason", reason);

		this.RecordEvent("kioskOpened", newDevice1);
	}

	public void RecordVerCheckNeedUpdateAlert()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);

		this.RecordEvent("verCheckNeedUpdateAlert", newDevice1);
	}

	public void RecordVerCheckMaintenanceBreakAlert()
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);

		this.RecordEvent("verCheckMaintenanceBreakAlert", newDevice1);
	}

	public void RecordVirtualCurrenciesEarned(int earnedCoins, int earnedSlams, int earnedCoupons, string reason)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1.Add("coins", earnedCoins);
		newDevice1.Add("coupons", earnedCoupons);
		newDevice1.Add("slams", earnedSlams);
		newDevice1.Add("reason", reason);

		this.RecordEvent("virtualCurrenciesEarned", newDevice1);
	}

	public void RecordVirtualCurrenciesUsed(int usedCoins, int usedSlams, int usedCoupons, string reason)
	{
		Dictionary<string, object> newDevice1 = this.NewDeviceBasic();
		newDevice1 = this.AddAFAttribution(newDevice1, false);
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddUserGameStats(newDevice1);
		newDevice1 = this.AddLocation(newDevice1);
		newDevice1 = this.AddUILocation(newDevice1);
		newDevice1.Add("coins", usedCoins);
		newDevice1.Add("coupons", usedCoupons);
		newDevice1.Add("slams", usedSlams);
		newDevice1.Add("reason", reason);
		
		this.RecordEvent("virtualCurrenciesUsed", newDevice1);
	}

	public void RecordLeaderboardViewed(long totalTimeSpentInSecond)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("totalSec", totalTimeSpentInSecond);

		this.RecordEvent("leaderboardViewed", newDevice1);
	}

	public void RecordFreePackOpened()
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("name", "FreePackOpened");

		this.RecordEvent("popupOpened", newDevice1);
	}

	public void RecordPrizePackOpened()
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("name", "PrizePackOpened");

		this.RecordEvent("popupOpened", newDevice1);
	}

	public void RecordMissionGotNew(int missionId, int missionSlot, string reason)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("missionID", missionId.ToString());
		newDevice1.Add("missionSlot", missionSlot);
		newDevice1.Add("reason", reason);

		this.RecordEvent("missionGotNew", newDevice1);
	}

	public void RecordMissionClaimed(int missionId, int missionSlot, int coins, int coupons, int slams)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("missionID", missionId.ToString());
		newDevice1.Add("missionSlot", missionSlot);

		if (coins > 0) newDevice1.Add("coins", coins);
		if (coupons > 0) newDevice1.Add("coupons", coupons);
		if (slams > 0) newDevice1.Add("slams", slams);

		this.RecordEvent("missionClaimed", newDevice1);
	}

	public void RecordMissionChanged(int missionId, int missionSlot, int coins, int coupons, int slams, float progress)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("missionID", missionId.ToString());
		newDevice1.Add("missionSlot", missionSlot);

		if (coins > 0) newDevice1.Add("coins", coins);
		if (coupons > 0) newDevice1.Add("coupons", coupons);
		if (slams > 0) newDevice1.Add("slams", slams);

		newDevice1.Add("percentProgress", progress * 100f);

		this.RecordEvent("missionChanged", newDevice1);
	}

	public void RecordMissionSlotUnlocked(int missionSlot)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("missionSlot", missionSlot);

		this.RecordEvent("missionSlotUnlocked", newDevice1);
	}

	public void RecordTrophyButtonTapped(bool hasNotification)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("hasNotification", hasNotification);
		newDevice1.Add("name", "Trophy");

		this.RecordEvent("buttonTapped", newDevice1);
	}

	public void RecordLeaderboardButtonTapped()
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("name", "Leaderboard");

		this.RecordEvent("buttonTapped", newDevice1);
	}

	public void RecordFBInviteFriends(int totalFriends, int slamReward)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("totalFriends", totalFriends);
		newDevice1.Add("slams", slamReward);
		
		this.RecordEvent("fbInviteFriends", newDevice1);
	}

	public void RecordReferralInstall(int coinsReward, string inviters)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("coins", coinsReward);
		newDevice1.Add("note", inviters);

		this.RecordEvent("fbReferralInstall", newDevice1);
	}

	public void RecordReferrerReward(int coinsReward)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("coins", coinsReward);

		this.RecordEvent("fbReferrerReward", newDevice1);
	}

	public void RecordChangeLanguage(string newLanguage)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1.Add("userLanguage", this.GetStringValue(ClientInfo.LanguageCode));
		newDevice1.Add("userLocale", this.GetStringValue(ClientInfo.Locale));

		ATMLocation data = ATManager.Instance.locationData;
		newDevice1.Add("userCountryName", this.GetStringValue(data.CountryName));

		newDevice1.Add("gameLanguage", newLanguage);

		this.RecordEvent("changeLanguage", newDevice1);
	}

	public void RecordRematchRespond(string streetId, string matchId, string reason, string note, int priceCoupon)
	{
		Dictionary<string, object> newDevice1 = this.CreateGenericParams();
		newDevice1 = this.AddUserProgress(newDevice1);
		newDevice1 = this.AddCollectionInfo(newDevice1);
		newDevice1.Add("streetID", streetId);
		newDevice1.Add("matchID", matchId);
		newDevice1.Add("reason", reason);
		newDevice1.Add("note", note);
		if (reason == "BuyCaps")
		{
			newDevice1.Add("priceCoupon", priceCoupon);
		}

		this.RecordEvent("rematchRespond", newDevice1);
	}
}
