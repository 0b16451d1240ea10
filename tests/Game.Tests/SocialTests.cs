using System;
using System.Linq;
using backend;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Sharing, rate us and the invites for slams, from the start. The Facebook stand-in logs the
    // requests and shares it is given; the game data pays 5 slams per friend invited and 100 coins
    // of install or referral reward.
    public class SocialTests : GameTest
    {
        // The engine's log (Engine.Reset drops logMessageReceived's listeners at each start).
        private readonly System.IO.StringWriter log = new System.IO.StringWriter();

        public SocialTests()
        {
            // Set in the constructor, before any step starts the engine, so every log line of the
            // test is captured.
            Engine.LogWriter = log;
        }

        public override void Dispose()
        {
            // xUnit calls Dispose after each test, and clearing both variables keeps one test's
            // identity and friends out of the next.
            Environment.SetEnvironmentVariable("FB_USER_ID", null);
            Environment.SetEnvironmentVariable("FB_FRIENDS", null);
            base.Dispose();
        }

        /// <summary>
        /// Looked up again on each use from the client's current PlayerID, so after a second
        /// registration it follows the new account.
        /// </summary>
        private GameServer.Player ServerPlayer { get { return Server.GetPlayer(User.PlayerID); } }

        private bool Logged(string text)
        {
            // A substring search over everything logged since the constructor, so a match can come
            // from any earlier step.
            return log.ToString().Contains(text);
        }

        // A player registered through Facebook at the welcome screen, on the main screen.
        private void RegisterFacebook(string fbId, string friends = null)
        {
            // Friends are given as id:Name pairs separated by commas, and a null value removes the
            // variable.
            Environment.SetEnvironmentVariable("FB_USER_ID", fbId);
            Environment.SetEnvironmentVariable("FB_FRIENDS", friends);
            StartGame();
            Until(() => Shows("PlayButton"), "the welcome popup");
            Click("PlayButton");
            Until(() => LoggedIn, "the Facebook registration");
            UntilMainScreen();
        }

        private bool? Invite()
        {
            // Null means the callback has not run yet; true or false is the invite's answer.
            bool? done = null;
            InviteManager.Instance.InviteForSlams(success => done = success, "test");
            Until(() => done != null, "the invite's answer");
            return done;
        }

        private void Wait(float seconds)
        {
            // Measured in the engine's Time.time, so it advances only as Until steps the game.
            float end = Time.time + seconds;
            Until(() => Time.time > end, seconds + " s", 0.1f);
        }

        [Fact]
        public void LevelUpShareReachesFacebookWithTheLevel()
        {
            RegisterFacebook("fb1");
            // Level 3 with 19 EXP is set on the server and loaded by the restart, so one flipped
            // cap's EXP takes the player to level 4, the level the share's image link names.
            ServerPlayer.Level = 3;
            ServerPlayer.Xp = 19;
            StartGame();
            UntilMainScreen();

            Player.Player.Flip(1);
            Touch(540, 960);
            Until(() => Shows("LevelUpPopup(Clone)"), "the level-up popup", 0.1f);
            Click("ShareButton");
            Until(() => Logged("FB.ShareLink https://caps.example/"), "the share");
            Assert.True(Logged("https://caps.example/levels/4.png"));
        }

        [Fact]
        public void FiveStarsOpenTheStoreLinkAndTwoOpenFeedbackPopup()
        {
            RegisterGuest();
            UntilMainScreen();

            RateUsController.Instance.SpawnRateUsPopup();
            // Two stars then confirm lead to the feedback popup; cancelling it leaves the player
            // unrated.
            Click("Stars02");
            Click("ConfirmButton");
            Until(() => Shows("FeedbackPopup(Clone)") && !Shows("RateUsPopup(Clone)"), "the feedback popup");
            Click("CancelButton");
            Assert.False(RateUsController.Instance.CheckAlreadyRate());

            RateUsController.Instance.SpawnRateUsPopup();
            Click("Stars05");
            Click("ConfirmButton");
            Until(() => Logged("OpenURL: market://details?id=") && Shows("FeedbackSentPopup(Clone)"), "the store link");
            Assert.True(RateUsController.Instance.CheckAlreadyRate());
        }

        [Fact]
        public void RateUsAsksOnlyWhileWaitingAndNotRated()
        {
            RegisterGuest();
            UntilMainScreen();
            RateUsController rateUs = RateUsController.Instance;

            // A new player is not waiting for the popup, so no prompt is due yet.
            Assert.False(rateUs.CheckShouldRateUs());
            rateUs.SetWaitToSpawnPopup(true);
            Assert.True(rateUs.CheckShouldRateUs());
            // Opening the popup ends the wait.
            rateUs.SpawnRateUsPopup();
            Until(() => Shows("RateUsPopup(Clone)"), "the rate-us popup");
            // One frame lets the opened popup clear the wait before it is checked.
            Engine.Step(Player.Player.FrameTime);
            Assert.False(rateUs.CheckShouldRateUs());
            rateUs.SetWaitToSpawnPopup(true);
            rateUs.SetAlreadyRated(true);
            Assert.False(rateUs.CheckShouldRateUs());
            // Exactly the set number of wins (5), not more.
            Assert.False(rateUs.CheckTotalWinCondition());
        }

        private static string[] Names()
        {
            // Reads the text of each NameLabel in the scene and sorts it, so the comparison does
            // not depend on row order.
            return UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.name == "NameLabel").Select(t => t.text).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void InvitingTwoFriendsAfterRunningOutOfSlamsPaysTheServersSlams()
        {
            // Two friends, and a single slam that the centre touch below spends.
            RegisterFacebook("fb1", "f1:Bo Day,f2:Cy Lee");
            ServerPlayer.Slams = 1;
            StartGame();
            UntilMainScreen();
            Touch(540, 960);
            Until(() => Shows("OutOfSlamsPopup(Clone)"), "the out-of-slams popup");
            Engine.Step(Player.Player.FrameTime);
            // Close waits for the video check's answer.
            Until(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Last(b => b.name == "CloseButton").interactable, "the video check");
            // Closing the out-of-slams popup leads on to the invite popup.
            Click("CloseButton");
            Until(() => Shows("InvitePopup(Clone)"), "the invite popup");
            Click("InviteButton");
            Until(() => Shows("InviteForSlamsPopup(Clone)") && !Shows("InvitePopup(Clone)"), "the friend list");
            Until(() => Names().Length == 2, "the friends' rows");
            Assert.Equal(new[] { "Bo Day", "Cy Lee" }, Names());

            // Pressed with no friend selected, the list stays open and nothing is sent.
            Click("InviteButton");
            Engine.Step(Player.Player.FrameTime);
            Assert.True(Shows("InviteForSlamsPopup(Clone)"));
            Click("SelectAllButton");
            Click("InviteButton");
            // Waits until the top panel shows the server's slam count.
            Until(() => Shows("InviteSentPopup(Clone)") && TextOf("SlamText") == ServerPlayer.Slams.ToString(), "the slams");
            Assert.True(Logged("FB.AppRequest") && Logged(" to f1,f2"));
            Assert.Equal(1, Sent("send_facebook_invite"));
            // One slam spent from 1 leaves 0, then two friends at 5 each give 10.
            Assert.Equal(10, User.Slams);
        }

        [Fact]
        public void ARefusedInviteStartsNoCooldownAndAFriendInTheCooldownIsNotPaidAgain()
        {
            RegisterFacebook("fb1", "f1:Bo");
            Server.FailNextAction = "send_facebook_invite";
            // Only the next send_facebook_invite is answered with 500.
            Server.FailNextWith = 500;
            Assert.False(Invite());
            // The refused first invite started no cooldown, so this one is sent and paid, and the
            // third falls inside the cooldown without a send.
            Assert.True(Invite());
            Assert.True(Invite());
            Assert.Equal(2, Sent("send_facebook_invite"));
            // 15 reflects a single payment of 5 slams.
            Assert.Equal(15, ServerPlayer.Slams);
        }

        [Fact]
        public void AFailedInviteIsResentAtTheNextStartAndOnlyItsSuccessShowsInviteSentPopup()
        {
            RegisterFacebook("fb1", "f1:Bo");
            Server.FailNextAction = "send_facebook_invite";
            Server.FailNextWith = 500;
            Assert.False(Invite());

            // The resend at the next start is refused as well; the send after it succeeds.
            Server.FailNextWith = 500;
            StartGame();
            UntilMainScreen();
            Until(() => Sent("send_facebook_invite") == 2, "the failed resend", 0.1f);
            // Five seconds with no InviteSentPopup show that the failed resend raised none.
            Wait(5);
            Assert.False(Shows("InviteSentPopup(Clone)"));
            Until(() => Shows("InviteSentPopup(Clone)"), "the resend's success", 0.1f);
            Assert.Equal(3, Sent("send_facebook_invite"));
            Assert.Equal(15, ServerPlayer.Slams);
            // The friend paid for is in the cooldown.
            Assert.True(Invite());
            // Still three sends: the invite inside the cooldown is answered without reaching the
            // server.
            Assert.Equal(3, Sent("send_facebook_invite"));
        }

        [Fact]
        public void AFriendWhoJoinsThroughTheInviteClaimsTheInstallRewardOnce()
        {
            RegisterFacebook("fb1", "f2:Cy");
            // Kept before the reset, since User switches to the second account.
            string inviter = User.PlayerID;
            Assert.True(Invite());
            // The reset lets the next registration create a separate account for f2.
            UserManager.Instance.Reset();

            RegisterFacebook("f2");
            // The new account's coins reach 600 with the 100-coin install reward, and the
            // inviter's record gets 100 as well.
            Until(() => Shows("ReferralInstallPopup(Clone)") && User.Coins == 600, "the install reward");
            Assert.Equal(100, Server.GetPlayer(inviter).ReferralReward);
            Click("OkButton");
            Until(() => TextOf("CoinText") == "600", "the top panel");

            StartGame();
            UntilMainScreen();
            Wait(3);
            // After the restart the reward is not claimed again, so one claim is sent in all.
            Assert.Equal(1, Sent("claim_coin_reward"));
            Assert.Equal(600, ServerPlayer.Coins);
        }

        [Fact]
        public void QuittingFromTheMainScreenThrowsNothing()
        {
            RegisterGuest();
            UntilMainScreen();
            // The tutorial's end, as its last state sets it: the quit schedules the reminders.
            TutorialManager.SetCheckPoint("OnboardingFinished");
            // As in a new process, where no InvitePopup has shown yet.
            InvitePopup.DidShow = false;
            // Only output written after this point is checked, so earlier exceptions in the log do
            // not count.
            int before = log.ToString().Length;
            Application.Quit();
            Engine.Step(Player.Player.FrameTime);
            Assert.DoesNotContain("Exception", log.ToString().Substring(before));
            // The quit scheduled the come-back reminder once the tutorial was marked finished.
            Assert.Contains(NPBinding.NotificationService.GetScheduledLocalNotifications(), n => n.AlertBody.Contains("Come back and get your Slam on"));
        }
    }
}
