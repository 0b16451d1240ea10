// Stand-in for the game's server: plain, players in memory, answers the client's wire protocol.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// The game server on 127.0.0.1. On accept it sends {"welcome":1}. It reads one request per
    /// "\n"-terminated line ({"action":..,"params":{..}}, all values strings; an optional "\r" is
    /// stripped) and answers each with exactly one line, in order, in one write ending "\r\n", ASCII
    /// only: {"action":..,"result":"Base64(gzip(UTF-8 JSON))","server_time":ms} or
    /// {"action":..,"error":{"error_code":N,"message":".."}}. Players are kept in memory, shared by
    /// all connections of this instance. The passwd parameter is not checked. A server event a
    /// request raises (MISSION_COMPLETE) follows its reply, on the connections of its player.
    /// </summary>
    public partial class Server
    {
        /// <summary>No player with that player_id or fb_id: not fatal, the client registers or links.</summary>
        public const int NotFound = 404;
        /// <summary>Unknown action, unreadable request or missing parameter.</summary>
        public const int BadRequest = 400;
        /// <summary>The fb_id already belongs to another player.</summary>
        public const int Conflict = 409;
        /// <summary>use_slams with no slam left after the refills.</summary>
        public const int NoSlams = 402;
        /// <summary>Too few coins or coupons (bills) for the price; nothing is spent.</summary>
        public const int NotEnough = 403;
        /// <summary>
        /// Not in the player's state: a reward pack not ready, a set not complete (add_slammer), a
        /// slammer not Locked (unlock_slammer) or not Available/Equipped (equip_slammer), a
        /// placement not available (placement_viewed), a mission not complete (claim_mission), not
        /// renewable yet or locked (renew_mission), or not locked (unlock_mission).
        /// </summary>
        public const int NotAllowed = 405;

        private readonly GameData data;
        private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        private readonly List<Connection> connections = new List<Connection>();
        /// <summary>Server events raised while handling a request (player id, line), sent after its reply.</summary>
        private readonly List<KeyValuePair<string, string>> events = new List<KeyValuePair<string, string>>();
        private TcpListener listener;
        private int nextPlayer;
        private volatile bool stopped;

        /// <summary>Reads the game data file; null or omitted: globaldata.json next to the binary.</summary>
        public Server(string dataPath = null)
        {
            data = new GameData(dataPath ?? Path.Combine(AppContext.BaseDirectory, "globaldata.json"));
        }

        /// <summary>
        /// When not 0, the next request (of any action) is answered with this error code instead of
        /// being handled, and the value goes back to 0. 520, 542, 593 and 771 are fatal for the client.
        /// </summary>
        public int FailNextWith;

        /// <summary>When set, FailNextWith waits for a request of this action.</summary>
        public string FailNextAction;

        /// <summary>The message of that error (593: the store URL the client shows).</summary>
        public string FailNextMessage = "error from the stand-in server";

        /// <summary>Draws the caps of packs; a test may put a seeded one.</summary>
        public Random Rng = new Random();

        /// <summary>When set, gets one line per request ("-> action") and per reply ("<- " + first 200 chars).</summary>
        public Action<string> Log;

        /// <summary>The version get_data_version answers: first 8 hex chars of the SHA-1 of the data file.</summary>
        public string DataVersion { get { return data.Version; } }

        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0: a free port) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread accept = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
            accept.Start();
            return Port;
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            stopped = true;
            if (listener != null)
            {
                listener.Stop();
            }
            foreach (Connection c in Connections())
            {
                c.Close();
            }
        }

        /// <summary>Writes a raw line (plus "\r\n") to every connected client: a server event or a garbled line.</summary>
        public void Push(string line)
        {
            foreach (Connection c in Connections())
            {
                c.Send(line);
            }
        }

        /// <summary>
        /// Writes a server event line to the connections of that player (those whose last request
        /// carrying a player_id carried this one).
        /// </summary>
        public void PushTo(string playerId, string line)
        {
            foreach (Connection c in Connections())
            {
                if (c.PlayerId == playerId)
                {
                    c.Send(line);
                }
            }
        }

        public int ConnectionCount
        {
            get { return Connections().Count; }
        }

        /// <summary>The player record with that id, or null.</summary>
        public Player GetPlayer(string playerId)
        {
            lock (players)
            {
                Player p;
                return playerId != null && players.TryGetValue(playerId, out p) ? p : null;
            }
        }

        /// <summary>The player record with that Facebook id, or null.</summary>
        public Player GetPlayerByFacebookId(string fbId)
        {
            lock (players)
            {
                return FindByFb(fbId);
            }
        }

        private List<Connection> Connections()
        {
            lock (connections)
            {
                return new List<Connection>(connections);
            }
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Connection c = new Connection(client);
                c.Send("{\"welcome\":1}");
                lock (connections)
                {
                    connections.Add(c);
                }
                Thread t = new Thread(() => Serve(c)) { IsBackground = true, Name = "GameServer connection" };
                t.Start();
            }
        }

        private void Serve(Connection c)
        {
            try
            {
                Stream stream = c.Client.GetStream();
                MemoryStream line = new MemoryStream();
                byte[] buffer = new byte[8192];
                while (!stopped)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != (byte)'\n')
                        {
                            line.WriteByte(buffer[i]);
                            continue;
                        }
                        string text = Encoding.UTF8.GetString(line.ToArray());
                        line.SetLength(0);
                        if (text.EndsWith("\r"))
                        {
                            text = text.Substring(0, text.Length - 1);
                        }
                        if (text.Length > 0)
                        {
                            List<KeyValuePair<string, string>> raised = new List<KeyValuePair<string, string>>();
                            string reply = Answer(c, text, raised);
                            Write("<- " + (reply.Length > 200 ? reply.Substring(0, 200) : reply));
                            c.Send(reply);
                            foreach (KeyValuePair<string, string> e in raised)
                            {
                                Write("<- " + e.Value);
                                PushTo(e.Key, e.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or Stop closed the socket.
            }
            finally
            {
                lock (connections)
                {
                    connections.Remove(c);
                }
                c.Close();
            }
        }

        /// <summary>The one reply line to one request line; the server events it raises go to raised.</summary>
        private string Answer(Connection c, string text, List<KeyValuePair<string, string>> raised)
        {
            string action = "";
            JObject args;
            try
            {
                JObject request = JObject.Parse(text);
                action = (string)request["action"] ?? "";
                args = request["params"] as JObject ?? new JObject();
            }
            catch (Exception)
            {
                Write("-> (unreadable) " + text);
                return Error(action, BadRequest, "unreadable request");
            }
            Write("-> " + action);

            int fail = FailNextAction == null || FailNextAction == action ? Interlocked.Exchange(ref FailNextWith, 0) : 0;
            if (fail != 0)
            {
                return Error(action, fail, FailNextMessage);
            }
            c.PlayerId = Param(args, "player_id") ?? c.PlayerId;
            lock (players)
            {
                events.Clear();
                string reply = Handle(action, args);
                raised.AddRange(events);
                return reply;
            }
        }

        private string Handle(string action, JObject args)
        {
            string playerId = Param(args, "player_id");
            string fbId = Param(args, "fb_id");
            Player p;
            switch (action)
            {
                case "keep_alive":
                case "force_logout":
                    return Result(action, new JObject());

                case "register_user":
                    if (FindByFb(fbId) != null)
                    {
                        return Error(action, Conflict, "fb_id already registered");
                    }
                    nextPlayer++;
                    p = Player.Create(data, "p" + nextPlayer, fbId, Param(args, "display_name") ?? "Player", Param(args, "region"));
                    players[p.PlayerId] = p;
                    Referred(p);
                    return Result(action, p.UserBlock(data));

                case "get_user":
                    p = playerId != null ? GetPlayer(playerId) : FindByFb(fbId);
                    // A log-in starts a session, whose streak starts at 0 as the client's does (PogsManager).
                    if (p != null)
                    {
                        p.Streak = 0;
                    }
                    return p == null ? Error(action, NotFound, "no such player") : Result(action, p.UserBlock(data));

                case "get_facebook_user":
                    p = FindByFb(fbId);
                    return p == null ? Error(action, NotFound, "no player with that fb_id") : Result(action, p.UserBlock(data));

                case "link_account":
                    p = GetPlayer(playerId);
                    if (p == null)
                    {
                        return Error(action, NotFound, "no such player");
                    }
                    if (fbId == null)
                    {
                        return Error(action, BadRequest, "fb_id missing");
                    }
                    // The fb_id of another player moves to this one: the guest's progress was chosen
                    // over that account's (ReplaceAccountsPopup).
                    Player owner = FindByFb(fbId);
                    if (owner != null && owner != p)
                    {
                        owner.FbId = null;
                    }
                    p.FbId = fbId;
                    Referred(p);
                    p.DisplayName = Param(args, "display_name") ?? p.DisplayName;
                    return Result(action, new JObject());

                case "get_data_version":
                    return Result(action, new JObject { ["version"] = data.Version });

                case "get_global_data":
                    return ResultText(action, data.Text);

                case "update_region":
                case "send_device_info":
                case "send_facebook_info":
                    p = GetPlayer(playerId);
                    if (p == null)
                    {
                        return Error(action, NotFound, "no such player");
                    }
                    if (action == "update_region")
                    {
                        p.Region = Param(args, "region");
                    }
                    else
                    {
                        Dictionary<string, string> info = action == "send_device_info" ? p.DeviceInfo : p.FacebookInfo;
                        info.Clear();
                        foreach (JProperty prop in args.Properties())
                        {
                            info[prop.Name] = (string)prop.Value;
                        }
                    }
                    return Result(action, new JObject());

                case "use_slams":
                case "tutorial_slammer":
                    p = GetPlayer(playerId);
                    if (p == null)
                    {
                        return Error(action, NotFound, "no such player");
                    }
                    long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    p.Refill(data, now);
                    bool tutorial = action == "tutorial_slammer";
                    if (!tutorial)
                    {
                        if (p.Slams <= 0)
                        {
                            return Error(action, NoSlams, "no slams left");
                        }
                        p.Slams--;
                    }
                    List<int> flipped = GameData.IdList(Param(args, "caps_flipped"));
                    JObject slam = p.Slam(data, flipped, Param(args, "full_stack") == "1",
                        Param(args, "stack_flipped") == "1", !tutorial || Param(args, "add_coins") == "1", !tutorial || Param(args, "add_xp") == "1", now);
                    if (!tutorial)
                    {
                        Count(p, "mission_flip_cap", flipped.Count);
                        Count(p, "mission_stack_clear", Param(args, "stack_flipped") == "1" ? 1 : 0);
                        Count(p, "mission_full_stack_flip", Param(args, "full_stack") == "1" ? 1 : 0);
                    }
                    return Result(action, slam);

                case "refresh_slammer":
                    p = GetPlayer(playerId);
                    if (p == null)
                    {
                        return Error(action, NotFound, "no such player");
                    }
                    p.Refill(data, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                    return Result(action, new JObject { ["slams"] = p.Slams, ["last_slam_count"] = long.Parse(p.LastSlamCount, CultureInfo.InvariantCulture) });

                case "open_booster_pack":
                case "open_tutorial_booster":
                case "open_rematch_pack":
                case "claim_pack":
                case "refresh_collection":
                case "add_slammer":
                case "unlock_slammer":
                case "equip_slammer":
                case "mark_set_view":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : Collection(action, args, p);

                case "placement_available":
                case "placement_viewed":
                case "buy_product":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : Reward(action, args, p);

                case "claim_mission":
                case "renew_mission":
                case "unlock_mission":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : MissionAction(action, args, p);

                case "get_leaderboard":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : Leaderboard(action, Param(args, "leaderboard_name"), p);

                case "send_facebook_invite":
                case "claim_coin_reward":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : Social(action, args, p);

                case "subscribe_pvp_match":
                case "send_pvp_invite":
                case "accept_pvp_invite":
                case "decline_pvp_invite":
                case "cancel_pvp_invite":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : PvpInvite(action, args, p);

                case "get_street_members":
                    p = GetPlayer(playerId);
                    return p == null ? Error(action, NotFound, "no such player") : StreetMembers(action, args, p);

                case "save_achievement":
                    p = GetPlayer(playerId);
                    if (p == null)
                    {
                        return Error(action, NotFound, "no such player");
                    }
                    string achievementId = Param(args, "achievement_id");
                    int goal, current, finish;
                    if (data.Find("achievement", "achievement_id", achievementId) == null)
                    {
                        return Error(action, BadRequest, "unknown achievement_id");
                    }
                    if (!int.TryParse(Param(args, "goal_point"), NumberStyles.Integer, CultureInfo.InvariantCulture, out goal)
                        || !int.TryParse(Param(args, "current_point"), NumberStyles.Integer, CultureInfo.InvariantCulture, out current)
                        || !int.TryParse(Param(args, "finish_update"), NumberStyles.Integer, CultureInfo.InvariantCulture, out finish))
                    {
                        return Error(action, BadRequest, "goal_point, current_point or finish_update missing");
                    }
                    JObject achievement = new JObject
                    {
                        ["achievement_id"] = achievementId,
                        ["goal_point"] = goal,
                        ["current_point"] = current,
                        ["finish_update"] = finish
                    };
                    JToken saved = p.Achievements.FirstOrDefault(a => (string)a["achievement_id"] == achievementId);
                    if (saved != null)
                    {
                        saved.Replace(achievement);
                    }
                    else
                    {
                        p.Achievements.Add(achievement);
                    }
                    return Result(action, new JObject { ["achievements"] = p.Achievements.DeepClone() });

                case "start_pvp_match":
                case "flip_pvp_mode":
                case "end_pvp_match":
                case "end_pvp_match_take_all_caps":
                case "reconnect_pvp":
                case "get_opponent":
                    return PvpAction(action, args);

                default:
                    return Error(action, BadRequest, "unknown action: " + action);
            }
        }

        /// <summary>
        /// Rewarded videos and real-money products. placement_available answers the data's
        /// "placements" item of placement_id as "placement" {placement_id, available (its available
        /// is not 0), reward_name, reward_amount}. placement_viewed credits an available
        /// placement's reward_amount (reward_name Coins: coins, Slams: slams, Coupon: bills).
        /// buy_product credits the iap_product of product_id (coin_get, slam_get, coupon_get as
        /// bills) and adds its price_usd to total_usd_spent; the receipt is not checked. Both
        /// credit after the slam refills and answer the new totals as "user" {coins, slams, bills}.
        /// </summary>
        private string Reward(string action, JObject args, Player p)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (action == "buy_product")
            {
                JToken product = data.Find("iap_product", "product_id", Param(args, "product_id"));
                if (product == null)
                {
                    return Error(action, BadRequest, "unknown product_id");
                }
                p.Refill(data, now);
                p.Coins += (int)product["coin_get"];
                p.Slams += (int)product["slam_get"];
                p.Bills += (int)product["coupon_get"];
                p.TotalUsdSpent += (float)product["price_usd"];
                return Result(action, new JObject { ["user"] = Totals(p) });
            }
            JToken placement = data.Find("placements", "placement_id", Param(args, "placement_id"));
            if (placement == null)
            {
                return Error(action, BadRequest, "unknown placement_id");
            }
            bool available = (int)placement["available"] != 0;
            string rewardName = (string)placement["reward_name"];
            int amount = (int)placement["reward_amount"];
            if (action == "placement_available")
            {
                return Result(action, new JObject
                {
                    ["placement"] = new JObject
                    {
                        ["placement_id"] = placement["placement_id"],
                        ["available"] = available,
                        ["reward_name"] = rewardName,
                        ["reward_amount"] = amount
                    }
                });
            }
            if (!available)
            {
                return Error(action, NotAllowed, "the placement is not available");
            }
            p.Refill(data, now);
            switch (rewardName)
            {
                case "Coins":
                    p.Coins += amount;
                    break;
                case "Slams":
                    p.Slams += amount;
                    break;
                case "Coupon":
                    p.Bills += amount;
                    break;
            }
            return Result(action, new JObject { ["user"] = Totals(p) });
        }

        /// <summary>
        /// The collection and kiosk actions. Packs: open_booster_pack pays the kiosk item's
        /// price_coin and price_coupon (bills) and gives pack_amount packs of its pack_type from the
        /// sets of series_id (all caps for an unknown series); open_tutorial_booster gives the caps
        /// of starter_pack_1, free; open_rematch_pack pays the street's rematch_coupon and gives its
        /// stack (cap_rN caps of rarity N); claim_pack gives one pack of pack_type (normal when
        /// absent) for freepack_product_id (a stocked free pack, else one whose refill time has
        /// passed since the last claim) or lootpack_product_id (a stocked loot pack and
        /// lootpack_win_to_open PvP wins, which go back to 0). Slammers: add_slammer gives the
        /// slammer, Locked, once every cap of its set is owned; unlock_slammer makes a Locked one
        /// Available and updates the tier; equip_slammer equips an Available or Equipped one, the
        /// one equipped before becoming Available. mark_set_view clears the new marks of the set's caps.
        /// </summary>
        private string Collection(string action, JObject args, Player p)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            JToken slammer = data.Find("slammers", "slammer_id", Param(args, "slammer_id"));
            int slammerId = slammer == null ? 0 : (int)slammer["slammer_id"];
            string status;
            p.Slammers.TryGetValue(slammerId, out status);
            switch (action)
            {
                case "open_booster_pack":
                    JToken product = data.Find("kiosk", "product_id", Param(args, "product_id"));
                    if (product == null)
                    {
                        return Error(action, BadRequest, "unknown product_id");
                    }
                    if (p.Coins < (int)product["price_coin"] || p.Bills < (int)product["price_coupon"])
                    {
                        return Error(action, NotEnough, "not enough coins or coupons");
                    }
                    p.Coins -= (int)product["price_coin"];
                    p.Bills -= (int)product["price_coupon"];
                    JToken series = data.Find("series", "series_id", Param(args, "series_id"));
                    List<int> sets = series == null ? new List<int>() : GameData.IdList((string)series["sets_array"]);
                    JArray packs = new JArray();
                    for (int i = 0; i < (int)product["pack_amount"]; i++)
                    {
                        packs.Add(p.AddCaps(data, data.DrawPack((string)product["pack_type"], sets, Rng)));
                    }
                    Count(p, (string)product["pack_type"] == "mvp_premium_pack" ? "mission_premium_pack" : "mission_normal_pack", (int)product["pack_amount"]);
                    return Result(action, new JObject { ["user"] = Wallet(p), ["packs"] = packs });

                case "open_tutorial_booster":
                    JArray tutorialCaps = p.AddCaps(data, data.ConfigArray("starter_pack_1"));
                    return Result(action, new JObject { ["user"] = Wallet(p), ["caps"] = tutorialCaps });

                case "open_rematch_pack":
                    JToken street = data.Find("streets", "street_id", Param(args, "street_id"));
                    if (street == null)
                    {
                        return Error(action, BadRequest, "unknown street_id");
                    }
                    if (p.Bills < (int)street["rematch_coupon"])
                    {
                        return Error(action, NotEnough, "not enough coupons");
                    }
                    p.Bills -= (int)street["rematch_coupon"];
                    JArray stack = p.AddCaps(data, data.DrawStack(street, Rng));
                    return Result(action, new JObject { ["user"] = Wallet(p), ["pack"] = stack });

                case "claim_pack":
                    string productId = Param(args, "product_id");
                    if (productId != null && productId == data.ConfigString("freepack_product_id"))
                    {
                        if (p.FreePackAmount > 0)
                        {
                            p.FreePackAmount--;
                        }
                        else if (now - p.LastFreePackClaimTime >= data.ConfigInt("freepack_refill_time", 0) * 1000L)
                        {
                            p.LastFreePackClaimTime = now;
                        }
                        else
                        {
                            return Error(action, NotAllowed, "the free pack is not ready");
                        }
                    }
                    else if (productId != null && productId == data.ConfigString("lootpack_product_id"))
                    {
                        if (p.LootPackAmount <= 0 || p.LootPackPvpWins < data.ConfigInt("lootpack_win_to_open", 0))
                        {
                            return Error(action, NotAllowed, "the loot pack is not ready");
                        }
                        p.LootPackAmount--;
                        p.LootPackPvpWins = 0;
                        p.LastLootPackClaimTime = now;
                    }
                    else
                    {
                        return Error(action, BadRequest, "unknown product_id");
                    }
                    JArray pack = p.AddCaps(data, data.DrawPack(Param(args, "pack_type") ?? "mvp_normal_pack", new List<int>(), Rng));
                    return Result(action, new JObject { ["rewards"] = p.RewardsBlock(data), ["pack"] = new JArray { pack } });

                case "refresh_collection":
                    return Result(action, new JObject { ["collection"] = p.CapsBlock(data) });

                case "add_slammer":
                    if (slammer == null)
                    {
                        return Error(action, BadRequest, "unknown slammer_id");
                    }
                    List<int> setCaps = data.SetCaps((int)slammer["set_id"]);
                    if (setCaps.Count == 0 || !setCaps.TrueForAll(p.Caps.ContainsKey))
                    {
                        return Error(action, NotAllowed, "the set is not complete");
                    }
                    if (status == null)
                    {
                        p.Slammers[slammerId] = "Locked";
                    }
                    return Result(action, new JObject { ["slammers"] = p.SlammersBlock() });

                case "unlock_slammer":
                    if (slammer == null)
                    {
                        return Error(action, BadRequest, "unknown slammer_id");
                    }
                    if (status != "Locked")
                    {
                        return Error(action, NotAllowed, "the slammer is not locked");
                    }
                    p.Slammers[slammerId] = "Available";
                    p.UpdateTier(data);
                    Count(p, "mission_unlock_slammer", 1);
                    return Result(action, new JObject());

                case "equip_slammer":
                    if (slammer == null)
                    {
                        return Error(action, BadRequest, "unknown slammer_id");
                    }
                    if (status != "Available" && status != "Equipped")
                    {
                        return Error(action, NotAllowed, "the slammer is not unlocked");
                    }
                    foreach (int id in new List<int>(p.Slammers.Keys))
                    {
                        if (p.Slammers[id] == "Equipped")
                        {
                            p.Slammers[id] = "Available";
                        }
                    }
                    p.Slammers[slammerId] = "Equipped";
                    p.SlammerId = slammerId;
                    return Result(action, new JObject());

                default: // mark_set_view
                    int setId;
                    if (!int.TryParse(Param(args, "set_id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out setId))
                    {
                        return Error(action, BadRequest, "set_id missing");
                    }
                    p.NewCaps.RemoveWhere(cap => data.CapSet(cap) == setId);
                    return Result(action, new JObject());
            }
        }

        /// <summary>
        /// The missions, by the mission_id of one of the player's slots (else 400). claim_mission:
        /// the slot's progress must have reached the mission's goal (else 405); pays its
        /// reward_coin, reward_slam and reward_coupon (bills) after the slam refills and puts the
        /// next mission in the slot (Player.NextMission), renewed now; answers "user" {coins,
        /// slams, bills} and "mission". renew_mission: the slot must be unlocked and its
        /// renew_timestamp at least mission_refill_time seconds old (else 405); puts the next
        /// mission in it and answers "mission". unlock_mission: the slot must be locked (else 405);
        /// unlocks it, renewed now, and answers {unlocked: true, renew_timestamp}.
        /// </summary>
        private string MissionAction(string action, JObject args, Player p)
        {
            int missionId;
            Player.MissionSlot slot = int.TryParse(Param(args, "mission_id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out missionId)
                ? p.FindMission(missionId) : null;
            if (slot == null)
            {
                return Error(action, BadRequest, "unknown mission_id");
            }
            DateTime now = DateTime.UtcNow;
            JToken mission = data.Find("mission", "mission_id", Param(args, "mission_id"));
            switch (action)
            {
                case "claim_mission":
                    if (slot.Locked || mission == null || slot.ConditionValue < (int)mission["mission_condition"])
                    {
                        return Error(action, NotAllowed, "the mission is not complete");
                    }
                    p.Refill(data, new DateTimeOffset(now).ToUnixTimeMilliseconds());
                    p.Coins += (int)mission["reward_coin"];
                    p.Slams += (int)mission["reward_slam"];
                    p.Bills += (int)mission["reward_coupon"];
                    p.NextMission(data, slot, now);
                    return Result(action, new JObject { ["user"] = Totals(p), ["mission"] = Player.MissionEntry(slot) });

                case "renew_mission":
                    if (slot.Locked || now < slot.RenewTimestamp.AddSeconds(data.ConfigInt("mission_refill_time", 0)))
                    {
                        return Error(action, NotAllowed, "the mission cannot be changed yet");
                    }
                    p.NextMission(data, slot, now);
                    return Result(action, new JObject { ["mission"] = Player.MissionEntry(slot) });

                default: // unlock_mission
                    if (!slot.Locked)
                    {
                        return Error(action, NotAllowed, "the mission is not locked");
                    }
                    slot.Locked = false;
                    slot.RenewTimestamp = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
                    return Result(action, new JObject { ["unlocked"] = true, ["renew_timestamp"] = Player.Iso(slot.RenewTimestamp) });
            }
        }

        /// <summary>
        /// get_leaderboard: the players of the board by score (Player.Score), highest first, ties in
        /// registration order, ranked from 1. global: every player; region: the players of the
        /// user's region; friend: the user and, when the user is linked to Facebook, the other
        /// linked players (the stand-in has no friend lists). Answers "leaders" (the first
        /// leaderboard_player_limit) and "player" [the user's own entry], each entry {fb_id,
        /// player_id, display_name, rank, score}.
        /// </summary>
        private string Leaderboard(string action, string name, Player user)
        {
            Func<Player, bool> onBoard;
            switch (name)
            {
                case "global":
                    onBoard = q => true;
                    break;
                case "region":
                    onBoard = q => q.Region == user.Region;
                    break;
                case "friend":
                    onBoard = q => q == user || (user.FbId != null && q.FbId != null);
                    break;
                default:
                    return Error(action, BadRequest, "unknown leaderboard_name");
            }
            List<Player> board = players.Values.Where(onBoard).OrderByDescending(q => q.Score(data)).ToList();
            JArray leaders = new JArray();
            JArray own = new JArray();
            for (int i = 0; i < board.Count; i++)
            {
                JObject entry = new JObject
                {
                    ["fb_id"] = board[i].FbId,
                    ["player_id"] = board[i].PlayerId,
                    ["display_name"] = board[i].DisplayName,
                    ["rank"] = i + 1,
                    ["score"] = board[i].Score(data)
                };
                if (i < data.ConfigInt("leaderboard_player_limit", 50))
                {
                    leaders.Add(entry);
                }
                if (board[i] == user)
                {
                    own.Add(entry.DeepClone());
                }
            }
            return Result(action, new JObject { ["leaders"] = leaders, ["player"] = own });
        }

        /// <summary>Counts mission progress (Player.CountMission) and raises MISSION_COMPLETE {mission_id} for each mission that reaches its goal.</summary>
        private void Count(Player p, string type, int amount)
        {
            foreach (int id in p.CountMission(data, type, amount))
            {
                events.Add(new KeyValuePair<string, string>(p.PlayerId,
                    Ascii(new JObject { ["action"] = "MISSION_COMPLETE", ["mission_id"] = id })));
            }
        }

        /// <summary>The {coins, bills} the pack replies send as "user".</summary>
        private static JObject Wallet(Player p)
        {
            return new JObject { ["coins"] = p.Coins, ["bills"] = p.Bills };
        }

        /// <summary>The {coins, slams, bills} the reward and purchase replies send as "user".</summary>
        private static JObject Totals(Player p)
        {
            return new JObject { ["coins"] = p.Coins, ["slams"] = p.Slams, ["bills"] = p.Bills };
        }

        private Player FindByFb(string fbId)
        {
            if (fbId == null)
            {
                return null;
            }
            foreach (Player p in players.Values)
            {
                if (p.FbId == fbId)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>A parameter's value, or null when it is absent or empty.</summary>
        private static string Param(JObject args, string key)
        {
            JToken value = args[key];
            string text = value == null || value.Type == JTokenType.Null ? null : value.ToString();
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static string Result(string action, JToken result)
        {
            return ResultText(action, result.ToString(Formatting.None));
        }

        private static string ResultText(string action, string json)
        {
            JObject reply = new JObject
            {
                ["action"] = action,
                ["result"] = Compress(json),
                ["server_time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            return Ascii(reply);
        }

        private static string Error(string action, int code, string message)
        {
            JObject reply = new JObject
            {
                ["action"] = action,
                ["error"] = new JObject { ["error_code"] = code, ["message"] = message }
            };
            return Ascii(reply);
        }

        /// <summary>Base64 of the gzip of the UTF-8 text: what backend.Utils.DecompressResponse reads.</summary>
        public static string Compress(string json)
        {
            MemoryStream output = new MemoryStream();
            using (GZipStream gzip = new GZipStream(output, CompressionLevel.Optimal, true))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>Compact JSON with every non-ASCII character escaped as \uXXXX.</summary>
        private static string Ascii(JToken token)
        {
            StringWriter text = new StringWriter();
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = Formatting.None;
                writer.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
                token.WriteTo(writer);
            }
            return text.ToString();
        }

        private void Write(string line)
        {
            Action<string> log = Log;
            if (log != null)
            {
                log(line);
            }
        }

        /// <summary>One client socket; each line goes out in one write.</summary>
        private class Connection
        {
            private readonly object writeLock = new object();

            public Connection(TcpClient client)
            {
                Client = client;
                Client.NoDelay = true;
            }

            public TcpClient Client { get; private set; }

            /// <summary>The player_id of the last request that carried one: the player its server events go to.</summary>
            public volatile string PlayerId;

            public void Send(string line)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                try
                {
                    lock (writeLock)
                    {
                        Client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception)
                {
                    Close();
                }
            }

            public void Close()
            {
                try
                {
                    Client.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
