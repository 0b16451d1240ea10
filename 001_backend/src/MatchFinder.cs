/*
 * Wraps the UNet matchmaker for two-player matches. FindMatch lists matches on the chosen region's
 * server and joins the first valid one, or creates a new match when none qualifies.
 * JoinPrivateMatch polls for a room by exact name. ActivityTimer tracks one operation at a time,
 * counted down in Update with unscaled time. Responses that arrive after a timeout are dropped,
 * and any match or connection they produced is released. Results are reported through the
 * UnityEvents, and the created match id is kept so DestroyCreatedMatch, which also runs from
 * OnDestroy, can remove it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.Events;

public class MatchFinder : MonoBehaviour
{

    // Constants

    private const string MATCH_SERVER_US = "https://us1-mm.unet.unity3d.com/";
    private const string MATCH_SERVER_EU = "https://eu1-mm.unet.unity3d.com/";
    private const string MATCH_SERVER_AP = "https://ap1-mm.unet.unity3d.com/";

    /// <summary>
    /// Appended to the match type together with Application.version, so only clients with the same
    /// version string see each other's matches; "duel" on version 1.0 becomes "duelrelease1.0".
    /// </summary>
    private const string MATCH_VERSION = "release";
    /// <summary>
    /// Only "US", "EU" and "AP" are mapped; any other region string throws KeyNotFoundException at
    /// the indexer.
    /// </summary>
    private Dictionary<string, string> regionMap = new Dictionary<string, string> {
        {"US", MATCH_SERVER_US},
        {"EU", MATCH_SERVER_EU},
        {"AP", MATCH_SERVER_AP}
    };

    // Variables

    public static MatchFinder Instance;

    // Match events

    public class OnMatchCreatedEvent             : UnityEvent<CreateMatchResponse> {}
    public class OnMatchJoinedEvent              : UnityEvent<JoinMatchResponse> {}
    public class OnFindMatchFailed               : UnityEvent<Activity> {}

    public OnMatchCreatedEvent OnMatchCreated    = new OnMatchCreatedEvent();
    public OnMatchJoinedEvent OnMatchJoined      = new OnMatchJoinedEvent();
    public OnFindMatchFailed OnTimedOut          = new OnFindMatchFailed();

    public Activity CurrentActivity              { get { return activity.CurrentActivity; } }
    public float SecondsUntilTimeout             { get { return activity.SecondsUntilTimeout; } }
    /// <summary>
    /// ulong.MaxValue means "no match"; Awake sets both ids to it, and DestroyCreatedMatch resets
    /// the created id to it.
    /// </summary>
    public ulong CreatedMatchId                  { get; private set; }
    public ulong JoinedMatchId                   { get; private set; }

    /// <summary>
    /// ActivityTimer is a struct stored in this field, so calls made through the field change this
    /// one copy in place.
    /// </summary>
    private ActivityTimer activity;

    // Unity Functions

    private void Awake()
    {
        Instance = this;

        CreatedMatchId = ulong.MaxValue;
        JoinedMatchId = ulong.MaxValue;
        
        activity = new ActivityTimer();
        activity.OnTimedOut += HandleTimeOut;
    }

    private void HandleTimeOut(Activity currentActivity)
    {
        OnTimedOut.Invoke(currentActivity);
    }

    /// <summary>
    /// Also removes this client's own match from the server when the finder is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
        OnMatchCreated.RemoveAllListeners();
        OnMatchJoined.RemoveAllListeners();
        DestroyCreatedMatch();
    }

    private void Update ()
    {
        activity.Update();
    }

    // Helper Functions

    public void ClearListeners()
    {
        OnMatchCreated.RemoveAllListeners();
        OnMatchJoined.RemoveAllListeners();
        OnTimedOut.RemoveAllListeners();
    }

    /// <summary>
    /// ForceTimeout only shortens the countdown to 0.1 s, so OnTimedOut fires from a later Update
    /// rather than during this call.
    /// </summary>
    public void CancelActivity ()
    {
        if (activity.IsBusy)
        {
            activity.ForceTimeout();
        }
    }

    public void FindMatch (string matchType, string region, List<ulong> oldMatchIDs)
    {
        matchType = matchType + MATCH_VERSION + Application.version;

        // Start the match make service if it does not exist

        if (NetworkManager.singleton.matchMaker == null)
        {
            NetworkManager.singleton.StartMatchMaker();
        }

        NetworkManager manager = NetworkManager.singleton;
        ListMatchRequest req = new ListMatchRequest {
            eloScore = 0,
            includePasswordMatches = true,
            nameFilter = matchType,
            pageNum = 0,
            pageSize = 20
        };

        // Restarts the 30 s countdown for the list request.
        activity.Start(Activity.ListMatch);
        // Lists on the region's server, the same one CreateMatch uses if no match is found.
        manager.matchMaker.baseUri = new Uri(regionMap[region]);
        manager.matchMaker.ListMatches(req, (ListMatchResponse response) =>
        {
            // Match List Retrieved

            if (activity.DidTimedOut())
            {
                return;
            }
            // Ends the activity before any join or create, because those start their own activity
            // and countdown.
            activity.End(Activity.ListMatch);

            // OnMatchList fills manager.matches from this response.
            manager.OnMatchList(response);
            if (manager.matches != null)
            {
                // A candidate must hold exactly one player, have exactly the versioned name, and
                // not be in oldMatchIDs; the first match that passes is joined.
                foreach (MatchDesc match in manager.matches)
                {
                    // Find valid match

                    if (match.currentSize != 1 || match.name != matchType || oldMatchIDs.Contains((ulong)match.networkId))
                    {
                        continue;
                    }

                    JoinMatch(match);

                    // End

                    return;
                }
            }

            // Reached when no match qualifies; creates a match named with the versioned type and
            // no password on the same region.
            CreateMatch(matchType, string.Empty, region);

            // End
        });
    }
    
    /// <summary>
    /// Only calls the server when a created id is recorded and the matchmaker still exists; the id
    /// is cleared either way.
    /// </summary>
    public void DestroyCreatedMatch ()
    {
        if (CreatedMatchId != ulong.MaxValue &&
            NetworkManager.singleton != null &&
            NetworkManager.singleton.matchMaker != null)
        {
            NetworkManager.singleton.matchMaker.DestroyMatch((NetworkID)CreatedMatchId, null);
        }

        CreatedMatchId = ulong.MaxValue;
    }

    /// <summary>
    /// On a late or failed response, any connection the response carries is dropped and no event is
    /// raised. On success the response goes to NetworkManager, the id is stored, the activity ends
    /// and OnMatchJoined fires.
    /// </summary>
    public void JoinMatch (MatchDesc match, string password = "")
    {
        NetworkManager manager = NetworkManager.singleton;

        activity.Start(Activity.JoinMatch);
        manager.matchMaker.JoinMatch(match.networkId, password, (JoinMatchResponse response) =>
        {
            // Joined Match

            if (activity.DidTimedOut() || !response.success)
            {
                if (response.networkId != NetworkID.Invalid)
                {
                    manager.matchMaker.DropConnection(response.networkId, response.nodeId, null);
                }
                return;
            }
            
            NetworkManager.singleton.OnMatchJoined(response);

            JoinedMatchId = (ulong)response.networkId;
            activity.End(Activity.JoinMatch);
            OnMatchJoined.Invoke(response);
        });
    }

    // Private Room (Games with Friends)

    public void JoinPrivateMatch (string roomName, string password, string region)
    {
        StartCoroutine(JoinPrivateMatchRoutine(roomName, password, region));
    }

    /// <summary>
    /// Runs one FindMatch activity across repeated lookups. Each lookup waits for its callback,
    /// then either stops after starting JoinMatch or waits and retries until the countdown expires.
    /// WaitForSeconds(Time.timeScale) is about one real second, since scaled time runs at
    /// timeScale.
    /// </summary>
    IEnumerator JoinPrivateMatchRoutine (string roomName, string password, string region)
    {
        activity.Start(Activity.FindMatch);
        while (!activity.DidTimedOut())
        {
            bool matchFound = false;
            bool waiting = true;
            FindPrivateMatch(roomName, region, (match) =>
            {
                waiting = false;
                if (activity.DidTimedOut())
                {
                    return;
                }
                matchFound = match != null;
                if (!matchFound)
                {
                    return;
                }
                activity.End(Activity.FindMatch);
                JoinMatch(match, password);
            });
            while (waiting)
            {
                yield return new WaitForSeconds(Time.timeScale);
            }
            if (matchFound)
            {
                yield break;
            }
            yield return new WaitForSeconds(Time.timeScale);
        }
        activity.ForceTimeout();
    }

    /// <summary>
    /// Reports the first listed match whose name equals roomName, or null; it does not check player
    /// count or the activity timer.
    /// </summary>
    private void FindPrivateMatch(string roomName, string region, Action<MatchDesc> callback)
    {
        // Start the match make service if it does not exist

        if (NetworkManager.singleton.matchMaker == null)
        {
            NetworkManager.singleton.StartMatchMaker();
        }

        NetworkManager manager = NetworkManager.singleton;
        ListMatchRequest req = new ListMatchRequest
        {
            eloScore = 0,
            includePasswordMatches = true,
            nameFilter = roomName,
            pageNum = 0,
            pageSize = 20
        };

        Uri uri = new Uri(regionMap[region]);

        manager.matchMaker.baseUri = uri;
        manager.matchMaker.ListMatches(req, (ListMatchResponse response) =>
        {
            // Match List Retrieved

            manager.OnMatchList(response);
            if (manager.matches != null)
            {
                foreach (MatchDesc match in manager.matches)
                {
                    // Find valid match

                    if (match.name != roomName)
                    {
                        continue;
                    }

                    // If Found

                    callback.Invoke(match);
                    return;
                }
            }

            // If Not Found

            callback.Invoke(null);
        });
    }

    /// <summary>
    /// Requests an advertised match with two slots. A late or failed response destroys any match it
    /// created. On success the response goes to NetworkManager, the id is recorded, the activity
    /// ends and OnMatchCreated fires.
    /// </summary>
    public void CreateMatch(string roomName, string password, string region)
    {
        // Start the match make service if it does not exist

        if (NetworkManager.singleton.matchMaker == null)
        {
            NetworkManager.singleton.StartMatchMaker();
        }

        NetworkManager manager = NetworkManager.singleton;

        CreateMatchRequest req = new CreateMatchRequest {
            advertise = true,
            eloScore = 0,
            name = roomName,
            password = password,
            size = 2
        };

        activity.Start(Activity.CreateMatch);

        Uri uri = new Uri(regionMap[region]);

        manager.matchMaker.baseUri = uri;
        manager.matchMaker.CreateMatch(req, (CreateMatchResponse response) =>
        {
            // Match Created

            if (activity.DidTimedOut() || !response.success)
            {
                if (response.networkId != NetworkID.Invalid)
                {
                    manager.matchMaker.DestroyMatch(response.networkId, null);
                }
                return;
            }
            
            NetworkManager.singleton.OnMatchCreate(response);

            CreatedMatchId = (ulong)response.networkId;
            activity.End(Activity.CreateMatch);
            OnMatchCreated.Invoke(response);
        });
    }

    // Internal

    public enum Activity
    {
        /// <summary>
        /// None is the idle value; DidTimedOut uses it to tell a timed-out activity from one that
        /// ended normally.
        /// </summary>
        None,
        ListMatch,
        JoinMatch,
        CreateMatch,
        FindMatch
    }

    /// <summary>
    /// IsBusy is true from Start until End or until the countdown runs out. A timeout leaves
    /// CurrentActivity set, while End resets it to None. End ignores its argument and ends whatever
    /// activity is current.
    /// </summary>
    public struct ActivityTimer
    {
        public Activity CurrentActivity     { get; private set; }
        public float SecondsUntilTimeout    { get; private set; }
        public bool IsBusy                  { get; private set; }

        public event Action<Activity> OnTimedOut;

        /// <summary>
        /// Seconds that each Start grants before the activity times out.
        /// </summary>
        public const float TIMEOUT_LIMIT = 30f;

        public void Update()
        {
            if (!IsBusy)
            {
                return;
            }
            // Unscaled time keeps timeouts in real seconds even when the game is paused or slowed.
            SecondsUntilTimeout -= Time.unscaledDeltaTime;
            if (SecondsUntilTimeout <= 0)
            {
                IsBusy = false;
                if (OnTimedOut != null)
                {
                    OnTimedOut(CurrentActivity);
                }
            }
        }

        public void ForceTimeout()
        {
            SecondsUntilTimeout = 0.1f;
        }

        /// <summary>
        /// For example, after Start(ListMatch) and 30 s with no End, IsBusy is false and the
        /// activity is still ListMatch, so this returns true; after End it returns false.
        /// </summary>
        public bool DidTimedOut()
        {
            return !IsBusy && CurrentActivity != Activity.None;
        }

        public void End(Activity activity)
        {
            IsBusy = false;            
            CurrentActivity = Activity.None;
        }

        public void Start(Activity activity)
        {
            IsBusy = true;
            SecondsUntilTimeout = TIMEOUT_LIMIT;
            CurrentActivity = activity;
        }
    }
}
