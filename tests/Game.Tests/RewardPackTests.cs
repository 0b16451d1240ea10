using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The free and prize packs, opened from their buttons in the Battle space. The free pack comes
    // every minute here; the prize pack after 3 won matches once a loot pack is stocked, which is
    // every 8 hours.
    public class RewardPackTests : GameTest
    {
        public RewardPackTests() : base(BundleTests.GameData(data => data["game_config"]["freepack_refill_time"] = 60))
        {
        }

        private static int CapsOwned { get { return User.Caps.Values.Sum(cap => cap.Amount); } }

        private GameServer.Player Me { get { return Server.GetPlayer(User.PlayerID); } }

        // Opens the ready pack (FreePack or PrizePack) from the Battle space: a LootRig shows its
        // caps, which join the collection, the button and the Battle tab's badge go out, and the
        // opening is recorded.
        private void Open(string pack)
        {
            UntilMainScreen();
            Click("ButtonBattle");
            Assert.True(Shows(pack + "Badge"));
            int caps = CapsOwned;

            Click(pack + "Button");
            Until(() => CapsOwned == caps + 5 && LootRig.IsShowing, "the claimed pack");
            Assert.False(Shows(pack + "Button") || Shows(pack + "Badge"));
            Assert.Equal(caps + 5, Me.Caps.Values.Sum());
            Assert.Contains("\"name\":\"" + pack + "Opened\"", File.ReadAllText(Path.Combine(DataPath, "deltadna-events.jsonl")));
            Until(() => !LootRig.IsShowing, "the end of the opening", 0.1f);
        }

        [Fact]
        public void FreePackOpensAfterAnErrorReplyAndComesAgainAfterItsRefillTime()
        {
            RegisterGuest();
            UntilMainScreen();
            Click("ButtonBattle");
            Server.FailNextAction = "claim_pack";
            Server.FailNextWith = GameServer.Server.NotAllowed;
            Click("FreePackButton");
            float end = Time.time + 2f;
            Until(() => Sent("claim_pack") == 1 && Time.time > end, "the refused claim");
            Assert.True(Shows("FreePackButton") && Shows("FreePackBadge"));

            // The new account's free pack, then one whose refill time has passed since the start.
            Open("FreePack");
            Me.LastFreePackClaimTime -= 60 * 1000L;
            StartGame();
            Open("FreePack");
            Assert.Equal(3, Sent("claim_pack"));
            Until(() => Shows("FreePackBadge"), "the next refill", 0.5f);
        }

        [Fact]
        public void PrizePackOpensWhenStockedAndWonAndIsStockedAgainAfterItsRefillTime()
        {
            RegisterGuest();
            Assert.Equal(1, Me.LootPackAmount);
            Me.LootPackPvpWins = 3;
            StartGame();

            Open("PrizePack");
            Assert.Equal(0, Me.LootPackAmount);
            Me.LastLootPackClaimTime -= 8 * 3600 * 1000L;
            StartGame();
            UntilMainScreen();
            Assert.Equal(1, User.LastRewardPacksData.LootPackAmount);
        }
    }
}
