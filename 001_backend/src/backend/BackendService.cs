/*
 * Keeps one server connection through MessageCenter and a queue of requests of which only the head
 * is in flight. OnMessageReceived passes a response to the head request's OnResponseWorkerThread
 * and puts every message into a ring buffer. Update takes at most one message from that buffer
 * each MessageFetchTimeoutMS, completing requests, confirming the connection on the welcome
 * message and passing server events on. Update also counts down the connection timeout, reports
 * slow requests, sends keep-alives when idle and turns disconnects into fatal errors, after which
 * the component destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using DeltaDNA;
using UnityEngine;

namespace backend
{

    /// <summary>
    /// Backend service manages incoming and outcoming requests
    /// to Backend server. 
    /// Also, it resolves network status and issues appropriate
    /// events like NetworkDisconnected.
    /// </summary>
    internal class BackendService : MonoBehaviour, MessageReceiver
    {
        public string ServerURLStaging = "staging-server.example";
        public int ServerPortStaging = 5000;

        public string ServerURLProduction = "";

        public int ServerPortProduction = 1234;

        public string ClientVersion = "1.00.16";

        public string APIVersion = "0.0.1";

        public bool SSL = false;

        public bool Staging = true;

        public int ConnectionTimeoutMS = 3000;

        public int MessageFetchTimeoutMS = 10;

        public int AliveMessageTimeoutSec = 10;

        public int SessionTimeoutSec = 50;

        public static BackendService Instance { get; private set; }
        private Queue<Request> pendingRequests;
        private MessageCenter msgCenter;
        private string serverUrl;
        private int serverPort;

        /// <summary>
        /// Receives false when the connection countdown runs out and true on the server's welcome
        /// message.
        /// </summary>
        private Action<bool> onConnected;
        /// <summary>
        /// Seconds left to become connected; Connect sets it to 5 and Update counts it down in real
        /// time while not connected.
        /// </summary>
        private float connectionTimeout = 0;
        private float messageTimeout = 0;
        /// <summary>
        /// Seconds of idle time before a keep-alive. Connect sets it to float.MaxValue, so none is
        /// sent until a successful response resets it to AliveMessageTimeoutSec.
        /// </summary>
        private float aliveMessageTimeout = 0;

        private List<ServerEventReceiver> serverEventReceivers;

        public long LastRoundTrip { get; private set; }

        public long LastServerTimeMS { get; private set; }

        /// <summary>
        /// Elapsed time of the head request, in ms, after which the next slow-request notice may be
        /// raised.
        /// </summary>
        private long dbgNextShowTimeout = 0;
        private Action<bool> networkStatus = null;

        /// <summary>
        /// Set by OnDisconnected and acted on by the next Update.
        /// </summary>
        private bool disconnected = false;
        /// <summary>
        /// Set by the welcome message; IsConnected needs it as well as a connected socket.
        /// </summary>
        private bool gotWelcomeMessage = false;

        private long pauseTimestamp = 0;
        /// <summary>
        /// Set when the app was paused longer than SessionTimeoutSec; it only picks the error code
        /// used when a disconnect follows, and Connect or a successful response clears it.
        /// </summary>
        private bool sessionTimeouted = false;

        /// <summary>
        /// Hands messages from OnMessageReceived, which enqueues, to Update, which dequeues.
        /// </summary>
        private static readonly DisruptorUnity3d.RingBuffer<Message> asyncQueue = new DisruptorUnity3d.RingBuffer<Message>(4);

        /// <summary>
        /// Resets timers and the welcome flag before connecting; the result arrives later through
        /// callback, not from this call.
        /// </summary>
        public void Connect(Action<bool> callback)
        {
            connectionTimeout = 5;
            sessionTimeouted = false;
            LastRoundTrip = 0;
            aliveMessageTimeout = float.MaxValue;

            this.onConnected = callback;
            gotWelcomeMessage = false;
			msgCenter.Connect(serverUrl, serverPort);
        }

        public bool IsConnected()
        {
            return msgCenter.IsConnected() && gotWelcomeMessage;
        }

        /// <summary>
        /// Requests go out strictly in order, one at a time. Only the head is sent, and only while
        /// it is Inactive.
        /// </summary>
        public void SendRequest(Request request)
        {
            pendingRequests.Enqueue(request);
            UpdateQueue();
        }

        public void RegisterServerEvent(ServerEventReceiver receiver)
        {
            // No duplicate check, so a receiver registered twice gets each event twice.
            this.serverEventReceivers.Add(receiver);
        }

        /// <summary>
        /// Holds one callback; a later call replaces the earlier one.
        /// </summary>
        public void RegisterNetworkStatus(Action<bool> callback)
        {
            this.networkStatus = callback;
        }

        void Awake()
        {
            Config.Init();

            Instance = this;
            this.msgCenter = new MessageCenter(SSL, this);
            messageTimeout = 0;
            this.serverEventReceivers = null;
            this.networkStatus = null;

            this.serverEventReceivers = new List<ServerEventReceiver>();
            pendingRequests = new Queue<Request>();
            
			// The production address and port are used and Staging is forced off, whatever the
			// inspector holds.
			serverUrl = ServerURLProduction;
			serverPort = ServerPortProduction;
			Staging = false;
        }

        void Start()
        {
            StartCoroutine(GetDeviceInfo());
        }

        private IEnumerator GetDeviceInfo()
        {
            // Polls every 0.3 seconds until ATManager exists, then waits for its DeviceInfoReady
            // event.
            while (ATManager.Instance == null)
            {
                yield return new WaitForSeconds(0.3f);
            }

            ATManager.Instance.DeviceInfoReady += this.SaveDeviceInfoHandler;
        }

        IEnumerator SaveDeviceInfo()
        {
            //Wait until userManager setting up or server ready
            while (UserManager.Instance == null || UserManager.Instance.User == null || string.IsNullOrEmpty(UserManager.Instance.User.PlayerID))
            {
                yield return new WaitForSeconds(0.5f);
            }
            
            ATMDevice deviceInfo = ATManager.Instance.deviceData;
            ATMAppsFlyer appsFlyer = ATManager.Instance.afConversionData;
            ATMLocation locationData = ATManager.Instance.locationData;
            ATMFirstLaunch firstLaunch = ATManager.Instance.firstLaunchData;

            // Combines the player's ids with device, attribution, location and first-launch data;
            // pushToken is empty when no DDNA instance exists.
            SendDeviceInfo.Params requestParameters = new SendDeviceInfo.Params()
            {
                playerID = UserManager.Instance.User.PlayerID,
                advertisingId = deviceInfo.AdvertisingID,
                facebookId = UserManager.Instance.User.FacebookID,
                afAttrStatus = appsFlyer.AfStatus,
                afAttrAdGroupName = appsFlyer.Adgroup,
                afAttrAdId = appsFlyer.AdID,
                afAttrAdSetName = appsFlyer.Adset,
                afAttrAdAgency = appsFlyer.Agency,
                afAttrCampaign = appsFlyer.Campaign,
                afAttrClickId = appsFlyer.ClickID,
                afAttrClickTime = appsFlyer.ClickTime,
                afAttrInstallTime = appsFlyer.InstallTime,
                afAttrMediaSource = appsFlyer.MediaSource,
                afAttrSiteId = appsFlyer.AfSiteID,
                appsFlyerId = appsFlyer.AppsFlyerID,
                appStore = firstLaunch.AppStore,
                deviceName = deviceInfo.DeviceName,
                deviceType = deviceInfo.DeviceType,
                hardwareVersion = deviceInfo.HardwareVersion,
                operatingSystem = deviceInfo.OperatingSystem,
                operatingSystemVersion = deviceInfo.OperatingSystemVersion,
                unityDeviceId = SystemInfo.deviceUniqueIdentifier,
                timezoneOffset = locationData.TimeZone,
                userLanguage = deviceInfo.LanguageCode,
                pushToken = DDNA.Instance != null ? DDNA.Instance.AndroidRegistrationID : string.Empty
            };

            // The response is ignored; the request joins the queue like any other.
            SendDeviceInfo request = new SendDeviceInfo(requestParameters, response => {
            });
            SendRequest(request);
        }

        void SaveDeviceInfoHandler() {
            // Unity's bool conversion is false for a null or destroyed object, so nothing starts
            // once the service is gone.
            if (Instance)
                StartCoroutine(SaveDeviceInfo());
        }

        void Update()
        {
            if (disconnected)
            {
                // HandleFatalError destroys this component, so Update does not keep running;
                // sessionTimeouted picks which error code is reported.
                HandleFatalError(!sessionTimeouted ? ErrorCodes.DISCONNECTED_FROM_SERVER : ErrorCodes.SESSION_TIMEOUT);
                return;
            }

            float deltaTime = 0;
            // Converts to real time so the timeouts ignore time scaling: with timeScale 0.5 and
            // deltaTime 0.01, 0.02 seconds are counted. At timeScale 0 the division is avoided and
            // unscaledDeltaTime is used.
            if (Math.Abs(Time.timeScale) < Mathf.Epsilon)
            {
                deltaTime = Time.unscaledDeltaTime;
            }
            else
            {
                deltaTime = Time.deltaTime / Time.timeScale;
            }

            if (!IsConnected())
            {
                connectionTimeout -= deltaTime;
                if (connectionTimeout < 0)
                {
                    // Only acted on when a Connect callback exists; otherwise the countdown keeps
                    // running with no effect.
                    if (onConnected != null)
                    {
                        onConnected.Invoke(false);

                        // A welcome seen earlier means an established session was lost, so the
                        // next session is forced to log out; without it the first connection never
                        // completed.
                        if (gotWelcomeMessage) // Stage 2
                        {
                            UserManager.Instance.ForceLogoutNextSession();
                            HandleFatalError(ErrorCodes.CONNECTION_SEVERED);
                        }
                        else // Stage 1
                        {
                            HandleFatalError(ErrorCodes.CONNECTION_TIMEOUT);
                        }
                    }
                }
            }

            // Check for timeouts
            if (this.pendingRequests.Count > 0)
            {
                Request request = this.pendingRequests.Peek();
                // Example: ConnectionTimeoutMS 3000, head active for 3200 ms and
                // dbgNextShowTimeout 0: networkStatus gets false and the next notice waits until
                // 4200 ms.
                if (request.Status == RequestStatus.Active && request.EllapsedTimeMS > ConnectionTimeoutMS)
                {
                    if (request.EllapsedTimeMS > this.dbgNextShowTimeout)
                    {
                        this.dbgNextShowTimeout = request.EllapsedTimeMS + 1000;

                        if (this.networkStatus != null)
                        {
                            this.networkStatus.Invoke(false);
                        }
                    }
                }
            }

            this.messageTimeout -= deltaTime;
            if (this.messageTimeout < 0)
            {
                Message msg;
                // At most one message per interval, so a burst is handled over several intervals.
                if (asyncQueue.TryDequeue(out msg))
                {
                    OnMessageReceivedMain(msg);
                }
                this.messageTimeout = Utils.ToSeconds(this.MessageFetchTimeoutMS);

                // Retried here so that a request queued before the socket was up goes out once it
                // is.
                UpdateQueue();
            }

            UpdateAliveMessage();
        }

        private void UpdateAliveMessage()
        {
            // Counts down only while connected and idle, in unscaled time; a pending request holds
            // the countdown.
            if (msgCenter.IsConnected() && (this.pendingRequests.Count == 0))
            {
                this.aliveMessageTimeout -= Time.unscaledDeltaTime;
                if (this.aliveMessageTimeout < 0)
                {
                    this.aliveMessageTimeout = this.AliveMessageTimeoutSec;
                    // The keep-alive goes through the normal queue, and its response resets the
                    // countdown like any other.
                    this.SendRequest(new KeepAlive((response) =>
                    {
                    }));
                    
                }
            }
        }

        private void UpdateQueue()
        {
            // A request already in flight is not Inactive, so it is not resent. The next request goes
            // out when the previous one's response dequeues it.
            if (msgCenter.IsConnected() && (this.pendingRequests.Count > 0) && (this.pendingRequests.Peek().Status == RequestStatus.Inactive))
            {
                msgCenter.SendMessage(this.pendingRequests.Peek());
            }
        }

        public void OnConnected()
        {
              
        }

        public void OnDisconnected(MessageData reason)
        {
            // These reasons set disconnected, which the next Update turns into a fatal error;
            // AppTerminate is ignored and any other reason throws.
            switch (reason.reason)
            {
                case EventReason.ReadException:
                case EventReason.WriteException:
                case EventReason.ConnectionException:
                case EventReason.ServerDisconnect:
                case EventReason.Reconnect:
                case EventReason.SocketError:
                    disconnected = true;
                    break;

                case EventReason.AppTerminate:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnMessageSent(MessageData message)
        {
            if (Logger.IsEnabled())
            {
                int currIdx = 0;
                int leftSize = message.message.Length;

                while (currIdx < message.message.Length)
                {
                    int partSize = 600;
                    if (partSize > leftSize)
                    {
                        partSize = leftSize;
                    }

                    currIdx += 600;
                    leftSize -= 600;
                }
            }
        }

        public void OnMessageReceived(Message message)
        {
            // Responses are matched to the head request purely by order. This works because only
            // one request is sent at a time. Every message, this one included, is also queued for
            // Update. A reply that arrives after HandleFatalError or Disconnect cleared the queue
            // has no request and is dropped.
            if (message.Type == MessageType.ResponseRequest)
            {
                Request request;
                if (!this.pendingRequests.TryPeek(out request))
                {
                    return;
                }
                ResponseRequest response = (ResponseRequest)message;
                request.OnResponseWorkerThread(response);
            }

            asyncQueue.Enqueue(message);
        }

        private static readonly HashSet<int> fatalErrors = new HashSet<int>
        {
            ErrorCodes.DOUBLE_LOGIN,
            ErrorCodes.FORCE_UPDATE,
            ErrorCodes.MAINTENANCE_MODE,
            ErrorCodes.DISCONNECTED_FROM_SERVER,
            ErrorCodes.SESSION_TIMEOUT,
            ErrorCodes.CONNECTION_TIMEOUT,
            ErrorCodes.CUSTOM_FATAL_ERROR,
            ErrorCodes.CONNECTION_SEVERED,
            ErrorCodes.SERVER_SHUTTING_DOWN
        };

        private void OnMessageReceivedMain(Message message)
        {
            switch (message.Type)
            {
                case MessageType.ResponseRequest:
                case MessageType.ResponseError:
                    Response response = (Response)message;
                    if (     fatalErrors.Contains(response.ErrorCode))
                    {
                        // Fatal codes do not complete the head request; HandleFatalError clears
                        // the whole queue.
                        HandleFatalError(response.ErrorCode, ((ResponseError) response).ErrorMessage);
                    }
                    else
                    {
                        // Dequeue relies on the response belonging to the head request, since only
                        // one is in flight; UpdateQueue then sends the next.
                        Request request = pendingRequests.Dequeue();
                        request.OnResponse(response);
                        UpdateQueue();
                        aliveMessageTimeout = AliveMessageTimeoutSec;
                        sessionTimeouted = false;

                        LastRoundTrip = response.EllapsedTimeMS;

                        if (message.Type == MessageType.ResponseRequest)
                        {
                            long serverTime = ((ResponseRequest)response).ServerTime;
                            // Only a positive server time replaces the last one.
                            if (serverTime > 0)
                            {
                                LastServerTimeMS = serverTime;
                            }
                        }
                    }
                    break;

                case MessageType.ResponseInfo:
                    {
                        ResponseInfo info = (ResponseInfo)message;
                        // Only the welcome message completes Connect; other info messages change
                        // nothing here.
                        if (info.IsWelcome)
                        {
                            gotWelcomeMessage = true;
                            if (onConnected != null)
                            {
                                onConnected.Invoke(true);
                            }
                        }
                        break;
                    }

                case MessageType.ServerEvent:
                    foreach (ServerEventReceiver receiver in serverEventReceivers)
                    {
                        receiver.OnServerEvent((ServerEvent)message);
                    }
                    break;
            }

            // Every handled message, server events and info included, reports the network as up.
            if (this.networkStatus != null)
            {
                this.networkStatus.Invoke(true);
            }
        }

        /// <summary>
        /// Order: UserManager learns of the error, pending requests are dropped, the connection is
        /// closed, the component is marked for destruction after the current frame's update, and
        /// the popup is shown.
        /// </summary>
        private void HandleFatalError(int errorCode, string message = "")
        {
            UserManager.Instance.OnFatalError(errorCode);

            this.pendingRequests.Clear();
            this.Disconnect();
            Destroy(this);

            ErrorPopup.Create(new ErrorPopup.ErrorMessage()
            {
                ErrorCode = errorCode,
                Title = "Response error",
                Message = message,
                URL = message
            });
        }

        public void OnConnectionFailed(MessageData reason)
        {
            Logger.LogWarning("BackendService.OnConnectionFailed: " + reason.message);
        }

        /// <summary>
        /// Clearing the queue drops unsent requests, whose callbacks then never run.
        /// </summary>
        public void Disconnect()
        {
            this.gotWelcomeMessage = false;
            this.pendingRequests.Clear();
            this.msgCenter.Terminate();
        }

        private void OnApplicationQuit() {
            Disconnect();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Pause and resume times come from Utils.GetTimestampMS; a pause longer than
            // SessionTimeoutSec, such as 60 seconds with the default 50, marks the session as
            // timed out.
            if (pauseStatus)
            {
                pauseTimestamp = Utils.GetTimestampMS ();
            }
            else
            {
                long pauseDuration = Utils.GetTimestampMS() - pauseTimestamp;
                if (Utils.ToSeconds(pauseDuration) > SessionTimeoutSec)
                {
                    sessionTimeouted = true;
                }
            }
        }
    }
}
