/*
 * Shares a level-up link to Facebook and opens "follow us" links, from a singleton set in Awake
 * that persists across scenes. ShareLevelUp starts a coroutine that logs the player in through the
 * user backend when needed and waits for that callback. It then stores a pending ShareData and
 * passes it to CheckAndShareLink, which posts it and clears it when Facebook replies. Follow links
 * come from a dictionary keyed by SocialType, built from the inspector array. Each link is tried
 * in the native app first; the pause callback shows whether the app took over, and otherwise the
 * browser URL opens.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using backend;
using UnityEngine;

public class ShareManager : MonoBehaviour {
    public enum SocialType {
        Facebook,
        Twitter,
        Instagram,
    }

    /// <summary>
    /// One inspector entry per social network: url is the browser fallback, and nativeAppUrl may be
    /// left empty to skip the app attempt.
    /// </summary>
    [Serializable]
    private struct FollowUsSetting {
        public string url;
        public string nativeAppUrl;
        public SocialType socialType;
    }

    [SerializeField] private string levelUpContentUrl;
    [SerializeField] private string levelUpTitle;
    [SerializeField] private string levelUpDescription;
    [SerializeField] private string levelUpPhotoUrl;

    /// <summary>
    /// Each socialType may appear only once, because Dictionary.Add in InitializeFollowUsData
    /// throws on a repeated key.
    /// </summary>
    [SerializeField] private FollowUsSetting[] followUsSettings;

    public static ShareManager Instance { get; private set; }

    public bool ShouldShowShareButton
    {
        get
        {
            // True when the scene has no tutorial manager or its tutorial is finished.
            return TutorialManager.Instance == null || TutorialManager.Instance.IsTutorialComplete;
        }
    }

    /// <summary>
    /// Set by OnApplicationPause while an app link is being tried, and reset at the start of each
    /// OpenUrlInAppOrBrowser run.
    /// </summary>
    private bool isUrlOpen = false;
    /// <summary>
    /// Pending share, non-null from the end of ShareLevelUpRoutine until Facebook answers the
    /// ShareLink call.
    /// </summary>
    private ShareData shareDataAfterLogin = null;
    private Dictionary<SocialType, FollowUsSetting> followUsSettingDict;

    private void Awake() {
        Instance = this;
        // Kept across scene loads so running coroutines and the pending share survive.
        DontDestroyOnLoad(gameObject);
        InitializeFollowUsData();
    }

    private void InitializeFollowUsData() {
        followUsSettingDict = new Dictionary<SocialType, FollowUsSetting>();
        foreach(FollowUsSetting followUsSetting in followUsSettings) {
            followUsSettingDict.Add(followUsSetting.socialType, followUsSetting);
        }
    }

    public void ShareLevelUp(int level) {
        StartCoroutine(ShareLevelUpRoutine(level));
    }

    public IEnumerator ShareLevelUpRoutine(int level) {
        var fb = FacebookManager.Instance;
        // Cleared by the login callback, or at once when already logged in; the WaitWhile below
        // blocks until then.
        var waitingForResponse = true;
        if (!fb.IsLoggedIn) {
            if (ATManager.Instance != null) {
                ATManager.Instance.RecordTapLoginFacebook("LevelUpPopup");
            }
            UserManager.Instance.User.LoginFacebookAsGuest((result, user) => {
                // SwitchAccount means the Facebook login belongs to another saved player; the
                // popup shows that account's level, coins, bills and caps beside the current
                // guest's values.
                if(result == User.LoginResult.SwitchAccount) {
                    var replaceAccountsPopup = PopupManager.Instance.SpawnPopup("ReplaceAccountsPopup");
                    var replaceAccounts = replaceAccountsPopup.GetComponent<ReplaceAccountsPopup>();
                    replaceAccounts.SetUsers(UserManager.Instance.User, user);
                    replaceAccounts.FacebookNameText.text = user.DisplayName;
                    replaceAccounts.FacebookLevelAmount.text = user.Level.ToString();
                    replaceAccounts.FacebookCoinAmount.text = user.Coins.ToString();
                    replaceAccounts.FacebookCouponAmount.text = user.Bills.ToString();
                    replaceAccounts.FacebookCapsAmount.text = user.CapsSum.ToString();
                    replaceAccounts.OldPlayerId = user.PlayerID;

                    var coins = UserManager.Instance.User.Coins;
                    Debug.Log(coins.ToString());
                    replaceAccounts.GuestCapsAmount.text = UserManager.Instance.User.CapsSum.ToString();
                    replaceAccounts.GuestCoinAmount.text = UserManager.Instance.User.Coins.ToString();
                    replaceAccounts.GuestCouponAmount.text = UserManager.Instance.User.Bills.ToString();
                    replaceAccounts.GuestLevelAmount.text = UserManager.Instance.User.Level.ToString();
                }
                // Cleared for every login result so the coroutine always resumes; the session
                // check after the wait decides whether to go on.
                waitingForResponse = false;
            });
        } else {
            waitingForResponse = false;
        }

        yield return new WaitWhile(() => {
            return waitingForResponse;
        });

        // Without a session after the login attempt, whether it failed or ended in the account
        // switch popup, nothing is shared.
        if (!FacebookManager.Instance.IsLoggedIn) {
            Debug.LogError("Failed to share due to login failure");
            yield break;
        }

        // The {lv} placeholder in the photo URL becomes the level, so a template ending in
        // /{lv}.png with level 12 gives /12.png. Both strings must be absolute URIs, or the Uri
        // constructor throws and the coroutine ends here.
        shareDataAfterLogin = new ShareData(
            new Uri(levelUpContentUrl),
            levelUpTitle,
            levelUpDescription,
            new Uri(levelUpPhotoUrl.Replace("{lv}", level.ToString())),
            result => {
            if (result.Error != null) {
                Debug.Log("ShareLevelUp failed: " + result.Error);
            } else {
                Debug.Log("ShareLevelUp successful" + result.RawResult);
            }

            // Analytics are recorded only when ATManager exists, and success means the share
            // result carried no error.
            if (ATManager.Instance != null) {
                ATManager.Instance.RecordFacebookShareStatus(
                    Analytics.ATMShare.FacebookShareLevelUp,
                    result.Error == null,
                    "LevelUpPopup");
            }
        });

        CheckAndShareLink();
    }

    public void CheckAndShareLink() {
        // Public so it can be called again later; it does nothing without a session or a pending
        // share.
        if (!FacebookManager.Instance.IsLoggedIn || shareDataAfterLogin == null) {
            return;
        }

        Facebook.Unity.FB.ShareLink(shareDataAfterLogin.contentUri, shareDataAfterLogin.contentTitle,
            shareDataAfterLogin.contentDescription, shareDataAfterLogin.photoUri, result => {
            // The field is read when Facebook replies, not when ShareLink is called, and is then
            // cleared so the same share is not posted twice.
            if (shareDataAfterLogin.callback != null) {
                shareDataAfterLogin.callback(result);
            }

            shareDataAfterLogin = null;
        });
    }

    public bool IsMobile() {
        return true;
    }

    public void OpenFollowUsLink(SocialType socialType) {
        // Throws KeyNotFoundException if followUsSettings has no entry for this type.
        FollowUsSetting followUsSetting = followUsSettingDict[socialType];
        StartCoroutine(OpenUrlInAppOrBrowser(followUsSetting.url, followUsSetting.nativeAppUrl));
    }

    private IEnumerator OpenUrlInAppOrBrowser(string browserUrl, string appUrl) {
        isUrlOpen = false;

        // IsMobile returns true, so the app attempt depends only on appUrl being non-empty.
        bool shouldOpenMobileApp = !string.IsNullOrEmpty(appUrl) && IsMobile();
        if (shouldOpenMobileApp) {
            Debug.Log("Open link: " + appUrl);
            Application.OpenURL(appUrl);
            // Opening another app pauses this one, which sets isUrlOpen. If no pause happened
            // within one second, the browser URL opens instead.
            yield return new WaitForSeconds(1f);
            if (isUrlOpen) {
                yield break;
            }
        }

        Debug.Log("Open link: " + browserUrl);
        Application.OpenURL(browserUrl);
    }

    /// <summary>
    /// Any pause during the wait counts as the app link having opened, because only this flag is
    /// recorded.
    /// </summary>
    private void OnApplicationPause(bool isPaused) {
        if (isPaused) {
            isUrlOpen = true;
        }
    }

    /// <summary>
    /// Holds the arguments for FB.ShareLink plus the caller's result callback until the share is
    /// sent.
    /// </summary>
    private class ShareData {
        public Uri contentUri;
        public string contentTitle;
        public string contentDescription;
        public Uri photoUri;
        public FacebookDelegate<IShareResult> callback;

        public ShareData(Uri contentUri, string contentTitle, string contentDescription, Uri photoUri,
            FacebookDelegate<IShareResult> callback) {
            this.contentUri = contentUri;
            this.contentTitle = contentTitle;
            this.contentDescription = contentDescription;
            this.photoUri = photoUri;
            this.callback = callback;
        }
    }
}
