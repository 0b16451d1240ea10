/*
 * Adapts the shared rewarded-video controller to this game, wiring ad SDK events to backend
 * requests, player balances and analytics through ATManager. Reward claims and availability checks
 * are limited to the placements in rewardedVideos, so PLACEMENT_MISSION is dropped by both. An
 * availability check asks the server and then reports the combined result through the caller's
 * callback. A claim reports the reward to the caller at once, while the server's answer later
 * overwrites the player's balances and refreshes the UI. startVideoTime is set when a video opens
 * and read when it closes, so the close figure depends on that order.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using backend;

public class AdsController : AbstractAdsController
{
    public const string PLACEMENT_OUT_OF_SLAM = "adsOutOfSlam";
    public const string PLACEMENT_STACK_CLEAR = "adsStackClear";
    public const string PLACEMENT_COUPON_DRIP = "adsCouponDrip";
    public const string PLACEMENT_MISSION = "adsMissionChange";

    /// <summary>
    /// Placements that may be checked or claimed; PLACEMENT_MISSION is deliberately absent, so
    /// calls for it return without effect.
    /// </summary>
    private static HashSet<string> rewardedVideos;

    private DateTime startVideoTime;

    #region Static Functions

    static AdsController()
    {
        rewardedVideos = new HashSet<string>() 
        { 
            PLACEMENT_OUT_OF_SLAM,
            PLACEMENT_STACK_CLEAR,
            PLACEMENT_COUPON_DRIP
        };
    }

    public static void Init()
    {
        // Replaces any earlier shared controller; the old one's finalizer then sees instance !=
        // this and leaves the new one in place.
        instance = new AdsController();
    }

    #endregion

    public AdsController()
    {

    }

    ~AdsController()
    {
        // A controller replaced by Init leaves the shared instance to its successor.
        if (instance == this)
        {
            instance = null;
        }
    }


    #region AbstractAdsController

    /// <summary>
    /// On a supported platform the SDK's placement info is returned as is; elsewhere fixed values
    /// stand in, with unknown placements getting 5 Slams.
    /// </summary>
    public override RewardData GetRewardTypeAndQuantity(string placementName)
    {

        if (isSupportPlatform())
        {

            SupersonicPlacement placementInfo = Supersonic.Agent.getPlacementInfo(placementName);

            return new RewardData()
            {
                Name = placementInfo.getRewardName(),
                Quantity = placementInfo.getRewardAmount()
            };
        }
        else
        {
            switch (placementName)
            {
                case PLACEMENT_OUT_OF_SLAM:
                    return new RewardData()
                    {
                        Name = "Slams",
                        Quantity = 5
                    };
                case PLACEMENT_STACK_CLEAR:
                    return new RewardData()
                    {
                        Name = "Coins",
                        Quantity = 50
                    };
                
                // PLACEMENT_COUPON_DRIP and PLACEMENT_MISSION land here, so off-platform they
                // report 5 Slams rather than the Coupon used by the debug reward.
                default:
                    return new RewardData()
                    {
                        Name = "Slams",
                        Quantity = 5
                    };
            }
        }
    }

    protected override void checkisPlacementAvaliableFromServer(string placementName, RecieveCheckPlacementCallback callback)
    {
        if (!rewardedVideos.Contains(placementName))
        {
            // The callback is never invoked for an unlisted placement, so a caller waiting on it
            // gets no answer.
            return;
        }

        base.checkisPlacementAvaliableFromServer(placementName, callback);

        bool placementAvaliable = false;
        // The server decides per player whether this placement may be shown. The answer arrives
        // later in the callback, which also records the availability once it is known.
        BackendService.Instance.SendRequest(new PlacementAvailable(new PlacementAvailable.Params() { placementID = placementName, playerID = UserManager.Instance.User.PlayerID },
        (getPlacementAvaliableCallback) =>
        {
            UnityEngine.Debug.LogFormat("Response: {0}, [{1}], {2}", getPlacementAvaliableCallback.Type, getPlacementAvaliableCallback.EllapsedTimeMS, getPlacementAvaliableCallback.RawData);

            ResponseRequest resposeRequest = getPlacementAvaliableCallback as backend.ResponseRequest;
            if(resposeRequest != null)
            {
                // Expects a body shaped like {"placement":{"available":true}}.
                JToken placement = resposeRequest.JsonData["placement"];
                placementAvaliable = (bool)placement["available"];

                UnityEngine.Debug.Log("AdsController:checkisPlacementAvaliableFromServer Video Avaliable: " + videoAdsAvaliable);
                UnityEngine.Debug.Log("AdsController:checkisPlacementAvaliableFromServer Placement " + placementName + " Avaliable: " + placementAvaliable);
                if (callback != null)
                {
                    // Both the SDK's video readiness and the server's per-player answer must be
                    // true; e.g. video ready but server false gives false.
                    callback(placementName, videoAdsAvaliable && placementAvaliable);
                }
            } 
            else
            {
                if (callback != null)
                {
                    callback(placementName, false);
                }
            }

            // Runs for success and failure alike, so analytics sees every answered check.
            ATManager.Instance.RecordRewardedVideoAdAvailability(placementName, videoAdsAvaliable, placementAvaliable);
        }));
    }

    /// <summary>
    /// Simulates a completed view with fixed rewards so the claim path can run without the SDK;
    /// PLACEMENT_MISSION matches no case and does nothing.
    /// </summary>
    protected override void debugRewardItemCallback(string placementName)
    {
        UnityEngine.Debug.LogWarning("AdsController:debugRewardItemCallback PlacementName: " + placementName);

        switch (placementName)
        {
            case PLACEMENT_COUPON_DRIP:
                videoRewardClaimEvent(new SupersonicPlacement(placementName, "Coupon", 1));
                break;
            case PLACEMENT_OUT_OF_SLAM:
                videoRewardClaimEvent(new SupersonicPlacement(placementName, "Slams", 5));
                break;
            case PLACEMENT_STACK_CLEAR:
                videoRewardClaimEvent(new SupersonicPlacement(placementName, "Coins", 50));
                break;
        }
    }

    /// <summary>
    /// The server is the source of truth for balances: the response carries the full new totals,
    /// which replace local values instead of adding the SDK's reward amount.
    /// </summary>
    protected override void videoRewardClaimEvent(SupersonicPlacement placement)
    {
        if (!rewardedVideos.Contains(placement.getPlacementName()))
        {
            return;
        }

        UnityEngine.Debug.LogWarning("AdsController:videoRewardClaimEvent Placement: " + placement.getPlacementName() + " Reward: " + placement.getRewardName() + " Quantity: " + placement.getRewardAmount());

        BackendService.Instance.SendRequest(new PlacementViewed(new PlacementViewed.Params() { placementID = placement.getPlacementName(), playerID = UserManager.Instance.User.PlayerID },
        (getPlacementAvaliableCallback) =>
        {
            UnityEngine.Debug.LogFormat("Response: {0}, [{1}], {2}", getPlacementAvaliableCallback.Type, getPlacementAvaliableCallback.EllapsedTimeMS, getPlacementAvaliableCallback.RawData);

            ResponseRequest resposeRequest = getPlacementAvaliableCallback as backend.ResponseRequest;
            if (resposeRequest != null)
            {
                UnityEngine.Debug.LogWarning("AdsController:videoRewardClaimEvent Reward Recieve");

                JToken user = resposeRequest.JsonData["user"];
                int newCoin = (int)user["coins"];
                int newSlam = (int)user["slams"];
                int newBill = (int)user["bills"];

                // Must run before the Set calls below, because it computes the reward as the
                // difference between the server totals and the still-unchanged local balances.
                sendClaimRewardAnalytic(placement.getPlacementName(), newCoin, newSlam, newBill);

                UserManager.Instance.User.SetCoins(newCoin, "videoReward");
                UserManager.Instance.User.SetSlams(newSlam, "videoReward");
                UserManager.Instance.User.SetBills(newBill, "videoReward");

            }

            // Refreshes the UI even when the request failed, so it reflects whatever balances are
            // current.
            MainSceneUIManager.Instance.UpdateAllUIElements(false);
        }));

        // Fires right away with the SDK's placement data, before and independent of the server
        // reply above.
        if (recieveRewardCallback != null)
        {
            recieveRewardCallback(placement.getPlacementName(), placement.getRewardName(), placement.getRewardAmount());
        }
    }

    /// <summary>
    /// Reports only the first currency that changed, checked in the order coins, slams, bills; e.g.
    /// coins 100 to 150 gives "Coins", 50. If nothing changed, an empty type and amount 0 are
    /// recorded.
    /// </summary>
    private void sendClaimRewardAnalytic(string placement, int newCoin, int newSlam, int newBill)
    {
        int amount = 0;
        string rewardType = string.Empty;

        if (UserManager.Instance.User.Coins != newCoin)
        {
            amount = newCoin - UserManager.Instance.User.Coins;
            rewardType = "Coins";
        }
        else if (UserManager.Instance.User.Slams != newSlam)
        {
            amount = newSlam - UserManager.Instance.User.Slams;
            rewardType = "Slams";
        }
        else if (UserManager.Instance.User.Bills != newBill)
        {
            amount = newBill - UserManager.Instance.User.Bills;
            rewardType = "Bills";
        }

        ATManager.Instance.RecordRewardedVideoAdRewarded(placement, rewardType, amount);

        UnityEngine.Debug.Log("AdsController:sendClaimRewardAnalytic Placement: " + placement
                                                                               + " Type: " + rewardType
                                                                               + " " + amount);
    }

    protected override void videoRewardInitSuccessEvent()
    {
        base.videoRewardInitSuccessEvent();

        ATManager.Instance.RecordRewardedVideoInitSuccess();
    }

    protected override void videoRewardInitFailEvent(SupersonicError error)
    {
        base.videoRewardInitFailEvent(error);

        ATManager.Instance.RecordRewardedVideoInitFail(error.getErrorCode(), error.getDescription(), error.getCode());
    }

    protected override void videoRewardOpenedEvent()
    {
        base.videoRewardOpenedEvent();

        // Local wall-clock time; videoRewardClosedEvent subtracts it to get the viewing length.
        startVideoTime = DateTime.Now;
        UnityEngine.Debug.Log("AdsController:Video Start at: " + startVideoTime.ToString("G"));

        ATManager.Instance.RecordRewardedVideoAdViewOpened(CurrentPlacement);
    }

    protected override void videoRewardClosedEvent()
    {
        base.videoRewardClosedEvent();

        // Both times are converted to whole seconds before subtracting; e.g. opened at 12:00:10
        // and closed at 12:00:40 gives 30.
        long endTime = Facebook.Unity.Utilities.TotalSeconds(DateTime.Now);
        long startTime = Facebook.Unity.Utilities.TotalSeconds(startVideoTime);
        long videoLenght = endTime - startTime;

        UnityEngine.Debug.Log("AdsController:videoRewardClosedEvent Video length : " + videoLenght);

        ATManager.Instance.RecordRewardedVideoAdViewClosed(CurrentPlacement, videoLenght);
    }

    #endregion
}
