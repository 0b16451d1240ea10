/*
 * Value type holding location details with a loading status; coordinates are floats and the metro
 * code an int, so they default to zero, not null, before loading.
 */
using System;

namespace Analytics
{
    public struct ATMLocation
    {
        public ATMDataLoadingStatus Status;

        public string Ip;
        public string ConnectionType;
        public string City;
        public string CountryCode;
        public string CountryName;
        public string RegionCode;
        public string RegionName;
        public string TimeZone;
        public string ZipCode;
        public float Latitude;
        public float Longitude;
        public int MetroCode;
    }
}
