// Stand-in for the game's server: plain, players in memory, answers the client's wire protocol. This is its game data file.
using System;
using System.Collections.Generic;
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
