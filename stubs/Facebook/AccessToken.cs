// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the signed-in user's token, kept here while logged in.
namespace Facebook.Unity
{
    public class AccessToken
    {
        internal AccessToken(string userId)
        {
            UserId = userId;
            TokenString = "standin-token-" + userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }

        internal string TokenString { get; private set; }
    }
}
