// Stand-in for the game's server: the invites between players, up to both having their private room.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// Invites between players. The table of players searching a street holds who sent
    /// send_pvp_invite for it and has not had a match or cancelled since. send_pvp_invite picks
    /// another connected player who has the caps the street needs (cap_r1..cap_r7 of each rarity),
    /// no invite waiting, sent or received, and no do-not-disturb: first one searching the same
    /// street, else any, and pushes MATCH_FOUND to that player. accept_pvp_invite gives both a
    /// room: the answer {street_id, room_id, room_password, isHost false} to the invited and
    /// ACCEPT_MATCH (isHost true) to the inviter, who hosts it. decline_pvp_invite and
    /// cancel_pvp_invite push DECLINED_MATCH to the inviter and CANCELLED_MATCH to the invited. A
    /// decline with do_not_disturb keeps the player from invites until subscribe_pvp_match.
    /// </summary>
    public partial class Server
    {
        /// <summary>The waiting invites: the invited player's id to the inviter's id and street.</summary>
        private readonly Dictionary<string, KeyValuePair<string, string>> invites = new Dictionary<string, KeyValuePair<string, string>>();
        /// <summary>The players searching: player id to street id.</summary>
        private readonly Dictionary<string, string> searching = new Dictionary<string, string>();
        private readonly HashSet<string> doNotDisturb = new HashSet<string>();

        private string PvpInvite(string action, JObject args, Player p)
        {
            string other;
            KeyValuePair<string, string> invite;
            switch (action)
            {
                case "subscribe_pvp_match":
                    doNotDisturb.Remove(p.PlayerId);
                    return Result(action, new JObject());

                case "send_pvp_invite":
                    string streetId = Param(args, "street_id");
                    JToken street = data.Find("streets", "street_id", streetId);
                    if (street == null)
                    {
                        return Error(action, BadRequest, "unknown street_id");
                    }
                    searching[p.PlayerId] = streetId;
                    HashSet<string> online = Online();
                    Player invited = players.Values
                        .Where(q => q != p && online.Contains(q.PlayerId) && !invites.ContainsKey(q.PlayerId) && !invites.Values.Any(i => i.Key == q.PlayerId)
                            && !doNotDisturb.Contains(q.PlayerId) && HasStreetCaps(q, street))
                        .OrderBy(q => searching.TryGetValue(q.PlayerId, out other) && other == streetId ? 0 : 1)
                        .FirstOrDefault();
                    if (invited == null)
                    {
                        return Result(action, new JObject { ["invited"] = false, ["player_id_invited"] = "" });
                    }
                    invites[invited.PlayerId] = new KeyValuePair<string, string>(p.PlayerId, streetId);
                    events.Add(new KeyValuePair<string, string>(invited.PlayerId, Ascii(new JObject
                    {
                        ["action"] = "MATCH_FOUND",
                        ["invitor"] = p.PlayerId,
                        ["facebook_id_invitor"] = p.FbId,
                        ["name"] = p.DisplayName,
                        ["level"] = p.Level,
                        ["street_id"] = streetId,
                        ["region"] = p.Region
                    })));
                    return Result(action, new JObject { ["invited"] = true, ["player_id_invited"] = invited.PlayerId });

                case "accept_pvp_invite":
                    other = Param(args, "invitor_id");
                    if (!invites.TryGetValue(p.PlayerId, out invite) || invite.Key != other)
                    {
                        return Error(action, NotFound, "no invite from that player");
                    }
                    invites.Remove(p.PlayerId);
                    searching.Remove(p.PlayerId);
                    searching.Remove(other);
                    JObject room = new JObject
                    {
                        ["street_id"] = invite.Value,
                        ["room_id"] = "room" + Guid.NewGuid().ToString("N"),
                        ["room_password"] = Guid.NewGuid().ToString("N").Substring(0, 8),
                        ["isHost"] = false
                    };
                    JObject accepted = new JObject { ["action"] = "ACCEPT_MATCH" };
                    accepted.Merge(room);
                    accepted["isHost"] = true;
                    events.Add(new KeyValuePair<string, string>(other, Ascii(accepted)));
                    return Result(action, room);

                case "decline_pvp_invite":
                    other = Param(args, "invitor_id");
                    if (Param(args, "do_not_disturb") == "1")
                    {
                        doNotDisturb.Add(p.PlayerId);
                    }
                    bool declined = invites.TryGetValue(p.PlayerId, out invite) && invite.Key == other;
                    if (declined)
                    {
                        invites.Remove(p.PlayerId);
                        events.Add(new KeyValuePair<string, string>(other, Ascii(new JObject { ["action"] = "DECLINED_MATCH", ["player_id"] = p.PlayerId })));
                    }
                    return Result(action, new JObject { ["declined"] = declined });

                case "cancel_pvp_invite":
                default:
                    other = Param(args, "player_id_invited");
                    searching.Remove(p.PlayerId);
                    bool cancelled = other != null && invites.TryGetValue(other, out invite) && invite.Key == p.PlayerId;
                    if (cancelled)
                    {
                        invites.Remove(other);
                        events.Add(new KeyValuePair<string, string>(other, Ascii(new JObject { ["action"] = "CANCELLED_MATCH", ["player_id"] = p.PlayerId })));
                    }
                    return Result(action, new JObject { ["cancelled"] = cancelled });
            }
        }

        /// <summary>
        /// The friends connected and searching that street as members {fb_id, player_id,
        /// display_name, level}: as on the friends' leaderboard, other players with a Facebook id
        /// while the player has one.
        /// </summary>
        private string StreetMembers(string action, JObject args, Player p)
        {
            string streetId = Param(args, "street_id");
            if (data.Find("streets", "street_id", streetId) == null)
            {
                return Error(action, BadRequest, "unknown street_id");
            }
            string street;
            HashSet<string> online = Online();
            JArray members = new JArray(players.Values
                .Where(q => q != p && p.FbId != null && q.FbId != null && online.Contains(q.PlayerId) && searching.TryGetValue(q.PlayerId, out street) && street == streetId)
                .Select(q => new JObject { ["fb_id"] = q.FbId, ["player_id"] = q.PlayerId, ["display_name"] = q.DisplayName, ["level"] = q.Level }));
            return Result(action, new JObject { ["members"] = members });
        }

        /// <summary>The ids of the players connected now (those whose connection has sent a player_id).</summary>
        private HashSet<string> Online()
        {
            return new HashSet<string>(Connections().Select(c => c.PlayerId).Where(id => id != null));
        }

        /// <summary>The player owns, of each rarity, at least as many caps as the street's cap_r of it.</summary>
        private bool HasStreetCaps(Player q, JToken street)
        {
            Dictionary<int, int> owned = q.Caps.GroupBy(cap => data.CapRarity(cap.Key)).ToDictionary(caps => caps.Key, caps => caps.Sum(cap => cap.Value));
            for (int rarity = 1; rarity <= 7; rarity++)
            {
                int count;
                owned.TryGetValue(rarity, out count);
                if (street["cap_r" + rarity] != null && count < (int)street["cap_r" + rarity])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
