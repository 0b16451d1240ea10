using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using backend;

/// <summary>
/// Runs a match on the host: lays the stack of caps, takes each slam and decides which caps it
/// flipped, then pays them through the server. Solo play is here; the two-player half is in
/// PogsManager.Multiplayer.cs.
/// </summary>
public partial class PogsManager : NetworkBehaviour
{
    public enum GameType { PvP }
    public enum EndMatchReason { StackEmpty, OpponentLeft, Disconnected, OpponentIdleTimeout, IdleTimeout, FailedToStart }

    /// <summary>
    /// The physics of a kind of match, picked by Name from MatchSettingsData.
    /// </summary>
    [Serializable]
    public class MatchSettings
    {
        public string Name;
        public Vector3 MinPogBoostForce;
        public Vector3 MaxPogBoostForce;
        public float MinPogBoostTorque;
        public float MaxPogBoostTorque;
        public float ExtraMassOnPogBoost;
        public Vector3[] FlippedPogsLocations;
    }

    [Serializable] public class IntEvent : UnityEvent<int> { }
    [Serializable] public class MatchOverEvent : UnityEvent<EndMatchReason, bool> { }

    public static PogsManager Instance;
    public static EndMatchReason MatchEndReason;

    public float DefaultTimeScale = 1f;
    /// <summary>
    /// Cleared by the tutorial (AllowAddExp) for slams that earn no EXP.
    /// </summary>
    public bool AllowAddExp = true;
    public bool IsReady;
    public bool MatchStarted;
    public bool IsWaitingForClearStackResult;
    public bool IsSlamming { get; private set; }
    public PogPlayer[] Players = new PogPlayer[0];
    public PogPlayer CurrentPlayer { get { return Players[currentPlayerIndex]; } }
    public CoinsCalculator CoinsController;
    public MatchSettings CurrentMatchSettings;

    public PogBehaviour PogPrefab;
    public SlammerBehaviour SlammerPrefab;
    public float PogThickness = 0.1f;
    /// <summary>
    /// A slam's boost lasts this long (PogBehaviour.Boost); the caps are counted once it is over.
    /// </summary>
    public float SettleTime = 1f;

    public UnityEvent OnClientStart = new UnityEvent();
    public UnityEvent OnServerStart = new UnityEvent();
    public UnityEvent OnPostSlammed = new UnityEvent();
    public UnityEvent OnStackClear = new UnityEvent();
    public UnityEvent OnReceiveOpponentId = new UnityEvent();
    public UnityEvent OnStartTurn = new UnityEvent();
    public UnityEvent OnOutOfSlams = new UnityEvent();
    public IntEvent OnEarnEXP = new IntEvent();
    public MatchOverEvent OnMatchOver = new MatchOverEvent();

    // A cap lies in the stack face down.
    static readonly Quaternion FaceDown = Quaternion.Euler(180f, 0f, 0f);

    int currentPlayerIndex;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        if (MainScene.Instance != null)
        {
            MainScene.Instance.AttachPOGsManagerEvents();
        }

        if (isServer)
        {
            OnServerStart.Invoke();
        }
        else
        {
            OnClientStart.Invoke();
            CmdClientReady(UserManager.Instance.User.PlayerID);
        }

        StartCoroutine(waitForData());
    }

    IEnumerator waitForData()
    {
        while (!SingleplayerStackData.Instance.IsDataLoaded || !PogsDatabase.Instance.IsDataLoaded)
        {
            yield return null;
        }

        IsReady = true;
    }

    public void SetMatchSetting(string name)
    {
        CurrentMatchSettings = MatchSettingsData.Instance.Settings.First(settings => settings.Name == name);
    }

    /// <summary>
    /// The user plays alone against a stack sized for the user's level.
    /// </summary>
    public void StartSinglePlayer()
    {
        PogPlayer player = new PogPlayer();
        player.PopulateDataFromUser(UserManager.Instance.User);
        Players = new[] { player };
        currentPlayerIndex = 0;

        spawnSlammer(player);
        layStack(player);
        MatchStarted = true;
    }

    /// <summary>
    /// Each rarity of the level's stack is drawn from the player's own caps, or from every cap
    /// when the player owns none of it.
    /// </summary>
    void layStack(PogPlayer player)
    {
        int index = 0;
        foreach (int rarity in SingleplayerStackData.Instance.PogsRarityToSpawn(player.Level))
        {
            string pogId = player.Pogs.GetRandomPog(rarity) ?? PogsDatabase.Instance.GetRandomPog(rarity);
            if (pogId == null)
                continue;

            layPog(new GameplayStats.PogDetail(pogId, player.Id), PogsSpawner.Instance.transform.position + Vector3.up * (index++ * PogThickness), FaceDown);
        }
    }

    /// <summary>
    /// Boosts every cap still in play within strength of the slam, then counts the caps that it
    /// turned face up. A cleared stack takes no slam until the next one is laid.
    /// </summary>
    public void Slam(Vector3 position, float strength)
    {
        if (IsSlamming || pogsInPlay().Count == 0)
            return;

        // In a match of two only the player whose turn it is slams, and the host takes the slam.
        if (IsMultiplayer)
        {
            if (CurrentPlayer.Id == localId)
            {
                ClientWaitingForNotifyFlip = !isServer;
                CmdSlam(position, strength);
            }
            return;
        }

        if (MainScene.Instance.AllowDeductSlam && UserManager.Instance.User.Slams <= 0)
        {
            OnOutOfSlams.Invoke();
            return;
        }

        StartCoroutine(slamRoutine(position, strength));
    }

    IEnumerator slamRoutine(Vector3 position, float strength)
    {
        IsSlamming = true;

        foreach (PogBehaviour pog in pogsInPlay())
        {
            Vector3 offset = pog.transform.position - position;
            if (new Vector2(offset.x, offset.z).magnitude <= strength)
            {
                pog.Boost();
            }
        }

        yield return new WaitForSeconds(SettleTime);

        countFlippedPogs();
        IsSlamming = false;
    }

    static IEnumerable<PogBehaviour> pogs()
    {
        return PogsSpawner.Instance.Pogs.Where(pog => pog != null).Select(pog => pog.GetComponent<PogBehaviour>());
    }

    /// <summary>
    /// The caps no slam has flipped yet.
    /// </summary>
    internal List<PogBehaviour> pogsInPlay()
    {
        return pogs().Where(pog => !pog.IsFlipped()).ToList();
    }

    void countFlippedPogs()
    {
        List<PogBehaviour> inPlay = pogsInPlay();
        bool untouchedStack = inPlay.Count == PogsSpawner.Instance.Pogs.Count;
        List<PogBehaviour> flipped = inPlay.Where(pog => PogsSpawner.IsFaceUp(pog.transform)).ToList();
        if (IsMultiplayer)
        {
            countMultiplayerFlip(inPlay, flipped, untouchedStack);
            return;
        }

        foreach (PogBehaviour pog in flipped)
        {
            pog.SetFlipped(currentPlayerIndex);
        }

        List<string> pogIds = flipped.Select(pog => pog.PogId).ToList();
        bool stackFlipped = flipped.Count == inPlay.Count;
        bool fullStackFlipped = stackFlipped && untouchedStack;

        User user = UserManager.Instance.User;
        user.Missions.OnFlipCap(pogIds.Count, stackFlipped, fullStackFlipped);
        CoinsController.PogsValues = pogIds.Select(PogsDatabase.Instance.GetPogValue).ToArray();
        CoinsController.PogsFlipped = pogIds.Count;
        CoinsController.IsFullStackFlip = fullStackFlipped;
        CoinsController.SlammerBonusMultiplier = PogsDatabase.Instance.GetSlammerBonusMultiplier(user.SlammerID.ToString());

        int exp = pogIds.Sum(PogsDatabase.Instance.GetPogExp);
        if (AllowAddExp && exp > 0)
        {
            OnEarnEXP.Invoke(exp);
        }

        IsWaitingForClearStackResult = stackFlipped;
        if (MainScene.Instance.AllowDeductSlam)
        {
            user.UseSinglePlayerSlammer(pogIds, stackFlipped, fullStackFlipped, bonus => handleSlamResult(stackFlipped, bonus));
        }
        else
        {
            // A tutorial slam costs nothing and has no stack bonus.
            user.UseTutorialSlammer(pogIds, AllowAddExp, stackFlipped, null);
            handleSlamResult(stackFlipped, null);
        }

        // The coins counted now reach the top panel at once; the server's answer follows.
        OnPostSlammed.Invoke();

        CoinsController.CurrentStreak = pogIds.Count > 0 ? CoinsController.CurrentStreak + 1 : 0;
    }

    void handleSlamResult(bool stackFlipped, ClearStackBonus bonus)
    {
        if (stackFlipped)
        {
            ClearStackManager.Instance.CurrentClearStackBonus = bonus;
            IsWaitingForClearStackResult = false;
            OnStackClear.Invoke();
            StartCoroutine(newStackRoutine());
        }

        if (MainScene.Instance.AllowDeductSlam && UserManager.Instance.User.Slams <= 0)
        {
            OnOutOfSlams.Invoke();
        }
    }

    IEnumerator newStackRoutine()
    {
        while (ClearStackManager.Instance.IsClearStackAnimating)
        {
            yield return null;
        }

        foreach (Transform pog in PogsSpawner.Instance.Pogs)
        {
            if (pog != null)
                Destroy(pog.gameObject);
        }
        PogsSpawner.Instance.Pogs.Clear();

        CurrentPlayer.Level = UserManager.Instance.User.Level;
        layStack(CurrentPlayer);
    }

    /// <summary>
    /// A cap scores its coin value.
    /// </summary>
    public static int GetScoreForPog(string pogId)
    {
        return PogsDatabase.Instance.GetPogValue(pogId);
    }

    /// <summary>
    /// The caps that player flipped in this match.
    /// </summary>
    public static List<string> GetPogsWon(int playerIndex)
    {
        return pogs().Where(pog => pog.GetFlippedBy() == playerIndex).Select(pog => pog.PogId).ToList();
    }
}
