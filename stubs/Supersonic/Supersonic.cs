// Stand-in for the Supersonic (ironSource) rewarded-video Unity plugin (Supersonic): plain; a video is always available, and showing one raises opened, rewarded ("Slams", 1) and closed at once (only a test, through ClosedEarly, closes it unrewarded).
using System;

public interface SupersonicIAgent
{
    bool isRewardedVideoAvailable();

    SupersonicPlacement getPlacementInfo(string placementName);

    void showRewardedVideo(string placementName);
}

public class Supersonic : SupersonicIAgent
{
    private static readonly Supersonic agent = new Supersonic();

    public static SupersonicIAgent Agent
    {
        get { return agent; }
    }

    public bool isRewardedVideoAvailable()
    {
        return true;
    }

    public SupersonicPlacement getPlacementInfo(string placementName)
    {
        return new SupersonicPlacement(placementName, "Slams", 1);
    }

    // The person closes the video before its end, so it is not rewarded.
    internal static bool ClosedEarly;

    public void showRewardedVideo(string placementName)
    {
        SupersonicEvents.RaiseOpened();
        if (!ClosedEarly)
        {
            SupersonicEvents.RaiseRewarded(getPlacementInfo(placementName));
        }
        SupersonicEvents.RaiseClosed();
    }
}

// The plugin's listener events (static, as in the plugin); the only state the stand-in keeps.
public static class SupersonicEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;

    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;

    public static event Action onRewardedVideoAdClosedEvent;

    internal static void RaiseOpened()
    {
        Action handler = onRewardedVideoAdOpenedEvent;
        if (handler != null)
        {
            handler();
        }
    }

    internal static void RaiseRewarded(SupersonicPlacement placement)
    {
        Action<SupersonicPlacement> handler = onRewardedVideoAdRewardedEvent;
        if (handler != null)
        {
            handler(placement);
        }
    }

    internal static void RaiseClosed()
    {
        Action handler = onRewardedVideoAdClosedEvent;
        if (handler != null)
        {
            handler();
        }
    }
}

public class SupersonicPlacement
{
    private readonly string placementName;
    private readonly string rewardName;
    private readonly int rewardAmount;

    public SupersonicPlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public string getPlacementName()
    {
        return placementName;
    }

    public string getRewardName()
    {
        return rewardName;
    }

    public int getRewardAmount()
    {
        return rewardAmount;
    }
}

public class SupersonicError
{
    private readonly int code;
    private readonly string description;

    public SupersonicError(int errCode, string errDescription)
    {
        code = errCode;
        description = errDescription;
    }

    public int getErrorCode()
    {
        return code;
    }

    public int getCode()
    {
        return code;
    }

    public string getDescription()
    {
        return description;
    }
}
