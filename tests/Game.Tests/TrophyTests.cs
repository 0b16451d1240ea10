/*
 * Drives the game through its UI against a test server to check the Trophy space: claiming a
 * finished mission, unlocking a locked slot by video, the trophy badge after a flip, the
 * leaderboard after an error reply, and achievements with and without Google Play sign-in. Every
 * test registers a guest, seeds or reads that player's server record through ServerPlayer, then
 * clicks and waits with Until for the UI or server to reach the expected state. Dispose clears the
 * shared video flag, Play Games sign-in and GPG_USER_ID so no test inherits another's state.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The Trophy space, the achievements and Google Play sign-in, from a new guest's start. The
    // guest's first mission slot holds "flip 10 caps" for 100 coins.
    public class TrophyTests : GameTest
    {
        public override void Dispose()
        {
            Supersonic.ClosedEarly = false;
            // PlayGamesPlatform.Instance is shared, so signing out keeps a later test from seeing
            // this one's sign-in or unlocks.
            PlayGamesPlatform.Instance.SignOut();
            Environment.SetEnvironmentVariable("GPG_USER_ID", null);
            base.Dispose();
        }

        /// <summary>
        /// Looks the player up on each read, so tests edit and inspect the server's current record
        /// for this user.
        /// </summary>
        private GameServer.Player ServerPlayer { get { return Server.GetPlayer(User.PlayerID); } }

        private void OpenTrophySpace()
        {
            UntilMainScreen();
            Click("ButtonTrophy");
            // Waits for the camera to stop as well as the popup, so later clicks land on a settled
            // space.
            Until(() => Shows("TrophySpacePopup(Clone)") && !SpaceManager.Instance.IsCameraMoving(), "the trophy space");
        }

        [Fact]
        public void FinishedMissionIsClaimedAndPaysItsReward()
        {
            RegisterGuest();
            // A value of 10 meets "flip 10 caps", so slot 1 is already finished when the game
            // starts.
            ServerPlayer.Missions.First(slot => slot.MissionId == 1).ConditionValue = 10;
            StartGame();
            OpenTrophySpace();
            Click("MissionsButton");
            Until(() => Shows("ClaimButton1"), "the finished mission");
            int coins = User.Coins;

            Click("ClaimButton1");
            // If coins was 250, this waits for 350 on the client and then expects 350 on the
            // server.
            Until(() => User.Coins == coins + 100, "the mission's reward");
            Assert.Equal(coins + 100, ServerPlayer.Coins);
            Assert.DoesNotContain(ServerPlayer.Missions, slot => slot.MissionId == 1);
        }

        [Fact]
        public void LockedSlotOpensOnlyForAVideoWatchedToItsEnd()
        {
            RegisterGuest();
            OpenTrophySpace();
            Click("MissionsButton");
            Until(() => Shows("WatchButton3"), "the locked slot");

            // Both clicks with the video closed early must send no unlock_mission; the third,
            // watched to the end, sends exactly one.
            Supersonic.ClosedEarly = true;
            Click("WatchButton3");
            Click("WatchButton3");
            Assert.Equal(0, Sent("unlock_mission"));

            Supersonic.ClosedEarly = false;
            Click("WatchButton3");
            Until(() => Shows("ChangeButton3"), "the unlocked slot");
            Assert.Equal(1, Sent("unlock_mission"));
        }

        [Fact]
        public void FlippingTheMissionsLastCapLightsTheTrophyBadge()
        {
            RegisterGuest();
            UntilMainScreen();
            // At 9 of 10, the single flip below brings the mission to 10 of 10.
            ServerPlayer.Missions.First(slot => slot.MissionId == 1).ConditionValue = 9;

            Player.Player.Flip(1);
            Touch(540, 960);
            Until(() => Shows("MissionBadge"), "the trophy badge");
        }

        [Fact]
        public void LeaderboardShowsTheUsersRankAndAnErrorReplyLeavesItUsable()
        {
            RegisterGuest();
            OpenTrophySpace();

            Click("LeaderboardButton");
            Until(() => Shows("rankNumber") && TextOf("rankNumber") == "1", "the user's rank");

            // Only the next get_leaderboard fails; waiting for the second request ensures the
            // refusal arrived before checking that Close still works.
            Server.FailNextAction = "get_leaderboard";
            Server.FailNextWith = GameServer.Server.BadRequest;
            Click("GlobalButton");
            Until(() => Sent("get_leaderboard") == 2, "the refused board");
            Click("CloseButton");
            Until(() => !Shows("LeaderboardPopup(Clone)"), "the closed leaderboard");
        }

        [Fact]
        public void ReachedAchievementIsSavedAndUnlockedOnGooglePlayWhileSignedIn()
        {
            Environment.SetEnvironmentVariable("GPG_USER_ID", "g1");
            RegisterGuest();
            UntilMainScreen();

            Click("ButtonKiosk");
            Until(() => PlayGamesPlatform.Instance.UnlockedAchievements.Contains("ACH_SLAMMER_1"), "the unlocked achievement");
            // The server stores the game's own id "slammer_1" with finish_update 1, while Google
            // Play receives "ACH_SLAMMER_1".
            Until(() => ServerPlayer.Achievements.Any(a => (string)a["achievement_id"] == "slammer_1" && (int)a["finish_update"] == 1), "the saved achievement");
        }

        [Fact]
        public void WithoutGooglePlaySignInIsRefusedAndNothingIsUnlocked()
        {
            RegisterGuest();
            UntilMainScreen();

            Click("ButtonKiosk");
            Until(() => ServerPlayer.Achievements.Any(a => (string)a["achievement_id"] == "slammer_1"), "the saved achievement");
            Assert.False(GooglePlayServiceManager.Getinstance().IsSignin);
            Assert.Empty(PlayGamesPlatform.Instance.UnlockedAchievements);
        }
    }
}
