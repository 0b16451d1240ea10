// Stand-in for VoxelBusters Cross Platform Native Plugins (VoxelBusters.NativePlugins): plain local notifications,
// kept as the device keeps them, in device-notifications.json under Application.persistentDataPath (numbered from 1).
// A start from one of them: the environment variable NP_LAUNCH_NOTIFICATION names its number, and the service
// raises DidLaunchWithLocalNotificationEvent with it when it starts. Registration does nothing; no remote notification.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    [Flags]
    public enum NotificationType
    {
        Badge = 1,
        Alert = 4
    }

    public class NotificationService : MonoBehaviour
    {
        public delegate void RegisterForRemoteNotificationCompletion(string _deviceToken, string _error);

        public delegate void ReceivedNotificationResponse(CrossPlatformNotification _notification);

        // The notification the app was started from; a test sets it as the environment variable would.
        internal static string LaunchNotificationID = Environment.GetEnvironmentVariable("NP_LAUNCH_NOTIFICATION");

        private static readonly List<ReceivedNotificationResponse> launchHandlers = new List<ReceivedNotificationResponse>();

        private class Saved
        {
            public string ID;
            public string AlertBody;
            public DateTime FireDate;
            public Dictionary<string, string> UserInfo;
        }

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "device-notifications.json"); } }

        public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent
        {
            add { }
            remove { }
        }

        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent
        {
            add { launchHandlers.Add(value); }
            remove { launchHandlers.Remove(value); }
        }

        public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent
        {
            add { }
            remove { }
        }

        private Saved launch;

        // Read as the plugin is made, at the app's start: the game's start cancels the scheduled ones.
        private void Awake()
        {
            launch = Load().FirstOrDefault(n => n.ID == LaunchNotificationID);
        }

        // Raised once the plugin has started, to the handlers of objects still alive (a finished start's are gone).
        private void Start()
        {
            if (launch == null)
            {
                return;
            }
            Debug.Log("NotificationService: started from notification " + launch.ID + ": " + launch.AlertBody);
            foreach (ReceivedNotificationResponse handler in launchHandlers.ToArray())
            {
                if (!(handler.Target is UnityEngine.Object) || (UnityEngine.Object)handler.Target != null)
                {
                    handler(ToNotification(launch));
                }
            }
        }

        public void RegisterNotificationTypes(NotificationType _notificationTypes)
        {
        }

        public void RegisterForRemoteNotifications()
        {
        }

        public string ScheduleLocalNotification(CrossPlatformNotification _notification)
        {
            List<Saved> saved = Load();
            _notification.NotificationID = (saved.Select(n => int.Parse(n.ID)).DefaultIfEmpty(0).Max() + 1).ToString();
            saved.Add(new Saved
            {
                ID = _notification.NotificationID,
                AlertBody = _notification.AlertBody,
                FireDate = _notification.FireDate,
                UserInfo = _notification.UserInfo == null ? null
                    : _notification.UserInfo.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => _notification.UserInfo[k] == null ? null : _notification.UserInfo[k].ToString())
            });
            Save(saved);
            Debug.Log("NotificationService: notification " + _notification.NotificationID + " at " + _notification.FireDate.ToString("yyyy-MM-dd HH:mm") + ": " + _notification.AlertBody);
            return _notification.NotificationID;
        }

        public void CancelLocalNotification(string _notificationID)
        {
            Save(Load().Where(n => n.ID != _notificationID).ToList());
        }

        public void CancelAllLocalNotification()
        {
            Save(new List<Saved>());
        }

        public void ClearNotifications()
        {
        }

        public CrossPlatformNotification[] GetScheduledLocalNotifications()
        {
            return Load().Select(ToNotification).ToArray();
        }

        private static CrossPlatformNotification ToNotification(Saved n)
        {
            return new CrossPlatformNotification { NotificationID = n.ID, AlertBody = n.AlertBody, FireDate = n.FireDate, UserInfo = n.UserInfo };
        }

        private static List<Saved> Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Saved>>(File.ReadAllText(FilePath)) : new List<Saved>();
        }

        private static void Save(List<Saved> saved)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(saved, Formatting.Indented));
        }
    }
}
