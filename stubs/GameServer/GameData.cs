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

        /// <summary>A game_config array sent as one bracketed string, e.g. "[1,2,3]".</summary>
        public List<int> ConfigArray(string key)
        {
            List<int> values = new List<int>();
            string text = (string)Json["game_config"]?[key];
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
            foreach (JToken cap in Items("caps"))
            {
                if ((int)cap["cap_id"] == capId)
                {
                    return (int)cap["set_id"];
                }
            }
            return 0;
        }

        public IEnumerable<JToken> Items(string key)
        {
            JArray items = Json[key] as JArray;
            return items ?? new JArray();
        }
    }
}
