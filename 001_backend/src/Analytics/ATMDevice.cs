/*
 * Value type holding device and client details, with a loading status marking whether they are
 * filled; text fields stay null until set.
 */
using System;

namespace Analytics 
{
    public struct ATMDevice
    {
        public ATMDataLoadingStatus Status;

        public string AdvertisingID;
        public string ClientVersion;
        public string DDNAPlatform;
        public string DeviceName;
        public string DeviceType;
        public string HardwareVersion;
        public string OperatingSystem;
        public string OperatingSystemVersion;
        public string LanguageCode;
        public string Locale;
        /// <summary>
        /// Screen size is held as integers, so both default to zero before loading.
        /// </summary>
        public int ScreenWidth;
        public int ScreenHight;
        public string TimezoneOffset;
    }

}
