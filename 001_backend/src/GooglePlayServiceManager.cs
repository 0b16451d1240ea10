using System;
using UnityEngine;

/// <summary>
/// The project's class over Google Play Games sign-in and achievements. That sign-in service is
/// absent here, so every sign-in answers not signed in, nothing waits for a sign-in popup, and
/// achievements are neither shown nor unlocked. Getinstance is null until Init has run.
/// </summary>
public class GooglePlayServiceManager
{
    private static GooglePlayServiceManager instance;

    private Action<bool> loginCallback;
    private Action logoutCallback;

    public bool IsSignin
    {
        get { return false; }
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
    /// The attempt fails at once: the login callback, if one is set, gets false.
    /// </summary>
    public void SignIn()
    {
        Debug.Log("GooglePlayServiceManager:SignIn no sign-in service, not signed in");
        if (loginCallback != null)
        {
            loginCallback(false);
        }
    }

    public void SignOut()
    {
        Debug.Log("GooglePlayServiceManager:SignOut");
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
        Debug.Log("GooglePlayServiceManager:ShowAchievementUI not signed in, nothing to show");
    }

    public void UnlockAchievement(string id)
    {
        Debug.Log("GooglePlayServiceManager:UnlockAchievement " + id + " not signed in, not unlocked");
    }
}
