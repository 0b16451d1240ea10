/*
 * Street member record read from JSON: Facebook and player ids, level, and a display name run
 * through NameConverter.
 */
using Newtonsoft.Json;

namespace backend
{
	public struct StreetMember
	{
		[JsonProperty("fb_id")]
		public string FacebookID;

		[JsonProperty("player_id")]
		public string PlayerID;

		[JsonProperty("display_name")]
		[JsonConverter(typeof(NameConverter))]
		public string Name;

		[JsonProperty("level")]
		public int Level;
	}
}
