using backend;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests
{
    public class GlobalDataTests : GameTest
    {
        [Fact]
        public void GameConfigArraysArriveAsBracketedStrings()
        {
            GlobalData data = JsonConvert.DeserializeObject<GlobalData>(
                "{\"game_config\":{\"current_version\":\"[1.0,1.1]\",\"slammer_tier_require\":\"[3,,7]\",\"starter_caps_1\":\"[]\",\"slam_refill_time\":600}}");

            Assert.Equal(new[] { "1.0", "1.1" }, data.Config.current_version);
            Assert.Equal(new[] { 3, 7 }, data.Config.slammer_tier_require);
            Assert.Empty(data.Config.starter_caps_1);
            Assert.Equal(600, data.Config.slam_refill_time);
        }

        [Fact]
        public void DownloadedOnceThenReadFromTheEncryptedCache()
        {
            RegisterGuest();
            Assert.Equal(1, Sent("get_global_data"));
            string cache = Config.LocalDataDirPath + "/GlobalData.json";
            string compressed = Utils.ReadTextFile(cache, Config.LocalDataEncryptionPasswd);
            Assert.Contains("game_config", Utils.DecompressGzip(compressed));
            Assert.NotEqual(compressed, System.IO.File.ReadAllText(cache));

            StartGame();
            Until(() => LoggedIn, "the saved guest's log-in");

            Assert.Equal(2, Sent("get_data_version"));
            Assert.Equal(1, Sent("get_global_data"));
            Assert.Equal(User.GlobalDataVersion, Server.DataVersion);
            Assert.NotEmpty(GlobalDataManager.Data.Caps);
        }
    }
}
