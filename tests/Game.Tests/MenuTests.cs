/*
 * Each test registers a player, opens the settings menu through OpenMenu, clicks one of its
 * controls and then checks the game, the server or a sound source. A Facebook log-in is simulated
 * through the FB_USER_ID environment variable. RegisterFacebook and one test set it, and Dispose
 * clears it so later tests start without it. Linking and replacing accounts send the game back
 * through the loader scene, so those tests wait in UntilRestarted before they reopen the menu or
 * read the user.
 */
using System;
using Object = UnityEngine.Object;
using System.Linq;
using backend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The settings menu, opened from the main screen's menu button.
    public class MenuTests : GameTest
    {
        public override void Dispose()
        {
            // The variable belongs to the whole process, so it is cleared before the base
            // teardown; otherwise the next test in the run would start with a Facebook id.
            Environment.SetEnvironmentVariable("FB_USER_ID", null);
            base.Dispose();
        }

        // A player registered through Facebook at the welcome screen.
        private void RegisterFacebook(string fbId)
        {
            // The id must be set before StartGame, so that the welcome popup's PlayButton logs in
            // under it rather than as a guest.
            Environment.SetEnvironmentVariable("FB_USER_ID", fbId);
            StartGame();
            Until(() => Shows("PlayButton"), "the welcome popup");
            Click("PlayButton");
            Until(() => LoggedIn, "the Facebook registration");
        }

        private void UntilRestarted()
        {
            // There are two waits because the player was already logged in before the restart;
            // checking LoggedIn alone could pass at once, before the loader scene had run again.
            Until(() => Engine.ActiveScene == "LoaderScene", "the restart");
            Until(() => LoggedIn, "the log-in after the restart");
        }
        private void OpenMenu()
        {
            UntilMainScreen();
            Click("MenuButton");
            // ToggleMusic showing is what marks the menu as open. The extra frame below comes
            // before any test clicks a toggle.
            Until(() => Shows("ToggleMusic"), "the menu");
            Engine.Step(Player.Player.FrameTime);
        }

        [Fact]
        public void MusicToggleIsKeptAcrossStarts()
        {
            RegisterGuest();
            OpenMenu();
            // Music starts on in a new guest's game, so one click returns the text for the toggle
            // turned off.
            Assert.Equal("ToggleMusic is off", Player.Player.Click("ToggleMusic"));

            // The menu is reopened after a new start, so the toggle's isOn state shows that the
            // setting survived the restart and does not just reflect the menu left open.
            StartGame();
            OpenMenu();
            Assert.False(Object.FindObjectsOfType<Toggle>().Single(t => t.name == "ToggleMusic").isOn);
        }

        [Fact]
        public void SupportOpensTheFeedbackSentPopup()
        {
            RegisterGuest();
            OpenMenu();

            Click("SupportButton");
            // Both parts must hold: the feedback popup is shown and the menu popup is closed.
            Until(() => Shows("FeedbackSentPopup(Clone)") && !Shows("MenuPopup(Clone)"), "the feedback popup");
        }

        [Fact]
        public void GuestLinksToFacebookFromTheMenu()
        {
            RegisterGuest();
            string guest = User.PlayerID;
            // The id is set after the guest is registered, so the guest is created without
            // Facebook and LoginButton then links "fbm" to that same account.
            Environment.SetEnvironmentVariable("FB_USER_ID", "fbm");
            OpenMenu();

            Click("LoginButton");
            UntilRestarted();
            // The Facebook lookup returns the guest's own player id, which shows that linking kept
            // the guest's account instead of making a new player.
            Assert.Equal(guest, Server.GetPlayerByFacebookId("fbm").PlayerId);
            Assert.Equal("fbm", User.FacebookID);
            OpenMenu();
            Assert.True(Shows("LogoutButton") && !Shows("LoginButton"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReplaceAccountsPopupKeepsTheChosenProgress(bool keepFacebook)
        {
            RegisterFacebook("fbr");
            string facebookPlayer = User.PlayerID;
            // Resetting UserManager and registering a guest gives a second account on the same
            // device, while FB_USER_ID still holds "fbr", which the Facebook player already owns;
            // LoginButton then asks which progress to keep.
            UserManager.Instance.Reset();
            RegisterGuest();
            string guest = User.PlayerID;
            OpenMenu();

            Click("LoginButton");
            Until(() => Shows("ReplaceAccountsPopup(Clone)"), "the account choice");
            if (!keepFacebook)
            {
                // One frame is stepped before the click; turning GuestToggle on chooses the guest,
                // and leaving it alone keeps the Facebook player.
                Engine.Step(Player.Player.FrameTime);
                Assert.Equal("GuestToggle is on", Player.Player.Click("GuestToggle"));
            }
            Click("OKButton");
            UntilRestarted();
            string kept = keepFacebook ? facebookPlayer : guest;
            Assert.Equal(kept, User.PlayerID);
            Assert.Equal("fbr", User.FacebookID);
            // Either way, "fbr" ends up on the kept player, both in the game and on the server.
            Assert.Equal(kept, Server.GetPlayerByFacebookId("fbr").PlayerId);
        }

        [Fact]
        public void LogOutReturnsToTheWelcomeScreenAndTheNextStartAsksAgain()
        {
            RegisterFacebook("fbo");
            OpenMenu();

            Click("LogoutButton");
            Until(() => Engine.ActiveScene == "WelcomeScene" && Shows("GuestButton"), "the welcome screen");
            StartGame();
            Until(() => Shows("GuestButton"), "the welcome screen");
            // After logging out, the next start asks again at the welcome screen instead of
            // logging in from a stored account.
            Assert.False(Main.Instance.AccountLogin);
        }

        [Fact]
        public void MutedEffectsAreSkippedAndUnmutedOnesPlay()
        {
            RegisterGuest();
            OpenMenu();
            // The first pooled source is the one checked, so the test relies on Play using that
            // source for LevelUp.
            AudioSource source = SoundManager.Instance.sourcesPool[0];
            // The scene's clip for the sound, blank here.
            SoundManager.Instance.sounds.First(sound => sound.name == "LevelUp").clip = new AudioClip();

            Assert.Equal("ToggleSound is off", Player.Player.Click("ToggleSound"));
            // The source is stopped first so that an earlier sound still playing cannot make the
            // muted check fail.
            source.Stop();
            SoundManager.Instance.Play("LevelUp");
            Assert.False(source.isPlaying);
            Assert.Equal("ToggleSound is on", Player.Player.Click("ToggleSound"));
            SoundManager.Instance.Play("LevelUp");
            Assert.True(source.isPlaying);
        }
    }
}
