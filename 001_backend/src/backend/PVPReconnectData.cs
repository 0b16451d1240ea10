/*
 * Rebuilds a two-player match's cap state from a JSON reconnect payload. Deserialize reads each
 * player's remaining cap ids and two id-to-count maps of flipped caps. It expands those counts
 * into Cap entries per player, pooling them into shared counts that TakeFlipped decrements. This
 * removes flipped caps from the remaining lists.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.UI;

namespace backend
{
    public class PVPReconnectData
    {
        /// <summary>
        /// A cap id paired with its owner's player id; as a struct of two strings it compares by
        /// field values, so it can serve as a dictionary key.
        /// </summary>
        public struct Cap
        {
            public string id;
            public string owner;
        }

        public List<Cap> RemainingCaps;
        /// <summary>
        /// Keyed by player id; holds the caps that player flipped, whose owner may be the opponent.
        /// </summary>
        public Dictionary<string, List<Cap>> FlippedCaps;

        public PVPReconnectData()
        {

        }

        /// <summary>
        /// Each of match_state, caps_flipped_owned and caps_flipped_not_owned must hold an entry
        /// under both id0 and id1, or the ToObject calls fail.
        /// </summary>
        public static PVPReconnectData Deserialize(string id0, string id1, JToken json)
        {
            var match_state = json["match_state"];
            var caps_flipped_owned = json["caps_flipped_owned"];
            var caps_flipped_not_owned = json["caps_flipped_not_owned"];
            var ret = new PVPReconnectData();
            var remaining0 = match_state[id0].ToObject<List<string>>();
            var remaining1 = match_state[id1].ToObject<List<string>>();
            var flipped_owned0 = caps_flipped_owned[id0].ToObject<Dictionary<string, int>>();
            var flipped_owned1 = caps_flipped_owned[id1].ToObject<Dictionary<string, int>>();
            var flipped_not_owned0 = caps_flipped_not_owned[id0].ToObject<Dictionary<string, int>>();
            var flipped_not_owned1 = caps_flipped_not_owned[id1].ToObject<Dictionary<string, int>>();
            ret.FlippedCaps = new Dictionary<string, List<Cap>>();
            var flipped0 = new List<Cap>();
            // Counts expand into repeated caps: {"a":2} in id0's owned map adds two (a, id0) caps,
            // while the not-owned map adds caps owned by id1.
            foreach (var kvp in flipped_owned0)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    flipped0.Add(new Cap(){id=kvp.Key, owner=id0});
                }
            }
            foreach (var kvp in flipped_not_owned0)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    flipped0.Add(new Cap(){id=kvp.Key, owner=id1});
                }
            }
            var flipped1 = new List<Cap>();
            foreach (var kvp in flipped_owned1)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    flipped1.Add(new Cap(){id=kvp.Key, owner=id1});
                }
            }
            foreach (var kvp in flipped_not_owned1)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    flipped1.Add(new Cap(){id=kvp.Key, owner=id0});
                }
            }
            ret.FlippedCaps[id0] = flipped0;
            ret.FlippedCaps[id1] = flipped1;
            ret.RemainingCaps = new List<Cap>();
            // Pools both players' flips by (id, owner), so who flipped a cap doesn't matter, only
            // whose it is; e.g. remaining0 ["a","a","b"] with two (a, id0) flips keeps only "b".
            var flippedLeft = flipped0.Concat(flipped1).GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());
            foreach (var cap in remaining0)
            {
                // Each flipped cap drops one remaining entry with the same id and owner, so the
                // match is on count. So one flipped "a" hides only one "a" cap of that owner.
                if (!TakeFlipped(flippedLeft, new Cap(){id=cap, owner=id0}))
                {
                    ret.RemainingCaps.Add(new Cap(){id=cap, owner=id0});
                }
            }
            foreach (var cap in remaining1)
            {
                if (!TakeFlipped(flippedLeft, new Cap(){id=cap, owner=id1}))
                {
                    ret.RemainingCaps.Add(new Cap(){id=cap, owner=id1});
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns false when no flip of this cap is left; otherwise decrements the shared count so
        /// later calls see one fewer.
        /// </summary>
        private static bool TakeFlipped(Dictionary<Cap, int> left, Cap cap)
        {
            int n;
            if (!left.TryGetValue(cap, out n) || n <= 0)
            {
                return false;
            }
            left[cap] = n - 1;
            return true;
        }
    }
}
