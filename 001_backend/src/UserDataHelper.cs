using System.Collections.Generic;
using backend;
using UnityEngine;

/// <summary>
/// The EXP table from global data, and the profile (name, picture, level) of the local user and of
/// the players of the current match.
/// </summary>
public class UserDataHelper : MonoBehaviour
{
    public class PlayerInfo
    {
        public string ProfileName;
        public Texture2D ProfilePic;
        public int Level;
    }

    public static UserDataHelper Instance;

    public bool EXPTableIsReady { get; private set; }

    /// <summary>
    /// Key=level, Value=the total xp at which a player reaches that level (level 1 at 0).
    /// </summary>
    private SortedDictionary<int, int> expTable = new SortedDictionary<int, int>();

    /// <summary>
    /// The other players met in matches, by player id, with the pictures loaded for them. Kept
    /// until ResetStoredPlayerAvatar.
    /// </summary>
    private Dictionary<string, PlayerInfo> storedPlayers = new Dictionary<string, PlayerInfo>();

    void Awake()
    {
        Instance = this;

        setupEXPTable();
    }

    void Update()
    {
        // Global data may arrive after this object wakes.
        if (!EXPTableIsReady)
        {
            setupEXPTable();
        }

        // The players of a match are looked up once their ids are known, so that their pictures
        // are loading before the coin flip and the result popup ask for them.
        if (MainScene.Instance != null && MainScene.Instance.MultiplayerIdIsReady)
        {
            GetPlayerById(MainScene.Instance.HostId);
            GetPlayerById(MainScene.Instance.ClientId);
        }
    }

    void OnDestroy()
    {
        ResetStoredPlayerAvatar();
    }

    /// <summary>
    /// Reads the EXP table again from the current global data.
    /// </summary>
    public void SetupUserData()
    {
        setupEXPTable();
    }

    /// <summary>
    /// Forgets the other players and destroys the pictures loaded for them.
    /// </summary>
    public void ResetStoredPlayerAvatar()
    {
        foreach (PlayerInfo player in storedPlayers.Values)
        {
            if (player.ProfilePic != null)
            {
                Destroy(player.ProfilePic);
            }
        }

        storedPlayers.Clear();
    }

    /// <summary>
    /// The local user, read fresh each time; else a player of the current match, whose Facebook
    /// picture starts loading on the first call and is set on the returned info when it arrives.
    /// An id that neither knows gets a guest: "Guest", level 1, no picture.
    /// </summary>
    public PlayerInfo GetPlayerById(string id)
    {
        User user = UserManager.Instance != null ? UserManager.Instance.User : null;
        if (user != null && !string.IsNullOrEmpty(id) && id == user.PlayerID)
        {
            return getLocalPlayer(user);
        }

        PlayerInfo player;
        if (!string.IsNullOrEmpty(id) && storedPlayers.TryGetValue(id, out player))
        {
            return player;
        }

        PogPlayer matchPlayer = findMatchPlayer(id);
        if (matchPlayer == null)
        {
            return new PlayerInfo { ProfileName = "Guest", Level = 1 };
        }

        // Same rules as the profile widgets: a missing or guest name shows as "Guest", and the
        // level is at least 1.
        player = new PlayerInfo
        {
            ProfileName = !string.IsNullOrEmpty(matchPlayer.DisplayName) && matchPlayer.DisplayName != "IxraRexGuest"
                ? TrimNameLength(matchPlayer.DisplayName, 0) : "Guest",
            Level = matchPlayer.Level < 1 ? 1 : matchPlayer.Level
        };
        storedPlayers[id] = player;

        if (!string.IsNullOrEmpty(matchPlayer.FacebookID) && FacebookManager.Instance != null)
        {
            FacebookManager.Instance.LoadProfilePicture(matchPlayer.FacebookID, texture =>
            {
                // A picture that arrives after a reset is dropped.
                PlayerInfo stored;
                if (storedPlayers.TryGetValue(id, out stored) && stored == player)
                {
                    player.ProfilePic = texture;
                }
                else if (texture != null)
                {
                    Destroy(texture);
                }
            });
        }

        return player;
    }

    /// <summary>
    /// Trims the spaces around the name and cuts it to maxLength characters. A maxLength of 0 or
    /// less keeps the whole name.
    /// </summary>
    public string TrimNameLength(string name, int maxLength)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }

        name = name.Trim();
        if (maxLength > 0 && name.Length > maxLength)
        {
            name = name.Substring(0, maxLength).TrimEnd();
        }

        return name;
    }

    /// <summary>
    /// The highest level in the table, 0 while the table is not ready.
    /// </summary>
    public int GetLevelRange()
    {
        int range = 0;
        foreach (int level in expTable.Keys)
        {
            range = level;
        }

        return range;
    }

    /// <summary>
    /// The total xp at which the level is reached. A level the table skips gets the value of the
    /// nearest level below it, a level above the range that of the highest level, and a level
    /// below the table 0.
    /// </summary>
    public int GetEXPForLevel(int level)
    {
        int exp = 0;
        foreach (KeyValuePair<int, int> row in expTable)
        {
            if (row.Key > level)
            {
                break;
            }
            exp = row.Value;
        }

        return exp;
    }

    private void setupEXPTable()
    {
        GlobalData data = GlobalDataManager.Data;
        if (data == null || data.SinglePlayers == null || data.SinglePlayers.Length == 0)
        {
            return;
        }

        expTable.Clear();
        foreach (GlobalData.SinglePlayer row in data.SinglePlayers)
        {
            expTable[row.level] = row.xp_required;
        }

        EXPTableIsReady = true;
    }

    /// <summary>
    /// Same rules as FacebookProfilePicHelper for the player: the Facebook name and picture while
    /// logged in to Facebook, else "Me" and no picture.
    /// </summary>
    private PlayerInfo getLocalPlayer(User user)
    {
        bool facebook = FacebookManager.Instance != null && FacebookManager.Instance.IsLoggedIn;

        return new PlayerInfo
        {
            ProfileName = facebook && !string.IsNullOrEmpty(user.DisplayName) ? TrimNameLength(user.DisplayName, 0) : "Me",
            ProfilePic = facebook ? FacebookManager.Instance.ProfileTexture : null,
            Level = user.Level < 1 ? 1 : user.Level
        };
    }

    private PogPlayer findMatchPlayer(string id)
    {
        if (string.IsNullOrEmpty(id) || PogsManager.Instance == null || PogsManager.Instance.Players == null)
        {
            return null;
        }

        foreach (PogPlayer player in PogsManager.Instance.Players)
        {
            if (player != null && player.Id == id)
            {
                return player;
            }
        }

        return null;
    }
}
