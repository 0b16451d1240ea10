/*
 * Records one match at a time for analytics. SetMatchData builds the CurrentMatch record with its
 * starting stack; SetMatchId, AddPogToMatchData and Flip fill it in as play goes on; EndMatch
 * marks it finished and reports the result. Every step reads or writes the shared CurrentMatch, so
 * SetMatchData must run before any other call that touches it, or that call dereferences null.
 * Analytics events go to ATManager.Instance only when it exists, but the match record is kept
 * either way. Pog worth comes from PogsDatabase, as a rarity number or as a value depending on the
 * event.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using backend;
using Analytics;

/// <summary>
/// Scene singleton: Awake publishes the instance and clears the match, and OnDestroy clears the
/// static reference.
/// </summary>
public class GameplayStats : MonoBehaviour
{
    /// <summary>
    /// Identifies one pog in a stack by id plus owner, so the same pog id held by two players
    /// counts as two distinct entries.
    /// </summary>
    public struct PogDetail
    {
        public readonly string PogId;
        public readonly string OwnerId;

        public PogDetail(string id, string owner)
        {
			PogId = id;
			// A null owner becomes empty, so equality and hashing never see a null OwnerId; PogId
			// is stored as given and must be non-null for GetHashCode.
			OwnerId = owner ?? string.Empty;
        }

		public override bool Equals(object obj)
		{
			// Defers to the == operator, so Equals and == compare the same two fields.
			return (obj is PogDetail) && (this == (PogDetail)obj);
		}

		public override int GetHashCode()
		{
			// XOR of both field hashes, so equal details always hash alike when used as dictionary
			// or set keys.
			return PogId.GetHashCode() ^ OwnerId.GetHashCode();
		}

		public static bool operator ==(PogDetail x, PogDetail y)
		{
			return x.PogId == y.PogId && x.OwnerId == y.OwnerId;
		}

		public static bool operator !=(PogDetail x, PogDetail y)
		{
			return !(x == y);
		}
    }

    /// <summary>
    /// Mutable record of a single match: players, slammers, levels and tiers for both sides, the
    /// starting stack, and every flip in the order Flip added it.
    /// </summary>
    public class MatchDetail
    {
        public PogsManager.GameType GameType;
        public string MatchId, MatchType,
            HostPlayerId, ClientPlayerId,
            HostSlammerId, ClientSlammerId;
        public int HostPlayerLevel, ClientPlayerLevel;
        public int HostPlayerTier, ClientPlayerTier;
        public bool IsHost, IsMatchEnded;
        public List<PogDetail> PogsInStack;
        public List<FlipDetail> Flips;

        /// <summary>
        /// A match counts as multiplayer only when a client player id is set; a null or empty id
        /// means solo.
        /// </summary>
        public bool IsMultiplayer
        {
            get { return !string.IsNullOrEmpty(ClientPlayerId); }
        }

        /// <summary>
        /// Starting stack size minus the pogs in every flip. For example, a stack of 10 with flips
        /// of 3 and 2 pogs gives 5. Needs both lists non-null, which SetMatchData provides.
        /// </summary>
        public int RemainingPogsInStack
        {
            get 
            {
                int count = PogsInStack.Count;
                foreach (FlipDetail flip in Flips)
                    count -= flip.PogsFlipped.Count;
                return count;
            }
        }

        /// <summary>
        /// Lazily yields the ids of pogs flipped by the given player, in flip order; an id repeats
        /// if it appears in more than one flip.
        /// </summary>
        public IEnumerable<string> FlippedPogs(string playerId)
        {
            foreach (FlipDetail flip in Flips)
            {
                if (flip.PlayerId != playerId)
                    continue;

                foreach (PogDetail pog in flip.PogsFlipped)
                {
                    yield return pog.PogId;
                }
            }
        }

        /// <summary>
        /// Yields the stack pog ids whose id and owner pair appears in no flip, scanning every flip
        /// for each pog.
        /// </summary>
        public IEnumerable<string> UnflippedPogs()
        {
            foreach (PogDetail pog in PogsInStack)
            {
                if (!IsFlipped(pog))
                    yield return pog.PogId;
            }
        }

        private bool IsFlipped(PogDetail pogDetail)
        {
            foreach (FlipDetail flip in Flips)
            {
                foreach (PogDetail pog in flip.PogsFlipped)
                {
                    if (pog.OwnerId == pogDetail.OwnerId && pog.PogId == pogDetail.PogId)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the highest TotalScore among this player's flips, not their sum; with no flips,
        /// or only scores of zero or below, the result is 0. Flips scored 4, 9 and 7 give 9.
        /// </summary>
        public int GetScore(string playerId)
        {
            int score = 0;
            foreach (FlipDetail flip in Flips)
            {
                if (flip.TotalScore > score && flip.PlayerId == playerId)
                    score = flip.TotalScore;
            }
            return score;
        }

        /// <summary>
        /// Builds a multi-line debug dump: header fields, then each stack pog as id / owner, then
        /// each flip numbered from 1 with its fields and flipped pogs. Slammer ids, tiers and game
        /// type are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder pogsInStack = new StringBuilder("PogsInStack (Id/Owner):\n");
            foreach (PogDetail pog in PogsInStack)
            {   
                pogsInStack.Append(pog.PogId);
                pogsInStack.Append(" / ");
                pogsInStack.Append(pog.OwnerId);
                pogsInStack.Append('\n');
            }

            StringBuilder flips = new StringBuilder("Flips:\n");
            int count = 1;
            foreach (FlipDetail flip in Flips)
            {
                flips.Append("Flip: ");
                flips.Append(count);
                flips.Append('\n');

                flips.Append("PlayerId: ");
                flips.Append(flip.PlayerId);
                flips.Append('\n');

                flips.Append("SlammerUsed: ");
                flips.Append(flip.SlammerUsed);
                flips.Append('\n');

                flips.Append("ExpEarned: ");
                flips.Append(flip.ExpEarned);
                flips.Append('\n');

                flips.Append("CoinsEarned: ");
                flips.Append(flip.CoinsEarned);
                flips.Append('\n');

                flips.Append("TotalScore: ");
                flips.Append(flip.TotalScore);
                flips.Append('\n');

                flips.Append("Pogs (Id/Owner): ");
                flips.Append('\n');
                foreach (PogDetail pogFlipped in flip.PogsFlipped)
                {   
                    flips.Append(pogFlipped.PogId);
                    flips.Append(" / ");
                    flips.Append(pogFlipped.OwnerId);
                    flips.Append('\n');
                }
                count++;
            }

            return string.Format("MatchId: {0}\nMatchType: {1}\nHostPlayerId: {2}\n" + 
                "ClientPlayerId: {3}\n" +
                "HostPlayerLevel: {4}\n" + 
                "ClientPlayerLevel: {5}\n{6}\n{7}", 
                MatchId, MatchType, HostPlayerId, 
                ClientPlayerId,
                HostPlayerLevel, ClientPlayerLevel, 
                pogsInStack, flips);
        }
    }

    /// <summary>
    /// One slam: who made it, what it earned and which pogs it turned over; an empty PogsFlipped
    /// counts as a miss.
    /// </summary>
    public struct FlipDetail
    {
        public string PlayerId;
        public string SlammerUsed;
        public int SlamAngle;
        public int CoinsEarned;
        public int ExpEarned;
        public int TotalScore;
        public bool IsPreFlip;
        public List<PogDetail> PogsFlipped;
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; other code reaches this component through it.
    /// </summary>
    public static GameplayStats Instance;
    /// <summary>
    /// Null until SetMatchData runs, then replaced with a new record at each match.
    /// </summary>
    public MatchDetail CurrentMatch;
    /// <summary>
    /// Chat panel openings since the last sent taunt; SendTaunt reports it and resets it to zero.
    /// </summary>
    private int openChatPanelCount;

    private void Awake()
    {
        Instance = this;
        CurrentMatch = null;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Starts a new match record, replacing any previous one. The stack is copied into a new list
    /// so later changes to the caller's collection do not alter it, and a null stack gives an empty
    /// list. Flips always start empty.
    /// </summary>
    public void SetMatchData(PogsManager.GameType gameType, string matchType,
                            string hostPlayerId, string clientPlayerId, 
                            string hostSlammerId, string clientSlammerId,
                            int hostPlayerLevel, int clientPlayerLevel,
                            int hostPlayerTier, int clientPlayerTier,
                            bool isHost, IEnumerable<PogDetail> pogsInStack)
    {
        CurrentMatch = new MatchDetail
        {
            GameType = gameType,
            MatchType = matchType,
            HostPlayerId = hostPlayerId,
            ClientPlayerId = clientPlayerId,
            HostSlammerId = hostSlammerId,
            ClientSlammerId = clientSlammerId,
            HostPlayerLevel = hostPlayerLevel,
            ClientPlayerLevel = clientPlayerLevel,
            HostPlayerTier = hostPlayerTier,
            ClientPlayerTier = clientPlayerTier,
            IsHost = isHost,
            PogsInStack = pogsInStack == null? new List<PogDetail>() : new List<PogDetail>(pogsInStack),
            Flips = new List<FlipDetail>()
        };

        // Only solo matches report stack creation here; multiplayer starts are reported through
        // StartPvPMatch or StartReconnectedPvpMatch instead.
        if (CurrentMatch.IsMultiplayer || ATManager.Instance == null) return;
        ATManager.Instance.RecordSoloStackCreated(CurrentMatch.PogsInStack.Count, GetRaritiesAmountInStack(), GetStackValue());
    }

    /// <summary>
    /// Requires SetMatchData to have run first.
    /// </summary>
    public void SetMatchId(string matchId)
    {
        CurrentMatch.MatchId = matchId;
    }

    /// <summary>
    /// Appends to the live stack, so RemainingPogsInStack and later value totals include the pog,
    /// but a solo stack-created event already sent does not.
    /// </summary>
    public void AddPogToMatchData(PogDetail pogDetail)
    {
	    CurrentMatch.PogsInStack.Add(pogDetail);
    }

    /// <summary>
    /// Sends the challenge start event built from CurrentMatch; it carries the same fields as
    /// StartReconnectedPvpMatch and differs only in which ATManager call receives it.
    /// </summary>
    public void StartPvPMatch()
    {
        if (ATManager.Instance == null) return;
        ATMatchStart matchStart = new ATMatchStart
        {
            matchId = CurrentMatch.MatchId,
            streetId = CurrentMatch.MatchType,
            clientUserId = CurrentMatch.ClientPlayerId,
            clientLevel = CurrentMatch.ClientPlayerLevel,
            hostUserId = CurrentMatch.HostPlayerId,
            hostLevel = CurrentMatch.HostPlayerLevel,
            hostSlammer = CurrentMatch.HostSlammerId,
            clientSlammer = CurrentMatch.ClientSlammerId,
            hostTier = CurrentMatch.HostPlayerTier,
            clientTier = CurrentMatch.ClientPlayerTier
        };
        // Fills both total fields of the event struct directly through out parameters.
        GetTotalPogValue(out matchStart.hostTotalCapsVal, out matchStart.clientTotalCapsVal);
        ATManager.Instance.RecordChallengeMatchStart(matchStart);
    }

    public void StartReconnectedPvpMatch()
    {
        if (ATManager.Instance == null) return;
        ATMatchStart matchStart = new ATMatchStart
        {
            matchId = CurrentMatch.MatchId,
            streetId = CurrentMatch.MatchType,
            clientUserId = CurrentMatch.ClientPlayerId,
            clientLevel = CurrentMatch.ClientPlayerLevel,
            hostUserId = CurrentMatch.HostPlayerId,
            hostLevel = CurrentMatch.HostPlayerLevel,
            hostSlammer = CurrentMatch.HostSlammerId,
            clientSlammer = CurrentMatch.ClientSlammerId,
            hostTier = CurrentMatch.HostPlayerTier,
            clientTier = CurrentMatch.ClientPlayerTier
        };
        GetTotalPogValue(out matchStart.hostTotalCapsVal, out matchStart.clientTotalCapsVal);
        ATManager.Instance.RecordChallengeMatchReconnected(matchStart);
    }

    /// <summary>
    /// Sums rarity numbers, not values, per owner. Host-owned pogs go to the host total,
    /// client-owned pogs go to the client total only in a multiplayer match, and any other owner is
    /// ignored. Host pogs of rarity 1 and 3 plus a client pog of rarity 2 give 4 and 2.
    /// </summary>
    private void GetTotalPogValue(out int hostPogsValue, out int clientPogsValue)
    {
        hostPogsValue = 0;
        clientPogsValue = 0;
        bool isMP = CurrentMatch.IsMultiplayer;
        foreach (PogDetail pog in CurrentMatch.PogsInStack)
        {
            int rarity = PogsDatabase.Instance.GetPogRarity(pog.PogId);
            if (pog.OwnerId == CurrentMatch.HostPlayerId)
            {
                hostPogsValue += rarity;
            }
            else if (isMP && pog.OwnerId == CurrentMatch.ClientPlayerId)
            {
                clientPogsValue += rarity;
            }
        }
    }

    /// <summary>
    /// Appends a flip and reports it. stackCount is read before the flip is added, so it is the
    /// number of pogs still in play before this slam.
    /// </summary>
    public void Flip(string playerId, string slammerId, int slamAngle, 
                    int coinsEarned, int expEarned, int totalScore, 
                    bool isPreFlip, IEnumerable<PogDetail> pogsFlipped)
    {
        int stackCount = CurrentMatch.RemainingPogsInStack;
        FlipDetail flipDetail = new FlipDetail
        {
            PlayerId = playerId,
            SlammerUsed = slammerId,
            SlamAngle = slamAngle,
            CoinsEarned = coinsEarned,
            ExpEarned = expEarned,
            TotalScore = totalScore,
            IsPreFlip = isPreFlip,
            PogsFlipped = new List<PogDetail>(pogsFlipped)
        };
        // The flip is stored before the analytics check, so it is kept even when no analytics
        // manager exists; pogsFlipped must not be null for the copy above.
        CurrentMatch.Flips.Add(flipDetail);

        if (ATManager.Instance == null) return;

        if (!CurrentMatch.IsMultiplayer)
        {
            // A full stack flip is judged against the whole starting stack size, not the remaining
            // count, so it holds only when one slam turns over every pog. A slam with no pogs is a
            // miss; anything else is a plain flip.
            if (CurrentMatch.PogsInStack.Count == flipDetail.PogsFlipped.Count)
                ATManager.Instance.RecordSoloSlamUsed(flipDetail, ATMSlamResult.FullStackFlip, stackCount);
            else if (flipDetail.PogsFlipped.Count == 0)
                ATManager.Instance.RecordSoloSlamUsed(flipDetail, ATMSlamResult.Miss, stackCount);
            else
                ATManager.Instance.RecordSoloSlamUsed(flipDetail, ATMSlamResult.Flip, stackCount);
        }
        else if (playerId == backend.UserManager.Instance.User.PlayerID)
        {
            // In multiplayer only slams by the local user are reported, so each side reports its
            // own flips; a missing match id is sent as an empty string.
            string matchId = CurrentMatch.MatchId ?? string.Empty;
            if (CurrentMatch.PogsInStack.Count == flipDetail.PogsFlipped.Count)
                ATManager.Instance.RecordChallengeSlamUsed(matchId, flipDetail, ATMSlamResult.FullStackFlip, stackCount);
            else if (flipDetail.PogsFlipped.Count == 0)
                ATManager.Instance.RecordChallengeSlamUsed(matchId, flipDetail, ATMSlamResult.Miss, stackCount);
            else
                ATManager.Instance.RecordChallengeSlamUsed(matchId, flipDetail, ATMSlamResult.Flip, stackCount);
        }
    }

    /// <summary>
    /// Marks the match ended, then sends the event matching the reason. Solo matches report only a
    /// cleared stack, multiplayer needs a match id, and reasons without a case send nothing.
    /// </summary>
    public void EndMatch(PogsManager.EndMatchReason endMatchReason, int hostScore, int clientScore)
    {
        CurrentMatch.IsMatchEnded = true;

        if (ATManager.Instance == null) return;

        if (!CurrentMatch.IsMultiplayer)
        {
            switch(endMatchReason)
            {
                case PogsManager.EndMatchReason.StackEmpty: RecordStackClear(); break;
            }
            return;
        }

        // Without a match id the multiplayer events have nothing to be tied to, so none are sent.
        if (string.IsNullOrEmpty(CurrentMatch.MatchId)) return;

        // Host role comes from the network player's server flag, not from CurrentMatch.IsHost;
        // with no local network player it counts as client.
        bool isHostPlayer = NetworkPogPlayer.LocalPlayer != null && NetworkPogPlayer.LocalPlayer.isServer;
        switch(endMatchReason)
        {
            // Both idle timeouts, ours or the opponent's, are reported as the opponent leaving
            // with a Timeout reason; the opponent is whichever side the local player is not.
            case PogsManager.EndMatchReason.IdleTimeout:
            case PogsManager.EndMatchReason.OpponentIdleTimeout:
                ATManager.Instance.RecordChallengeOpponentLeaveMatch(new ATMatchLeave
                {
                    matchId = CurrentMatch.MatchId,
                    streetId = CurrentMatch.MatchType,
                    opponentUserId = isHostPlayer? CurrentMatch.ClientPlayerId : CurrentMatch.HostPlayerId,
                    opponentLevel = isHostPlayer ? CurrentMatch.ClientPlayerLevel : CurrentMatch.HostPlayerLevel,
                    opponentTier = isHostPlayer ? CurrentMatch.ClientPlayerTier : CurrentMatch.HostPlayerTier,
                    turns = CurrentMatch.Flips.Count,
                    isHost = isHostPlayer
                }, ATMMatchLeaveReason.Timeout);
                break;

            // Same event as the timeout case, reported with a Disconnect reason.
            case PogsManager.EndMatchReason.Disconnected:
            case PogsManager.EndMatchReason.OpponentLeft:
                ATManager.Instance.RecordChallengeOpponentLeaveMatch(new ATMatchLeave
                {
                    matchId = CurrentMatch.MatchId,
                    streetId = CurrentMatch.MatchType,
                    opponentUserId = isHostPlayer? CurrentMatch.ClientPlayerId : CurrentMatch.HostPlayerId,
                    opponentLevel = isHostPlayer ? CurrentMatch.ClientPlayerLevel : CurrentMatch.HostPlayerLevel,
                    opponentTier = isHostPlayer ? CurrentMatch.ClientPlayerTier : CurrentMatch.HostPlayerTier,
                    turns = CurrentMatch.Flips.Count,
                    isHost = isHostPlayer
                }, ATMMatchLeaveReason.Disconnect);
                break;                
            
            case PogsManager.EndMatchReason.StackEmpty:
                // Only the host sends the completion event, so one report is made per finished
                // match.
                if (!isHostPlayer) break;

                bool hostWon = hostScore > clientScore;
                bool clientWon = clientScore > hostScore;
                bool isDraw = hostScore == clientScore;

                // Rewards come from the table entry for this match type; that key must exist there
                // or the lookup throws.
                MultiplayerStackData.MatchData matchData = MultiplayerStackData.Instance.AvailableMatches[CurrentMatch.MatchType];
                int hostExp, clientExp;
                // Experience per side follows the score comparison: scores of 5 to 3 give the host
                // WinExpReward and the client LoseExpReward, and equal scores give both
                // DrawExpReward.
                if (hostWon)
                {
                    hostExp = matchData.WinExpReward;
                    clientExp = matchData.LoseExpReward;
                }
                else if (clientWon)
                {
                    hostExp = matchData.LoseExpReward;
                    clientExp = matchData.WinExpReward;
                }
                else
                {
                    hostExp = matchData.DrawExpReward;
                    clientExp = matchData.DrawExpReward;
                }

                int hostCapWonCount, hostCapWonValue, hostCapLostCount, hostCapLostValue,
                    clientCapWonCount, clientCapWonValue, clientCapLostCount, clientCapLostValue;
                GetPogsExchangeCount(out hostCapWonCount, out hostCapWonValue,
                                     out hostCapLostCount, out hostCapLostValue,
                                     out clientCapWonCount, out clientCapWonValue,
                                     out clientCapLostCount, out clientCapLostValue);

                ATMatchEnd matchEnd = new ATMatchEnd
                {
                    matchId = CurrentMatch.MatchId,
                    streetId = CurrentMatch.MatchType,
                    hostUserId = CurrentMatch.HostPlayerId,
                    hostLevel = CurrentMatch.HostPlayerLevel,
                    clientUserId = CurrentMatch.ClientPlayerId,
                    clientLevel = CurrentMatch.ClientPlayerLevel,
                    turns = CurrentMatch.Flips.Count,
                    hostGainedXP = hostExp,
                    hostGotCaps = hostCapWonCount,
                    hostLostCaps = hostCapLostCount,
                    hostGotCapsVal = hostCapWonValue,
                    hostLostCapsVal = hostCapLostValue,
                    clientGainedXP = clientExp,
                    clientGotCaps = clientCapWonCount,
                    clientLostCaps = clientCapLostCount,
                    clientGotCapsVal = clientCapWonValue,
                    clientLostCapsVal = clientCapLostValue,
                    hostSlammer = CurrentMatch.HostSlammerId,
                    clientSlammer = CurrentMatch.ClientSlammerId,
                    hostTier = CurrentMatch.HostPlayerTier,
                    clientTier = CurrentMatch.ClientPlayerTier
                };

                if (hostWon)
                {
                    ATManager.Instance.RecordChallengeMatchComplete(matchEnd, 
                        ATMMatchResult.Win, ATMMatchResult.Lose);
                }
                else if (clientWon)
                {
                    ATManager.Instance.RecordChallengeMatchComplete(matchEnd, 
                        ATMMatchResult.Lose, ATMMatchResult.Win);
                }
                else if (isDraw)
                {
                    ATManager.Instance.RecordChallengeMatchComplete(matchEnd, 
                        ATMMatchResult.Draw, ATMMatchResult.Draw);
                }

                break;
                
        }
    }

    /// <summary>
    /// Tallies pogs that changed hands. A pog flipped by its own owner is skipped; otherwise the
    /// flipper wins it and the other side loses it, counting both number and database value. A flip
    /// by anyone other than the host id is credited to the client. The host flipping two client
    /// pogs worth 5 and 3 gives hostCapWon 2, hostCapWonValue 8, clientCapLost 2 and
    /// clientCapLostValue 8.
    /// </summary>
    private void GetPogsExchangeCount(out int hostCapWon, out int hostCapWonValue,
                                        out int hostCapLost, out int hostCapLostValue,
                                        out int clientCapWon, out int clientCapWonValue,
                                        out int clientCapLost, out int clientCapLostValue)
    {
        hostCapWon = 0;
        hostCapWonValue = 0;
        hostCapLost = 0;
        hostCapLostValue = 0;

        clientCapWon = 0;
        clientCapWonValue = 0;
        clientCapLost = 0;
        clientCapLostValue = 0;

        foreach (FlipDetail flip in CurrentMatch.Flips)
        {
            foreach(PogDetail pog in flip.PogsFlipped)
            {
                if (pog.OwnerId == flip.PlayerId) continue;

                int pogValue = PogsDatabase.Instance.GetPogValue(pog.PogId);
                if (flip.PlayerId == CurrentMatch.HostPlayerId)
                {
                    hostCapWon++;
                    hostCapWonValue += pogValue;
                    clientCapLost++;
                    clientCapLostValue += pogValue;
                }
                else
                {
                    clientCapWon++;
                    clientCapWonValue += pogValue;
                    hostCapLost++;
                    hostCapLostValue += pogValue;
                }
            }
        }
    }

    public void LogMatchDetail()
    {
        // Writes the ToString dump of CurrentMatch to the Unity log.
        Debug.Log(CurrentMatch);
    }

    /// <summary>
    /// Sums database values, not rarities, of every pog in the stack, including any added after
    /// creation.
    /// </summary>
    private int GetStackValue()
    {
        int value = 0;
        foreach (PogDetail pog in CurrentMatch.PogsInStack)
            value += PogsDatabase.Instance.GetPogValue(pog.PogId);
        return value;
    }

	/// <summary>
	/// Totals coins and experience over every flip, takes the slam count from the number of flips,
	/// and counts flips with no pogs as misses. Three flips earning 10, 0 and 5 coins, the middle
	/// one empty, give coin 15, usedSlams 3 and missCount 1.
	/// </summary>
	private void GetStackCount(out int coin, out int xp, out int usedSlams, out int missCount)
	{
        coin = 0;
        xp = 0;
        usedSlams = CurrentMatch.Flips.Count;
        missCount = 0;

		foreach(FlipDetail flip in CurrentMatch.Flips)
		{
			coin += flip.CoinsEarned;
            xp += flip.ExpEarned;
            if (flip.PogsFlipped.Count == 0)
                missCount++;
		}
    }

    /// <summary>
    /// Sends the solo stack-cleared event with the totals from GetStackCount and the stack value;
    /// the last argument is always zero.
    /// </summary>
    private void RecordStackClear()
    {
        int coin, xp, usedSlams, missCount;
        GetStackCount(out coin, out xp, out usedSlams, out missCount);
        if (ATManager.Instance != null)
        {
            ATManager.Instance.RecordSoloStackCleared(
                CurrentMatch.PogsInStack.Count,
                GetStackValue(),
                usedSlams,
                missCount,
                coin,
                xp,
				0);
		}
    }

    /// <summary>
    /// Builds a histogram with one slot per configured rarity; rarity numbers start at 1, so rarity
    /// r lands in slot r - 1. With four rarities, a stack of rarities 1, 1 and 3 gives [2, 0, 1,
    /// 0]. A rarity outside 1 to the array length throws.
    /// </summary>
    private int[] GetRaritiesAmountInStack()
    {
        int[] raritiesAmount = new int[GlobalDataManager.Data.Rarities.Length];
        foreach (PogDetail pog in CurrentMatch.PogsInStack)
            raritiesAmount[PogsDatabase.Instance.GetPogRarity(pog.PogId) - 1]++;
        return raritiesAmount;
    }

    /// <summary>
    /// Called on each chat panel opening; the count goes out with the next sent taunt.
    /// </summary>
    public void OpenChatPanel()
    {
        openChatPanelCount++;
    }

    public void SendTaunt(string slammerId, int tauntId)
    {
        if (ATManager.Instance != null)
            ATManager.Instance.RecordChallengeTauntEmoticonSubmit(CurrentMatch.MatchId, TauntManager.GetTauntText(slammerId, tauntId), openChatPanelCount);
        // Reset even when analytics is absent, so the next count starts from zero.
        openChatPanelCount = 0;
    }

    public void ReceiveTaunt(string slammerId, int tauntId)
    {
        if (ATManager.Instance == null) return;
        // Received taunts are reported with their text but without the chat panel count.
        ATManager.Instance.RecordChallengeTauntEmoticonReceive(CurrentMatch.MatchId, TauntManager.GetTauntText(slammerId, tauntId));
    }
}
