/*
 * Fills one leaderboard row from a ranked player: the trimmed name, rank number, score and a
 * profile picture requested by player id and Facebook id.
 */
using UnityEngine;
using UnityEngine.UI;


public class LeaderBoardItem : MonoBehaviour
{
    [SerializeField]
    private FacebookProfilePicHelper facebookProfileHelper;

    [SerializeField]
    private Text profileName;

    [SerializeField]
    private Text rankNumber;

    [SerializeField]
    private Text score;

    [SerializeField]
    private  int nameLength  = 20;

    void Start()
    {

    }

    /// <summary>
    /// Each call overwrites the row's texts, so a pooled row can be refilled with another player.
    /// </summary>
    public void Init( backend.PlayerRank player ){


        setProfileName( player.Name );
        setRankNumber( player.RankNumber );
        setScore( player.RankScore );

        setProfilePic( player.PlayerID , player.FacebookID );
    }

    void setProfileName( string name )
    {
        // Names are trimmed through UserDataHelper to a length of 20.
        profileName.text = UserDataHelper.Instance.TrimNameLength(name , 20);
    }

    void setRankNumber( int rank )
    {
        rankNumber.text = rank.ToString();
    }

    void setScore( int score)
    {
        this.score.text = score.ToString();
    }

    void setProfilePic( string userId , string facebookID ){

        facebookProfileHelper.SetFacebookPicForOther( userId , facebookID );


    }


}
