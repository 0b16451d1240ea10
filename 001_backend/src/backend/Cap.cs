using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// A cap the player owns, as the server sends it in the user block and in packs.
    /// </summary>
    public class Cap
    {
        [JsonProperty("cap_id")]
        public int CapID;

        [JsonProperty("set_id")]
        public int SetID;

        [JsonProperty("amount")]
        public int Amount;

        [JsonProperty("locked")]
        public int Locked;

        [JsonProperty("new_unlocked")]
        public int NewUnlocked;
    }
}
