/*
 * Value type grouping attribution fields, nearly all held as strings, with a loading status so
 * callers can tell whether the fields have been filled.
 */
namespace Analytics 
{
    public struct ATMAppsFlyer
    {
        /// <summary>
        /// A default-constructed struct starts at INITIAL, the zero member, with every string field
        /// null.
        /// </summary>
        public ATMDataLoadingStatus Status;

        public string AdID;
        public string Adgroup;
        public string Adset;
        public string AdsetID;
        public string AfClickLookback;
        public string AfCpi;
        public string AfMessage;
        public string AfSiteID;
        public string AfStatus;
        public string AfSub1;
        public string AfSub2;
        public string AfSub3;
        public string AfSub4;
        public string AfSub5;
        public string Agency;
        public string Campaign;
        public string CampaignID;
        public string ClickID;
        public string ClickTime;
        public string InstallTime;
        public string MediaSource;
        public string AppsFlyerID;
        public string DeviceTimestamp;
    }
}
