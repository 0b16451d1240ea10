using System.Collections.Generic;
using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// Coins waiting for the player from Facebook invites, and who invited the player.
    /// </summary>
    public class InviteRewards
    {
        [JsonProperty("install_reward")]
        public int InstallReward;

        [JsonProperty("referral_reward")]
        public int ReferralReward;

        [JsonProperty("inviters")]
        public List<string> Inviters = new List<string>();
    }
}
