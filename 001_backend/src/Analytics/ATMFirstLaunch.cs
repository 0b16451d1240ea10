/*
 * Value type recording first-launch store and device details with a loading status; timestamps are
 * kept as strings.
 */
namespace Analytics
{
    public struct ATMFirstLaunch
    {
        public ATMDataLoadingStatus Status;

        public string AppStore;
        public string DeviceID;
        public string DeviceTimestamp;
        public string ServerTimestamp;
        public string UnityDeviceID;
    }
}
