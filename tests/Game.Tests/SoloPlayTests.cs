/*
 * Plays the solo mode from a new guest's start: the main screen, slams on the level's cap stack,
 * the coins, EXP and level-ups they pay, and the out-of-slams popup with its video and paid
 * refill. Slam flips the given number of caps and touches the screen's centre. It then waits until
 * the use_slams count rises by one and the client's slams and coins match the server record.
 * Server failures are queued with FailNextAction and FailNextWith before the step they hit.
 * Dispose resets the static BillingClient.AnswerPaid so a paid answer does not carry into the next
 * test.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The main screen and the solo match, from a new guest's start. The game data's level 1 stack
    // is four caps worth 1 coin and 1 EXP each; level 2 takes 5 EXP.
    public class SoloPlayTests : GameTest
    {
        /// <summary>
        /// Looked up again on each use from the client's PlayerID.
        /// </summary>
        private GameServer.Player ServerPlayer { get { return Server.GetPlayer(User.PlayerID); } }

        private void StartSolo()
        {
            RegisterGuest();
            UntilMainScreen();
        }

        // Turns caps face up, slams at the screen's centre, over the stack, and waits for the answer.
        private void Slam(int caps)
        {
            // Counted beforehand, so the wait is for this slam's answer and not an earlier one.
            int sent = Sent("use_slams");
            Player.Player.Flip(caps);
            Touch(540, 960);
            // Matching both counts means the assertions after the call read settled values.
            Until(() => Sent("use_slams") == sent + 1 && User.Slams == ServerPlayer.Slams && User.Coins == ServerPlayer.Coins, "the slam's answer");
        }

        [Fact]
        public void NewGuestReachesTheMainScreenWithTheStackReady()
        {
            StartSolo();

            Assert.Equal("Solo", SpaceManager.Instance.CurrentSpace.SpaceId);
            Assert.Equal("1", TextOf("LevelText"));
            Assert.Equal(ServerPlayer.Coins.ToString(), TextOf("CoinText"));
            Assert.Equal(ServerPlayer.Bills.ToString(), TextOf("CouponText"));
            Assert.Equal(ServerPlayer.Slams.ToString(), TextOf("SlamText"));
            // Level 1's stack has four caps, and none is face up before a slam.
            Assert.Equal(4, PogsSpawner.Instance.Pogs.Count);
            Assert.DoesNotContain(PogsSpawner.Instance.Pogs, PogsSpawner.IsFaceUp);
        }

        [Fact]
        public void UserPastLevelOneStartsAgainAfterTheCollectionHasLoaded()
        {
            StartSolo();
            ServerPlayer.Level = 2;
            // 5 EXP is exactly level 2's threshold.
            ServerPlayer.Xp = 5;

            StartGame();
            // Waits for the match; Loading being false shows the stack came after the collection.
            Until(() => LoggedIn && PogsManager.Instance != null && PogsManager.Instance.MatchStarted, "the solo stack");
            Assert.False(CollectionController.Instance.Loading);
            // Level 2's stack has five caps against level 1's four.
            Assert.Equal(5, PogsSpawner.Instance.Pogs.Count);
        }

        [Fact]
        public void SlamWithNoCapTurnedSpendsOneSlam()
        {
            StartSolo();
            int coins = User.Coins;

            // Released beyond MaxDistanceFromStack: no slam.
            Touch(100, 100);
            Until(() => !PogsManager.Instance.IsSlamming, "the slammer");
            Assert.Equal(0, Sent("use_slams"));

            Slam(0);
            // A new guest's 10 slams less the one spent.
            Assert.Equal(9, ServerPlayer.Slams);
            Assert.Equal(coins, ServerPlayer.Coins);
            Until(() => TextOf("SlamText") == "9", "the slam counter");
        }

        [Fact]
        public void SlamAfterTurningThreeCapsPaysTheirCoinsAndExp()
        {
            StartSolo();
            int coins = User.Coins;

            Slam(3);

            // Three 1-coin caps with the combo multiplier: 3 * (1 + 3 * 1.5) = 16.5, rounded to even.
            Assert.Equal(coins + 16, ServerPlayer.Coins);
            Assert.Equal(3, ServerPlayer.Xp);
            Assert.Equal(3, User.XP);
            // The three caps turned up by the slam.
            Assert.Equal(3, PogsManager.GetPogsWon(0).Count);
            Until(() => TextOf("CoinText") == (coins + 16).ToString(), "the coin counter");
            // 3 EXP out of level 2's threshold of 5.
            Assert.Equal("3/5", TextOf("ExpText"));
        }

        [Fact]
        public void CoinsFollowTheComboTheStreakAndTheStackClear()
        {
            StartSolo();
            int coins = User.Coins;

            Slam(1);
            // A single cap pays its one coin, with no multiplier.
            Assert.Equal(coins + 1, ServerPlayer.Coins);
            // The second slam in a row that flips caps: 2 * (1 + 2 * 1.5 + 1 * 1.2) = 10.4.
            Slam(2);
            // The 10.4 coins add 10, so 1 + 10 = 11.
            Assert.Equal(coins + 11, ServerPlayer.Coins);
            // The last cap clears the stack: its coin, then the clear bonus of 50 and 20 coins.
            Slam(1);
            // 11 + 1 + 50 + 20 = 82.
            Assert.Equal(coins + 82, ServerPlayer.Coins);
            Until(() => TextOf("CoinText") == (coins + 82).ToString(), "the coin counter", 0.1f);
        }

        [Fact]
        public void StreakStartsAgainAfterARestartOnTheServerAsOnTheCounter()
        {
            StartSolo();
            Slam(1);
            StartGame();
            UntilMainScreen();
            int coins = User.Coins;

            // The session's first slam has no streak: 2 * (1 + 2 * 1.5) = 8.
            Slam(2);
            // The counter also shows exactly 8 more, so the client starts the streak again just as
            // the server does.
            Assert.Equal(coins + 8, ServerPlayer.Coins);
            Until(() => TextOf("CoinText") == (coins + 8).ToString(), "the coin counter");
        }

        [Fact]
        public void ClearingTheStackPlaysTheRewardAndLaysANewStack()
        {
            StartSolo();
            int coins = User.Coins;
            int bills = User.Bills;

            Slam(4);

            // The whole stack in one slam: 4 * (1 + 4 * 2) = 36 coins, then the clear bonus, and a
            // coupon for the day's first cleared stack.
            Assert.Equal(coins + 36 + 70, ServerPlayer.Coins);
            Assert.Equal(bills + 1, ServerPlayer.Bills);
            Until(() => RewardCoinManager.Instance != null, "the stack-clear reward");
            // Cap entries can be null while the new stack is laid, so only the ones present are
            // counted.
            Until(() => !ClearStackManager.Instance.IsClearStackAnimating && PogsSpawner.Instance.Pogs.Count(p => p != null) == 4, "the new stack", 0.1f);
            Assert.DoesNotContain(PogsSpawner.Instance.Pogs, PogsSpawner.IsFaceUp);
            Assert.Equal((coins + 106).ToString(), TextOf("CoinText"));
            Assert.Equal((bills + 1).ToString(), TextOf("CouponText"));
        }

        [Fact]
        public void EnoughExpRaisesTheLevelAndLevelUpPopupPaysTheNewLevelsReward()
        {
            StartSolo();
            // 1 EXP plus the stack's 4 reaches level 2's threshold of 5.
            ServerPlayer.Xp = 1;

            // 4 EXP more reach level 2 while the stack clears: the counter holds back the level's
            // 50 coins until LevelUpPopup shows them.
            Slam(4);
            Until(() => Shows("LevelUpPopup(Clone)"), "the level-up popup", 0.1f);
            // One frame lets the popup fill in its texts before they are read.
            Engine.Step(Player.Player.FrameTime);
            Assert.Equal(2, User.Level);
            Assert.Equal("2", TextOf("levelText"));
            Assert.Equal("50", TextOf("coinAmountText"));
            // The top panel lags 50 coins behind until the popup is closed.
            Until(() => TextOf("CoinText") == (User.Coins - 50).ToString(), "the coin counter");

            Click("OkButton");
            Until(() => TextOf("LevelText") == "2" && TextOf("CoinText") == User.Coins.ToString(), "the top panel");
            Assert.Equal(12f, MainScene.Instance.RequiredExp);
            // The total of 5 EXP over level 3's threshold of 12.
            Assert.Equal("5/12", TextOf("ExpText"));
        }

        [Fact]
        public void SpendingTheLastSlamOpensOutOfSlamsPopupWithTheTimeToTheNextSlam()
        {
            StartSolo();
            ServerPlayer.Slams = 1;

            Slam(0);

            Until(() => Shows("OutOfSlamsPopup(Clone)"), "the out-of-slams popup");
            Assert.Equal(0, User.Slams);
            Engine.Step(Player.Player.FrameTime);
            // Accepts 09:5x or 10:00, so the countdown may have run for under a minute.
            Assert.Matches(@"^Or Wait 1 in (09:5\d|10:00) min$", TextOf("numberText"));
        }

        private void SpendTheLastSlam()
        {
            StartSolo();
            ServerPlayer.Slams = 1;
            Slam(0);
            // Its Close button comes back once the server has said whether the video is available.
            Until(() => Sent("placement_available") == 1 && Object.FindObjectsOfType<OutOfSlamsPopup>().Single().GetComponentsInChildren<Button>(false).First(b => b.name == "CloseButton").interactable, "the out-of-slams popup's answers");
        }

        public override void Dispose()
        {
            // AnswerPaid is static, so it would otherwise stay set for later tests.
            Billing.BillingClient.AnswerPaid = false;
            base.Dispose();
        }

        [Fact]
        public void OutOfSlamsVideoPaysTheServersRewardToTheTopPanel()
        {
            SpendTheLastSlam();
            Assert.Equal("Watch Video for 1 slams?", TextOf("videoAdsText"));

            Click("WatchButton");
            Until(() => User.Slams == 1 && ServerPlayer.Slams == 1, "the video's reward");
            Until(() => TextOf("SlamText") == "1", "the slam counter");
        }

        [Fact]
        public void AnAdsControllerReplacedByInitLeavesItsSuccessorInPlace()
        {
            AdsController.Init();
            // The second Init replaces the first controller, and the forced collection runs the
            // first one's finalizer while the successor must stay the instance.
            AdsController.Init();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.NotNull(AbstractAdsController.GetInstance());
        }

        [Fact]
        public void PlacementErrorReplyLeavesTheVideoOff()
        {
            Server.FailNextAction = "placement_available";
            Server.FailNextWith = GameServer.Server.BadRequest;
            SpendTheLastSlam();

            // An empty video text means no video offer is shown.
            Assert.Equal("", TextOf("videoAdsText"));
            Assert.Equal(0, Sent("placement_viewed"));
        }

        [Fact]
        public void UnpaidRefillFailsCreditsNothingAndLeavesTheRefillHandlerClean()
        {
            SpendTheLastSlam();

            Click("BuyPriceButton");
            // The purchase popup closes on failure, sends no buy_product, and leaves the refill
            // flag cleared.
            Until(() => !Shows("EmptyPopup(Clone)"), "the failed purchase");
            Assert.False(MainScene.Instance.IsOutOfSlamPurchase);
            Assert.Equal(0, Sent("buy_product"));
            Assert.Equal(0, User.Slams);
        }

        [Fact]
        public void PaidRefillIsCreditedByTheServerAndShowsTheSlamsBeforeAndAfter()
        {
            SpendTheLastSlam();
            // Set before the click, so the purchase is answered as paid.
            Billing.BillingClient.AnswerPaid = true;

            Click("BuyPriceButton");
            Until(() => Shows("PurchaseConfirmationForOutOfSlamPopup(Clone)"), "the refill's confirmation");
            Engine.Step(Player.Player.FrameTime);
            Assert.Equal(1, Sent("buy_product"));
            // The server credited 10 slams from 0.
            Assert.Equal(10, ServerPlayer.Slams);
            Assert.Equal("0", TextOf("slamsBeforeText"));
            Assert.Equal("10", TextOf("slamsAfterText"));
        }

        [Fact]
        public void UseSlamsErrorReplyChangesNothingAndTheNextSlamGoesThrough()
        {
            StartSolo();
            int coins = User.Coins;
            Server.FailNextAction = "use_slams";
            // Only the next use_slams is refused with NoSlams.
            Server.FailNextWith = GameServer.Server.NoSlams;

            Slam(1);
            // Slam's wait passes because the counts stayed equal, and this waits for the slammer
            // to finish.
            Until(() => !PogsManager.Instance.IsSlamming, "the slammer");
            // Still the new guest's 10 slams and the same coins.
            Assert.Equal(10, User.Slams);
            Assert.Equal(coins, User.Coins);

            // The next slam goes through and spends one.
            Slam(0);
            Assert.Equal(9, User.Slams);
        }

        [Fact]
        public void RefreshSlammerCallsBackOnAnErrorReply()
        {
            StartSolo();
            bool called = false;
            Server.FailNextAction = "refresh_slammer";
            Server.FailNextWith = GameServer.Server.BadRequest;

            User.RefreshSlammer((slams, lastRefill, serverTime) => called = true);
            // The callback runs even though the server refused the refresh.
            Until(() => called, "the refresh's answer");
        }

        [Fact]
        public void TheTabBarChangesToEachSpaceItMaps()
        {
            StartSolo();
            // Each tab button is paired with the space id it leads to; Battle leads to Streets.
            foreach (string[] tab in new[] { new[] { "ButtonKiosk", "Kiosk" }, new[] { "ButtonCollections", "Collection" },
                new[] { "ButtonTrophy", "Trophy" }, new[] { "ButtonBattle", "Streets" }, new[] { "ButtonSolo", "Solo" } })
            {
                Click(tab[0]);
                Assert.Equal(tab[1], SpaceManager.Instance.CurrentSpace.SpaceId);
                // Waits for the camera to settle before the next click.
                Until(() => !SpaceManager.Instance.IsCameraMoving(), "the camera");
            }
        }

        [Fact]
        public void StackOfALevelHasItsRowsCountsAndTheExpTableItsThresholds()
        {
            StartSolo();
            SingleplayerStackData.Instance.ChanceData = Enumerable.Repeat(100f, 7).ToArray();

            // Level 5's row: four caps of rarity 1, two of rarity 2, one of rarity 3.
            Assert.Equal(new[] { 3, 2, 2, 1, 1, 1, 1 }, SingleplayerStackData.Instance.PogsRarityToSpawn(5).ToArray());
            // Past the table, the last level's row.
            Assert.Equal(8, SingleplayerStackData.Instance.GetPogsCount(60));
            Assert.Equal(10, UserDataHelper.Instance.GetLevelRange());
            // Level 2's threshold is 5, the same value RequiredExp gives at level 1.
            Assert.Equal(5, UserDataHelper.Instance.GetEXPForLevel(2));
            Assert.Equal(5f, MainScene.Instance.RequiredExp);
        }
    }
}
