/*
 * Internal JSON model of a PVP match: street id, room id and password, and whether this player
 * hosts, each mapped to its JSON key by JsonProperty.
 */
using Newtonsoft.Json;

namespace backend
{
	internal struct PVPMatch
	{
		[JsonProperty("street_id")]
		public string StreetID;

		[JsonProperty("room_id")]
		public string RoomID;

		[JsonProperty("room_password")]
		public string RoomPassword;

		[JsonProperty("isHost")]
		public bool IsHost;
	}
}
