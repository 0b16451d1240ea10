using backend;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FacebookProfilePicHelper : MonoBehaviour
{
    [SerializeField] private RectTransform profileObject;
    [SerializeField] private float userProfileScale = 1.43f;
    [SerializeField] private bool isPlayer;

    [SerializeField] private Text userProfileNameText;
    [SerializeField] private Text userProfileLevelText;

    private bool profileIsLoaded = false;
    private GameObject stillAlive;
    private GameObject currentProfilePic;

    private List<Texture2D> textureToDelete = new List<Texture2D>();

    void Awake()
    {
        // The load callback checks stillAlive, so a picture that arrives after this object is
        // destroyed is not applied.
        stillAlive = gameObject;
    }

    void OnDestroy()
    {
        stillAlive = null;
        // Opponent textures passed to setupProfilePic are owned here and destroyed together with this
        // object. The shared player texture and default face sprite are never added to this list.
        foreach (Texture2D texture in textureToDelete)
        {
            if (texture != null)
                Destroy(texture);
        }

        textureToDelete.Clear();
    }

    /// <summary>
    ///     The initialize method. Decide what logic to use to get the Profile Pic
    /// </summary>
    /// <param name="member">Member.</param>
    public void Init(StreetMember member)
    {
        // isPlayer selects the path. The player path ignores member, while the opponent path needs
        // it to be non-null.
        if (isPlayer)
        {
            SetFacebookPicForCurrentPlayer();
        }
        else
        {
            setupOpponentData(member);
        }
    }

    public void SetFacebookPicForCurrentPlayer()
    {
        //if this method is called it must be player
        if (!isPlayer)
        {
            return;
        }

        Texture2D tempImage = FacebookManager.Instance.ProfileTexture;
        string playerName = string.Empty;

        //check if there is a facebook name that we can use
        if (FacebookManager.Instance.IsLoggedIn && UserManager.Instance)
        {
            playerName = UserManager.Instance.User.DisplayName;
        }

        //make sure we have a name to show
        playerName = !string.IsNullOrEmpty(playerName) ? UserDataHelper.Instance.TrimNameLength(playerName, 0) : "Me";

        //get player level and display it
        int level = UserManager.Instance.User.Level < 1 ? 1 : UserManager.Instance.User.Level;

        setupProfilePic(tempImage);
        setProfileName(playerName);
        setProfileLevel(level);
    }

    /// <summary>
    ///     Used to ask for the image from the opponent
    /// </summary>
    /// <param name="userId">The player's ID</param>
    /// <param name="facebookId">The player's Facebook ID</param>
    public void SetFacebookPicForOther(string userId, string facebookId)
    {
        if (isPlayer)
        {
            return;
        }

        StartCoroutine(getFacebookProfilePic(userId, facebookId));
    }

    private IEnumerator getFacebookProfilePic(string userId, string facebookId)
    {
        // Cleared here so that the wait below lasts until setupProfilePic runs for this request.
        profileIsLoaded = false;

        if (string.IsNullOrEmpty(facebookId))
        {
            //this is a guest
            setupProfilePic(null, userId);
        }
        else
        {
            FacebookManager.Instance.LoadProfilePicture(facebookId, delegate (Texture2D texture)
            {
                if (stillAlive != null)
                {
                    setupProfilePic(texture, userId);
                }
            });
        }

        // Polls every half second, so the coroutine ends only after a picture has been set.
        while (!profileIsLoaded)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void setupProfilePic(Texture2D profileTexture, string userId = "")
    {
        // Each call adds a new child placed first among its siblings, so it draws behind the other
        // children. The earlier picture is removed.
        GameObject profileObj = new GameObject("ProfilePic");
        profileObj.AddComponent<Image>();

        Image profileSprite = profileObj.GetComponent<Image>();

        //first check if a texture was passed in
        if (profileTexture != null)
        {
            //if it is valid then it is about to be shown so lets show it.
            Sprite img = Sprite.Create(profileTexture, new Rect(0f, 0f, profileTexture.width, profileTexture.height), new Vector2(.5f, .5f), 1f);
            img.name = "UserImage";
            profileSprite.sprite = img;
            if (!isPlayer)
                textureToDelete.Add(profileTexture);
        }
        else
        {
            //if not then show default face
            userId = !string.IsNullOrEmpty(userId) ? userId : UserManager.Instance.User.PlayerID;

            profileSprite.color = ProfilePicFactory.Instance.CreateRandomColor(userId);
            profileSprite.sprite = ProfilePicFactory.Instance.FaceSprite;
            profileSprite.material = ProfilePicFactory.Instance.FaceMaterial;
        }

        if (currentProfilePic != null)
            Destroy(currentProfilePic);
        currentProfilePic = profileObj;
        profileObj.transform.SetParent(profileObject.transform);
        profileObj.transform.SetAsFirstSibling();
        profileObj.transform.localPosition = Vector3.zero;
        profileObj.transform.localRotation = Quaternion.identity;
        profileObj.transform.localScale = Vector3.one * userProfileScale;
        profileIsLoaded = true;
    }

    /// <summary>
    ///     Initializes the pic for the current players opponent
    /// </summary>
    /// <param name="member">Member.</param>
    private void setupOpponentData(StreetMember member)
    {
        loadOpponentData(member);
    }

    private void loadOpponentData(StreetMember opponent)
    {
        //fix the guest name if it's been set
        string opponentName = !string.IsNullOrEmpty(opponent.Name) && opponent.Name != "IxraRexGuest" ? UserDataHelper.Instance.TrimNameLength(opponent.Name, 0) : "Guest";

        //opponent level is at least 1
        int level = opponent.Level < 1 ? 1 : opponent.Level;

        setProfileName(opponentName);
        setProfileLevel(level);
        SetFacebookPicForOther(opponent.PlayerID, opponent.FacebookID);
    }

    private void setProfileName(string name)
    {
        userProfileNameText.text = name;
    }

    /// <summary>
    ///     Sets the level below the profile pic
    /// </summary>
    /// <param name="level">Level.</param>
    private void setProfileLevel(int level)
    {
        // Zero blanks the label. Callers in this class clamp the level to at least 1, so this path
        // is never reached from here.
        if (level != 0)
        {
            userProfileLevelText.text = level.ToString();
        }
        else
        {
            userProfileLevelText.text = string.Empty;
        }
    }
}
