// Stand-in for the game's server: plain, players in memory, answers the client's wire protocol. This is its game data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// The game data file (globaldata.json), read once. Text is the whole data as compact JSON (the
    /// file's comments dropped), which get_global_data sends. Version is the first 8 hex characters of
    /// the SHA-1 of the file's bytes, so it changes whenever the file does.
    /// </summary>
    public class GameData
    {
        public GameData(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            Json = JObject.Parse(Encoding.UTF8.GetString(bytes));
            Text = Json.ToString(Formatting.None);
            using (SHA1 sha = SHA1.Create())
            {
                Version = Convert.ToHexString(sha.ComputeHash(bytes)).Substring(0, 8).ToLowerInvariant();
            }
        }

        public JObject Json { get; private set; }
        public string Text { get; private set; }
        public string Version { get; private set; }

        /// <summary>A value of "new_player", else of "game_config", else the fallback.</summary>
        public int StartValue(string key, int fallback)
        {
            JToken value = Json["new_player"]?[key] ?? Json["game_config"]?[key];
            return value == null ? fallback : value.Value<int>();
        }

        /// <summary>A game_config number, or the fallback.</summary>
        public int ConfigInt(string key, int fallback)
        {
            JToken value = Json["game_config"]?[key];
            return value == null ? fallback : value.Value<int>();
        }

        public float ConfigFloat(string key, float fallback)
        {
            JToken value = Json["game_config"]?[key];
            return value == null ? fallback : value.Value<float>();
        }

        public string ConfigString(string key)
        {
            return (string)Json["game_config"]?[key];
        }

        /// <summary>A game_config array sent as one bracketed string, e.g. "[1,2,3]".</summary>
        public List<int> ConfigArray(string key)
        {
            return IdList((string)Json["game_config"]?[key]);
        }

        /// <summary>The numbers of a bracketed list such as "[1,2,3]"; null gives none.</summary>
        public static List<int> IdList(string text)
        {
            List<int> values = new List<int>();
            if (text == null)
            {
                return values;
            }
            foreach (string part in text.Split('[', ',', ']'))
            {
                if (part.Trim().Length > 0)
                {
                    values.Add(int.Parse(part.Trim()));
                }
            }
            return values;
        }

        /// <summary>The set of a cap, or 0 for a cap the data does not list.</summary>
        public int CapSet(int capId)
        {
            JToken cap = Cap(capId);
            return cap == null ? 0 : (int)cap["set_id"];
        }

        /// <summary>The rarity of a cap, or 0 for a cap the data does not list.</summary>
        public int CapRarity(int capId)
        {
            JToken cap = Cap(capId);
            return cap == null ? 0 : (int)cap["rarity"];
        }

        /// <summary>
        /// The coins a cap is worth, as the client's PogsDatabase reads them: its ovr_value when
        /// above 0, else the cap_value of its rarity; 0 for a cap the data does not list.
        /// </summary>
        public int CapValue(int capId)
        {
            JToken cap = Cap(capId);
            if (cap == null)
            {
                return 0;
            }
            int value = (int)cap["ovr_value"];
            JToken rarity = Rarity((int)cap["rarity"]);
            return value > 0 || rarity == null ? value : (int)rarity["cap_value"];
        }

        /// <summary>The xp a cap gives: the xp_value of its rarity, as PogsDatabase reads it; else 0.</summary>
        public int CapExp(int capId)
        {
            JToken cap = Cap(capId);
            JToken rarity = cap == null ? null : Rarity((int)cap["rarity"]);
            return rarity == null ? 0 : (int)rarity["xp_value"];
        }

        /// <summary>The coin_bonus_mult of a slammer, or 1 for a slammer the data does not list.</summary>
        public float SlammerCoinBonus(int slammerId)
        {
            foreach (JToken slammer in Items("slammers"))
            {
                if ((int)slammer["slammer_id"] == slammerId)
                {
                    return (int)slammer["coin_bonus_mult"];
                }
            }
            return 1f;
        }

        /// <summary>The mission_condition of a mission, or 0 for a mission the data does not list.</summary>
        public int MissionGoal(int missionId)
        {
            JToken mission = Find("mission", "mission_id", missionId.ToString(CultureInfo.InvariantCulture));
            return mission == null ? 0 : (int)mission["mission_condition"];
        }

        /// <summary>The first item of a data array whose field, as text, is that value; else null.</summary>
        public JToken Find(string key, string field, string value)
        {
            foreach (JToken item in Items(key))
            {
                if (value != null && (string)item[field] == value)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>The ids of the caps of a set.</summary>
        public List<int> SetCaps(int setId)
        {
            List<int> caps = new List<int>();
            foreach (JToken cap in Items("caps"))
            {
                if ((int)cap["set_id"] == setId)
                {
                    caps.Add((int)cap["cap_id"]);
                }
            }
            return caps;
        }

        /// <summary>
        /// The caps of one pack of that pack_type: premium_pack_lot_size of them for
        /// "mvp_premium_pack", else normal_pack_lot_size. The cap of slot N is drawn from the caps of
        /// the sets (all caps when none) whose rarity is at least the pack's cap_number_N ("packs"
        /// table; 1 when absent), by the rarity table's gdr_premium or gdr_normal (DrawCap).
        /// </summary>
        public List<int> DrawPack(string packType, List<int> sets, Random rng)
        {
            bool premium = packType == "mvp_premium_pack";
            int size = ConfigInt(premium ? "premium_pack_lot_size" : "normal_pack_lot_size", 5);
            JToken pack = Json["packs"]?[packType ?? ""];
            List<int> caps = new List<int>();
            for (int slot = 1; slot <= size; slot++)
            {
                JToken min = pack?["cap_number_" + slot];
                caps.Add(DrawCap(sets, min == null ? 1 : min.Value<int>(), int.MaxValue, premium ? "gdr_premium" : "gdr_normal", rng));
            }
            return caps;
        }

        /// <summary>The stack of a street: cap_rN caps of rarity N, for N 1 to 7, each of that rarity alike.</summary>
        public List<int> DrawStack(JToken street, Random rng)
        {
            List<int> caps = new List<int>();
            for (int rarity = 1; rarity <= 7; rarity++)
            {
                int count = street["cap_r" + rarity] == null ? 0 : (int)street["cap_r" + rarity];
                for (int i = 0; i < count; i++)
                {
                    caps.Add(DrawCap(new List<int>(), rarity, rarity, null, rng));
                }
            }
            return caps;
        }

        /// <summary>
        /// One cap of the sets (all caps when none) with a rarity from min to max: each such cap is
        /// weighted by its rarity's chance (that column of the rarity table) divided by the number
        /// of such caps of that rarity, so a rarity comes with its chance among the rarities those
        /// caps have; alike when no weight is above 0 or chance is null. With no such cap, the
        /// rarity bounds are dropped, then the sets.
        /// </summary>
        private int DrawCap(List<int> sets, int min, int max, string chance, Random rng)
        {
            List<JToken> pool = new List<JToken>();
            Dictionary<int, int> perRarity = new Dictionary<int, int>();
            foreach (JToken cap in Items("caps"))
            {
                int rarity = (int)cap["rarity"];
                if ((sets.Count == 0 || sets.Contains((int)cap["set_id"])) && rarity >= min && rarity <= max)
                {
                    pool.Add(cap);
                    int count;
                    perRarity.TryGetValue(rarity, out count);
                    perRarity[rarity] = count + 1;
                }
            }
            if (pool.Count == 0)
            {
                if (min > 1 || max < int.MaxValue)
                {
                    return DrawCap(sets, 1, int.MaxValue, chance, rng);
                }
                if (sets.Count > 0)
                {
                    return DrawCap(new List<int>(), 1, int.MaxValue, chance, rng);
                }
                throw new InvalidOperationException("the game data has no caps");
            }
            double[] weights = new double[pool.Count];
            double total = 0;
            for (int i = 0; i < pool.Count; i++)
            {
                int rarity = (int)pool[i]["rarity"];
                JToken row = chance == null ? null : Rarity(rarity);
                weights[i] = row == null || row[chance] == null ? 0 : row[chance].Value<double>() / perRarity[rarity];
                total += weights[i];
            }
            double roll = rng.NextDouble() * (total > 0 ? total : pool.Count);
            for (int i = 0; i < pool.Count; i++)
            {
                roll -= total > 0 ? weights[i] : 1;
                if (roll < 0)
                {
                    return (int)pool[i]["cap_id"];
                }
            }
            return (int)pool[pool.Count - 1]["cap_id"];
        }

        private JToken Cap(int capId)
        {
            foreach (JToken cap in Items("caps"))
            {
                if ((int)cap["cap_id"] == capId)
                {
                    return cap;
                }
            }
            return null;
        }

        private JToken Rarity(int rarity)
        {
            foreach (JToken row in Items("rarity"))
            {
                if ((int)row["rarity"] == rarity)
                {
                    return row;
                }
            }
            return null;
        }

        public IEnumerable<JToken> Items(string key)
        {
            JArray items = Json[key] as JArray;
            return items ?? new JArray();
        }
    }
}
