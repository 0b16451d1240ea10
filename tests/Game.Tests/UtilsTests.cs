/*
 * Checks the backend's conversion helpers on their own, with no game running. It covers arrays
 * sent as one bracketed string and read back, game config fields that arrive as such strings,
 * defaults for missing or null JSON properties, and how slammer statuses and rank names are read.
 */
using System.Collections.Generic;
using backend;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ArraysTravelAsOneBracketedString()
        {
            Assert.Equal("[3,7]", Utils.StringArrayToString(new List<int> { 3, 7 }));
            // Quoted items go unescaped into the hand-built request JSON, which must still parse.
            string quoted = Utils.StringArrayToString(new[] { "a", "b" }, true);
            // For the outer JSON to parse, the item quotes must arrive backslash-escaped: quoted
            // holds [\"a\",\"b\"] as raw characters, and parsing turns the ids value back into
            // ["a","b"].
            Assert.Equal("[\"a\",\"b\"]", JObject.Parse("{\"ids\":\"" + quoted + "\"}")["ids"].ToString());
            Assert.Equal(new List<string> { "a", "b" }, Utils.ConvertStringToStringList(quoted));
            // An empty array reads back as an empty list, not as a list with one empty item.
            Assert.Empty(Utils.ConvertStringToStringList(Utils.StringArrayToString(new string[0])));
        }

        [Fact]
        public void GameConfigArraysArriveAsBracketedStrings()
        {
            GlobalData data = JsonConvert.DeserializeObject<GlobalData>(
                "{\"game_config\":{\"current_version\":\"[1.0,1.1]\",\"slammer_tier_require\":\"[3,,7]\",\"starter_caps_1\":\"[]\",\"slam_refill_time\":600}}");

            Assert.Equal(new[] { "1.0", "1.1" }, data.Config.current_version);
            // The empty item in [3,,7] is dropped rather than read as zero, leaving 3 and 7.
            Assert.Equal(new[] { 3, 7 }, data.Config.slammer_tier_require);
            Assert.Empty(data.Config.starter_caps_1);
            // A plain number in game_config still reads as a number.
            Assert.Equal(600, data.Config.slam_refill_time);
        }

        [Fact]
        public void MissingOrNullPropertiesReadAsTheDefault()
        {
            JToken json = JObject.Parse("{\"coins\":5,\"fb_id\":null}");
            Assert.Equal(5, Utils.ParseProperty(json, "coins", 0));
            Assert.Equal(9, Utils.ParseProperty(json, "slams", 9));
            Assert.Equal("none", Utils.ParseProperty(json, "fb_id", "none"));
            // A null token also gives the default.
            Assert.Equal(1, Utils.ParseProperty<int>(null, "coins", 1));
        }

        [Fact]
        public void ServerEnumsAndNamesAreRead()
        {
            List<Slammer> slammers = JsonConvert.DeserializeObject<List<Slammer>>(
                "[{\"slammer_id\":1,\"status\":\"Equipped\"},{\"slammer_id\":2,\"status\":2},{\"slammer_id\":3,\"status\":\"Broken\"}]");
            // Status is read from a name or a number: 2 is Available, and Broken, which isn't one
            // of the names, becomes DoesntHave.
            Assert.Equal(new[] { SlammerStatus.Equipped, SlammerStatus.Available, SlammerStatus.DoesntHave },
                slammers.ConvertAll(s => s.Status).ToArray());
            // The display name is URL-decoded, so %20 becomes a space.
            Assert.Equal("Ann Lee", JsonConvert.DeserializeObject<PlayerRank>("{\"display_name\":\"Ann%20Lee\"}").Name);
        }
    }
}
