// Stand-in for the game's server: plain, players in memory, answers the client's wire protocol.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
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
    /// all connections of this instance. The passwd parameter is not checked.
    /// </summary>
    public class Server
    {
        /// <summary>No player with that player_id or fb_id: not fatal, the client registers or links.</summary>
        public const int NotFound = 404;
        /// <summary>Unknown action, unreadable request or missing parameter.</summary>
        public const int BadRequest = 400;
        /// <summary>The fb_id already belongs to another player.</summary>
        public const int Conflict = 409;
        /// <summary>use_slams with no slam left after the refills.</summary>
        public const int NoSlams = 402;

        private readonly GameData data;
        private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        private readonly List<Connection> connections = new List<Connection>();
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

        /// <summary>The message of that error (593: the store URL the client shows).</summary>
        public string FailNextMessage = "error from the stand-in server";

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
                            string reply = Answer(text);
                            Write("<- " + (reply.Length > 200 ? reply.Substring(0, 200) : reply));
                            c.Send(reply);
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

        /// <summary>The one reply line to one request line.</summary>
        private string Answer(string text)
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

            int fail = Interlocked.Exchange(ref FailNextWith, 0);
            if (fail != 0)
            {
                return Error(action, fail, FailNextMessage);
            }
            lock (players)
            {
                return Handle(action, args);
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
                    return Result(action, p.UserBlock(data));

                case "get_user":
                    p = playerId != null ? GetPlayer(playerId) : FindByFb(fbId);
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
                    Player owner = FindByFb(fbId);
                    if (owner != null && owner != p)
                    {
                        return Error(action, Conflict, "fb_id belongs to another player");
                    }
                    p.FbId = fbId;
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
                    return Result(action, p.Slam(data, GameData.IdList(Param(args, "caps_flipped")), Param(args, "full_stack") == "1",
                        Param(args, "stack_flipped") == "1", !tutorial || Param(args, "add_coins") == "1", !tutorial || Param(args, "add_xp") == "1", now));

                case "refresh_slammer":
                    p = GetPlayer(playerId);
                    if (p == null)
                    {
                        return Error(action, NotFound, "no such player");
                    }
                    p.Refill(data, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                    return Result(action, new JObject { ["slams"] = p.Slams, ["last_slam_count"] = long.Parse(p.LastSlamCount, CultureInfo.InvariantCulture) });

                default:
                    return Error(action, BadRequest, "unknown action: " + action);
            }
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
