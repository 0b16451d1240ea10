/*
 * Resolves a persistent device ID from local storage and Unity's device identifier, and keeps
 * other identifiers seen with the same storage as aliases. The constructor loads DeviceIDData and
 * calls GetDeviceId. Only when that ID is valid does it record the ID, adopt the first ID ever
 * stored as DeviceId, and save the data back. Alias is the comma-joined alias list in either case.
 */
using Core.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace NorneRel.Account
{
    public class DeviceIDAlias
    {
        #region Mutators
        public string DeviceId { get; private set; }
        public string Alias { get; private set; }
        public bool IsValidDeviceId { get; private set; }
        private static string INVALID_DEVICE_ID = "cd9e459ea708a948d5c2f5a6ca8838cf";
        #endregion

        #region Constructors
        public DeviceIDAlias(ILocalStorage localStorage)
        {
            deviceIdData = localStorage.LoadUserData<DeviceIDData>(string.Empty, true, string.Empty);

            DeviceId = GetDeviceId();
            // IsValidDeviceId is set inside GetDeviceId, so that call must come first. Example:
            // stored deviceId A and current identifier B give DeviceId A and Alias B.
            if(IsValidDeviceId)
            {
                deviceIdData.AddDeviceId(DeviceId);
                DeviceId = deviceIdData.deviceId;
                localStorage.SaveUserData(deviceIdData, string.Empty);
            }
            Alias = string.Join(",", deviceIdData.deviceIdAlias.ToArray());
        }

        private string GetDeviceId()
        {
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            IsValidDeviceId = deviceId != INVALID_DEVICE_ID;
            if (!IsValidDeviceId)
            {
                // With an invalid identifier, the ID saved earlier under UniqueDeviceId is used,
                // or the raw value if none exists. The key is written only once, and only from a
                // valid ID.
                deviceId = PlayerPrefs.GetString("UniqueDeviceId", deviceId);
            }
            else
            {
                if (!PlayerPrefs.HasKey("UniqueDeviceId"))
                {
                    PlayerPrefs.SetString("UniqueDeviceId", deviceId);
                    PlayerPrefs.Save();
                }
            }
            return deviceId;
        }
        #endregion

        #region Data
        public class DeviceIDData
        {
            public string deviceId = string.Empty;
            [XmlArray("AliasList"), XmlArrayItem("Alias")]
            public List<string> deviceIdAlias = new List<string>();

            public DeviceIDData() { }
            public void AddDeviceId(string deviceId)
            {
                if(string.IsNullOrEmpty(this.deviceId))
                {
                    this.deviceId = deviceId;
                }
                else if(!this.deviceIdAlias.Contains(deviceId))
                {
                    this.deviceIdAlias.Add(deviceId);
                }
            }
        }
        DeviceIDData deviceIdData;
        #endregion
    }
}
