using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The top panel's + buttons and counters and the Collections tab's badges, from a new guest's
    // start whose first mission ("flip 10 caps", 100 coins) is finished and who has every cap of
    // the first set but cap 10.
    public class MainScreenTests : GameTest
    {
        [Fact]
        public void PlusButtonsOpenTheStoreTheTabsBadgesFollowTheCapsAndAClaimReachesTheCounter()
        {
            RegisterGuest();
            UntilMainScreen();
            GameServer.Player player = Server.GetPlayer(User.PlayerID);
            player.Missions.First(slot => slot.MissionId == 1).ConditionValue = 10;
            foreach (string cap in PogsDatabase.Instance.SetDataLookup["1"].Pogs.Where(cap => cap != "10"))
            {
                player.Caps[int.Parse(cap)] = 1;
            }
            StartGame();
            UntilMainScreen();
            Click("ButtonKiosk");
            Until(() => !SpaceManager.Instance.IsCameraMoving(), "the kiosk");

            // After a space change each + button still opens StorePopup on its own products.
            string[] products = { "coins_small", "coupons_small", "slams_small" };
            string[] buttons = { "CoinCounterAddCoinButton", "CouponDisplayAddCouponButton", "SlamCounterAddSlamButton" };
            for (int i = 0; i < buttons.Length; i++)
            {
                Click(buttons[i]);
                Until(() => Shows("StorePopup(Clone)"), "the store");
                Assert.Equal(new[] { products[i] }, products.Where(Shows));
                Click("CloseButton");
                Until(() => !Shows("StorePopup(Clone)"), "the closed store");
            }

            // Seeded: the pack brings caps 10, 17 and 20, all new, and 10 completes the first set.
            Server.Rng = new Random(1);
            Click("BuyStandardPack1");
            Until(() => Shows("NewCapsBadge") && Shows("SlammerBadge"), "the collections tab's badges");
            Assert.Equal("3", TextOf("NewCapsText"));

            Click("ButtonCollections");
            Until(() => !SpaceManager.Instance.IsCameraMoving() && !CollectionController.Instance.Loading, "the collection");
            Click("PogStackUI0");
            Until(() => Shows("UnlockSlammerButton") && !CollectionController.Instance.IsSelectedStackAnimationBusy, "the open stack");
            Click("UnlockSlammerButton");
            Until(() => !Shows("SlammerBadge") && !CollectionController.Instance.IsSelectedStackAnimationBusy, "the unlocked slammer");

            Click("ButtonTrophy");
            Until(() => Shows("TrophySpacePopup(Clone)") && !SpaceManager.Instance.IsCameraMoving(), "the trophy space");
            Click("MissionsButton");
            Until(() => Shows("ClaimButton1"), "the finished mission");
            int coins = User.Coins;
            Click("ClaimButton1");
            Until(() => TextOf("CoinText") == (coins + 100).ToString(), "the claimed coins on the counter");
        }
    }
}
