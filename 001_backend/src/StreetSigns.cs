/*
 * Marks each street sign for a multiplayer match type as playable or not by toggling its
 * strike-through object.
 */
using backend;
using UnityEngine;

public class StreetSigns : MonoBehaviour
{
    [System.Serializable]
    public class Sign
    {
        public string matchType;
        public GameObject signObject;
        public GameObject strikeThrough;
    }
    
    public Sign[] Signs;

    public void SetupSigns()
    {
        foreach (Sign sign in Signs)
        {
            // Signs whose match type is not available keep their current strike-through state.
            if (!MultiplayerStackData.Instance.AvailableMatches.ContainsKey(sign.matchType))
            {
                continue;
            }

            MultiplayerStackData.MatchData matchData = MultiplayerStackData.Instance.AvailableMatches[sign.matchType];

            sign.strikeThrough.SetActive(!ShouldEnableSign(matchData));
        }
    }

    private bool ShouldEnableSign(MultiplayerStackData.MatchData matchData)
    {
        if (!UserManager.Instance)
        {
            return false;
        }

        User user = UserManager.Instance.User;
        // Playable needs enough coins for the entry fee and the pogs the match requires. With no
        // UserManager, every sign with an available match is struck through.
        return user.Coins >= matchData.EntryFee && MultiplayerStackData.Instance.HasRequiredPogForMatch(user, matchData.Id, false, out _);
    }
}
