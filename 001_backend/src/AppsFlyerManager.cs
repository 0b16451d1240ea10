/*
 * Records named analytics events through the AppsFlyer SDK from a component that stays alive
 * across scene loads and is reached through a static instance. Init must run first: it sets the
 * key and app ID and registers the conversion and in-app validation callbacks. Each Record method
 * builds its parameters with NewDefaultParams, which reads the current player and Facebook IDs
 * from backend.UserManager. It then passes them to TrackEvent, which only logs in test mode and
 * otherwise sends a rich event. Event names are either fixed strings or built by formatting the
 * method's arguments into a pattern.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// @see http://support.appsflyer.com/entries/32423297-List-of-in-app-events-for-AppsFlyer-SDK-
/// </summary>
public class AppsFlyerManager : MonoBehaviour
{
    public const string DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
    public const string APP_ID = "YOUR_APP_ID";

    private string googleAppProjectNumber = "YOUR_GOOGLE_PROJECT_NUMBER";

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before the component wakes and after it
    /// is destroyed, and callers must check it. If two instances wake, the later one overwrites the
    /// field.
    /// </summary>
    public static AppsFlyerManager Instance;

    #region MonoBehaviour Hooks

    private void Awake()
    {
        Instance = this;
        // Keeps the GameObject hosting this component alive across scene loads, so Instance stays
        // usable after the scene changes.
        DontDestroyOnLoad(this);
    }

    private void OnDestroy()
    {
        // Clearing the field stops callers from reaching a destroyed component through the static
        // reference.
        Instance = null;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// In test mode the customer user ID is not sent to the SDK; it is only logged, together with
    /// the SDK's own ID. Key and app ID are set before the listeners are registered.
    /// </summary>
    public void Init(string customerUserId)
    {
        if (!ATManager.IsTest)
        {
            AppsFlyer.setCustomerUserID(customerUserId);
        }

        AppsFlyer.setAppsFlyerKey(DEV_KEY);
        AppsFlyer.setAppID(APP_ID);
        // The receiver object and its callback methods are named as strings, so renaming them
        // breaks this wiring without any compile error.
        AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
        AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");

        if (ATManager.IsTest)
        {
            Debug.Log("AppsFlyerCustomerUserID = " + customerUserId);
            Debug.Log("AppsFlyerId = " + AppsFlyer.getAppsFlyerId());
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// In test mode the event is only logged and eventParams is ignored, so nothing reaches the
    /// SDK.
    /// </summary>
    void TrackEvent(string eventName, Dictionary<string, string> eventParams)
    {
        if (ATManager.IsTest)
        {
            Debug.Log(string.Format("[AppsFlyer:{0}] Recorded '{1}' event", AppsFlyer.getAppsFlyerId(), eventName));
        }
        else
        {
            AppsFlyer.trackRichEvent(eventName, eventParams);
        }
    }

    /// <summary>
    /// Returns a new dictionary on every call, so callers can add keys without affecting other
    /// events. It is empty when there is no UserManager or no user, and each ID is added only when
    /// it is non-empty. For example, PlayerID "p1" with an empty FacebookID gives just af_param_1 =
    /// "p1".
    /// </summary>
    private Dictionary<string, string> NewDefaultParams()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();

        if (backend.UserManager.Instance != null && backend.UserManager.Instance.User != null)
        {
            backend.User user = backend.UserManager.Instance.User;

            if (!string.IsNullOrEmpty(user.PlayerID))
            {
                dict.Add("af_param_1", user.PlayerID);
            }

            if (!string.IsNullOrEmpty(user.FacebookID))
            {
                dict.Add("af_param_2", user.FacebookID);
            }
        }

        return dict;
    }

    #endregion

    #region User

    /// <summary>
    /// The user events below use fixed names and carry only the default parameters.
    /// </summary>
    public void RecordTapFacebookLikeMenu()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_fb_like_menu", dict);
    }

    public void RecordTapFacebookLikeCollectionComingSoon()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_fb_like_collection", dict);
    }

    public void RecordTapFollowTwitter()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_follow_twitter", dict);
    }

    public void RecordTapFollowInstagram()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_follow_instagram", dict);
    }

    public void RecordTapSupport()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_support", dict);
    }

    public void RecordRateUsFiveStarsYes()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("rateus_5stars_yes", dict);
    }

    public void RecordRateUsFiveStarsNo()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("rateus_5stars_no", dict);
    }

    public void RecordRateUsFeedbackSend()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("rateus_feedback_send", dict);
    }

    public void RecordRateUsFeedbackCancel()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("rateus_feedback_cancel", dict);
    }

    public void RecordRateUsThanksFeedback()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("rateus_thanks_feedback", dict);
    }

    public void RecordRateUsThanksStore()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("rateus_thanks_store", dict);
    }

    public void RecordNewGuest()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("new_guest", dict);
    }

    public void RecordNewFacebook()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("new_facebook", dict);
    }

    public void RecordTapLoginFacebook()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_login_facebook", dict);
    }

    public void RecordTapLoginGuest()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_login_guest", dict);
    }

    public void RecordLoginFacebook()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("login_facebook", dict);
    }

    public void RecordLoginGuest()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("login_guest", dict);
    }

    public void RecordChooseGuestProgress()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("choose_guest_progress", dict);
    }

    public void RecordChooseFacebookProgress()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("choose_facebook_progress", dict);
    }

    public void RecordTapFacebookLogout()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("tap_facebook_logout", dict);
    }

    public void RecordGuestToNewFacebook()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("guest_to_new_facebook", dict);
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// The code is formatted into the name, so RecordTutorialStart("intro") sends
    /// "tut_intro_start". A null tutCode formats as empty and gives "tut__start".
    /// </summary>
    public void RecordTutorialStart(string tutCode)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent(string.Format("tut_{0}_start", tutCode), dict);
    }

    public void RecordTutorialComplete(string tutCode)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent(string.Format("tut_{0}_complete", tutCode), dict);
    }

    /// <summary>
    /// The step fills the same slot the tutorial code uses above, so step names carry no tutorial
    /// code. Step "3" gives "tut_3_step_start".
    /// </summary>
    public void RecordTutorialStepStart(string step)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent(string.Format("tut_{0}_step_start", step), dict);
    }

    public void RecordTutorialStepComplete(string step)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent(string.Format("tut_{0}_step_complete", step), dict);
    }

    public void RecordTutorialLeave(string tutCode, string tutStep)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // Both values go into the name, so ("intro", "2") gives "tut_intro_2_leave".
        TrackEvent(string.Format("tut_{0}_{1}_leave", tutCode, tutStep), dict);
    }

    #endregion

    #region Store

    #endregion

    #region Push

    public void RecordFacebookInvite()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("facebook_invite", dict);
    }

    public void RecordOpenGameViaLocalPush(string id)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // The id is appended unchanged, with no lowercasing as in RecordOpen, so id "daily" gives
        // "open_via_local_push_daily".
        TrackEvent(string.Format("open_via_local_push_{0}", id), dict);
    }

    public void RecordOpenGameViaRemotePush(string id)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent(string.Format("open_via_remote_push_{0}", id), dict);
    }

    public void RecordOpen(string name)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // The name is lowercased with the current culture, so "Menu" gives "open_menu". A null
        // name throws before any event is tracked.
        TrackEvent("open_" + name.ToLower(), dict);
    }

    public void RecordTap(string name)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // Uses the same lowercasing as RecordOpen, so "Shop" gives "tap_shop".
        TrackEvent("tap_" + name.ToLower(), dict);
    }

    #endregion

    #region In-Game

    public void RecordUnlockTier(int tier)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // Tier 3 gives "unlock_tier_3".
        TrackEvent(string.Format("unlock_tier_{0}", tier), dict);
    }

    public void RecordUnlockSlammers(int slammers)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // The count sits in the middle of the name, so 10 gives "unlock_10_slammers".
        TrackEvent(string.Format("unlock_{0}_slammers", slammers), dict);
    }

    public void RecordUnlockSlammer(string material)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // The material string is used as given, with no lowercasing.
        TrackEvent(string.Format("unlock_slammer_{0}", material), dict);
    }

    public void RecordLevelUp(int level)
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // Level 5 gives "level_5". Calling it twice with the same level records the same event
        // name twice.
        TrackEvent(string.Format("level_{0}", level), dict);
    }

    public void RecordSoloStackCleared()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        // Fixed name with only the default parameters, like the challenge event below.
        TrackEvent("solo_stack_cleared", dict);
    }

    public void RecordChallengeMatchStarted()
    {
        Dictionary<string, string> dict = NewDefaultParams();
        TrackEvent("challenge_started", dict);
    }

    #endregion
}
