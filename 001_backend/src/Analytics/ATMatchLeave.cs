/*
 * Describes one side leaving a match: match and street ids, opponent id, level and tier, turns
 * played, and whether this side hosted.
 */
namespace Analytics
{
	public struct ATMatchLeave
	{
		public string matchId;
		public string streetId;
		public string opponentUserId;
		public int opponentLevel;
		public int opponentTier;
		public int turns;
		public bool isHost;
	}
}
