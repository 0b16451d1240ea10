using Newtonsoft.Json;

namespace backend
{
	public class PVPInvitation
	{
		public enum State
		{
			Awaiting,
			Accepted,
			Cancelled
		}

		[JsonProperty("invitor")]
		public string PlayerID;

		[JsonProperty("facebook_id_invitor")]
		public string FacebookID;

		[JsonConverter(typeof(NameConverter))]
		[JsonProperty("name")]
		public string Name;

		[JsonProperty("level")]
		public int Level;

		[JsonProperty("street_id")]
		public string StreetID;

		[JsonProperty("region")]
		public string Region;

		/// <summary>
		/// Status and reason have no JsonProperty name; the controller sets them after
		/// deserializing.
		/// </summary>
		public State Status;
		public PVPDeclineReason reason;
	}
}
