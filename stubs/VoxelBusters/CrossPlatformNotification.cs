// Stand-in for VoxelBusters Cross Platform Native Plugins (VoxelBusters.NativePlugins): a plain notification record.
using System;
using System.Collections;

namespace VoxelBusters.NativePlugins
{
    public class CrossPlatformNotification
    {
        public string AlertBody { get; set; }

        public DateTime FireDate { get; set; }

        public IDictionary UserInfo { get; set; }

        public AndroidSpecificProperties AndroidProperties { get; set; }

        public iOSSpecificProperties iOSProperties { get; set; }

        internal string NotificationID { get; set; }

        public string GetNotificationID()
        {
            return NotificationID;
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }

            public string TickerText { get; set; }

            public string Tag { get; set; }

            public string LargeIcon { get; set; }
        }

        public class iOSSpecificProperties
        {
            public string AlertAction { get; set; }
        }
    }
}
