using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// The bonus for clearing a single player stack.
    /// </summary>
    public class ClearStackBonus
    {
        [JsonProperty("caps_flipped_coin_bonus")]
        public int CapsFlippedCoinBonus;

        [JsonProperty("skill_rating_coin_bonus")]
        public int SkillRatingCoinBonus;

        [JsonProperty("bill_first_daily_stack")]
        public int BillFirstDailyStack;
    }
}
