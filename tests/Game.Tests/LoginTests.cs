using System;
using backend;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoginTests : GameTest
    {
        public override void Dispose()
        {
            // Environment variables are process-wide, so clearing them keeps a later test's start
            // from logging in through Facebook.
            Environment.SetEnvironmentVariable("FB_USER_ID", null);
            Environment.SetEnvironmentVariable("FB_USER_NAME", null);
            base.Dispose();
        }

        [Fact]
        public void GuestRegistersThenLogsInAgainByPlayerId()
        {
            RegisterGuest();
            string playerID = User.PlayerID;
            Assert.Equal(500, User.Coins);
            Assert.Equal(10, User.Slams);
            // A guest starts with 500 coins and 10 slams, and registering sends register_user
            // once.
            Assert.Equal(1, Sent("register_user"));

            StartGame();
            // The second start finds the saved player and logs in with get_user instead of
            // registering again.
            Until(() => LoggedIn, "the saved guest's log-in");

            Assert.Equal(playerID, User.PlayerID);
            // Still one: the second start reused the saved player id.
            Assert.Equal(1, Sent("register_user"));
            Assert.Equal(1, Sent("get_user"));
        }

        [Fact]
        public void RefusedGuestRegistrationReturnsToTheWelcomePopup()
        {
            StartGame();
            Until(() => Shows("GuestButton"), "the welcome popup");
            Click("GuestButton");
            Until(() => Shows("ContinueButton"), "the guest account popup");
            // The failure is armed only once the popup shows, so it hits the registration that the
            // Continue click sends.
            Server.FailNextAction = "register_user";
            Server.FailNextWith = GameServer.Server.BadRequest;

            Click("ContinueButton");
            Until(() => Shows("GuestButton"), "the welcome popup again");
            // The refused registration leaves the player logged out.
            Assert.False(LoggedIn);
        }

        [Fact]
        public void FacebookUserRegistersThenLogsInAgain()
        {
            Environment.SetEnvironmentVariable("FB_USER_ID", "fb42");
            Environment.SetEnvironmentVariable("FB_USER_NAME", "Ann Lee");
            StartGame();
            Until(() => Shows("PlayButton"), "the welcome popup");
            Click("PlayButton");
            Until(() => LoggedIn, "the Facebook registration");

            Assert.Equal("fb42", User.FacebookID);
            Assert.Equal("Ann Lee", User.DisplayName);
            // The server record for fb42 is the player the game logged in as.
            Assert.Equal(User.PlayerID, Server.GetPlayerByFacebookId("fb42").PlayerId);

            StartGame();
            Until(() => LoggedIn, "the saved Facebook user's log-in");
            Assert.Equal("fb42", User.FacebookID);
            // Only the first start registered; the saved Facebook user logs in without
            // register_user.
            Assert.Equal(1, Sent("register_user"));
        }

        [Fact]
        public void GuestLinksToFacebook()
        {
            RegisterGuest();
            string playerID = User.PlayerID;
            Environment.SetEnvironmentVariable("FB_USER_ID", "fb7");

            // The answer is not needed here; the test waits on the server's record and the scene
            // instead.
            User.LoginFacebookAsGuest((result, other) => { });
            // Linking restarts the game through LoaderScene, so both the link and the scene are
            // awaited together.
            Until(() => Server.GetPlayer(playerID).FbId == "fb7" && Engine.ActiveScene == "LoaderScene", "the link and the restart");
            Until(() => LoggedIn, "the log-in after the restart");

            // Linking keeps the guest's player id and adds the Facebook id to it.
            Assert.Equal(playerID, User.PlayerID);
            Assert.Equal("fb7", User.FacebookID);
        }

        [Fact]
        public void GuestWhoseFacebookHasAnAccountGetsTheSwitchChoice()
        {
            Environment.SetEnvironmentVariable("FB_USER_ID", "fb9");
            StartGame();
            Until(() => Shows("PlayButton"), "the welcome popup");
            Click("PlayButton");
            Until(() => LoggedIn, "the Facebook registration");
            string facebookPlayer = User.PlayerID;
            // Reset forgets the saved Facebook player, and the log-out keeps the guest's
            // registration from going through Facebook.
            UserManager.Instance.Reset();
            FacebookLogOut();

            RegisterGuest();
            User.LoginResult answer = User.LoginResult.Success;
            User other = null;
            User.LoginFacebookAsGuest((result, user) => { answer = result; other = user; });
            Until(() => other != null, "the account check");

            // fb9 already owns an account, so the game offers the switch and hands over that
            // account's user.
            Assert.Equal(User.LoginResult.SwitchAccount, answer);
            Assert.Equal(facebookPlayer, other.PlayerID);
            // The guest's record stays unlinked until the player chooses.
            Assert.Null(Server.GetPlayer(User.PlayerID).FbId);
        }

        [Fact]
        public void LogOutForgetsTheSavedUser()
        {
            RegisterGuest();
            UserManager.Instance.Reset();

            StartGame();
            Until(() => Shows("GuestButton"), "the welcome popup");
            // With the saved user forgotten, the next start asks at the welcome popup instead of
            // logging in.
            Assert.False(Main.Instance.AccountLogin);
            Assert.True(User.IsNewUser);
        }

        [Fact]
        public void ForcedLogoutIsSentAtTheNextStart()
        {
            RegisterGuest();
            UserManager.Instance.ForceLogoutNextSession();

            StartGame();
            Until(() => LoggedIn, "the log-in after the forced logout");
            // The marker from ForceLogoutNextSession makes the next start send force_logout
            // exactly once.
            Assert.Equal(1, Sent("force_logout"));
            // The marker file is deleted once sent, so a later start sends nothing.
            Assert.False(System.IO.File.Exists(Config.LocalDataForceLogoutFile));
        }

        private static void FacebookLogOut()
        {
            FacebookManager.Instance.Logout();
        }
    }
}
