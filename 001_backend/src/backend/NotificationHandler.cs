namespace backend
{
	using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Analytics;
    using VoxelBusters.NativePlugins;

    public class NotificationHandler : MonoBehaviour
    {
        private const int REFIL_SLAMTIME_INMINUTE = 100;
        [SerializeField]
        string[] madeUpFriendNames = new string[]{"Tom", "Josh", "Jack", "Anne", "Matt", "Tony", "Max", "Laurie", "Nat", "Mary", "Larry", "Jane", "Sarah", "Samantha", "Sam", "Samuel", "Paul", "Mike", "Dan", "Victor", "Nate", "John", "Robert", "Rick", "Frank", "Jeff", "Ray", "Jake", "Tim", "Bob"};

        public static NotificationHandler Instance { get; private set; }
        private static string LocalNotificationPath;

        public string DeepLinkTargetSpace { get; private set; }
        public string DeepLinkTargetPopup { get; private set; }

        private void Awake()
        {
            Instance = this;
            LocalNotificationPath = Application.persistentDataPath + "/localNotifications.json";

            VoxelBusters.NativePlugins.NotificationService.DidLaunchWithLocalNotificationEvent += OnReceivedLocalNotification;

            // The specific kind of notifications we wish to receive
            NPBinding.NotificationService.RegisterNotificationTypes( NotificationType.Alert );
        }

        public IEnumerator CancelLocalNotifications()
        {
            // 데이터 송신 전에 로컬에 남은 로컬 노티 데이터를 보고한다.
            List<ATMLocalPush> push_data = new List<ATMLocalPush>();
            if(System.IO.File.Exists(LocalNotificationPath))
            {
                JObject root = Utils.ReadJSONFile<JObject>(LocalNotificationPath, Config.LocalDataEncryptionPasswd);
                if(root["pushed"] is JObject)
                {
                    JObject pushed = root["pushed"] as JObject;
                    foreach (KeyValuePair<string, JToken> x in pushed )
                    {
                        ATMLocalPush pushData = JsonConvert.DeserializeObject<ATMLocalPush>(x.Value.ToString());

                        System.DateTime dt;
                        if(!System.DateTime.TryParseExact(pushData.pushTriggerAt, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt)
                            && !System.DateTime.TryParseExact(pushData.pushTriggerAt, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt))
                            continue;
                        if(dt > System.DateTime.Now)
                            push_data.Add(pushData);
                    }
                    root["pushed"] = null;
                    Utils.WriteJSONFile<JObject>(LocalNotificationPath, root, Config.LocalDataEncryptionPasswd);
                }
            }
            NPBinding.NotificationService.CancelAllLocalNotification();
            NPBinding.NotificationService.ClearNotifications();

            while(ATManager.Instance == null || !ATManager.Instance.HasSessionStarted)
                yield return null;

            foreach(var push in push_data)
            {
                ATManager.Instance.RecordLocalPushScheduleCancelled(push);
            }
        }

        public void ScheduleLocalNotification(string text, string action, DateTime whenToFire, Dictionary<string, string> userInfo)
        {
            // Check if there are errant whitespaces in the front and back of the strings
            // And remove them, because they break translations
            text = text.Trim();
            action = action.Trim();

            userInfo.Add("pushLanguage", "en");

            userInfo.Add("pushSetAt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            userInfo.Add("pushTriggerAt", whenToFire.ToString("yyyy-MM-dd HH:mm:ss"));
            userInfo.Add("pushTimeOffset", DeltaDNA.ClientInfo.TimezoneOffset);

            CrossPlatformNotification notification = new CrossPlatformNotification();
            notification.AlertBody = text;
            notification.FireDate = whenToFire;
            notification.UserInfo = userInfo;

            notification.AndroidProperties = new CrossPlatformNotification.AndroidSpecificProperties();
            notification.AndroidProperties.ContentTitle = "Super Slam";
            notification.AndroidProperties.Tag = "Super Slam";
            notification.AndroidProperties.TickerText = text;
            notification.AndroidProperties.LargeIcon = "Asset/RAW/SS_AppIcon/Andriod/SS_AD_192x192.png";

#if UNITY_IOS
            notification.iOSProperties = new CrossPlatformNotification.iOSSpecificProperties();
            notification.iOSProperties.AlertAction = action;
#endif

            NPBinding.NotificationService.ScheduleLocalNotification(notification);
            // 여기서는 스키마를 고정해서 Json으로 파싱한다. userInfo의 스키마는 고정되었다고 본다.
            ATMLocalPush push = JsonConvert.DeserializeObject<ATMLocalPush>(JsonConvert.SerializeObject(userInfo));

            JObject root = null;
            JObject pushed_root = null;
            if(Utils.ExistsFile(LocalNotificationPath))
            {
                root = Utils.ReadJSONFile<JObject>(LocalNotificationPath, Config.LocalDataEncryptionPasswd);
                if(root["pushed"] is JObject)
                {
                    pushed_root = root["pushed"] as JObject;
                }
                else if(root["pushed"] != null)
                {
                    pushed_root = new JObject();
                    root["pushed"] = pushed_root;
                }
                else
                {
                    root.Add("pushed", pushed_root = new JObject());
                }
            }
            else
            {
                root = new JObject();

                // 방금 스케쥴된 로컬 노티도 함께 넣어준다.
                root.Add("pushed", pushed_root = new JObject());
            }
            // 방금 넣는 것
            JObject jpush = JObject.Parse(JsonConvert.SerializeObject(userInfo));
            if(jpush == null)
            {
                pushed_root.Add(push.pushID, jpush);
            }
            else
            {
                pushed_root[push.pushID] = jpush;
            }
            Utils.WriteJSONFile<JObject>(LocalNotificationPath, root, Config.LocalDataEncryptionPasswd);

            // push 예약 성공을 보고한다. push 보고 데이터 스키마는 서버, 분석팀과 협의하여 결정한다.
            if(ATManager.Instance != null && ATManager.Instance.HasSessionStarted)
                ATManager.Instance.RecordLocalPushScheduled(push);
        }

        private Dictionary<string, string> CreateDeeplinkDict(string pushID, string pushTargetSpace, string pushTargetPopup)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>() {
                {"pushID", pushID},
            };

            if(!string.IsNullOrEmpty(pushTargetSpace))
                dict.Add("pushTargetSpace", pushTargetSpace);
            if(!string.IsNullOrEmpty(pushTargetPopup))
                dict.Add("pushTargetPopup", pushTargetPopup);

            return dict;
        }

        private void ScheduleLocalNotifications()
        {
            var date = System.DateTime.Now;
            DateTime oneday = new DateTime( date.Year, date.Month, date.Day, 21, 00, 00 );
            if (TutorialManager.Instance != null && TutorialManager.GetCheckPoint() != "OnboardingFinished" && UserManager.Instance != null)
            {
                ScheduleLocalNotification( "You should finish the tutorial, you will be surprised of what's to come!", "Open",
                                          DateTime.Now.AddHours(1), CreateDeeplinkDict("11.1", null, null) );
                return;
            }

            // Invite friends notification.
            TrySendFBInviteReminder();

            ScheduleLocalNotification( "There are so many caps to unlock and you're just getting started. Come back and get your Slam on!", "Open", oneday.AddDays(1), CreateDeeplinkDict("4.1", null, null));
            ScheduleLocalNotification( madeUpFriendNames[UnityEngine.Random.Range(0, madeUpFriendNames.Length)] + " and others have been slamming non stop, don't you want to win their caps?", "Open", oneday.AddDays(2), CreateDeeplinkDict("5.1", "Streets", null));
            ScheduleLocalNotification( "Streets feel empty without you. Come back and play!", "Open", oneday.AddDays(7), CreateDeeplinkDict("6.1", null, null));
            ScheduleLocalNotification( "Any time is the right time to SLAM. Come back now and find out what's next!", "Open", oneday.AddDays(30), CreateDeeplinkDict("8.1", null, null));
            ScheduleLocalNotification( "Don't stop now... Slam more & Collect more!", "Open", oneday.AddDays(60), CreateDeeplinkDict("9.1", null, null));
            ScheduleLocalNotification( "Don't stop now... Slam more & Collect more!", "Open", oneday.AddDays(90), CreateDeeplinkDict("10.1", null, null));

            // Full Slams.
            TrySendFullSlamNotification();

            // 친구 이름 슬램중.
            if (UserManager.Instance != null)
            {
                string[] list = null;
                if(FacebookManager.Instance != null && FacebookManager.Instance.IsLoggedIn
                    && FacebookManager.Instance.FacebookFriends != null && FacebookManager.Instance.FacebookFriends.Length > 0) {
                    list = FacebookManager.Instance.FacebookFriends;
                }
                else {
                    list = madeUpFriendNames;
                }
                ScheduleLocalNotification( list[UnityEngine.Random.Range(0, list.Length)] + " is conquering the streets of Super Slam, Play now and win respect!", "Open",
                                            oneday.AddDays(14), CreateDeeplinkDict("7.1", "Streets", null) );
            }
        }

        void OnApplicationPause(bool status)
        {
            if (status)
            {
                bool isShowingIapPopup = IAPManager.Instance == null || IAPManager.Instance.IsShowingPurchasePopup;
                if (!isShowingIapPopup)
                {
                    this.ScheduleLocalNotifications();
                }
            }
            else
            {
                StartCoroutine(this.CancelLocalNotifications());
            }
        }

        void OnApplicationQuit()
        {
            StartCoroutine(this.CancelLocalNotifications());
            this.ScheduleLocalNotifications();
        }

        void OnReceivedLocalNotification( CrossPlatformNotification notification )
		{
            // 로컬 노티를 통한 재실행이면 실행
            IDictionary pushJson = notification.UserInfo;

            ATMLocalPush push = default(ATMLocalPush);

            push.pushID = pushJson["pushID"].ToString();

            push.pushLanguage = pushJson["pushLanguage"].ToString();

            push.pushSetAt = pushJson["pushSetAt"].ToString();

            push.pushTargetPopup = !pushJson.Contains("pushTargetPopup") ? null : pushJson["pushTargetPopup"].ToString();

            push.pushTargetSpace = !pushJson.Contains("pushTargetSpace") ? null : pushJson["pushTargetSpace"].ToString();

            push.pushTimeOffset = pushJson["pushTimeOffset"].ToString();

            push.pushTriggerAt = pushJson["pushTriggerAt"].ToString();

            DeepLinkTargetPopup = push.pushTargetPopup;

            DeepLinkTargetSpace = push.pushTargetSpace;

            StartCoroutine(RecordLocalNotificationOpened(push));
		}

        IEnumerator RecordLocalNotificationOpened(ATMLocalPush push)
        {
            DateTime openedDateTime = DateTime.Now;

            while(ATManager.Instance == null || !ATManager.Instance.HasSessionStarted)
                yield return null;

            ATManager.Instance.RecordLocalPushOpened(push, openedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        // AlarmAt 0 full slam Notification
        bool TrySendFullSlamNotification()
        {
            if (UserManager.Instance.User != null && SlamUpdator.Instance != null)
            {
                double seconds = SlamUpdator.Instance.SecondsUntilFullSlam;
                if (seconds > 0f)
                {
                    var time = DateTime.Now.AddSeconds(seconds);
                    ScheduleLocalNotification("All these SLAMS means it's time for Super Slam!", "Open", time, CreateDeeplinkDict("2.1", null, null));
                    return true;
                }
            }
            return false;
        }

        bool TrySendFBInviteReminder()
        {
            if(InvitePopup.DidShow) return false; // 초대 처리가 이루어졌다면, 하지 않음
			if (InviteManager.Instance == null || !InviteManager.Instance.CanSendFBInvite) return false;
			if( UserManager.Instance == null ) return false;
			if( UserManager.Instance.User == null ) return false;
			if( UserManager.Instance.User.Slams > 0 ) return false;
			long time = (long)Math.Round(GetIntTimeStamp()); // 현재 초 단위 시간 정수형

            long lastInviteReminderTime = 0;
            if( PlayerPrefs.HasKey("LAST_INVITE_REMINDER_TIME") )
            {
                string last_Time = PlayerPrefs.GetString("LAST_INVITE_REMINDER_TIME");
                long.TryParse( last_Time, out lastInviteReminderTime );
            }

            // 48시간 내면 통과
            if(lastInviteReminderTime + 172800 > time)
                return false;

            ScheduleLocalNotification( "Out of SLAMS? Invite your Friends and receive FREE slams!", "Open",
                                         DateTime.Now.AddMinutes(5), CreateDeeplinkDict("1.1", null, null) );
            PlayerPrefs.SetString("LAST_INVITE_REMINDER_TIME", time.ToString());
            return true;
        }

        double GetIntTimeStamp()
        {
            return (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
