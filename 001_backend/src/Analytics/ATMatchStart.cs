/*
 * Captures match-start analytics for host and client: user ids, levels, tiers, slammers and each
 * side's total cap value.
 */
namespace Analytics
{
	public struct ATMatchStart
	{
		public string matchId;
		public string streetId;
		public string clientUserId;
		public int clientLevel;
		public string hostUserId;
		public int hostLevel;
		public int clientTotalCapsVal;
		public int hostTotalCapsVal;
		public string hostSlammer;
		public string clientSlammer;
		public int hostTier;
		public int clientTier;
	}
}
