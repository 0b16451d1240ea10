// Stand-in for VoxelBusters Cross Platform Native Plugins (VoxelBusters.NativePlugins): plain local notifications kept in a list; registration does nothing, no launch or remote notification.
using System;
using System.Collections.Generic;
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

        // The scheduled local notifications, kept for the whole run as the device would keep them.
        private static readonly List<CrossPlatformNotification> scheduled = new List<CrossPlatformNotification>();

        public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent
        {
            add { }
            remove { }
        }

        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent
        {
            add { }
            remove { }
        }

        public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent
        {
            add { }
            remove { }
        }

        public void RegisterNotificationTypes(NotificationType _notificationTypes)
        {
        }

        public void RegisterForRemoteNotifications()
        {
        }

        public string ScheduleLocalNotification(CrossPlatformNotification _notification)
        {
            _notification.NotificationID = Guid.NewGuid().ToString("N");
            scheduled.Add(_notification);
            return _notification.NotificationID;
        }

        public void CancelLocalNotification(string _notificationID)
        {
            scheduled.RemoveAll(n => n.NotificationID == _notificationID);
        }

        public void CancelAllLocalNotification()
        {
            scheduled.Clear();
        }

        public void ClearNotifications()
        {
        }

        public CrossPlatformNotification[] GetScheduledLocalNotifications()
        {
            return scheduled.ToArray();
        }
    }
}
