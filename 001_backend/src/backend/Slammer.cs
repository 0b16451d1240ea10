using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// A slammer the player has, with its state.
    /// </summary>
    public class Slammer
    {
        [JsonProperty("slammer_id")]
        public int SlammerID;

        [JsonProperty("status")]
        [JsonConverter(typeof(EnumConverter<SlammerStatus>))]
        public SlammerStatus Status;
    }
}
