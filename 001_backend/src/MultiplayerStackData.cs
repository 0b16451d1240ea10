/*
 * Builds a table of match types keyed by id and answers questions about them: which pog rarities
 * to spawn, whether a user's caps cover a match, and how many matches a user qualifies for. The
 * table comes either from nine fixed mock entries or from the street list in
 * GlobalDataManager.Data. Awake creates the empty dictionary and sets the static Instance, then
 * Start fills the table; when backend data is used, it first waits for PogsDatabase. IsDataLoaded
 * becomes true only after filling finishes, so callers should check it before reading
 * AvailableMatches. Display names and scene names are looked up in the MatchesDisplayInfo array
 * set on the component.
 */
using backend;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Summary:
/// Handles all type of multiplayer matches and their info like entry fee , xp gain, pog required for that match.
/// Access matches info through this by match ID or display name.
/// Generates Hard Coded data or gets data from backend.
/// </summary>

public class MultiplayerStackData : MonoBehaviour
{
    public static MultiplayerStackData Instance;

    public Dictionary<string, MatchData> AvailableMatches;

    public MatchDisplayInfo[] MatchesDisplayInfo;

    public bool DisableBackendConnection;

    public bool IsDataLoaded { get; private set; }

    private void Awake()
    {
        Instance = this;
        AvailableMatches = new Dictionary<string, MatchData>();
    }

    private void Start()
    {
        // Mock data is built at once inside Start, so IsDataLoaded is already true after the first
        // frame; the backend path only sets it later, from LoadData.
        if (DisableBackendConnection || GlobalDataManager.Data == null)
        {
            LoadMockData();
            IsDataLoaded = true;
        }
        else
        {
            StartCoroutine(LoadDataRoutine());
        }
    }

    /// <summary>
    /// Returns the key of whichever entry the dictionary enumerates first, which Dictionary does
    /// not promise is the first added; returns null when the table is empty.
    /// </summary>
    public string GetDefaultMatchId()
    {
        foreach (var match in AvailableMatches)
        {
            return match.Key;
        }

        return null;
    }

    /// <summary>
    /// Polls every half second, so LoadData never reads pog data before PogsDatabase reports it
    /// loaded.
    /// </summary>
    private IEnumerator LoadDataRoutine()
    {
        while (!PogsDatabase.Instance.IsDataLoaded)
        {
            yield return new WaitForSeconds(0.5f);
        }

        LoadData();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Ids run "1" to "9" with entry fee 100 times the id (for example, id 3 costs 300), tier 1,
    /// and a need of five rarity-1 pogs; the exp rewards stay at 0.
    /// </summary>
    private void LoadMockData()
    {
        for (int i = 1; i <= 9; i++)
        {
            MatchData matchData = new MatchData();
            matchData.Id = i.ToString();
            matchData.Name = GetMatchName(matchData.Id);
            matchData.SceneName = GetSceneName(matchData.Id);
            matchData.EntryFee = 100 * i;
            matchData.Tier = 1;

            // Index k holds rarity k+1, so the array runs from lowest to highest rarity;
            // PogsRarityToSpawn and HasRequiredPogForMatch both rely on this order.
            matchData.PogsNeeded = new PogsRequired[7];
            matchData.PogsNeeded[0].Count = 5;
            matchData.PogsNeeded[0].Rarity = 1;
            matchData.PogsNeeded[1].Count = 0;
            matchData.PogsNeeded[1].Rarity = 2;
            matchData.PogsNeeded[2].Count = 0;
            matchData.PogsNeeded[2].Rarity = 3;
            matchData.PogsNeeded[3].Count = 0;
            matchData.PogsNeeded[3].Rarity = 4;
            matchData.PogsNeeded[4].Count = 0;
            matchData.PogsNeeded[4].Rarity = 5;
            matchData.PogsNeeded[5].Count = 0;
            matchData.PogsNeeded[5].Rarity = 6;
            matchData.PogsNeeded[6].Count = 0;
            matchData.PogsNeeded[6].Rarity = 7;

            AvailableMatches.Add(matchData.Id, matchData);
        }
    }

    private void LoadData()
    {
        GlobalData.Street[] matches = GlobalDataManager.Data.Streets;
        foreach (var match in matches)
        {
            MatchData matchData = new MatchData();

            matchData.Id = match.street_id.ToString();
            matchData.Name = GetMatchName(matchData.Id);
            matchData.SceneName = GetSceneName(matchData.Id);
            matchData.EntryFee = match.entry_fee;
            matchData.Tier = match.tier;
            matchData.WinExpReward = match.xp_win;
            matchData.LoseExpReward = match.xp_lose;
            matchData.DrawExpReward = match.xp_draw;

            matchData.PogsNeeded = new PogsRequired[7];
            matchData.PogsNeeded[0].Count = match.cap_r1;
            matchData.PogsNeeded[0].Rarity = 1;
            matchData.PogsNeeded[1].Count = match.cap_r2;
            matchData.PogsNeeded[1].Rarity = 2;
            matchData.PogsNeeded[2].Count = match.cap_r3;
            matchData.PogsNeeded[2].Rarity = 3;
            matchData.PogsNeeded[3].Count = match.cap_r4;
            matchData.PogsNeeded[3].Rarity = 4;
            matchData.PogsNeeded[4].Count = match.cap_r5;
            matchData.PogsNeeded[4].Rarity = 5;
            matchData.PogsNeeded[5].Count = match.cap_r6;
            matchData.PogsNeeded[5].Rarity = 6;
            matchData.PogsNeeded[6].Count = match.cap_r7;
            matchData.PogsNeeded[6].Rarity = 7;

            // A street id that repeats replaces the earlier entry, so the last one in Streets
            // wins.
            if (!AvailableMatches.ContainsKey(matchData.Id))
            {
                AvailableMatches.Add(matchData.Id, matchData);
            }
            else
            {
                AvailableMatches[matchData.Id] = matchData;
            }
        }

        IsDataLoaded = true;
    }

    /// <summary>
    /// Lazily yields one rarity per required pog, walking the array backwards so the highest
    /// rarities come first. For example, cap_r1 = 2 and cap_r3 = 1 yield 3, 1, 1. An unknown
    /// matchId throws only when enumeration starts.
    /// </summary>
    public IEnumerable<int> PogsRarityToSpawn(string matchId)
    {
        PogsRequired[] arr = AvailableMatches[matchId].PogsNeeded;
        for (int i = arr.Length - 1; i >= 0; i--)
        {
            for (int j = 0; j < arr[i].Count; j++)
            {
                yield return arr[i].Rarity;
            }
        }
    }

    /// <summary>
    /// Greedily assigns the user's caps to each required rarity, from lowest to highest. pogToCount
    /// records how many copies of each cap are already taken, so no copy counts toward two
    /// rarities. Exact-rarity caps are used first, then higher ones if allowed. For example,
    /// needing five rarity-1 caps with three rarity-1 and four rarity-2 owned takes three plus two,
    /// sets the out flag, and leaves only two rarity-2 caps for later requirements.
    /// </summary>
    public bool HasRequiredPogForMatch(User user, string matchId, bool canUseHigherLevelPogs, out bool requireHigerLevelPogs)
    {
        requireHigerLevelPogs = false;

        Dictionary<string, int> pogToCount = new Dictionary<string, int>();
        foreach (var id in user.Caps)
        {
            pogToCount.Add(id.Key, 0);
        }

        MatchData match = AvailableMatches[matchId];
        //going via each rarity from bottom to top
        foreach (var requiredPogs in match.PogsNeeded)
        {
            //if that rarity is not required at all for current match then skip
            if (requiredPogs.Count < 1)
            {
                continue;
            }

            int count = requiredPogs.Count;

            //first going for pog on same level
            foreach (var pogId in user.Caps)
            {
                // Every cap id the user owns must exist in PogDataLookup, or the indexer throws.
                PogData data = PogsDatabase.Instance.PogDataLookup[pogId.Key];
                //if pog does not match required rarity then skip it
                if (data.Rarity != requiredPogs.Rarity)
                {
                    continue;
                }

                //check if we have required number of same rarity pog and they are not been already used
                while (count > 0 && user.Caps[pogId.Key].Amount > pogToCount[pogId.Key])
                {
                    pogToCount[pogId.Key]++;
                    count--;
                }
            }

            //if we have required pogs, then just move to next rarity else move to higher level pogs
            if (count == 0)
            {
                continue;
            }

            // Returns before the flag is set, so when higher pogs are not allowed, the out value
            // is false even on failure.
            if (!canUseHigherLevelPogs)
            {
                return false;
            }

            requireHigerLevelPogs = true;
            //going through higher rarity pogs now, lowest rarity first
            foreach (var pogId in user.Caps.OrderBy(c => PogsDatabase.Instance.PogDataLookup[c.Key].Rarity))
            {
                PogData data = PogsDatabase.Instance.PogDataLookup[pogId.Key];
                //if pog is not of a higher rarity then skip it
                if (data.Rarity <= requiredPogs.Rarity)
                {
                    continue;
                }

                //check if we have required number of higher rarity pog and they are not been already used
                while (count > 0 && user.Caps[pogId.Key].Amount > pogToCount[pogId.Key])
                {
                    pogToCount[pogId.Key]++;
                    count--;
                }
            }

            //if do not have enough pogs then then this match can't be done
            if (count > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A match counts only if the user owns at least as many slammers as its tier requires and the
    /// cap check passes; the upgrade flag is discarded.
    /// </summary>
    public int GetNumberOfMatchesAvailableToUser(User user, bool canUseHigherLevelPogs)
    {
        int numberOfMatch = 0;

        foreach (var match in AvailableMatches)
        {
            if (TierData.Instance.GetSlammersRequiredForTier(match.Value.Tier) > user.Slammers.Count)
            {
                continue;
            }

            if (HasRequiredPogForMatch(user, match.Value.Id, canUseHigherLevelPogs, out _))
            {
                numberOfMatch++;
            }
        }

        return numberOfMatch;
    }

    /// <summary>
    /// Does a linear search by id; if nothing matches, logs a warning and falls back to the id
    /// itself, while GetSceneName falls back to null.
    /// </summary>
    private string GetMatchName(string matchId)
    {
        foreach (var info in MatchesDisplayInfo)
        {
            if (info.Id == matchId)
            {
                return info.DisplayName;
            }
        }

        Debug.LogWarning("unable to get display name for match id: " + matchId);

        return matchId;
    }

    private string GetSceneName(string matchId)
    {
        foreach (var info in MatchesDisplayInfo)
        {
            if (info.Id == matchId)
            {
                return info.SceneName;
            }
        }

        Debug.LogWarning("unable to get scene name for match id: " + matchId);

        return null;
    }

    [Serializable]
    public struct MatchData
    {
        public string Id;
        public string Name;
        public string SceneName;
        public int EntryFee;
        public int Tier;
        public int WinExpReward;
        public int LoseExpReward;
        public int DrawExpReward;
        public PogsRequired[] PogsNeeded;
    }

    [Serializable]
    public struct MatchDisplayInfo
    {
        public string Id;
        public string DisplayName;
        public string SceneName;
    }

    /// <summary>
    /// A Count below 1 means the rarity is not needed, and HasRequiredPogForMatch skips it.
    /// </summary>
    [Serializable]
    public struct PogsRequired
    {
        public int Rarity;
        public int Count;
    }
}
