/*
 * Carries end-of-match analytics for both host and client: user ids, levels, tiers, slammers, turn
 * count, XP gained and caps won or lost.
 */
namespace Analytics
{
	public struct ATMatchEnd
	{
		public string matchId;
		public string streetId;
		public string hostUserId;
		public int hostLevel;
		public string clientUserId;
		public int clientLevel;
		public int turns;
		public int hostGainedXP;
		public int hostGotCaps;
		/// <summary>
		/// Caps won and lost are each kept twice, as a count and as a separate Val field, for host
		/// and client alike.
		/// </summary>
		public int hostLostCaps;
		public int hostGotCapsVal;
		public int hostLostCapsVal;
		public int clientGainedXP;
		public int clientGotCaps;
		public int clientLostCaps;
		public int clientGotCapsVal;
		public int clientLostCapsVal;
		public string hostSlammer;
		public string clientSlammer;
		public int hostTier;
		public int clientTier;
	}
}
