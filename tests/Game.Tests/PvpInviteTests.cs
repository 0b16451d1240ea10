/*
 * Each test pairs the game's own player with OtherPlayer, a plain TCP client that registers on the
 * test server, subscribes to PvP matches and keeps every line the server sends it. Tests act
 * through the game's UI or through OtherPlayer.Send, and wait for the other side with UntilTaken,
 * which steps the game until the reader thread has stored a line for the wanted action. Tests
 * about rooms finish the handshake with a NetworkMatch component that acts as the other player's
 * game, hosting or joining the room named in the accept reply. The field other is set inside each
 * test and closed before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking.Match;
using Xunit;

namespace Game.Tests
{
    // Invites between two players on street 1, which needs five caps of rarity 1. One player is the
    // game; the other is a second player's connection speaking the server protocol, as that
    // player's game would. Both get five more caps of rarity 1 (cap 1).
    public class PvpInviteTests : GameTest
    {
        // The other player: a connection to the game server that registers, sends requests and
        // keeps every line it is sent.
        private sealed class OtherPlayer : IDisposable
        {
            private readonly TcpClient client = new TcpClient();
            private readonly StreamWriter writer;
            /// <summary>
            /// Filled by the reader thread and emptied by Take on the test thread, so both lock on
            /// this list.
            /// </summary>
            private readonly List<JObject> lines = new List<JObject>();
            public readonly string Id;

            public OtherPlayer(GameServer.Server server, string name, string fbId = null)
            {
                client.Connect("127.0.0.1", server.Port);
                StreamReader reader = new StreamReader(client.GetStream());
                // AutoFlush sends each request as soon as it is written, without a separate Flush.
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                // The reader runs as a background thread so it cannot keep the process alive. Each
                // line the server sends is parsed into one JObject and added under the lock. A
                // null from ReadLine, or an exception after Close, ends the loop.
                new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            lock (lines)
                            {
                                lines.Add(JObject.Parse(line));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Closed by Dispose.
                    }
                }) { IsBackground = true }.Start();
                // When no Facebook id is given, fb_id is sent as a JSON null.
                Send("register_user", new JObject { ["display_name"] = name, ["region"] = "EU", ["fb_id"] = fbId });
                // Wait blocks the constructor until the registration reply arrives. That reply's
                // user.player_id becomes Id, which Send then adds to every later request.
                Id = (string)Wait("register_user")["user"]["player_id"];
                // Five copies of cap 1 are the five rarity-1 caps that street 1 needs.
                server.GetPlayer(Id).Caps[1] = 5;
                Send("subscribe_pvp_match", new JObject());
            }

            public void Send(string action, JObject args)
            {
                // A player_id the caller already set is kept; for example, Send("x", new
                // JObject()) gets Id.
                args["player_id"] = args["player_id"] ?? Id;
                // No formatting keeps each request on a single line, matching the line-by-line
                // reading on this side.
                writer.WriteLine(new JObject { ["action"] = action, ["params"] = args }.ToString(Newtonsoft.Json.Formatting.None));
            }

            // The next line of that action not yet taken (a reply's result, or a server event), or null.
            public JToken Take(string action)
            {
                lock (lines)
                {
                    // The oldest matching line is taken first. When there is none, Remove(null)
                    // does nothing and null is returned.
                    JObject line = lines.FirstOrDefault(l => (string)l["action"] == action);
                    lines.Remove(line);
                    // Replies carry a compressed result, which is decompressed here; server events
                    // have no result and are returned whole.
                    return line == null || line["result"] == null ? line : Utils.DecompressResponse((string)line["result"]);
                }
            }

            private JToken Wait(string action)
            {
                JToken line;
                // Sleeps 10 ms between tries for up to 500 tries, about 5 seconds, and then fails
                // with "no" plus the action name.
                for (int i = 0; (line = Take(action)) == null; i++)
                {
                    Assert.True(i < 500, "no " + action);
                    Thread.Sleep(10);
                }
                return line;
            }

            public void Dispose()
            {
                // Closing the client makes the reader thread's ReadLine end or throw, and the
                // thread's catch absorbs that.
                client.Close();
            }
        }

        private OtherPlayer other;

        public override void Dispose()
        {
            // other stays null in tests that never make a second player.
            if (other != null)
            {
                other.Dispose();
            }
            base.Dispose();
        }

        // The game's player, a new guest with enough caps for street 1 and those of rarity 2 (cap 4),
        // on the main screen.
        private void StartWithCaps(int rarityTwo = 0)
        {
            RegisterGuest();
            Server.GetPlayer(User.PlayerID).Caps[1] = 5;
            if (rarityTwo > 0)
            {
                // Cap 4 stands for rarity 2 and is only given when asked for, as street 2 needs.
                Server.GetPlayer(User.PlayerID).Caps[4] = rarityTwo;
            }
            StartGame();
            UntilMainScreen();
        }

        private JToken UntilTaken(string action, float frameTime = Player.Player.FrameTime)
        {
            JToken line = null;
            // Take removes the line it returns, so the lambda must keep it; frameTime is passed on
            // so that waits with larger steps, such as 0.1, let long timers run out in fewer
            // frames.
            Until(() => (line = other.Take(action)) != null, action, frameTime);
            return line;
        }

        private void PlayStreetOne()
        {
            Click("ButtonBattle");
            Until(() => Shows("PlayButton.1"), "the street's card");
            Click("PlayButton.1");
            Until(() => Shows("ChallengeSentPopup(Clone)"), "the challenge sent");
        }

        /// <summary>
        /// Null while no incoming-match popup exists.
        /// </summary>
        private static IncomingMatchPopup Incoming { get { return UnityEngine.Object.FindObjectsOfType<IncomingMatchPopup>().FirstOrDefault(); } }

        [Fact]
        public void PlayingAStreetInvitesAnotherPlayerWhoseDeclineLetsTheSearchGoOnAndWhoseAcceptGivesBothTheRoom()
        {
            StartWithCaps();
            other = new OtherPlayer(Server, "Bea");
            PlayStreetOne();

            JToken invite = UntilTaken("MATCH_FOUND");
            Assert.Equal(User.PlayerID, (string)invite["invitor"]);
            Assert.Equal("1", (string)invite["street_id"]);
            other.Send("decline_pvp_invite", new JObject { ["invitor_id"] = User.PlayerID, ["do_not_disturb"] = "0", ["auto_decline"] = "0" });
            Assert.True((bool)UntilTaken("decline_pvp_invite")["declined"]);

            // After the decline, the game's search invites again, which makes two invite requests
            // in all.
            UntilTaken("MATCH_FOUND");
            Assert.Equal(2, Sent("send_pvp_invite"));
            other.Send("accept_pvp_invite", new JObject { ["invitor_id"] = User.PlayerID, ["street_id"] = "1" });
            JToken room = UntilTaken("accept_pvp_invite");
            // The accepter does not host, so the game hosts the room.
            Assert.False((bool)room["isHost"]);

            // The game hosts the room; the other player's game finds it and joins it with the password.
            Until(() => MatchFinder.Instance != null && MatchFinder.Instance.CreatedMatchId != ulong.MaxValue, "the hosted room");
            NetworkMatch matchMaker = new GameObject("OtherMatchMaker").AddComponent<NetworkMatch>();
            MatchDesc found = null;
            // Both callbacks are checked right after the calls, so the test relies on them having
            // run by then. Single fails unless exactly one room has the room_id as its name.
            matchMaker.ListMatches(new ListMatchRequest { nameFilter = (string)room["room_id"], pageSize = 20, includePasswordMatches = true }, r => found = r.matches.Single());
            bool joined = false;
            matchMaker.JoinMatch(found.networkId, (string)room["room_password"], r => joined = r.success);
            Assert.True(joined);
        }

        [Fact]
        public void AnInvitedIdlePlayerSeesTheInvitorAndDeclinesIsCancelledOrAcceptsAndJoinsTheRoom()
        {
            StartWithCaps();
            other = new OtherPlayer(Server, "Ann");
            // Level 7 is set so the popup's level text can be checked against it.
            Server.GetPlayer(other.Id).Level = 7;
            Until(() => SpaceController.Instance.IsReady, "the solo start");

            other.Send("send_pvp_invite", new JObject { ["street_id"] = "1" });
            Assert.Equal(User.PlayerID, (string)UntilTaken("send_pvp_invite")["player_id_invited"]);
            Until(() => Incoming != null, "the incoming invite");
            Assert.Equal("Ann", Incoming.NameText.text);
            Assert.Equal("7", Incoming.LevelText.text);
            Click("DeclineButton");
            // The game's decline reaches the other player as a DECLINED_MATCH event.
            UntilTaken("DECLINED_MATCH");

            other.Send("send_pvp_invite", new JObject { ["street_id"] = "1" });
            Until(() => Incoming != null, "the second invite");
            // Cancelling must close the game's popup without any click.
            other.Send("cancel_pvp_invite", new JObject { ["player_id_invited"] = User.PlayerID });
            Until(() => Incoming == null, "the cancelled invite's popup closed");

            other.Send("send_pvp_invite", new JObject { ["street_id"] = "1" });
            Until(() => Incoming != null, "the third invite");
            Click("AcceptButton");
            JToken room = UntilTaken("ACCEPT_MATCH");
            // The game accepted, so the reply tells the other player that it hosts.
            Assert.True((bool)room["isHost"]);
            // The other player's game hosts the room; the game finds it and joins.
            new GameObject("OtherMatchMaker").AddComponent<NetworkMatch>().CreateMatch(new CreateMatchRequest
            {
                name = (string)room["room_id"], password = (string)room["room_password"], size = 2, advertise = true
            }, r => { });
            // JoinedMatchId moving off ulong.MaxValue shows that the game found the room and
            // joined it.
            Until(() => MatchFinder.Instance != null && MatchFinder.Instance.JoinedMatchId != ulong.MaxValue, "the joined room");
        }

        [Fact]
        public void AfterAnAcceptedInvitesRoomTimesOutTheNextInviteIsShown()
        {
            StartWithCaps();
            other = new OtherPlayer(Server, "Ann");
            Until(() => SpaceController.Instance.IsReady, "the solo start");
            other.Send("send_pvp_invite", new JObject { ["street_id"] = "1" });
            Until(() => Incoming != null, "the incoming invite");
            Click("AcceptButton");
            UntilTaken("ACCEPT_MATCH");
            // The other player's game hosts no room: the game gives up looking for it.
            Until(() => Shows("PrematchPopup(Clone)"), "the search for the room");
            // Frames of 0.1 seconds let the search's timeout pass quickly.
            Until(() => !Shows("PrematchPopup(Clone)"), "the room's timeout", 0.1f);

            other.Send("send_pvp_invite", new JObject { ["street_id"] = "1" });
            // A new invite showing proves that the timed-out accept left the game able to take
            // invites again.
            Until(() => Incoming != null, "the next invite");
        }

        [Fact]
        public void StreetCardsShowTheFriendsSearchingThemAndAnErrorReplyLeavesACardUsable()
        {
            RegisterGuest();
            // A player with Facebook whom nobody can be invited by: no caps.
            Server.GetPlayer(User.PlayerID).FbId = "fb-me";
            Server.GetPlayer(User.PlayerID).Caps.Clear();
            // The other player also has a Facebook id, which lets it show as a friend on the
            // game's street cards.
            other = new OtherPlayer(Server, "Bea", "fb-bea");
            other.Send("send_pvp_invite", new JObject { ["street_id"] = "2" });
            Assert.False((bool)UntilTaken("send_pvp_invite")["invited"]);
            UntilMainScreen();

            // The first card's members (street 1) get an error reply.
            Server.FailNextAction = "get_street_members";
            Server.FailNextWith = GameServer.Server.BadRequest;
            Click("ButtonBattle");
            // Waits for three members requests, card 1's invite button and a profile name, so the
            // failed reply still leaves card 1 usable.
            Until(() => Sent("get_street_members") == 3 && Shows("InviteButton.1") && Shows("userProfileNameText"), "the cards' members");
            Assert.Equal("Bea", TextOf("userProfileNameText"));
            Assert.False(Shows("InviteButton.2"));
        }

        [Fact]
        public void AStreetSignsDetailShowsItsFeeAndPlayLooksForAMatch()
        {
            // Two rarity-2 caps are given; the check below expects street 2's fee of 100.
            StartWithCaps(2);
            Click("ButtonBattle");
            Until(() => Shows("ChallengeDisplay(Clone)"), "the street list");

            Click("StreetSign2");
            Until(() => Shows("DetailStreetViewPopup(Clone)"), "the street's detail");
            Assert.Equal("100", TextOf("EntryFeeText"));
            Click("PlayButton");
            // Play must put the space into waiting for an opponent.
            Until(() => SpaceController.Instance.CurrentActivity == SpaceController.Activity.WaitForPlayer, "the street's match, waiting for a player");
        }

        [Fact]
        public void AnInviteWhileTheStoreIsOpenIsDeclinedAutomatically()
        {
            StartWithCaps();
            other = new OtherPlayer(Server, "Ann");
            Until(() => SpaceController.Instance.IsReady, "the solo start");
            // Too few coupons for five premium packs open the store.
            Click("ButtonKiosk");
            Until(() => !SpaceManager.Instance.IsCameraMoving(), "the kiosk");
            Click("BuyPremiumPack5");
            Until(() => Shows("StorePopup(Clone)"), "the store");

            other.Send("send_pvp_invite", new JObject { ["street_id"] = "1" });
            // The game declines on its own while the store is open, and no popup is made.
            UntilTaken("DECLINED_MATCH");
            Assert.Null(Incoming);
        }

        [Fact]
        public void WithNobodyToInviteTheSearchRetriesAndAnUnansweredInviteIsCancelledAndTheSearchGoesOn()
        {
            StartWithCaps();
            PlayStreetOne();
            Until(() => Sent("send_pvp_invite") == 1, "the first search");
            float searched = Time.time;
            // The retry is measured in 0.1-second frames, so its gap of about 15 seconds is
            // allowed to range from 14.8 to 16.
            Until(() => Sent("send_pvp_invite") == 2, "the retry", 0.1f);
            Assert.InRange(Time.time - searched, 14.8f, 16f);

            other = new OtherPlayer(Server, "Bea");
            UntilTaken("MATCH_FOUND", 0.1f);
            float invited = Time.time;
            UntilTaken("CANCELLED_MATCH", 0.1f);
            // An unanswered invite is cancelled after about 30 seconds, and then another
            // MATCH_FOUND shows that the search goes on.
            Assert.InRange(Time.time - invited, 29.8f, 31f);
            UntilTaken("MATCH_FOUND", 0.1f);
        }
    }
}
