/*
 * Maps one achievement record from the server's JSON, whose snake_case keys Newtonsoft.Json binds
 * to these fields through the JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// The player's progress on one achievement.
    /// </summary>
    public class Achievement
    {
        [JsonProperty("achievement_id")]
        public string AchievementID;

        [JsonProperty("goal_point")]
        public int GoalPoint;

        [JsonProperty("current_point")]
        public int CurrentPoint;

        [JsonProperty("finish_update")]
        public int FinishUpdate;
    }
}
