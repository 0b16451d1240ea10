/*
 * Wraps the Facebook SDK for login, profile data, friends, invites and an analytics profile. Login
 * relies on the SDK having been initialized through Initialize. A successful login records
 * FacebookId and starts three independent Graph requests that fill ProfileTexture, FacebookFriends
 * and the Analytics record. Profile pictures are cached on disk as one PNG per user id and read
 * from there before any network fetch. Callbacks for init, login and analytics each sit in a
 * single field, so a new call replaces the pending one, and Logout clears the session state.
 */
namespace backend
{
    using Analytics;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;
    using Facebook.Unity;

    class FacebookManager
    {
        private static FacebookManager instance;
        /// <summary>
        /// Each field holds one pending callback; calling the matching method again replaces it.
        /// </summary>
        private Action<bool> onInitialized;
        private Action<bool> onLoggedIn;
        private Action<bool> onReceivedAnalyticsData;

        /// <summary>
        /// Profile fields filled by LoadAnalyticsData; loaded becomes true only after a successful
        /// Graph response has been parsed.
        /// </summary>
        internal class AnalyticsData
        {
            public ATMFacebookProfile data;
            public bool loaded;
        }

        /// <summary>
        /// Read permissions requested by the login dialog.
        /// </summary>
        private static readonly string[] permissions = { "public_profile", "email", "user_friends", "user_birthday" };
        /// <summary>
        /// Subfolder of Config.LocalDataDirPath that holds cached profile pictures.
        /// </summary>
        private static string profilePictureDirectory = "fb_profiles";

        #region Mockup_Data

        /// <summary>
        /// Link and preview image passed to the mobile app invite dialog.
        /// </summary>
        private static string appURL = "https://fb.me/APP_LINK_ID";
        private static string inviteImageURL = "https://cdn.example/fb_invite_image.jpg";

        #endregion

        public static FacebookManager Instance
        {
            // Created lazily on first access.
            get { return instance ?? (instance = new FacebookManager()); }
        }
        public string FacebookId { get; private set; }
        public string FacebookDeepLink { get; private set; }
        /// <summary>
        /// Read straight from the SDK, so they also reflect logins and logouts made outside this
        /// class.
        /// </summary>
        public bool IsLoggedIn { get { return Facebook.Unity.FB.IsLoggedIn; } }
        public bool IsInitialized { get { return Facebook.Unity.FB.IsInitialized; } }
        public Texture2D ProfileTexture { get; private set; }
        public string[] FacebookFriends { get; private set; }
        public AnalyticsData Analytics { get; private set; }

        /// <summary>
        /// When the SDK is already initialized, the callback runs at once with true; otherwise it
        /// runs from OnInitComplete. OnHideUnity is passed so the game pauses while the SDK covers
        /// it.
        /// </summary>
        public void Initialize(Action<bool> initCallback = null)
        {
            onInitialized = initCallback;

            if (!Facebook.Unity.FB.IsInitialized)
            {
                // Initialize the Facebook SDK
                Facebook.Unity.FB.Init(OnInitComplete, OnHideUnity);
            }
            else
            {
                if (onInitialized != null)
                {
                    onInitialized(true);
                }
            }
        }

        /// <summary>
        /// Resets Analytics to an empty, unloaded record first, so FetchAnalyticsData waits for
        /// data from this login. An existing SDK session skips the dialog and goes to
        /// OnLoginComplete with a null result, which passes its error check.
        /// </summary>
        public void Login(Action<bool> callback)
        {
            onLoggedIn = callback;
            Analytics = new AnalyticsData
            {
                data = new ATMFacebookProfile(),
                loaded = false
            };

            if (Facebook.Unity.FB.IsLoggedIn)
            {
                FacebookId = AccessToken.CurrentAccessToken.UserId;
                OnLoginComplete(null);
            }
            else
            {
                Facebook.Unity.FB.LogInWithReadPermissions(permissions, OnLoginComplete);
            }
        }

        /// <summary>
        /// Any Graph error, or a response without a readable name, logs the whole session out and
        /// passes null, so a failed name lookup also ends the login.
        /// </summary>
        public void FetchName(string facebookID, Action<string> callback)
        {
            FB.API(
                $"/{facebookID}?fields=name", HttpMethod.GET,
                delegate (IGraphResult result) 
                {
                    if (result.Error == null)
                    {
                        try
                        {
                            JObject j = JObject.Parse(result.RawResult);
                            callback(j["name"].ToString());
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                            Logout();
                            callback(null);
                        }
                    }
                    else
                    {
                        Debug.LogError("Error fetching FB name: " + result.Error);
                        Logout();
                        callback(null);
                    }
                });
        }

        /// <summary>
        /// Clears everything gathered at login, including the pending analytics callback;
        /// onLoggedIn and onInitialized are kept. An analytics response that arrives afterwards is
        /// dropped by LoadAnalyticsData.
        /// </summary>
        public void Logout()
        {
            Facebook.Unity.FB.LogOut();
            FacebookId = string.Empty;
            FacebookDeepLink = string.Empty;
            ProfileTexture = null;
            FacebookFriends = null;
            Analytics = null;
            onReceivedAnalyticsData = null;
        }

        /// <summary>
        /// Reports true only when the dialog was neither cancelled nor returned an error.
        /// </summary>
        public void InviteFriends(Action<bool> callback)
        {
            FB.Mobile.AppInvite(
                    new Uri(appURL),
                    new Uri(inviteImageURL),
                    result =>
                    {
                        callback(!result.Cancelled && string.IsNullOrEmpty(result.Error));
                    }
                );
        }

        /// <summary>
        /// A null result comes from the already-logged-in path in Login, and a closed dialog shows
        /// up as no error but no session. On success, onLoggedIn(true) runs right after the three
        /// loads start. The friends list and a fetched picture arrive through Graph callbacks, so
        /// they can still be null when it runs.
        /// </summary>
        private void OnLoginComplete(ILoginResult result)
        {
            if (result != null && result.Error != null)
            {
                Debug.LogError("Error logging to FB: " + result.Error);
                onLoggedIn(false);
            }
            else if (!Facebook.Unity.FB.IsLoggedIn)
            {
                Debug.LogError("Cancelling FB login.");
                onLoggedIn(false);
            }
            else
            {
                // AccessToken class will have session details
                var aToken = AccessToken.CurrentAccessToken;

                FacebookId = aToken.UserId;

                // Fetch profile data
                LoadProfilePicture(FacebookId, delegate (Texture2D texture)
                {
                    ProfileTexture = texture;
                });

                LoadFacebookFriends(FacebookId, delegate (string[] list)
                {
                    FacebookFriends = list;
                });

                LoadAnalyticsData();

                onLoggedIn(true);
            }
        }

        /// <summary>
        /// The app link is requested in the background and fills FacebookDeepLink when it answers;
        /// ActivateApp is called only on Android and iOS players.
        /// </summary>
        private void OnInitComplete()
        {
            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.GetAppLink(
                    delegate(IAppLinkResult r)
                    {
                        FacebookDeepLink = r.Url;
                    });

                if (Application.platform == RuntimePlatform.Android
                    || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Facebook.Unity.FB.ActivateApp();
                }

                if (onInitialized != null)
                {
                    onInitialized(true);
                }
            }
            else
            {
                if (onInitialized != null)
                {
                    onInitialized(false);
                }
                Debug.LogError("Failed to Initialize the Facebook SDK");
            }
        }

        private void OnHideUnity(bool isGameShown)
        {
            // Stops game time while the SDK hides the game and sets it back to 1 when shown,
            // overwriting any scale set elsewhere.
            Time.timeScale = isGameShown ? 1 : 0;
        }

        /// <summary>
        /// Reads the disk cache first and fetches only on a miss. A failed fetch never calls
        /// callback, so callers get no signal for a missing picture.
        /// </summary>
        public void LoadProfilePicture(string facebookId, Action<Texture2D> callback)
        {
            Texture2D tex = DeserializeProfilePicture(facebookId);
            if (tex == null)
            {
                FetchProfilePicture(facebookId, delegate (Texture2D t)
                {
                    if (t != null)
                    {
                        callback(t);
                    }
                });
            }
            else
            {
                callback(tex);
            }
        }

        /// <summary>
        /// Passes an array of friends' first names in response order, or null when the Graph call
        /// fails.
        /// </summary>
        private void LoadFacebookFriends(string facebookId, Action<string[]> callback)
        {
            FB.API(
                $"{facebookId}/friends?fields=first_name", HttpMethod.GET,
                delegate (IGraphResult result)
                {
                    if (result.Error == null)
                    {
                        var friends = (IList)result.ResultDictionary["data"];
                        var friendList = new string[friends.Count];
                        for (int i = 0; i < friends.Count; i++)
                        {
                            var current = (Dictionary<string, object>)friends[i];
                            friendList[i] = (string)current["first_name"];
                        }
                        callback(friendList);
                    }
                    else
                    {
                        callback(null);
                    }
                });
        }

        /// <summary>
        /// A positive limit becomes a field modifier, so limit 25 gives
        /// "me?fields=invitable_friends.limit(25)"; 0 or the default -1 sends no limit. On success
        /// the callback gets the page of friends plus the next and previous page URLs, each null
        /// when absent.
        /// </summary>
        public void LoadInvitableFriends(Action<InvitableFriendList> callback, int limit = -1)
        {
            var url = "me?fields=invitable_friends";
            if (limit > 0)
            {
                url += string.Format(".limit({0})", limit.ToString());
            }

            FB.API(
                url, HttpMethod.GET, 
                delegate (IGraphResult result)
                {
                    if (result.Error == null)
                    {
                        var invitableFriends = result.ResultDictionary["invitable_friends"] as Dictionary<string, object>;
                        var data = invitableFriends["data"] as IList;
                        var paginationObj = invitableFriends["paging"] as Dictionary<string, object>;
                        string next = !paginationObj.ContainsKey("next") ? null : paginationObj["next"] as string;
                        string prev = !paginationObj.ContainsKey("previous") ? null : paginationObj["previous"] as string;
                        var friendList = new InvitableFriend[data.Count];

                        try
                        {
                            for (int i = 0; i < data.Count; i++)
                            {
                                var cur = data[i] as Dictionary<string, object>;
                                var picDict = (cur["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>;
                                var isSilhouette = (bool)picDict["is_silhouette"];
                                // Silhouette pictures get a null URL, so callers can tell there is
                                // no photo.
                                string pictureUrl = !isSilhouette ? (string)picDict["url"] : null;
                                friendList[i] = new InvitableFriend((string)cur["id"], (string)cur["name"], pictureUrl);
                            }

                            var listWrapper = new InvitableFriendList();
                            listWrapper.invitableFriends = friendList;
                            listWrapper.nextUrl = next;
                            listWrapper.prevUrl = prev;

                            callback(listWrapper);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.ToString());
                            callback(null);
                        }
                    }
                    else
                    {
                        Debug.LogError("Failed to load invitable friends: " + result.Error);
                        callback(null);
                    }
                });
        }

        /// <summary>
        /// If the analytics data for this login is already loaded, the callback runs at once and is
        /// cleared; otherwise it waits in onReceivedAnalyticsData until LoadAnalyticsData answers.
        /// </summary>
        public void FetchAnalyticsData(Action<bool> callback)
        {
            onReceivedAnalyticsData = callback;
            if (Analytics != null && Analytics.loaded)
            {
                onReceivedAnalyticsData(true);
                onReceivedAnalyticsData = null;
            }
        }

        /// <summary>
        /// Fills the Analytics record created by Login. A missing field becomes an empty string,
        /// and an unparsable birthday or timezone leaves Age, Year and TimeZone as they were.
        /// </summary>
        private void LoadAnalyticsData()
        {
            Facebook.Unity.FB.API(
                "/me?fields=id,birthday,email,first_name,last_name,gender,locale,third_party_id,timezone,updated_time,token_for_business,friends",
                HttpMethod.GET,
                delegate (IGraphResult result)
                {
                    if (result.Error == null)
                    {
                        // A logout while the request was pending sets Analytics to null, so the
                        // response is dropped and no callback runs.
                        if (!IsLoggedIn)
                        {
                            return;
                        }

                        var dic = result.ResultDictionary;
                        Analytics.data.Id = GetObjectFromDic("id", dic, string.Empty).ToString();
                        Analytics.data.FirstName = GetObjectFromDic("first_name", dic, string.Empty).ToString();
                        Analytics.data.LastName = GetObjectFromDic("last_name", dic, string.Empty).ToString();

                        // Birthday format: "MM/dd/yyyy".
                        Analytics.data.Birthday = GetObjectFromDic("birthday", dic, string.Empty).ToString();
                        DateTime bday;
                        if (!string.IsNullOrEmpty(Analytics.data.Birthday)
                            && DateTime.TryParseExact(Analytics.data.Birthday, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out bday))
                        {
                            // Whole days divided by 365 and truncated: 7300 days gives an age of
                            // 20.
                            Analytics.data.Age = (int)(DateTime.Now - bday).TotalDays / 365;
                            Analytics.data.Year = bday.Year;
                        }

                        Analytics.data.Email = GetObjectFromDic("email", dic, string.Empty).ToString();
                        Analytics.data.Gender = GetObjectFromDic("gender", dic, string.Empty).ToString();
                        Analytics.data.Locale = GetObjectFromDic("locale", dic, string.Empty).ToString();
                        Analytics.data.ThirdPartyID = GetObjectFromDic("third_party_id", dic, string.Empty).ToString();
                        float timeZone;
                        // The value is turned into text and parsed back with the current culture;
                        // a numeric -5 becomes -5f.
                        if (float.TryParse(GetObjectFromDic("timezone", dic, string.Empty).ToString(), out timeZone))
                        {
                            Analytics.data.TimeZone = timeZone;
                        }
                        Analytics.data.TokenForBusiness = GetObjectFromDic("token_for_business", dic, string.Empty).ToString();
                        Analytics.data.UpdatedTime = GetObjectFromDic("updated_time", dic, string.Empty).ToString();

                        // Friends.

                        Dictionary<string, object> friends;
                        Dictionary<string, object> summary;
                        long total;

                        // TotalFriends is set only when friends.summary.total_count is present at
                        // every level.
                        if (Utilities.TryGetValue(dic, "friends", out friends)
                            && Utilities.TryGetValue(friends, "summary", out summary)
                            && Utilities.TryGetValue(summary, "total_count", out total))
                        {
                            Analytics.data.TotalFriends = (int)total;
                        }

                        Analytics.loaded = true;
                        if (onReceivedAnalyticsData != null)
                        {
                            onReceivedAnalyticsData(true);
                        }
                    }
                    else
                    {
                        // On a Graph error, loaded stays false and the waiting callback gets
                        // false.
                        if (onReceivedAnalyticsData != null)
                        {
                            onReceivedAnalyticsData(false);
                        }
                    }
                });
        }

        /// <summary>
        /// Returns defaultValue only when the key is absent; a key present with a null value
        /// returns null.
        /// </summary>
        private object GetObjectFromDic(string key, IDictionary<string, object> dic, object defaultValue)
        {
            object result;
            if (dic.TryGetValue(key, out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Requests a 128x128 picture and writes it to the disk cache before handing it on, so
        /// later LoadProfilePicture calls for the same id skip the network.
        /// </summary>
        private void FetchProfilePicture(string facebookId, Action<Texture2D> callback)
        {
            Facebook.Unity.FB.API(
                $"{facebookId}/picture?height=128&width=128", HttpMethod.GET,
                delegate (IGraphResult result)
                {
                    if (result.Texture != null)
                    {
                        SerializeProfilePicture(facebookId, result.Texture);
                        callback(result.Texture);
                    }
                    else
                    {
                        callback(null);
                    }
                });
        }

        private void SerializeProfilePicture(string name, Texture2D texture)
        {
            var path = GetProfilePicturePath(name);
            Utils.CreateDirectory(path);
            Utils.WriteBinaryFile(path, texture.EncodeToPNG());
        }

        /// <summary>
        /// LoadImage replaces the initial 128x128 size and format with those of the stored PNG. A
        /// read or decode exception returns null, which LoadProfilePicture treats as a cache miss.
        /// </summary>
        private Texture2D DeserializeProfilePicture(string id)
        {
            var path = GetProfilePicturePath(id);
            if (Utils.ExistsFile(path))
            {
                try
                {
                    var texture = new Texture2D(128, 128, TextureFormat.RGB24, false);
                    texture.LoadImage(Utils.ReadBinaryFile(path));
                    return texture;
                }
                catch(Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// One file per user id; id 123 maps to &lt;LocalDataDirPath&gt;/fb_profiles/123.png.
        /// </summary>
        private string GetProfilePicturePath(string name)
        {
            return $"{Config.LocalDataDirPath}/{profilePictureDirectory}/{name}.png";
        }

        private void ClearCache()
        {
        }
    }
}
