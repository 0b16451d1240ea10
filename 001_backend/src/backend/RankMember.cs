/*
 * Leaderboard payload: a list of leaders and a player list, both of PlayerRank.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace backend
{
	public struct RankMember
	{
		[JsonProperty("leaders")]
		public List<PlayerRank> Leaders;

		[JsonProperty("player")]
		public List<PlayerRank> Player;
	}
}
