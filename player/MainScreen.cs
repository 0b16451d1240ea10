// The start: the main screen's UI objects, which Unity keeps in the main scene: the top panel
// (level, EXP, coins, coupons, slams and refill countdown, menu button), the bottom tab bar with its
// badges, and the scene objects they read (UserDataHelper, ProfilePicFactory, SlamUpdator).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Player.Scenes;

namespace Player
{
    public static class MainScreen
    {
        // The tabs: button name and the space each one changes to.
        private static readonly string[][] Tabs =
        {
            new[] { "ButtonSolo", "Solo" },
            new[] { "ButtonBattle", "Streets" },
            new[] { "ButtonCollections", "Collection" },
            new[] { "ButtonKiosk", "Kiosk" },
            new[] { "ButtonTrophy", "Trophy" }
        };

        // Returns the UI root, a canvas holding both panels (MainSceneUIManager's "Popup" panel).
        public static GameObject Build(Transform parent)
        {
            Child<UserDataHelper>(parent, "UserDataHelper");
            Child<ProfilePicFactory>(parent, "ProfilePicFactory");
            Child<SlamUpdator>(parent, "SlamUpdator");

            MainSceneUIManager ui = Child<MainSceneUIManager>(parent, "MainSceneUI");
            ui.gameObject.AddComponent<Canvas>();
            RectTransform top = Panel(ui.transform, "TopPanel");
            RectTransform bottom = Panel(ui.transform, "BottomPanel");
            Set(ui, "uiElements", new[] { top, bottom, (RectTransform)ui.transform });

            // Top panel. Each counter's second child is where flying coins, coupons and slams land
            // (RewardCoinManager, PurchaseConfirmationPopup).
            Transform level = Panel(top, "LevelDisplay");
            Set(ui, "levelText", Child<Text>(level, "LevelText"));
            Set(ui, "expBar", Child<Image>(level, "ExpBar"));
            Set(ui, "expText", Child<Text>(level, "ExpText"));
            Set(ui, "coinText", Counter<CoinCounter>(top, "CoinCounter", "CoinText", "CoinIcon", "CoinCounterAddCoinButton"));
            Set(ui, "couponText", Counter<CouponCounter>(top, "CouponCounter", "CouponText", "CouponIcon", "CouponDisplayAddCouponButton"));
            Set(ui, "slamText", Counter<SlamCounter>(top, "SlamCounter", "SlamText", "SlamIcon", "SlamCounterAddSlamButton"));
            Set(ui, "slamTimerText", Child<Text>(top.Find("SlamCounter"), "SlamTimerText"));
            Child<Button>(top, "MenuButton");
            Set(ui, "multiplayerAvatarPanel", Panel(top, "MultiplayerAvatars"));

            // Bottom panel: the tabs, each with a NavigationButton on its Button, and their badges.
            BottomNavigationController navigation = bottom.gameObject.AddComponent<BottomNavigationController>();
            NavigationButton[] buttons = new NavigationButton[Tabs.Length];
            for (int i = 0; i < Tabs.Length; i++)
            {
                buttons[i] = Child<NavigationButton>(bottom, Tabs[i][0]);
                buttons[i].gameObject.AddComponent<Button>();
                buttons[i].gameObject.AddComponent<Animator>();
                Set(buttons[i], "spaceId", Tabs[i][1]);
            }
            Set(navigation, "navigationButton", buttons);

            BattleButtonNotificationController battle = buttons[1].gameObject.AddComponent<BattleButtonNotificationController>();
            Set(battle, "notificationFreePack", Badge(battle.transform, "FreePackBadge"));
            Set(battle, "notificationPrizePack", Badge(battle.transform, "PrizePackBadge"));
            Set(navigation, "battleButtonNotificationController", battle);

            CollectionsButtonNotificationController collections = buttons[2].gameObject.AddComponent<CollectionsButtonNotificationController>();
            RectTransform newCaps = Badge(collections.transform, "NewCapsBadge");
            Set(collections, "notificationNewCaps", newCaps);
            Set(collections, "capNotificationText", Child<Text>(newCaps, "NewCapsText"));
            Set(collections, "slammerNotification", Badge(collections.transform, "SlammerBadge"));
            Set(collections, "normalSet", Panel(collections.transform, "NormalSet"));
            Set(navigation, "collectionsButtonNotificationController", collections);

            KioskButtonNotificationController kiosk = buttons[3].gameObject.AddComponent<KioskButtonNotificationController>();
            Set(kiosk, "notificationNewCoin", Badge(kiosk.transform, "NewCoinBadge"));
            Set(kiosk, "notificationNewCoupon", Badge(kiosk.transform, "NewCouponBadge"));
            Set(navigation, "kioskButtonNotificationController", kiosk);

            TrophyButtonNotificationController trophy = buttons[4].gameObject.AddComponent<TrophyButtonNotificationController>();
            Set(trophy, "notificationMission", Badge(trophy.transform, "MissionBadge"));
            Set(navigation, "trophyNotificationController", trophy);

            CarouselRig carousel = Child<CarouselRig>(ui.transform, "CarouselRig");
            carousel.cam = UnityEngine.Camera.main;
            ui.carouselRig = carousel;

            return ui.gameObject;
        }

        // A counter object: its text, its icon (the landing point) and its add button, in that
        // order, with an Animator that its AnimTrigger fires.
        private static Text Counter<T>(Transform top, string name, string text, string icon, string button) where T : CurrencyCounter
        {
            T counter = Child<T>(top, name);
            counter.gameObject.AddComponent<Animator>();
            counter.AnimTrigger = counter.gameObject.AddComponent<AnimTrigger>();
            Text counterText = Child<Text>(counter.transform, text);
            Child<Image>(counter.transform, icon);
            Child<Button>(counter.transform, button);
            return counterText;
        }

        // A badge starts hidden.
        private static RectTransform Badge(Transform parent, string name)
        {
            RectTransform badge = (RectTransform)Child<Image>(parent, name).transform;
            badge.gameObject.SetActive(false);
            return badge;
        }

        // ShareManager, with the follow-us links its Inspector holds (browser links only, no app links).
        public static void Share()
        {
            ShareManager share = new GameObject("ShareManager").AddComponent<ShareManager>();
            Type setting = typeof(ShareManager).GetNestedType("FollowUsSetting", BindingFlags.NonPublic);
            Array links = Array.CreateInstance(setting, 3);
            foreach (ShareManager.SocialType type in Enum.GetValues(typeof(ShareManager.SocialType)))
            {
                object link = Activator.CreateInstance(setting);
                Set(link, "socialType", type);
                Set(link, "url", "https://" + type.ToString().ToLower() + ".example/caps");
                links.SetValue(link, (int)type);
            }
            Set(share, "followUsSettings", links);
            Social.Share(share);
        }
    }
}
