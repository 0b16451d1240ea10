using System;
using UnityEngine;

/// <summary>
/// Rewarded-video ads over the Supersonic plugin: the one shared controller (made by the subclass),
/// showing a placement's video, the video-ready state, and the plugin's video events handed to the
/// subclass and to registered listeners.
/// </summary>
public abstract class AbstractAdsController
{
    public delegate void RecieveCheckPlacementCallback(string placementName, bool avaliable);

    public class RewardData
    {
        public string Name;
        public int Quantity;
    }

    protected static AbstractAdsController instance;

    /// <summary>
    /// The plugin has a video ready. Always false where the plugin does not run.
    /// </summary>
    protected bool videoAdsAvaliable;
    /// <summary>
    /// The placement last passed to ShowAds. A video started straight through the plugin
    /// (MissionPopup) leaves it unchanged.
    /// </summary>
    protected string CurrentPlacement;
    protected Action<string, string, int> recieveRewardCallback;

    private Action<bool> videoAvailabilityChanged;
    private Action videoClosed;

    static AbstractAdsController()
    {
        // The plugin's events are static and are handed to whichever controller is current, so a
        // replaced controller gets none and can be collected.
        SupersonicEvents.onRewardedVideoAdOpenedEvent += () =>
        {
            if (instance != null)
            {
                instance.videoRewardOpenedEvent();
            }
        };
        SupersonicEvents.onRewardedVideoAdRewardedEvent += (SupersonicPlacement placement) =>
        {
            if (instance != null)
            {
                instance.videoRewardClaimEvent(placement);
            }
        };
        SupersonicEvents.onRewardedVideoAdClosedEvent += () =>
        {
            if (instance != null)
            {
                instance.videoRewardClosedEvent();
            }
        };
    }

    public static AbstractAdsController GetInstance()
    {
        return instance;
    }

    protected AbstractAdsController()
    {
        videoAdsAvaliable = isSupportPlatform() && Supersonic.Agent.isRewardedVideoAvailable();
    }

    /// <summary>
    /// The plugin stand-in has no pause call, so there is nothing to hold while in the background.
    /// </summary>
    public void Pause()
    {
    }

    /// <summary>
    /// A video may have become ready while the game was in the background.
    /// </summary>
    public void Resume()
    {
        updateVideoAvailability();
    }

    /// <summary>
    /// Plays the placement's video. Where the plugin does not run, the subclass simulates the
    /// reward instead; with no video ready, failCallback (may be null) gets the placement.
    /// </summary>
    public void ShowAds(string placementName, Action<string> failCallback)
    {
        CurrentPlacement = placementName;

        if (!isSupportPlatform())
        {
            debugRewardItemCallback(placementName);
            return;
        }

        updateVideoAvailability();
        if (!videoAdsAvaliable)
        {
            Debug.Log("AbstractAdsController:ShowAds no video ready for " + placementName);
            if (failCallback != null)
            {
                failCallback(placementName);
            }
            return;
        }

        Supersonic.Agent.showRewardedVideo(placementName);
    }

    public void IsAdsAvaliable(string placementName, RecieveCheckPlacementCallback callback)
    {
        checkisPlacementAvaliableFromServer(placementName, callback);
    }

    /// <summary>
    /// Returns whether a video is ready now; callback then hears each change.
    /// </summary>
    public bool RegisterVideoAvailability(Action<bool> callback)
    {
        videoAvailabilityChanged += callback;
        updateVideoAvailability();
        return videoAdsAvaliable;
    }

    public void UnregisterVideoAvailability(Action<bool> callback)
    {
        videoAvailabilityChanged -= callback;
    }

    /// <summary>
    /// callback runs after every video closes, whatever its placement and outcome.
    /// </summary>
    public void RegisterVideoClosedEvent(Action callback)
    {
        videoClosed += callback;
    }

    public void UnregisterVideoClosedEvent(Action callback)
    {
        videoClosed -= callback;
    }

    /// <summary>
    /// One callback at a time; a new one replaces the last. The subclass calls it with the
    /// placement, reward name and amount when a reward is claimed.
    /// </summary>
    public void SetupRecieveRewardCallback(Action<string, string, int> callback)
    {
        recieveRewardCallback = callback;
    }

    public abstract RewardData GetRewardTypeAndQuantity(string placementName);

    protected bool isSupportPlatform()
    {
        return Application.platform == RuntimePlatform.Android
            || Application.platform == RuntimePlatform.IPhonePlayer;
    }

    /// <summary>
    /// Brings videoAdsAvaliable up to date; the subclass then asks the server about the placement
    /// and answers callback.
    /// </summary>
    protected virtual void checkisPlacementAvaliableFromServer(string placementName, RecieveCheckPlacementCallback callback)
    {
        updateVideoAvailability();
    }

    /// <summary>
    /// Stands in for a watched video where the plugin does not run.
    /// </summary>
    protected abstract void debugRewardItemCallback(string placementName);

    protected abstract void videoRewardClaimEvent(SupersonicPlacement placement);

    /// <summary>
    /// The plugin's start-up answers. The plugin stand-in starts without them, so nothing raises
    /// them in this build.
    /// </summary>
    protected virtual void videoRewardInitSuccessEvent()
    {
        updateVideoAvailability();
    }

    protected virtual void videoRewardInitFailEvent(SupersonicError error)
    {
        Debug.LogWarning("AbstractAdsController:videoRewardInitFailEvent " + error.getCode() + " " + error.getDescription());
        setVideoAvailability(false);
    }

    protected virtual void videoRewardOpenedEvent()
    {
    }

    protected virtual void videoRewardClosedEvent()
    {
        updateVideoAvailability();

        if (videoClosed != null)
        {
            videoClosed();
        }
    }

    private void updateVideoAvailability()
    {
        setVideoAvailability(isSupportPlatform() && Supersonic.Agent.isRewardedVideoAvailable());
    }

    private void setVideoAvailability(bool avaliable)
    {
        if (avaliable == videoAdsAvaliable)
        {
            return;
        }

        videoAdsAvaliable = avaliable;
        if (videoAvailabilityChanged != null)
        {
            videoAvailabilityChanged(avaliable);
        }
    }
}
