// Stand-in for the game's server: the two-player matches (start_pvp_match, flip_pvp_mode,
// end_pvp_match, end_pvp_match_take_all_caps, reconnect_pvp, get_opponent), kept in memory.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>
        /// A match between two players (the second may be the computer, who has no record here):
        /// the caps each put in at the start, and the caps each has flipped, by owner.
        /// </summary>
        public class PvpMatch
        {
            public string StreetId;
            public Dictionary<string, List<int>> Stack = new Dictionary<string, List<int>>();
            /// <summary>Flipped caps by flipper, then by owner: cap id to count.</summary>
            public Dictionary<string, Dictionary<string, Dictionary<int, int>>> Flipped = new Dictionary<string, Dictionary<string, Dictionary<int, int>>>();
            /// <summary>The players whose end has been paid.</summary>
            public HashSet<string> Ended = new HashSet<string>();

            public IEnumerable<string> Ids { get { return Stack.Keys; } }

            public string Other(string playerId)
            {
                return Ids.First(id => id != playerId);
            }

            public IEnumerable<int> FlippedCaps(string flipper, string owner)
            {
                return Flipped[flipper][owner].SelectMany(cap => Enumerable.Repeat(cap.Key, cap.Value));
            }

            /// <summary>The owner's caps that neither player has flipped.</summary>
            public List<int> Remaining(string owner)
            {
                List<int> remaining = new List<int>(Stack[owner]);
                foreach (int cap in Ids.SelectMany(flipper => FlippedCaps(flipper, owner)))
                {
                    remaining.Remove(cap);
                }
                return remaining;
            }
        }

        private readonly List<PvpMatch> matches = new List<PvpMatch>();

        /// <summary>The last match between the two players, or null.</summary>
        public PvpMatch FindMatch(string playerId, string opponentId)
        {
            lock (players)
            {
                return matches.LastOrDefault(m => m.Stack.ContainsKey(playerId ?? "") && m.Stack.ContainsKey(opponentId ?? "") && playerId != opponentId);
            }
        }

        /// <summary>
        /// start_pvp_match {player_id, opponent_id, street_id, match_user_state, match_opponent_state}
        /// starts a match of the two (the states are the cap ids each puts in), replacing their last.
        /// flip_pvp_mode {slaming_player_id, waiting_player_id, caps_flipped (the waiting player's
        /// caps), caps_flipped_owned} counts a slam's caps (the slammer may be the computer). end_pvp_match {player_id, street_id,
        /// match_won: 1 won, -1 lost, 0 draw} pays the player's side once: the caps it flipped of the
        /// opponent's come in and its caps the opponent flipped go out; a winner takes the opponent's
        /// caps left in the stack and a loser gives its own; total_win, total_lose or total_draw
        /// counts up (a win also counts toward the loot pack while one is stocked).
        /// end_pvp_match_take_all_caps {.., opponent_id} ends it as won. Both answer "user"
        /// {total_win}. reconnect_pvp {player_id, opponent_id} answers match_state {id: caps put in},
        /// caps_flipped_owned and caps_flipped_not_owned {id: {cap: count}}. get_opponent
        /// {player_id, opponent_id} answers the opponent's user block.
        /// </summary>
        private string PvpAction(string action, JObject args)
        {
            string playerId = Param(args, action == "flip_pvp_mode" ? "slaming_player_id" : "player_id");
            string opponentId = Param(args, action == "flip_pvp_mode" ? "waiting_player_id" : "opponent_id");
            // The computer slams too, with no record here.
            if (GetPlayer(playerId) == null && action != "flip_pvp_mode")
            {
                return Error(action, NotFound, "no such player");
            }
            PvpMatch match;
            switch (action)
            {
                case "get_opponent":
                    Player opponent = GetPlayer(opponentId);
                    return opponent == null ? Error(action, NotFound, "no such opponent") : Result(action, opponent.UserBlock(data));

                case "start_pvp_match":
                    if (opponentId == null || opponentId == playerId)
                    {
                        return Error(action, BadRequest, "opponent_id missing");
                    }
                    match = new PvpMatch { StreetId = Param(args, "street_id") };
                    match.Stack[playerId] = GameData.IdList(Param(args, "match_user_state"));
                    match.Stack[opponentId] = GameData.IdList(Param(args, "match_opponent_state"));
                    foreach (string flipper in match.Ids)
                    {
                        match.Flipped[flipper] = match.Ids.ToDictionary(owner => owner, owner => new Dictionary<int, int>());
                    }
                    matches.RemoveAll(m => m.Stack.ContainsKey(playerId) && m.Stack.ContainsKey(opponentId));
                    matches.Add(match);
                    return Result(action, new JObject());

                case "flip_pvp_mode":
                    match = FindMatch(playerId, opponentId);
                    if (match == null)
                    {
                        return Error(action, NotFound, "no match of these players");
                    }
                    AddFlipped(match.Flipped[playerId][opponentId], Param(args, "caps_flipped"));
                    AddFlipped(match.Flipped[playerId][playerId], Param(args, "caps_flipped_owned"));
                    return Result(action, new JObject());

                case "end_pvp_match":
                case "end_pvp_match_take_all_caps":
                    match = opponentId != null ? FindMatch(playerId, opponentId)
                        : matches.LastOrDefault(m => m.Stack.ContainsKey(playerId) && m.StreetId == Param(args, "street_id"));
                    int won;
                    if (match == null || !int.TryParse(Param(args, "match_won") ?? "", out won))
                    {
                        return Error(action, match == null ? NotFound : BadRequest, match == null ? "no match of this player" : "match_won missing");
                    }
                    Player p = GetPlayer(playerId);
                    if (match.Ended.Add(playerId))
                    {
                        PayEnd(p, match, action == "end_pvp_match_take_all_caps" ? 1 : won, data);
                    }
                    return Result(action, new JObject { ["user"] = new JObject { ["total_win"] = p.TotalWin } });

                default:
                    match = FindMatch(playerId, opponentId);
                    if (match == null)
                    {
                        return Error(action, NotFound, "no match of these players");
                    }
                    JObject state = new JObject(), owned = new JObject(), notOwned = new JObject();
                    foreach (string id in match.Ids)
                    {
                        state[id] = new JArray(match.Stack[id].Select(cap => cap.ToString()));
                        owned[id] = JObject.FromObject(match.Flipped[id][id]);
                        notOwned[id] = JObject.FromObject(match.Flipped[id][match.Other(id)]);
                    }
                    return Result(action, new JObject { ["match_state"] = state, ["caps_flipped_owned"] = owned, ["caps_flipped_not_owned"] = notOwned });
            }
        }

        private static void AddFlipped(Dictionary<int, int> flipped, string caps)
        {
            foreach (int cap in GameData.IdList(caps))
            {
                int count;
                flipped.TryGetValue(cap, out count);
                flipped[cap] = count + 1;
            }
        }

        private static void PayEnd(Player p, PvpMatch match, int won, GameData data)
        {
            string opponentId = match.Other(p.PlayerId);
            List<int> gained = match.FlippedCaps(p.PlayerId, opponentId).ToList();
            List<int> lost = match.FlippedCaps(opponentId, p.PlayerId).ToList();
            if (won > 0)
            {
                gained.AddRange(match.Remaining(opponentId));
                p.TotalWin++;
                if (p.LootPackAmount > 0)
                {
                    p.LootPackPvpWins++;
                }
            }
            else if (won < 0)
            {
                lost.AddRange(match.Remaining(p.PlayerId));
                p.TotalLose++;
            }
            else
            {
                p.TotalDraw++;
            }
            p.AddCaps(data, gained);
            foreach (int cap in lost)
            {
                int amount;
                if (p.Caps.TryGetValue(cap, out amount))
                {
                    if (amount > 1)
                    {
                        p.Caps[cap] = amount - 1;
                    }
                    else
                    {
                        p.Caps.Remove(cap);
                    }
                }
            }
        }
    }
}
