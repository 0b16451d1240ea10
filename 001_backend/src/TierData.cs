/*
 * Supplies per-tier slammer requirements and names, using 1-based tier numbers. Start reads
 * requirements from the global config, or from a fixed mock list when the backend is disabled or
 * no global data exists, and then sets IsDataLoaded.
 */
using backend;
using UnityEngine;

public class TierData : MonoBehaviour
{
    public static TierData Instance;

    public bool DisableBackendConnection;
    public string[] TierNames;

    private int[] slammersRequired;

    public bool IsDataLoaded { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        if (DisableBackendConnection || GlobalDataManager.Data == null)
        {
            LoadMockData();
            IsDataLoaded = true;
            return;
        }
    
        LoadData();
        IsDataLoaded = true;
    }

    private void LoadData()
    {
        slammersRequired = GlobalDataManager.Data.Config.slammer_tier_require;
    }

    private void LoadMockData()
    {
        slammersRequired = new int[]{ 0, 3, 7, 12 };
    }

    public int GetSlammersRequiredForTier(int tier)
    {
        // Tier 1 maps to index 0; with mock data, tier 3 requires 7 slammers.
        return slammersRequired[tier - 1];
    }

    public string GetTierName(int tier)
    {
        return TierNames[tier - 1];
    }
}
