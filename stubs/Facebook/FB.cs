// Stand-in for the Facebook SDK for Unity (Facebook.Unity): plain sign-in from settings FB_USER_ID / FB_USER_NAME,
// the user's friends not yet playing from FB_FRIENDS ("id:Name,id:Name"); requests and shares are logged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET
    }

    public static class FB
    {
        private static bool initialized;
        private static HideUnityDelegate hideUnity;

        public static bool IsInitialized
        {
            get { return initialized; }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            initialized = true;
            hideUnity = onHideUnity;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// Empty here, where the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Every requested permission comes back granted, where in the SDK the person can decline
        /// some; an unset FB_USER_ID answers as a cancelled login.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string userId = Environment.GetEnvironmentVariable("FB_USER_ID");
            Dialog();
            Result result;
            if (string.IsNullOrEmpty(userId))
            {
                result = Result.Cancel();
            }
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken(userId);
                result = new Result(new Dictionary<string, object>
                {
                    { "user_id", userId },
                    { "access_token", AccessToken.CurrentAccessToken.TokenString },
                    { "granted_permissions", (permissions ?? Enumerable.Empty<string>()).Cast<object>().ToList() }
                });
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// The method and formData are ignored: every call is answered at once by Graph, as a GET,
        /// with no request sent.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Result result = Graph(query);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// The filters, excludeIds, maxRecipients, data and title are ignored here, where the SDK
        /// passes them on to its request dialog.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // With no recipients given, the friend picker: the person picks every friend listed.
            Dialog();
            List<string> recipients = to != null ? to.ToList() : InvitableFriends().Select(f => (string)f["id"]).ToList();
            Debug.Log("FB.AppRequest \"" + message + "\" to " + string.Join(",", recipients));
            Result result = new Result(new Dictionary<string, object>
            {
                { "request", DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture) },
                { "to", recipients.Cast<object>().ToList() }
            });
            result.To = recipients;
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Dialog();
            string poster = IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : "0";
            Debug.Log("FB.ShareLink " + contentURL + " \"" + contentTitle + "\" \"" + contentDescription + "\" " + photoURL);
            Result result = new Result(new Dictionary<string, object>
            {
                { "postId", poster + "_" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture) }
            });
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Always an empty url here, where the SDK gives the deep link the app was opened with.
        /// </summary>
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            Result result = new Result(new Dictionary<string, object> { { "url", string.Empty } });
            result.Url = string.Empty;
            if (callback != null)
            {
                callback(result);
            }
        }

        public static class Mobile
        {
            /// <summary>
            /// Both URLs are ignored and no dialog is shown: the invite always reports didComplete.
            /// </summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Result result = new Result(new Dictionary<string, object> { { "didComplete", true } });
                if (callback != null)
                {
                    callback(result);
                }
            }
        }

        // The SDK's dialog covers the game and is closed at once: the game is hidden, then shown.
        private static void Dialog()
        {
            if (hideUnity != null)
            {
                hideUnity(false);
                hideUnity(true);
            }
        }

        // Graph GET answered from the signed-in user's settings: "me" or the user's id with the
        // known fields, its friends (none), its picture (a blank texture, for any id).
        private static Result Graph(string query)
        {
            string path = query ?? string.Empty;
            string fields = string.Empty;
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                foreach (string pair in path.Substring(q + 1).Split('&'))
                {
                    if (pair.StartsWith("fields=", StringComparison.Ordinal))
                    {
                        fields = Uri.UnescapeDataString(pair.Substring("fields=".Length));
                    }
                }
                path = path.Substring(0, q);
            }
            string[] parts = path.Trim('/').Split('/');
            string node = parts[0];
            string edge = parts.Length > 1 ? parts[1] : null;

            if (edge == "picture")
            {
                Result picture = new Result(new Dictionary<string, object>());
                picture.Texture = new Texture2D(128, 128, TextureFormat.RGB24, false);
                return picture;
            }
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                return Result.Fail("An active access token must be used to query information about the current user.");
            }
            if (node != "me" && node != token.UserId)
            {
                return Result.Fail("Unsupported get request. Object with ID '" + node + "' does not exist.");
            }
            // Always an empty list here, where the Graph API lists the friends who also use the
            // app.
            if (edge == "friends")
            {
                return new Result(Friends());
            }
            if (edge != null)
            {
                return Result.Fail("Unknown path components: /" + edge);
            }

            Dictionary<string, object> user = User(token.UserId);
            Dictionary<string, object> answer = new Dictionary<string, object> { { "id", token.UserId } };
            foreach (string field in fields.Split(','))
            {
                string name = field.Split('.')[0].Trim();
                object value;
                if (user.TryGetValue(name, out value))
                {
                    answer[name] = value;
                }
            }
            return new Result(answer);
        }

        private static Dictionary<string, object> User(string userId)
        {
            string name = Environment.GetEnvironmentVariable("FB_USER_NAME");
            if (string.IsNullOrEmpty(name))
            {
                name = "Facebook User";
            }
            int space = name.IndexOf(' ');
            return new Dictionary<string, object>
            {
                { "id", userId },
                { "name", name },
                { "first_name", space < 0 ? name : name.Substring(0, space) },
                { "last_name", space < 0 ? string.Empty : name.Substring(space + 1) },
                { "locale", "en_US" },
                { "timezone", 0L },
                { "updated_time", "2017-01-01T00:00:00+0000" },
                { "friends", Friends() },
                { "invitable_friends", new Dictionary<string, object> { { "data", InvitableFriends().Cast<object>().ToList() }, { "paging", new Dictionary<string, object>() } } }
            };
        }

        // The friends of FB_FRIENDS, each with a default (silhouette) picture.
        private static List<Dictionary<string, object>> InvitableFriends()
        {
            string friends = Environment.GetEnvironmentVariable("FB_FRIENDS") ?? string.Empty;
            return friends.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(friend => new Dictionary<string, object>
            {
                { "id", friend.Split(':')[0] },
                { "name", friend.Contains(':') ? friend.Substring(friend.IndexOf(':') + 1) : friend },
                { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "is_silhouette", true }, { "url", string.Empty } } } } }
            }).ToList();
        }

        private static Dictionary<string, object> Friends()
        {
            return new Dictionary<string, object>
            {
                { "data", new List<object>() },
                { "summary", new Dictionary<string, object> { { "total_count", 0L } } }
            };
        }
    }
}
