using System;
using GooglePlayGames;
using UnityEngine;

/// <summary>
/// The project's class over Google Play Games sign-in and achievements (PlayGamesPlatform). Sign-in
/// answers at once, so nothing waits for a sign-in popup; achievements are shown and unlocked only
/// while signed in. Getinstance is null until Init has run.
/// </summary>
public class GooglePlayServiceManager
{
    private static GooglePlayServiceManager instance;

    private Action<bool> loginCallback;
    private Action logoutCallback;

    public bool IsSignin
    {
        get { return PlayGamesPlatform.Instance.IsAuthenticated(); }
    }

    public static void Init()
    {
        instance = new GooglePlayServiceManager();
    }

    public static GooglePlayServiceManager Getinstance()
    {
        return instance;
    }

    /// <summary>
    /// The login callback, if one is set, gets whether the player is signed in.
    /// </summary>
    public void SignIn()
    {
        PlayGamesPlatform.Instance.Authenticate(success =>
        {
            Debug.Log("GooglePlayServiceManager:SignIn " + (success ? "signed in " + PlayGamesPlatform.Instance.UserId : "not signed in"));
            if (loginCallback != null)
            {
                loginCallback(success);
            }
        });
    }

    public void SignOut()
    {
        Debug.Log("GooglePlayServiceManager:SignOut");
        PlayGamesPlatform.Instance.SignOut();
        if (logoutCallback != null)
        {
            logoutCallback();
        }
    }

    public bool ShouldWaitforSigninPopup()
    {
        return false;
    }

    /// <summary>
    /// Replaces the callbacks set before.
    /// </summary>
    public void SetupLoginLogoutCallback(Action<bool> login, Action logout)
    {
        loginCallback = login;
        logoutCallback = logout;
    }

    public void ShowAchievementUI()
    {
        if (!IsSignin)
        {
            Debug.Log("GooglePlayServiceManager:ShowAchievementUI not signed in, nothing to show");
            return;
        }
        PlayGamesPlatform.Instance.ShowAchievementsUI();
    }

    public void UnlockAchievement(string id)
    {
        PlayGamesPlatform.Instance.ReportProgress(id, 100.0, success =>
            Debug.Log("GooglePlayServiceManager:UnlockAchievement " + id + (success ? " unlocked" : " not signed in, not unlocked")));
    }
}
