using System.Linq;
using backend;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    // The match of two: against the computer, as the tutorial starts it on street 1 (five caps of
    // rarity 1 from each player), its end, and a dropped or idle opponent.
    public class PvpMatchTests : GameTest
    {
        private static PogsManager Match { get { return PogsManager.Instance; } }

        private static bool MyTurn { get { return Match.MatchStarted && Match.CurrentPlayer.Id == User.PlayerID && !Match.IsSlamming; } }

        // The tutorial's battle step turns the computer on (EnableAIOpponent); then street 1's play
        // button starts the match against it.
        private void StartAIMatch()
        {
            RegisterGuest();
            Server.GetPlayer(User.PlayerID).Caps[1] = 5;
            StartGame();
            UntilMainScreen();
            TutorialManager.Instance.ReadyForAIMatch();
            Assert.True(SpaceController.Instance.EnableAIPvP);
            Click("ButtonBattle");
            Until(() => Shows("PlayButton.1"), "the street's card");
            Click("PlayButton.1");
            Until(() => Match != null && Match.IsPlayingWithAI && Match.MatchStarted, "the coin toss");
        }

        // The person's slam: caps turned face up stand for what physics would do.
        private void Slam(int caps)
        {
            Until(() => MyTurn, "the player's turn");
            int flips = GameplayStats.Instance.CurrentMatch.Flips.Count;
            Player.Player.Flip(caps);
            Touch(540, 960);
            Until(() => GameplayStats.Instance.CurrentMatch.Flips.Count == flips + 1, "the slam");
        }

        [Fact]
        public void MatchAgainstTheComputerPassesTurnsPaysTheCapsAndAsksForARematch()
        {
            StartAIMatch();
            Assert.Equal("Multi", SpaceManager.Instance.CurrentSpace.SpaceId);
            Assert.Equal(10, PogsSpawner.Instance.Pogs.Count);
            Until(() => Sent("start_pvp_match") == 1, "start_pvp_match");

            Slam(2);
            Assert.Equal("Nice slam!", TextOf("GratificationText"));
            // The computer's slam takes the cap that lands face up in its turn.
            Assert.Equal(PogsManager.AIPlayerId, Match.CurrentPlayer.Id);
            Player.Player.Flip(1);
            Until(() => MyTurn, "the computer's slam");
            Assert.Single(PogsManager.GetPogsWon(1));

            Click("ChatButton");
            Click("TauntButton0");
            Until(() => Shows("HostTauntText"), "the taunt's bubble");
            Assert.Equal("Nice!", TextOf("HostTauntText"));

            GameServer.Player me = Server.GetPlayer(User.PlayerID);
            int caps = me.Caps.Values.Sum();
            Slam(7);
            Until(() => Shows("ResultPopup(Clone)") && Sent("end_pvp_match") == 1 && Sent("reconnect_pvp") == 1, "the result");
            Until(() => TextOf("opponentScoreText") == "1", "the scores");
            Assert.Equal("9", TextOf("playerScoreText"));
            Assert.Equal("9", TextOf("playerWonCapsText"));
            Assert.Equal(GameplayStats.Instance.CurrentMatch.Flips.Count, Sent("flip_pvp_mode"));
            Assert.Equal(1, me.TotalWin);
            // The stack alternates the player's caps and the computer's, the computer's on top: the
            // player took four of the computer's, and the computer one of its own.
            Assert.Equal(caps + 4, me.Caps.Values.Sum());

            Click("AcceptButton");
            Assert.True(Match.RematchRequestSent);
            Assert.False(Match.RematchRequestReceived);
        }

        // The computer's slam: what lands face up while it thinks is what it takes.
        private void ComputerSlam(int caps)
        {
            Until(() => Match.MatchStarted && Match.CurrentPlayer.IsAI && !Match.IsSlamming, "the computer's turn");
            int flips = GameplayStats.Instance.CurrentMatch.Flips.Count;
            Player.Player.Flip(caps);
            Until(() => GameplayStats.Instance.CurrentMatch.Flips.Count == flips + 1, "the computer's slam");
        }

        [Fact]
        public void LoserGivesTheCapsTheWinnerFlipped()
        {
            StartAIMatch();
            GameServer.Player me = Server.GetPlayer(User.PlayerID);
            int caps = me.Caps.Values.Sum();
            if (Match.CurrentPlayer.IsAI)
            {
                ComputerSlam(0);
            }
            Slam(0);
            Assert.Equal("Missed!", TextOf("GratificationText"));
            ComputerSlam(10);

            Until(() => Shows("ResultPopup(Clone)") && Sent("reconnect_pvp") == 1, "the result");
            Until(() => TextOf("opponentScoreText") == "10", "the scores");
            Assert.Equal("0", TextOf("playerScoreText"));
            Assert.Equal(1, me.TotalLose);
            Assert.Equal(caps - 5, me.Caps.Values.Sum());
        }

        [Fact]
        public void DroppedOpponentIsWaitedForFromTheServersStateThenGone()
        {
            StartAIMatch();
            if (Match.CurrentPlayer.IsAI)
            {
                ComputerSlam(0);
            }
            Slam(2);
            GameServer.Player me = Server.GetPlayer(User.PlayerID);
            int caps = me.Caps.Values.Sum();

            // The server tells that the opponent left the match.
            Server.PushTo(User.PlayerID, "{\"action\":\"CANCELLED_MATCH\"}");
            Until(() => Sent("reconnect_pvp") == 1 && SpaceController.Instance.DataToReconnect != null, "the match's state");
            PogsManager.ReconnectData state = SpaceController.Instance.DataToReconnect;
            Assert.Equal(User.PlayerID, state.hostId);
            Assert.Equal(PogsManager.AIPlayerId, state.clientId);
            Assert.Equal(2, state.hostFlippedPogs.Count);
            // Each cap flipped leaves the stack, and only that copy: two of the ten are gone.
            Assert.Equal(8, state.remainingPogs.Count);
            Assert.Empty(state.clientFlippedPogs);
            Assert.True(state.clientStart);

            // Nobody comes back to the room: the opponent is gone and the player takes every cap.
            Until(() => Shows("OpponentGonePopup(Clone)"), "the reconnect's timeout", 0.25f);
            Until(() => Sent("end_pvp_match_take_all_caps") == 1 && me.TotalWin == 1, "the match's end");
            Assert.Equal(caps + 5, me.Caps.Values.Sum());
            Click("OkButton");
            Until(() => Shows("ResultPopup(Clone)"), "the result");
        }

        [Fact]
        public void OpponentGoneIdleEndsTheMatch()
        {
            StartAIMatch();
            if (Match.CurrentPlayer.IsAI)
            {
                ComputerSlam(0);
            }
            // A computer that thinks longer than a turn lasts stands for an opponent gone idle.
            Match.AIThinkTime = Match.TurnTimeout + 1f;
            Slam(1);

            Until(() => Shows("OpponentGonePopup(Clone)"), "the opponent's idle timeout", 0.25f);
            Assert.Equal(PogsManager.EndMatchReason.OpponentIdleTimeout, PogsManager.MatchEndReason);
            Until(() => Sent("end_pvp_match_take_all_caps") == 1 && Server.GetPlayer(User.PlayerID).TotalWin == 1, "the match's end");
            Click("OkButton");
            Until(() => Shows("ResultPopup(Clone)"), "the result");
        }

        [Fact]
        public void TheHostsReadOfItsOpponentLeavesItsOwnPackClockAlone()
        {
            RegisterGuest();
            UntilMainScreen();
            float ownClock = User.LastRewardPacksData.LocalTime;
            User opponent = null;

            User.GetOpponent(User.PlayerID, o => opponent = o);
            Until(() => opponent != null, "the opponent");
            Assert.Equal(ownClock, User.LastRewardPacksData.LocalTime);
            Assert.True(opponent.LastRewardPacksData.LocalTime > ownClock);
        }

        [Fact]
        public void ReconnectDataCountsEachFlippedCapAndDropsFlippedIdsFromTheStack()
        {
            JObject json = JObject.Parse("{\"match_state\":{\"a\":[\"1\",\"1\",\"2\"],\"b\":[\"3\",\"4\"]},"
                + "\"caps_flipped_owned\":{\"a\":{\"1\":1},\"b\":{}},\"caps_flipped_not_owned\":{\"a\":{},\"b\":{\"2\":1,\"3\":0}}}");

            PVPReconnectData data = PVPReconnectData.Deserialize("a", "b", json);

            Assert.Equal(new[] { "1/a" }, data.FlippedCaps["a"].Select(c => c.id + "/" + c.owner));
            // b flipped a's cap 2; a count of 0 adds nothing.
            Assert.Equal(new[] { "2/a" }, data.FlippedCaps["b"].Select(c => c.id + "/" + c.owner));
            // Only one of a's 1s goes with the one flipped.
            Assert.Equal(new[] { "1/a", "3/b", "4/b" }, data.RemainingCaps.Select(c => c.id + "/" + c.owner));
        }
    }
}
