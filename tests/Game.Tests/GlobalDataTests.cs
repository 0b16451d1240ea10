/*
 * Checks the game-data cache. After a guest registers, GlobalData.json holds the downloaded data,
 * gzipped and encrypted with the local password. A later start asks only for the data version and
 * reuses the cache. A cache that decrypts but is not game data is downloaded again and rewritten.
 */
using backend;
using Xunit;

namespace Game.Tests
{
    public class GlobalDataTests : GameTest
    {
        [Fact]
        public void DownloadedOnceThenReadFromTheEncryptedCache()
        {
            RegisterGuest();
            Assert.Equal(1, Sent("get_global_data"));
            string cache = Config.LocalDataDirPath + "/GlobalData.json";
            string compressed = Utils.ReadTextFile(cache, Config.LocalDataEncryptionPasswd);
            Assert.Contains("game_config", Utils.DecompressGzip(compressed));
            // The file on disk differs from the decrypted text, so it is stored encrypted.
            Assert.NotEqual(compressed, System.IO.File.ReadAllText(cache));

            StartGame();
            Until(() => LoggedIn, "the saved guest's log-in");

            // Each start asks for the version, but the data is fetched only once.
            Assert.Equal(2, Sent("get_data_version"));
            Assert.Equal(1, Sent("get_global_data"));
            Assert.Equal(User.GlobalDataVersion, Server.DataVersion);
            Assert.NotEmpty(GlobalDataManager.Data.Caps);
        }

        [Fact]
        public void ACacheThatDoesNotParseIsDownloadedAgain()
        {
            RegisterGuest();
            string cache = Config.LocalDataDirPath + "/GlobalData.json";
            // Written with the same password, so it decrypts, but to text that is not game data.
            Utils.WriteTextFile(cache, "not the game data", Config.LocalDataEncryptionPasswd);

            StartGame();
            Until(() => LoggedIn, "the saved guest's log-in");

            Assert.Equal(2, Sent("get_global_data"));
            Assert.NotEmpty(GlobalDataManager.Data.Caps);
            Assert.Contains("game_config", Utils.DecompressGzip(Utils.ReadTextFile(cache, Config.LocalDataEncryptionPasswd)));
        }
    }
}
