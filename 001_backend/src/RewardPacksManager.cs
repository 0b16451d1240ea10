/*
 * Decides, from the user's last reward-pack data and the config, whether each pack can be opened,
 * and pushes the result to listeners. Initialize ties the two status events to the pack buttons'
 * SetActive, starts the refill countdowns and rechecks whenever a countdown refills.
 * NotifyDataChanged raises OnRewardDataChanged, which restarts the countdowns, and then rechecks.
 * Update watches the tutorial state and rechecks only when it flips.
 */
using UnityEngine;
using backend;
using UnityEngine.Events;

/// <summary>
/// Works out when free and prize packs can be opened and raises events for the UI. While the
/// tutorial is running, the status events report false. The Battle space's pack buttons open a
/// ready pack.
/// </summary>
public class RewardPacksManager : MonoBehaviour 
{
    /// <summary>
    /// Set by each Awake, so the last one to wake is the one used.
    /// </summary>
    public static RewardPacksManager Instance { get; private set; }

    public RefillTimeUpdator freePackRefillTimeUpdator;
    public RefillTimeUpdator prizePackRefillTimeUpdator;
    public UnityEvent OnPackReady;
    // The Battle space's buttons that open the ready packs, and the rig made to show a pack's caps.
    public GameObject freePackButton;
    public GameObject prizePackButton;
    public GameObject lootRig;

    private bool isTutorial;

    public event System.Action OnRewardDataChanged;
    public event System.Action<bool> OnFreePackStatusUpdated;
    public event System.Action<bool> OnPrizePackStatusUpdated;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Reads user data and config, so it must run after both are loaded; each call adds all
    /// handlers again.
    /// </summary>
    public void Initialize()
    {        
        OnFreePackStatusUpdated += freePackButton.SetActive;
        OnPrizePackStatusUpdated += prizePackButton.SetActive;
        StartTimers();

        // Computed before the first check so that the buttons start hidden while a tutorial runs.
        isTutorial = TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete;
        CheckForReadyToOpenPacks();

        freePackRefillTimeUpdator.OnRefill += CheckForReadyToOpenPacks;
        prizePackRefillTimeUpdator.OnRefill += CheckForReadyToOpenPacks;
        // A claim changes the claim times, so the timers start again from them.
        OnRewardDataChanged += StartTimers;
    }

    /// <summary>
    /// Restarts both countdowns from the current claim times; a pack already past its refill time
    /// gets no countdown, as SetRemainingTime returns early for it.
    /// </summary>
    void StartTimers()
    {
        SetRemainingTime(CalculateFreePackRemainingTime(), GlobalDataManager.Data.Config.freepack_refill_time, freePackRefillTimeUpdator);
        SetRemainingTime(CalculatePrizePackRemainingTime(), GlobalDataManager.Data.Config.lootpack_refill_time, prizePackRefillTimeUpdator);
    }

    public void OpenFreePack()
    {
        // Free packs use the normal pack type and prize packs the premium one, each with its own
        // ATManager record call.
        OpenPack(GlobalDataManager.Data.Config.freepack_product_id, StoreManager.PACK_TYPE_NORMAL, () => ATManager.Instance.RecordFreePackOpened());
    }

    public void OpenPrizePack()
    {
        OpenPack(GlobalDataManager.Data.Config.lootpack_product_id, StoreManager.PACK_TYPE_PREMIUM, () => ATManager.Instance.RecordPrizePackOpened());
    }

    /// <summary>
    /// Claims the pack. Its caps are then shown by a new LootRig, whose pack type is the product id
    /// ("free_pack" gets the plain look), the collection is reloaded, the opening recorded and the
    /// packs checked again. An error reply changes nothing, so the pack stays ready.
    /// </summary>
    void OpenPack(string productId, string packType, System.Action record)
    {
        UserManager.Instance.User.ClaimPack(productId, packType, (claimed, packs) =>
        {
            if (!claimed)
            {
                return;
            }

            // Only the first pack in the reply is shown.
            Instantiate(lootRig).GetComponent<LootRig>().Show(productId, packs[0]);
            CollectionController.Instance.RefreshData();
            // Recording is skipped when there is no ATManager, so record never runs without one.
            if (ATManager.Instance != null)
            {
                record();
            }
            NotifyDataChanged();
        });
    }

    void OnDestroy()
    {
        // Unity's bool check skips updators that are already destroyed.
        if (freePackRefillTimeUpdator)
        {
            freePackRefillTimeUpdator.OnRefill -= CheckForReadyToOpenPacks;
        }

        if (prizePackRefillTimeUpdator)
        {
            prizePackRefillTimeUpdator.OnRefill -= CheckForReadyToOpenPacks;
        }
    }

	void Update() 
    {
        CheckToHideNotificationDuringTutorial();
	} 

    /// <summary>
    /// Polls the tutorial every frame but rechecks the packs only on a change. The buttons hide
    /// when a tutorial starts and return when it ends or its manager is gone.
    /// </summary>
    void CheckToHideNotificationDuringTutorial()
    {
        if (!isTutorial 
            && TutorialManager.Instance != null 
            && !TutorialManager.Instance.IsTutorialComplete)
        {
            isTutorial = true;
            CheckForReadyToOpenPacks();
        }
        else if (isTutorial)
        {
            if (TutorialManager.Instance == null || TutorialManager.Instance.IsTutorialComplete)
            {
                isTutorial = false;
                CheckForReadyToOpenPacks();
            }
        }
    }

    /// <summary>
    /// Key 1 adds a free pack and key 2 a PvP win to the stored data, then refreshes the listeners
    /// and buttons.
    /// </summary>
    void Test()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            UserManager.Instance.User.LastRewardPacksData.FreePackAmount++;
            NotifyDataChanged();
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            UserManager.Instance.User.LastRewardPacksData.LootPackPVPWins++;
            NotifyDataChanged();
        }
    }

    public void NotifyDataChanged()
    {
        if (OnRewardDataChanged != null)
        {
            OnRewardDataChanged();
        }

        CheckForReadyToOpenPacks();
    }

    /// <summary>
    /// OnPackReady fires whenever either pack is ready, even during the tutorial; only the two
    /// status events are held to false then.
    /// </summary>
    public void CheckForReadyToOpenPacks()
    {
        bool freePackReady = IsFreePackReadyToOpen();
        bool prizePackReady = IsPrizePackReadyToOpen();
        
        if(freePackReady || prizePackReady)
        {
            OnPackReady.Invoke();
        }
        
        if (OnFreePackStatusUpdated != null)
        {
            OnFreePackStatusUpdated(freePackReady && !isTutorial);
        }

        if (OnPrizePackStatusUpdated != null)
        {
            OnPrizePackStatusUpdated(prizePackReady && !isTutorial);
        }
    }

    /// <summary>
    /// Ready with any stored free pack, or once the refill time has run out, meaning the remaining
    /// time is at or below 0.
    /// </summary>
    public bool IsFreePackReadyToOpen()
    {
        RewardPacksData data = UserManager.Instance.User.LastRewardPacksData;
        
        if (data.FreePackAmount > 0)
        {
            return true;
        }

        float time = CalculateFreePackRemainingTime();

        if(time <= 0)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Needs both a stored pack and enough PvP wins; time plays no part. With lootpack_win_to_open
    /// at 3, two wins still give false.
    /// </summary>
    public bool IsPrizePackReadyToOpen()
    {
        RewardPacksData data = UserManager.Instance.User.LastRewardPacksData;

        if (data.LootPackAmount > 0 && data.LootPackPVPWins >= GlobalDataManager.Data.Config.lootpack_win_to_open)
        {
            return true;
        }

        return false;
    }

    public float CalculateFreePackRemainingTime()
    {
        RewardPacksData data = UserManager.Instance.User.LastRewardPacksData;
        return CalculateRemainingTime(GlobalDataManager.Data.Config.freepack_refill_time, data.LastFreePackClaimTimeMS);
    }

    public float CalculatePrizePackRemainingTime()
    {
        RewardPacksData data = UserManager.Instance.User.LastRewardPacksData;
        return CalculateRemainingTime(GlobalDataManager.Data.Config.lootpack_refill_time, data.LastLootPackClaimTimeMS);
    }

    /// <summary>
    /// Remaining = refill - (local seconds since the data arrived + server seconds between the last
    /// claim and that reply). For example, refill 3600, server 10000, claim 9000, LocalTime 50 and
    /// unscaledTime 350 give 3600 - (300 + 1000) = 2300. A negative result means overdue. LocalTime
    /// must be a Time.unscaledTime reading for this to hold.
    /// </summary>
    float CalculateRemainingTime(double serverTimeInSeconds, double localTimeInSeconds, double secondsPerRefill, double lastRefillTimeInSeconds)
    {
        double timeElapsedSinceRequest = Time.unscaledTime - localTimeInSeconds;
        double timeElapsedSinceLastRequest = serverTimeInSeconds - lastRefillTimeInSeconds;
        double remainingTime = secondsPerRefill - (timeElapsedSinceRequest + timeElapsedSinceLastRequest);
        return (float)remainingTime;
    }
	
	/// <summary>
	/// Converts the millisecond server and claim times to seconds before applying the shared
	/// formula.
	/// </summary>
	float CalculateRemainingTime(double secondsPerRefill, double lastPackClaimTimeMS)
    {
        RewardPacksData data = UserManager.Instance.User.LastRewardPacksData;
        return CalculateRemainingTime((double)(data.ServerTimeMS / 1000), (double)data.LocalTime, secondsPerRefill, lastPackClaimTimeMS / 1000.0);
    }

	/// <summary>
	/// A negative time means the pack is already due, so the updator is not started;
	/// secondsPerRefill only appears in the log.
	/// </summary>
	public void SetRemainingTime(float remainingTime, int secondsPerRefill, RefillTimeUpdator reillTimeUpdator)
    {
        if (remainingTime < 0)
        {
            return;
        }

        Debug.Log("Remaining time: " + remainingTime + ", Refill time: " + secondsPerRefill);

        reillTimeUpdator.SetRemainingTime(remainingTime);
        reillTimeUpdator.StartCounting();
    }
}
