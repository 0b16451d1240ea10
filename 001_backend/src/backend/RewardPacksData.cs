using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// The free and loot packs waiting for the player. ServerTimeMS and LocalTime are stamped by
    /// the client when the data arrives.
    /// </summary>
    public class RewardPacksData
    {
        [JsonProperty("free_pack_amount")]
        public int FreePackAmount;

        [JsonProperty("loot_pack_amount")]
        public int LootPackAmount;

        [JsonProperty("loot_pack_pvp_wins")]
        public int LootPackPVPWins;

        [JsonProperty("last_free_pack_claim_time")]
        public long LastFreePackClaimTimeMS;

        [JsonProperty("last_loot_pack_claim_time")]
        public long LastLootPackClaimTimeMS;

        [JsonIgnore]
        public long ServerTimeMS;

        [JsonIgnore]
        public float LocalTime;
    }
}
