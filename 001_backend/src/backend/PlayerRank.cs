/*
 * Leaderboard entry read with Newtonsoft.Json; display_name passes through NameConverter, while
 * the ids, rank and score map directly by JsonProperty.
 */
using Newtonsoft.Json;

namespace backend
{
	public struct PlayerRank
	{
		[JsonProperty("fb_id")]
		public string FacebookID;

		[JsonProperty("player_id")]
		public string PlayerID;

		[JsonProperty("display_name")]
		[JsonConverter(typeof(NameConverter))]
		public string Name;

		[JsonProperty("rank")]
		public int RankNumber;

		[JsonProperty("score")]
		public int RankScore;
	}
}
