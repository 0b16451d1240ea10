/*
 * Measures latency to a regional matchmaking host and runs a line-based TCP client. ServerPing
 * resolves the host for the user's region once StartPing is called. Its Update loop then launches
 * a ping coroutine each time its countdown expires, stores every sample in a five-slot ring and
 * recomputes Ping from the ring with outlier rejection. TCPConnection connects with a first
 * attempt and an IPv6 retry, and keeps chaining asynchronous reads. It splits incoming ASCII text
 * on "\r\n" and reports connection, disconnection, sent and received messages through the single
 * callback given to its constructor.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace backend
{
    /// <summary>
    /// Awake publishes the component as Instance, so the last instance to wake is the one others
    /// reach.
    /// </summary>
    class ServerPing : MonoBehaviour
    {
        /// <summary>
        /// Size of the sample ring; CalculateAveragePing switches to outlier rejection once at
        /// least PING_MAX - 1 (four) slots hold positive samples.
        /// </summary>
        private const int PING_MAX = 5;
        public static ServerPing Instance { get; private set; }
        /// <summary>
        /// Smoothed latency in milliseconds from CalculateAveragePing; -1 until a positive sample
        /// exists.
        /// </summary>
        public int Ping { get; private set; }

        // Aggregated ping list
        private int[] pings;
        /// <summary>
        /// Next slot of pings to overwrite; it wraps to 0 after PING_MAX, so the oldest sample is
        /// replaced first.
        /// </summary>
        private int ringIndex;

        /// <summary>
        /// Maps the region code from the user's profile to the host to ping; a region not listed
        /// makes the indexer in StartPing throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> RegionMap = new Dictionary<string, string>
        {
            { "US", "us1-mm.unet.unity3d.com" },
            { "EU", "eu1-mm.unet.unity3d.com" },
            { "AP", "ap1-mm.unet.unity3d.com" }
        };

        private string hostName;
        /// <summary>
        /// Address actually pinged: the first IPv4 address from DNS, or the host name itself when
        /// DNS returns none.
        /// </summary>
        private string serverIP;
        private Ping ping;

        /// <summary>
        /// Seconds until Update starts the next ping. float.MaxValue parks the loop: nothing is
        /// pinged until the DNS callback in StartPing sets it to 0, and Update sets it back to
        /// MaxValue when it starts a ping.
        /// </summary>
        private float pingTimeout = float.MaxValue;
        /// <summary>
        /// Counts the one-second waits of the current ping, not time spent on DNS.
        /// </summary>
        private float resolveTimeout;

        private void Awake()
        {
            Instance = this;
            pings = new int[PING_MAX];
            Ping = -1;
            // Zero slots mean no sample yet; CalculateAveragePing ignores any value not above 0.
            for (int i = 0; i < pings.Length; ++i)
            {
                pings[i] = 0;
            }
        }

        /// <summary>
        /// Gives text such as "53 [hostname]"; before StartPing the null host name concatenates as
        /// empty, giving "-1 []".
        /// </summary>
        public string GetPingInfo()
        {
            return Ping + " [" + hostName + "]";
        }

        public bool IsBadInternet()
        {
            // Without loaded config data there is no limit to compare against, so the connection
            // is reported as good.
            if (GlobalDataManager.Data == null)
            {
                return false;
            }
            return Ping > GlobalDataManager.Data.Config.max_pvp_latency;
        }

        /// <summary>
        /// Only positive samples count, so empty slots (0) and rejected pings (-1) are dropped.
        /// With fewer than four samples the result is their plain integer mean, or -1 when there
        /// are none.
        /// </summary>
        public void CalculateAveragePing()
        {
            List<int> pingsList = new List<int>(PING_MAX);
            foreach (int p in pings)
            {
                if (p > 0)
                {
                    pingsList.Add(p);
                }
            }
            if (pingsList.Count < PING_MAX - 1)
            {
                Ping = GetAverage(pingsList);
            } 
            else 
            {
                // Reject outliers algorithm
                pingsList.Sort();
                // Keeps only samples lying strictly within one population standard deviation of
                // the median and averages them. Example: 50, 52, 54, 56, 200 has mean 82.4 and
                // deviation about 58.8; the median 54 sits at index 5/2 = 2, 200 is 146 away and
                // dropped, and Ping becomes (50+52+54+56)/4 = 53.
                int totalPings = pingsList.Count;
                float meanPings = 0;
                foreach (int p in pingsList)
                {
                    meanPings += p;   
                }
                meanPings /= totalPings;
                float stdDev = 0;
                foreach (int p in pingsList)
                {
                    stdDev += (p - meanPings) * (p - meanPings);
                }
                stdDev /= totalPings;
                stdDev = Mathf.Sqrt(stdDev);
                int medPing = pingsList[totalPings / 2];
                float finalPing = 0;
                int count = 0;
                foreach (int p in pingsList)
                {
                    if (Mathf.Abs(medPing - p) < stdDev)
                    {
                        finalPing += p;
                        count++;
                    }
                }

                // All-equal samples give a deviation of 0, and the strict comparison then keeps
                // none; four samples of 40 fall back to the plain average 40.
                if (count == 0)
                {
                    finalPing = GetAverage(pingsList);
                } 
                else
                {
                    finalPing /= count;
                }

                // Truncates toward zero, so 53.75 becomes 53.
                Ping = (int) finalPing;
            }
        }

        /// <summary>
        /// Resolves the region host asynchronously; the DNS callback, not this method, starts the
        /// ping loop by zeroing pingTimeout. Calling it again re-resolves and restarts the
        /// countdown.
        /// </summary>
        public void StartPing()
        {
            hostName = RegionMap[UserManager.Instance.User.Region];
            Debug.Log("Ping.StartPing[0]: " + hostName);

            Dns.BeginGetHostEntry(
                hostName, ar => 
                {  
                    IPHostEntry entry;
                    try
                    {
                        entry = Dns.EndGetHostEntry(ar);
                    }
                    catch (Exception exc)
                    {
                        // An unknown host leaves Ping at -1, which counts as not bad.
                        Debug.Log("Ping.StartPing failed: " + exc.Message);
                        return;
                    }
                    // Zero makes the next Update start a ping right away.
                    pingTimeout = 0;
                    serverIP = hostName;
                    if (entry.AddressList != null && entry.AddressList.Length > 0)
                    {
                        foreach (var address in entry.AddressList)
                        {
                            if (address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                serverIP = address.ToString();
                                Debug.Log("Ping.StartPing[1]: " + serverIP);
                                break;
                            }
                        }
                    }
                }, 
                "Ping");
        }

        /// <summary>
        /// Counts down by frame time; on expiry it parks the timer at MaxValue before starting
        /// GetPing, so later frames start nothing until GetPing sets the timer again.
        /// </summary>
        private void Update()
        {
            pingTimeout -= Time.deltaTime;
            if (pingTimeout < 0)
            {
                pingTimeout = float.MaxValue;
                StartCoroutine(GetPing());
            }
        }

        /// <summary>
        /// Polls the Ping once per second. resolveTimeout goes 0, 1, 2 and so on, and the check
        /// first sees 6 after six waits. An unanswered ping is therefore abandoned after about six
        /// seconds, records no sample, and sets pingTimeout to 0 to retry on the next frame.
        /// </summary>
        private IEnumerator GetPing()
        {
            ping = new Ping(serverIP);
            resolveTimeout = 0;
            while (!ping.isDone)
            {
                if (resolveTimeout > 5)
                {
                    resolveTimeout = 0;
                    pingTimeout = 0;
                    yield break;
                }
                resolveTimeout++;
                yield return new WaitForSeconds(1);
            }
            int newPing = ping.time;
            // Times above 10 seconds are stored as -1; that overwrites the old sample in the slot
            // but keeps the slot out of the average.
            if (newPing > 10000)
            {
                Debug.Log("Invalid ping ... setting to -1");
                newPing = -1;
            }
            pings[ringIndex] = newPing;
            ++ringIndex;
            if (ringIndex >= PING_MAX)
            {
                ringIndex = 0;
            }
            // A completed ping schedules the next one 10 seconds later.
            pingTimeout = 10;
            CalculateAveragePing();
        }

        /// <summary>
        /// Integer mean with truncation, so 50 and 53 give 51; an empty list gives -1, the same as
        /// the unmeasured Ping value.
        /// </summary>
        private int GetAverage(List<int> list)
        {
            if (list.Count == 0)
            {
                return -1;
            }

            int sum = 0;
            foreach (int p in list)
            {
                sum += p;
            }

            return sum / list.Count;
        }
    }

    /// <summary>
    /// Newline-delimited text client over TcpClient. A subclass can swap the stream through
    /// GetStream and prepare it in CreateStream. Events are raised from the asynchronous socket
    /// callbacks as well as from direct calls.
    /// </summary>
    class TCPConnection
    {
        //Constants
        private const int BUFFER_SIZE = 8192;
        /// <summary>
        /// Terminator for incoming data only; outgoing lines end with the writer's own NewLine.
        /// </summary>
        private const string delimeter = "\r\n";

        //Delegate for event
        public delegate void OnEvent(ConnectionEvent e, MessageData info);

        //private variables:
        protected TcpClient tcp;         // The client used to connect / read / write. 
        protected string Url;            // The URL the connection connect. (Used in reconnect).
        protected int Port;              // The port the connection connect to. (Used in reconnect).
        /// <summary>
        /// Holds received text that does not yet end with the delimiter; it is cleared on connect,
        /// on disconnect and after each complete batch.
        /// </summary>
        private readonly StringBuilder builder;
        private readonly TCPConnection.OnEvent callback;
        /// <summary>
        /// Single receive buffer reused by every read; a new BeginRead is issued only after EndRead
        /// of the previous one.
        /// </summary>
        private readonly byte[] readBuffer = new byte[BUFFER_SIZE];
        private bool connected;
        /// <summary>
        /// Set by Terminate and never cleared: later Connect calls return at once and read failures
        /// are no longer reported.
        /// </summary>
        private bool appTerminated;

        public TCPConnection(TCPConnection.OnEvent c)
        {
            callback = c;
            builder = new StringBuilder(BUFFER_SIZE);
        }

        //Initiates the connection.
        public void Connect(string url, int port)
        {
            if (appTerminated)
            {
                return;
            }
            // Stored for the IPv6 retry. Success or failure arrives later through
            // ConnectCallbackIP4/IP6; only a synchronous throw from BeginConnect is reported here.
            Url = url;
            Port = port;

            try
            {
                Debug.LogFormat("TCPConnection.Connecting to ... {0}:{1}", url, port);
                tcp = new TcpClient();
                connected = false;
                tcp.BeginConnect(url, port, ConnectCallbackIP4, tcp);
            }
            catch (Exception exc)
            {
                tcp.Close();
                OnConnectionFailed(exc.Message);
            }
        }

        //Callback of the IPv4 connection attempt, falls back to IPv6 on failure.
        private void ConnectCallbackIP4(IAsyncResult result)
        {
            // A socket whose Client is already null is left alone and raises no event. A failure
            // from EndConnect or CreateStream replaces tcp with an IPv6 client and tries the same
            // url and port again.
            try
            {
                var client = result.AsyncState as TcpClient;
                if (client.Client != null)
                {
                    client.EndConnect(result);
                    CreateStream();
                    OnConnectionSuccess("Success");
                }
            }
            catch (Exception exc)
            {
                tcp = new TcpClient(AddressFamily.InterNetworkV6);
                connected = false;
                Debug.Log("IP4 connection failed: " + exc);
                try
                {
                    tcp.BeginConnect(Url, Port, ConnectCallbackIP6, tcp);
                }
                catch (Exception ip6)
                {
                    // An address with no IPv6 form fails here at once, like a failed IPv6 attempt.
                    OnConnectionFailed(ip6.Message);
                    DisconnectWithReason(new MessageData { message = ip6.Message, reason = EventReason.ConnectionException });
                }
            }
        }

        //Callback of the IPv6 connection attempt.
        private void ConnectCallbackIP6(IAsyncResult result)
        {
            // Last attempt: a failure raises OnConnectionFailed and then OnDisconnected with
            // ConnectionException, so the callback sees both events in that order.
            try
            {
                var client = result.AsyncState as TcpClient;
                if (client.Client != null)
                {
                    client.EndConnect(result);
                    CreateStream();
                    OnConnectionSuccess("Success");
                }
            }
            catch (Exception exc)
            {
                OnConnectionFailed(exc.Message);
                DisconnectWithReason(new MessageData 
                {
                    message = exc.Message,
                    reason = EventReason.ConnectionException
                });
            }
        }

        //Stream used to read / write.
        protected virtual Stream GetStream()
        {
            // Every read and write goes through this call, so an override changes the stream for
            // all of them.
            return tcp.GetStream();
        }

        //Called once the connection is made, before reading starts.
        protected virtual void CreateStream()
        {
        }

        //Reconnect to last set url.
        public void Reconnect()
        {
            // Only closes the socket and reports OnDisconnected with EventReason.Reconnect;
            // nothing in this class calls Connect again, and Url and Port stay as last set.
            DisconnectWithReason(new MessageData { reason = EventReason.Reconnect });
        }

        //Disconnect.
        public void Terminate()
        {
            appTerminated = true;
            DisconnectWithReason(new MessageData { reason = EventReason.AppTerminate });
        }

        //Disconnect with reason.
        protected virtual void DisconnectWithReason(MessageData reason)
        {
            // Closes the socket and raises OnDisconnected on every call, so several failure paths
            // can each report a disconnect.
            tcp.Close();
            OnDisconnected(reason);
        }

        //If connection is connected.
        public bool IsConnected()
        {
            // The flag is set only after the first read has started, so a socket that is connected
            // but not yet reading reports false.
            return connected && tcp.Connected;
        }

        //Dispatch connection failed event.
        protected void OnConnectionFailed(string message)
        {
            connected = false;
            callback(ConnectionEvent.OnConnectionFailed, new MessageData
            {
                message = message,
            });
        }

        //Dispatch connection succes event.
        protected void OnConnectionSuccess(string message)
        {
            try
            {
                // Clears any partial line left from an earlier connection, starts the read loop,
                // and only then marks the connection and raises OnConnected. If the first read
                // cannot start, a ReadException disconnect is reported instead of OnConnected.
                builder.Length = 0;

                GetStream().BeginRead(readBuffer, 0, BUFFER_SIZE, ReadCallback, null);
                connected = true;
                callback(ConnectionEvent.OnConnected, new MessageData
                {
                    message = message
                });
            }
            catch (Exception exc)
            {
                DisconnectWithReason(new MessageData 
                {
                    message = "Error connection: " + exc.Message,
                    reason = EventReason.ReadException
                });
            }
        }

        //Dispatch disconnected event.
        private void OnDisconnected(MessageData reason)
        {
            connected = false;
            builder.Length = 0;
            callback(ConnectionEvent.OnDisconnected, reason);
        }

        //Callback after reading from the stream.
        private void ReadCallback(IAsyncResult result)
        {
            // Each call finishes one read and, unless the connection ended, starts the next, so
            // reads are chained one after another.
            int read = 0;

            try
            {
                read = GetStream().EndRead(result);
            }
            catch (Exception exc)
            {
                // A closed or reset socket ends the read loop here. A terminated connection has
                // already reported its end.
                if (!appTerminated)
                {
                    DisconnectWithReason(new MessageData { message = exc.Message, reason = EventReason.ReadException });
                }
                return;
            }

            // A read of 0 bytes means the peer closed its side of the connection.
            if (read < 1)
            {
                DisconnectWithReason(new MessageData
                {
                    reason = EventReason.ServerDisconnect
                });
                return;
            }

            // ASCII decoding turns any byte above 127 into '?'.
            var message = Encoding.ASCII.GetString(readBuffer, 0, read);
            builder.Append(message);

            // Complete lines stay buffered until the buffered text ends with "\r\n", even when a
            // read ended between its two characters. Example: "A\r\nB" then "C\r\n" yields "A" and
            // "BC". The empty string after the final delimiter is skipped.
            string buffered = builder.ToString();
            if (buffered.EndsWith(delimeter))
            {
                string[] messages = buffered.Split(new[] { delimeter }, StringSplitOptions.None);

                foreach (string s in messages)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        OnMessageReceived(s);
                    }
                }
                builder.Length = 0;
            }

            try
            {
                GetStream().BeginRead(readBuffer, 0, BUFFER_SIZE, ReadCallback, null);
            }
            catch (Exception exc)
            {
                // Terminate can close the socket while the lines above are handled.
                if (!appTerminated)
                {
                    DisconnectWithReason(new MessageData { message = exc.Message, reason = EventReason.ReadException });
                }
            }
        }

        //Sends a message.
        public void SendMessage(string message)
        {

            try
            {
                // A new writer wraps the connection stream on each call. WriteLine appends the
                // writer's NewLine, which defaults to Environment.NewLine, and Flush pushes the
                // text out before OnMessageSent is raised. A failed write is reported as a
                // WriteException disconnect.
                StreamWriter writer = new StreamWriter(GetStream());
                writer.WriteLine(message);
                writer.Flush();
                OnMessageSent(message);
            }
            catch (Exception exc)
            {
                DisconnectWithReason(new MessageData
                {
                    message = exc.Message,
                    reason = EventReason.WriteException
                });
            }
        }

        //Dispatch message sent event.
        public void OnMessageSent(string message)
        {
            callback(ConnectionEvent.OnMessageSent, new MessageData
            {
                message = message,
            });
        }

        //Dispatch message received event.
        public void OnMessageReceived(string message)
        {
            callback(ConnectionEvent.OnMessageReceived, new MessageData
            {
                message = message,
            });
        }
    }
}
