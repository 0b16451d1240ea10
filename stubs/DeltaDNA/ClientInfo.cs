// Stand-in for the deltaDNA analytics SDK (DeltaDNA): plain device facts of an Android phone; the time zone is the machine's.
using System;

namespace DeltaDNA
{
    public static class ClientInfo
    {
        public static string DeviceName { get { return "Stand-in Phone"; } }

        public static string DeviceModel { get { return "Stand-in Phone"; } }

        public static string DeviceType { get { return "MOBILE_PHONE"; } }

        public static string OperatingSystem { get { return "ANDROID"; } }

        public static string OperatingSystemVersion { get { return "7.0"; } }

        public static string LanguageCode { get { return "en"; } }

        public static string Locale { get { return "en_US"; } }

        // The SDK's form: sign and whole hours, e.g. "+01", "-05".
        public static string TimezoneOffset
        {
            get
            {
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                return (offset < TimeSpan.Zero ? "-" : "+") + Math.Abs(offset.Hours).ToString("00");
            }
        }
    }
}
