using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The Kiosk space, from a new guest's start with 500 coins and 10 coupons. The game data's
    // packs: one standard pack for 100 coins, five for 450; one premium pack for 5 coupons, five
    // for 20.
    public class KioskTests : GameTest
    {
        private void StartInKiosk()
        {
            RegisterGuest();
            UntilMainScreen();
            Click("ButtonKiosk");
            Until(() => !SpaceManager.Instance.IsCameraMoving(), "the camera");
        }

        private static int CapsOwned { get { return User.Caps.Values.Sum(cap => cap.Amount); } }

        [Fact]
        public void BuyingAPackSpendsItsPriceAndAddsItsCapsToTheCollection()
        {
            StartInKiosk();
            int caps = CapsOwned;

            Click("BuyStandardPack1");
            Until(() => User.Coins == 400 && CapsOwned == caps + 5, "the opened pack");

            Assert.Equal(400, Server.GetPlayer(User.PlayerID).Coins);
            Assert.Equal(caps + 5, Server.GetPlayer(User.PlayerID).Caps.Values.Sum());
            Until(() => !Shows("EmptyPopup(Clone)") && VendingRig.Instance == null, "the end of the opening");
        }

        [Fact]
        public void PremiumPacksLastCapIsOfRarityThreeOrMore()
        {
            StartInKiosk();
            int caps = CapsOwned;
            int rare = User.Caps.Values.Where(cap => PogsDatabase.Instance.GetPogRarity(cap.CapID.ToString()) >= 3).Sum(cap => cap.Amount);

            Click("BuyPremiumPack1");
            Until(() => User.Bills == 5 && CapsOwned == caps + 5, "the opened pack");

            Assert.True(User.Caps.Values.Where(cap => PogsDatabase.Instance.GetPogRarity(cap.CapID.ToString()) >= 3).Sum(cap => cap.Amount) > rare);
        }

        [Fact]
        public void TooFewCouponsOpenStorePopupAndSpendNothing()
        {
            StartInKiosk();

            Click("BuyPremiumPack5");
            Until(() => Shows("StorePopup(Clone)"), "the store");

            Assert.Equal(0, Sent("open_booster_pack"));
            Assert.Equal(10, User.Bills);
        }

        public override void Dispose()
        {
            Billing.BillingClient.AnswerPaid = false;
            base.Dispose();
        }

        [Fact]
        public void PaidCouponsFromTheStoreAreCreditedAndConfirmed()
        {
            StartInKiosk();
            Click("BuyPremiumPack5");
            Until(() => Shows("coupons_small"), "the store's coupons");
            Billing.BillingClient.AnswerPaid = true;

            Click("coupons_small");
            Until(() => User.Bills == 20 && Shows("PurchaseConfirmationPopup(Clone)"), "the credited coupons");
            Assert.Equal(1, Sent("buy_product"));
            Assert.Equal(20, Server.GetPlayer(User.PlayerID).Bills);
        }

        [Fact]
        public void ServerErrorToAPackPurchaseUnlocksTheKiosk()
        {
            StartInKiosk();
            Server.FailNextAction = "open_booster_pack";
            Server.FailNextWith = GameServer.Server.NotEnough;

            // The buy turns PvP off until its answer; the refusal turns it back on.
            Click("BuyStandardPack1");
            Until(() => Sent("open_booster_pack") == 1 && User.PVP.IsAvailable, "the refused purchase");
            Assert.Equal(500, User.Coins);

            Click("BuyStandardPack1");
            Until(() => User.Coins == 400, "the second purchase");
            Assert.Equal(2, Sent("open_booster_pack"));
        }

        [Fact]
        public void ReadyFreePackLightsTheBattleTab()
        {
            StartInKiosk();

            Assert.True(Shows("FreePackBadge"));
            Assert.False(Shows("PrizePackBadge"));
        }

        [Fact]
        public void PackPriceIsInCoinsForStandardAndCouponsForPremiumPacks()
        {
            StartInKiosk();
            int coins, coupons;

            StoreManager.Instance.GetPrice(5, false, out coins, out coupons);
            Assert.Equal(new[] { 450, 0 }, new[] { coins, coupons });
            StoreManager.Instance.GetPrice(1, true, out coins, out coupons);
            Assert.Equal(new[] { 0, 5 }, new[] { coins, coupons });
        }
    }
}
