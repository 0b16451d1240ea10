/*
 * Plain record for a player's mission slot deserialized from JSON, with mission_type read through
 * an enum converter.
 */
using backend;
using Newtonsoft.Json;
using System;

namespace backend
{
    public class MissionData
    {
        public int mission_id;
        public bool locked;
        public int condition_value;
        public DateTime renew_timestamp;
        public int slot;

        [JsonConverter(typeof(EnumConverter<MissionType>))]
        public MissionType mission_type;
    }
}
