using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using backend;

/// <summary>
/// The two-player half: a match between the host (Players[0]) and the client (Players[1]), or the
/// computer in the client's place. The host lays both players' caps in one stack, tosses a coin
/// for who starts, takes each slam and passes the turn; the caps a slam turns go to the slammer.
/// The server keeps the match (start_pvp_match, flip_pvp_mode, end_pvp_match) and pays the caps
/// won. A client sends its slams, taunts and rematch wish to the host through commands, and the
/// host's calls reach every client.
/// </summary>
public partial class PogsManager
{
    /// <summary>
    /// What a dropped match starts again from: its room, its players, whose turn it was and the
    /// caps still in the stack or already flipped by each.
    /// </summary>
    public class ReconnectData
    {
        public string matchType;
        public string matchId;
        public string roomName;
        public string password;
        public string hostId;
        public string clientId;
        public bool isHost;
        public bool clientStart;
        public List<GameplayStats.PogDetail> remainingPogs;
        public List<GameplayStats.PogDetail> hostFlippedPogs;
        public List<GameplayStats.PogDetail> clientFlippedPogs;
    }

    /// <summary>
    /// The computer's player id. The server keeps no player under it, so its caps are drawn from
    /// every cap and nobody is paid for them.
    /// </summary>
    public const string AIPlayerId = "AI";
    public string AIName = "Computer";
    /// <summary>
    /// The computer slams this long after its turn starts.
    /// </summary>
    public float AIThinkTime = 2f;
    /// <summary>
    /// A turn with no slam for this long ends the match: IdleTimeout for the local player,
    /// OpponentIdleTimeout for the other.
    /// </summary>
    public float TurnTimeout = 30f;

    public bool IsClientPogsManagerReady;
    public bool IsPlayingWithAI;
    public bool ClientWaitingForNotifyFlip;
    public bool RematchRequestSent;
    public bool RematchRequestReceived;
    public string OpponentId;
    public ReconnectData DataToReconnect;

    public bool IsMultiplayer { get { return Players.Length > 1; } }

    // Flips the host told this client about while the result was not yet shown.
    static readonly List<GameplayStats.FlipDetail> cachedFlips = new List<GameplayStats.FlipDetail>();

    PogPlayer clientPlayer;
    string matchType;
    float turnTimeLeft;
    bool matchOver;

    static string localId { get { return UserManager.Instance.User.PlayerID; } }

    void Update()
    {
        if (!IsMultiplayer || !MatchStarted)
            return;

        // The opponent's player object is gone: the client left the host, or this client lost it.
        if (!IsPlayingWithAI && NetworkPogPlayer.Players.Count < 2)
        {
            endMatch(isServer ? EndMatchReason.OpponentLeft : EndMatchReason.Disconnected);
            return;
        }

        if (IsSlamming)
            return;

        turnTimeLeft -= Time.deltaTime;
        if (turnTimeLeft <= 0f)
        {
            endMatch(CurrentPlayer.Id == localId ? EndMatchReason.IdleTimeout : EndMatchReason.OpponentIdleTimeout);
        }
    }

    /// <summary>
    /// The host, once the client's player is known (IsClientPogsManagerReady).
    /// </summary>
    public void StartMultiplayer()
    {
        startMatch(localPlayer(), clientPlayer);
    }

    /// <summary>
    /// The client: the host lays the stack and runs the turns; this side slams on its turn, once
    /// the host has started the first.
    /// </summary>
    public void StartMultiplayerAsClient()
    {
        cachedFlips.Clear();
        ClientWaitingForNotifyFlip = false;
    }

    /// <summary>
    /// The computer takes the client's place and its own turns.
    /// </summary>
    public void StartMultiplayerWithAI()
    {
        IsPlayingWithAI = true;
        PogPlayer host = localPlayer();
        PogPlayer computer = new PogPlayer { Id = AIPlayerId, DisplayName = AIName, SlammerId = host.SlammerId, Level = host.Level, Tier = host.Tier, IsAI = true };
        // The computer's own player object, as a joined client's, so the match has two players.
        NetworkServer.Spawn(Instantiate(NetworkManager.singleton.playerPrefab));
        startMatch(host, computer);
    }

    static PogPlayer localPlayer()
    {
        PogPlayer player = new PogPlayer();
        player.PopulateDataFromUser(UserManager.Instance.User);
        return player;
    }

    /// <summary>
    /// A client's PogsManager tells the host who plays there; the host reads that player's profile
    /// and caps from the server (get_opponent).
    /// </summary>
    [Command]
    void CmdClientReady(string clientId)
    {
        OpponentId = clientId;
        UserManager.Instance.User.GetOpponent(clientId, opponent =>
        {
            if (opponent == null)
                return;

            clientPlayer = new PogPlayer();
            clientPlayer.PopulateDataFromUser(opponent);
            IsClientPogsManagerReady = true;
        });
    }

    void startMatch(PogPlayer host, PogPlayer client)
    {
        Players = new[] { host, client };
        OpponentId = client.Id;
        matchType = SpaceController.Instance.MatchType;
        RematchRequestSent = RematchRequestReceived = false;
        foreach (PogPlayer player in Players)
        {
            spawnSlammer(player);
        }

        ReconnectData reconnect = DataToReconnect;
        List<GameplayStats.PogDetail> stack = reconnect != null ? reconnect.remainingPogs : drawStack();
        List<GameplayStats.PogDetail> all = reconnect != null ? stack.Concat(reconnect.hostFlippedPogs).Concat(reconnect.clientFlippedPogs).ToList() : stack;
        GameplayStats.Instance.SetMatchData(GameType.PvP, matchType, host.Id, client.Id, host.SlammerId, client.SlammerId,
            host.Level, client.Level, host.Tier, client.Tier, true, all);
        GameplayStats.Instance.SetMatchId(reconnect != null ? reconnect.matchId : System.Guid.NewGuid().ToString());

        int index = 0;
        foreach (GameplayStats.PogDetail pog in stack)
        {
            layPog(pog, PogsSpawner.Instance.transform.position + Vector3.up * (index++ * PogThickness), FaceDown);
        }
        OnReceiveOpponentId.Invoke();
        RpcSetPlayers(host.Id, client.Id);

        if (reconnect != null)
        {
            // The caps flipped before the drop go back to their piles, and the turn to whoever
            // was to play.
            restoreFlipped(0, reconnect.hostFlippedPogs);
            restoreFlipped(1, reconnect.clientFlippedPogs);
            GameplayStats.Instance.StartReconnectedPvpMatch();
            startTurn(reconnect.clientStart ? 1 : 0);
            return;
        }

        UserManager.Instance.User.PVP.StartMatch(host.Id, client.Id, matchType, pogIds(stack, host.Id), pogIds(stack, client.Id), (started, data) =>
        {
            if (!started)
            {
                endMatch(EndMatchReason.FailedToStart);
            }
        });
        GameplayStats.Instance.StartPvPMatch();
        StartCoroutine(coinTossRoutine(Random.Range(0, 2)));
    }

    void spawnSlammer(PogPlayer player)
    {
        SlammerBehaviour slammer = Instantiate(SlammerPrefab);
        slammer.PlayerId = player.Id;
        slammer.SlammerId = player.SlammerId;
        NetworkServer.Spawn(slammer.gameObject);
        PogSlammer.Instance.AddSlammer(player.Id, slammer.transform);
    }

    /// <summary>
    /// Each player puts in the street's caps of each rarity from their own caps (every cap for the
    /// computer), one player's cap after the other's.
    /// </summary>
    List<GameplayStats.PogDetail> drawStack()
    {
        List<GameplayStats.PogDetail> stack = new List<GameplayStats.PogDetail>();
        foreach (int rarity in MultiplayerStackData.Instance.PogsRarityToSpawn(matchType))
        {
            foreach (PogPlayer player in Players)
            {
                string pogId = player.Pogs.GetRandomPog(rarity);
                if (pogId != null)
                {
                    player.Pogs.RemovePogs(pogId, 1);
                }
                else
                {
                    pogId = PogsDatabase.Instance.GetRandomPog(rarity);
                }
                if (pogId != null)
                {
                    stack.Add(new GameplayStats.PogDetail(pogId, player.Id));
                }
            }
        }
        return stack;
    }

    static string[] pogIds(IEnumerable<GameplayStats.PogDetail> pogs, string ownerId)
    {
        return pogs.Where(pog => pog.OwnerId == ownerId).Select(pog => pog.PogId).ToArray();
    }

    PogBehaviour layPog(GameplayStats.PogDetail detail, Vector3 position, Quaternion rotation)
    {
        PogBehaviour pog = Instantiate(PogPrefab, position, rotation);
        pog.PogId = detail.PogId;
        pog.OwnerId = detail.OwnerId;
        NetworkServer.Spawn(pog.gameObject);
        PogsSpawner.Instance.AddPog(pog.transform);
        return pog;
    }

    void restoreFlipped(int playerIndex, List<GameplayStats.PogDetail> flipped)
    {
        foreach (GameplayStats.PogDetail detail in flipped)
        {
            layPog(detail, pilePosition(playerIndex), Quaternion.identity).SetFlipped(playerIndex);
        }
        GameplayStats.Instance.Flip(Players[playerIndex].Id, Players[playerIndex].SlammerId, 0, 0, 0, score(playerIndex), true, flipped);
    }

    /// <summary>
    /// The top of the caps that player has won, on their side of the table.
    /// </summary>
    Vector3 pilePosition(int playerIndex)
    {
        return CurrentMatchSettings.FlippedPogsLocations[playerIndex] + Vector3.up * (GetPogsWon(playerIndex).Count * PogThickness);
    }

    static int score(int playerIndex)
    {
        return GetPogsWon(playerIndex).Sum(GetScoreForPog);
    }

    IEnumerator coinTossRoutine(int first)
    {
        CoinFlipController.Instance.StartSequence(Players[first].Id, Players[1 - first].Id);
        while (CoinFlipController.Instance.IsAnimateing)
        {
            yield return null;
        }

        if (!matchOver)
        {
            startTurn(first);
        }
    }

    /// <summary>
    /// A client learns the two players from the host.
    /// </summary>
    [ClientRpc]
    void RpcSetPlayers(string hostId, string clientId)
    {
        if (isServer)
            return;

        Players = new[] { new PogPlayer { Id = hostId }, localPlayer() };
        OpponentId = hostId;
        OnReceiveOpponentId.Invoke();
    }

    /// <summary>
    /// The turn starts on the host and on every client.
    /// </summary>
    [ClientRpc]
    void RpcStartTurn(int playerIndex)
    {
        currentPlayerIndex = playerIndex;
        turnTimeLeft = TurnTimeout;
        MatchStarted = true;
        OnStartTurn.Invoke();
    }

    void startTurn(int playerIndex)
    {
        RpcStartTurn(playerIndex);
        if (CurrentPlayer.IsAI)
        {
            StartCoroutine(aiTurnRoutine());
        }
    }

    /// <summary>
    /// The computer slams the middle of the stack, as a person would.
    /// </summary>
    IEnumerator aiTurnRoutine()
    {
        yield return new WaitForSeconds(AIThinkTime);
        if (MatchStarted && CurrentPlayer.IsAI)
        {
            CmdSlam(PogsSpawner.Instance.transform.position, PogSlammer.Instance.SlamStrength);
        }
    }

    /// <summary>
    /// A slam of the player whose turn it is, taken by the host.
    /// </summary>
    [Command]
    void CmdSlam(Vector3 position, float strength)
    {
        if (MatchStarted && !IsSlamming)
        {
            StartCoroutine(slamRoutine(position, strength));
        }
    }

    /// <summary>
    /// The caps the slam turned go to the slammer, then the turn passes, or the match ends with
    /// the stack.
    /// </summary>
    void countMultiplayerFlip(List<PogBehaviour> inPlay, List<PogBehaviour> flipped, bool untouchedStack)
    {
        PogPlayer player = CurrentPlayer;
        PogPlayer opponent = Players[1 - currentPlayerIndex];
        foreach (PogBehaviour pog in flipped)
        {
            pog.transform.position = pilePosition(currentPlayerIndex);
            pog.SetFlipped(currentPlayerIndex);
        }

        List<GameplayStats.PogDetail> details = flipped.Select(pog => new GameplayStats.PogDetail(pog.PogId, pog.OwnerId)).ToList();
        GameplayStats.Instance.Flip(player.Id, player.SlammerId, 0, 0, 0, score(currentPlayerIndex), false, details);
        RpcNotifyFlip(player.Id, details.Select(pog => pog.PogId).ToArray(), details.Select(pog => pog.OwnerId).ToArray());
        UserManager.Instance.User.PVP.UseSlammer(player.Id, opponent.Id, pogIds(details, opponent.Id).ToList(), pogIds(details, player.Id).ToList(), (done, data) => { });

        bool stackFlipped = flipped.Count == inPlay.Count;
        if (player.Id == localId)
        {
            int rarest = flipped.Count == 0 ? 0 : flipped.Max(pog => PogsDatabase.Instance.GetPogRarity(pog.PogId));
            bool flippedRarestPog = flipped.Count > 0 && rarest == inPlay.Max(pog => PogsDatabase.Instance.GetPogRarity(pog.PogId));
            RpcGratification(player.Id, GetComponent<GratificationManager>().Trigger(flipped.Count, rarest, stackFlipped, flippedRarestPog, stackFlipped && untouchedStack, flipped.Count == 0));
        }
        OnPostSlammed.Invoke();

        if (stackFlipped)
        {
            endMatch(EndMatchReason.StackEmpty);
        }
        else
        {
            startTurn(1 - currentPlayerIndex);
        }
    }

    /// <summary>
    /// The banner the slammer's rule gives its opponent.
    /// </summary>
    [ClientRpc]
    void RpcGratification(string slammerId, string trigger)
    {
        if (slammerId != localId && trigger != null)
        {
            GetComponent<GratificationManager>().Play(trigger);
        }
    }

    /// <summary>
    /// The local side's end goes to the server: a result by score when the stack is empty (1 won,
    /// -1 lost, 0 draw), a loss for its own idleness, all caps when the opponent idled out. A
    /// dropped opponent is first waited for (SpaceController.TryReconnectPlayers).
    /// </summary>
    void endMatch(EndMatchReason reason)
    {
        if (matchOver)
            return;

        matchOver = true;
        MatchStarted = false;
        MatchEndReason = reason;
        int hostScore = score(0);
        int clientScore = score(1);
        // The match is recorded as ended once the server has it all, slams first (the result
        // popup then reads the server's state of it).
        System.Action<bool, object> ended = (done, data) => GameplayStats.Instance.EndMatch(reason, hostScore, clientScore);

        int localScore = Players[0].Id == localId ? hostScore : clientScore;
        int opponentScore = Players[0].Id == localId ? clientScore : hostScore;
        PVPController pvp = UserManager.Instance.User.PVP;
        switch (reason)
        {
            case EndMatchReason.StackEmpty:
                pvp.EndMatch(matchType, localScore.CompareTo(opponentScore), ended);
                break;
            case EndMatchReason.IdleTimeout:
                pvp.EndMatch(matchType, -1, ended);
                break;
            case EndMatchReason.OpponentIdleTimeout:
                pvp.EndMatchTakeAllCaps(matchType, 1, OpponentId, ended);
                break;
            default:
                ended(true, null);
                break;
        }
        OnMatchOver.Invoke(reason, IsPlayingWithAI);
        RpcMatchOver(reason);
    }

    /// <summary>
    /// A client ends its side of the match the host ended; the host's idle player is its
    /// opponent, and the other way round.
    /// </summary>
    [ClientRpc]
    void RpcMatchOver(EndMatchReason reason)
    {
        if (isServer)
            return;

        endMatch(reason == EndMatchReason.IdleTimeout ? EndMatchReason.OpponentIdleTimeout
            : reason == EndMatchReason.OpponentIdleTimeout ? EndMatchReason.IdleTimeout : reason);
    }

    /// <summary>
    /// The server told that the opponent left the match.
    /// </summary>
    public void OnReceivedOpponentCancel()
    {
        endMatch(EndMatchReason.OpponentLeft);
    }

    /// <summary>
    /// Puts the flips the host told this client about into the match's record, once.
    /// </summary>
    public static void ClientCachedPogsExchange()
    {
        GameplayStats.Instance.CurrentMatch.Flips.AddRange(cachedFlips);
        cachedFlips.Clear();
    }

    /// <summary>
    /// A flip the host took; a client keeps it until the result asks for it.
    /// </summary>
    [ClientRpc]
    void RpcNotifyFlip(string playerId, string[] pogIds, string[] ownerIds)
    {
        if (isServer)
            return;

        cachedFlips.Add(new GameplayStats.FlipDetail { PlayerId = playerId, PogsFlipped = pogIds.Select((id, i) => new GameplayStats.PogDetail(id, ownerIds[i])).ToList() });
        ClientWaitingForNotifyFlip = false;
    }

    public void PlayNetworkedSound(string soundName)
    {
        RpcPlaySound(soundName);
    }

    [ClientRpc]
    void RpcPlaySound(string soundName)
    {
        SoundManager.Instance.Play(soundName);
    }

    /// <summary>
    /// Shows the taunt of the local slammer here and sends it to the opponent.
    /// </summary>
    public void SendTaunt(int id)
    {
        string slammerId = UserManager.Instance.User.SlammerID.ToString();
        TauntManager.Instance.SendTaunt(slammerId, id);
        CmdTaunt(localId, slammerId, id);
    }

    [Command]
    void CmdTaunt(string senderId, string slammerId, int id)
    {
        RpcTaunt(senderId, slammerId, id);
    }

    [ClientRpc]
    void RpcTaunt(string senderId, string slammerId, int id)
    {
        if (senderId != localId)
        {
            TauntManager.Instance.ReceiveTaunt(slammerId, id);
        }
    }

    public void WantRematch()
    {
        RematchRequestSent = true;
        CmdWantRematch(localId);
    }

    [Command]
    void CmdWantRematch(string senderId)
    {
        RpcWantRematch(senderId);
    }

    [ClientRpc]
    void RpcWantRematch(string senderId)
    {
        if (senderId != localId)
        {
            RematchRequestReceived = true;
        }
    }
}
