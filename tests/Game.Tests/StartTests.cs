/*
 * Starts the game on edited game data and checks what the start does with it. BundleTests lists
 * two asset bundles, kept as files in a temporary folder, and follows their download, their later
 * reading from the cache, and a failed download. VersionCheckTests and MaintenanceBreakTests each
 * set a version the app is outside of, then check the popup's message and what its OK button does.
 * GameData is the shared way to edit the JSON and hand the edited file to the GameTest base.
 */
using System;
using System.IO;
using System.Linq;
using backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start's checks against the game data: asset bundles and the app's version.
    public class BundleTests : GameTest
    {
        /// <summary>
        /// Static, so each BundleTests instance uses the same folder: the constructor creates it
        /// and Dispose deletes it, around each test.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-bundles-" + Guid.NewGuid().ToString("N"));

        // The stand-in's game data with that change, in a file of its own.
        internal static string GameData(Action<JObject> change)
        {
            // globaldata.json is read afresh from the test output directory on each call, so each
            // edit starts from the unedited data and changes only a copy.
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "globaldata.json")));
            change(data);
            // GetTempFileName creates an empty file with a unique name; the edited JSON overwrites
            // it, and the path is what the GameTest base is given.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            return file;
        }

        private static AssetBundleManager.BundleId Bundle(string name)
        {
            // Builds the id from the file's URI and version 1, the same values the constructor
            // writes into the game data as url_master_android and version_master.
            return new AssetBundleManager.BundleId(new Uri(Path.Combine(Folder, name)).AbsoluteUri, 1);
        }

        /// <summary>
        /// The base constructor, with the edited data, runs before this body writes the files. Each
        /// file holds only its own bundle name as text.
        /// </summary>
        public BundleTests() : base(GameData(data => data["asset_bundles"] = new JArray(new[] { "caps", "slammers" }.Select(name =>
            new JObject { ["bundle_id"] = name, ["url_master_android"] = Bundle(name).url, ["version_master"] = 1 }))))
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "caps"), "caps");
            File.WriteAllText(Path.Combine(Folder, "slammers"), "slammers");
        }

        public override void Dispose()
        {
            base.Dispose();
            // The true argument deletes the folder's files along with it.
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void TheStartDownloadsTheListedBundlesOnceAndThenReadsThemFromTheCache()
        {
            RegisterGuest();
            Until(() => AssetBundleManager.Instance.HasAssetBundle(Bundle("caps")) && AssetBundleManager.Instance.HasAssetBundle(Bundle("slammers")), "the bundles");
            Assert.True(AssetBundleManager.Instance.IsBundleCached(Bundle("caps")));
            Assert.Equal(1f, AssetBundleLoader.Instance.LoadingBar.progress);

            // Past level 1 the solo start waits for the bundles; their files are gone from the folder.
            UntilMainScreen();
            // With the player at level 2 and both files deleted, the next start can have the
            // bundles only by reading them from the cache.
            Server.GetPlayer(User.PlayerID).Level = 2;
            File.Delete(Path.Combine(Folder, "caps"));
            File.Delete(Path.Combine(Folder, "slammers"));
            StartGame();
            Until(() => LoggedIn && PogsManager.Instance != null && PogsManager.Instance.MatchStarted, "the solo stack");
            Assert.True(AssetBundleManager.Instance.HasAssetBundle(Bundle("caps")) && AssetBundleManager.Instance.HasAssetBundle(Bundle("slammers")));
            Assert.False(AssetBundleLoader.Instance.LoadingDialog.gameObject.activeInHierarchy);
        }

        [Fact]
        public void ABundleThatFailsToDownloadLeavesTheNextToDownload()
        {
            // With the caps file gone before registering, its download fails, yet slammers, listed
            // after it, must still arrive.
            File.Delete(Path.Combine(Folder, "caps"));
            RegisterGuest();
            Until(() => AssetBundleManager.Instance.HasAssetBundle(Bundle("slammers")), "the second bundle");
            Assert.False(AssetBundleManager.Instance.HasAssetBundle(Bundle("caps")));
        }
    }

    public class VersionCheckTests : GameTest
    {
        /// <summary>
        /// current_version is a bracketed string of versions, read as an array (see UtilsTests).
        /// </summary>
        public VersionCheckTests() : base(BundleTests.GameData(data => data["game_config"]["current_version"] = "[1.00.16,1.01.0]"))
        {
        }

        [Fact]
        public void AGameDataVersionNewerThanTheAppsOpensVersionCheckPopupAtTheStart()
        {
            StartGame();
            Until(() => Shows("OkButton"), "the version check popup");
            Engine.Step(Player.Player.FrameTime);
            Assert.Equal("A new version is out. Update to go on playing.", TextOf("Message"));
            // Neither log-in request was sent, so the version check holds the start before any
            // log-in.
            Assert.Equal(0, Sent("login_guest") + Sent("register_guest"));

            Click("OkButton");
            // Here OK asks the engine to quit; in MaintenanceBreakTests the same button restarts
            // instead.
            Assert.True(Engine.QuitRequested);
        }
    }

    public class MaintenanceBreakTests : GameTest
    {
        /// <summary>
        /// A single version that the app is newer than gives the maintenance message instead of the
        /// update one.
        /// </summary>
        public MaintenanceBreakTests() : base(BundleTests.GameData(data => data["game_config"]["current_version"] = "[1.00.15]"))
        {
        }

        [Fact]
        public void AnAppNewerThanTheGameDataReportsTheMaintenanceBreakAndRestarts()
        {
            StartGame();
            Until(() => Shows("OkButton"), "the version check popup");
            Engine.Step(Player.Player.FrameTime);
            Assert.Equal("We are under a short maintenance break. Please come back soon.", TextOf("Message"));

            Click("OkButton");
            // A second get_global_data request shows that the restart fetched the game data again
            // and reached the same popup.
            Until(() => Sent("get_global_data") == 2 && Shows("OkButton"), "the restart's check");
            Assert.False(Engine.QuitRequested);
        }
    }
}
