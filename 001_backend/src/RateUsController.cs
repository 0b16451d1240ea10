/*
 * Decides when the rate-us popup may appear, using two 0/1 integers in PlayerPrefs:
 * "WaitToSpawnPopup" marks a pending request and "AlreadyRated" marks a finished rating. Callers
 * set the wait flag and later ask CheckShouldRateUs. RateUsPopup clears the flag when it opens and
 * sets AlreadyRated after a store rating. The win count and the new-cap check are extra conditions
 * exposed for callers.
 */
using backend;
using UnityEngine;
using System.Collections.Generic;

public class RateUsController : MonoBehaviour
{
    public static RateUsController Instance;

    [SerializeField]
    private int numberOfContinuousWin;

    private List<string> rateUsPrefKeys;

    public bool NewCapCondition { get; private set; }

    public RateUsController()
    {
        this.numberOfContinuousWin = 5;
        this.rateUsPrefKeys = new List<string> { "WaitToSpawnPopup", "AlreadyRated" };
    }

    private void Awake()
    {
        RateUsController.Instance = this;
    }

    /// <summary>
    /// Requires the key to exist as well as hold 1.
    /// </summary>
    public bool CheckAlreadyRate()
    {
        return ((this.hasKey("AlreadyRated")) && (this.getIntValue("AlreadyRated") == 1));
    }

    /// <summary>
    /// Returns false before the tutorial is complete. After that it returns true only while a
    /// request is pending and no rating has been recorded.
    /// </summary>
    public bool CheckShouldRateUs()
    {
        if (!TutorialManager.Instance.IsTutorialComplete)
        {
            return false;
        }
        return ((!this.CheckAlreadyRate()) && this.CheckWaitToSpawnPopup());
    }

    public bool CheckTotalWinCondition()
    {
        // Uses exact equality, so with the default of 5 it is true at five wins only, not at six
        // or more.
        return (UserManager.Instance.User.TotalWins == this.numberOfContinuousWin);
    }

    /// <summary>
    /// Stops at the first cap that is New and has MaxRarity, leaving the property true. Each
    /// non-matching cap before that sets it false. An empty list leaves the previous value
    /// unchanged.
    /// </summary>
    public void SetNewCapCondition(List<string> capIds)
    {
        foreach (string capId in capIds)
        {
            if ((UserManager.Instance.User.GetCapStatus(capId) == CapStatus.New) && (PogsDatabase.Instance.GetPogRarity(capId) == PogsDatabase.Instance.MaxRarity))
            {
                this.NewCapCondition = true;
                break;
            }
            this.NewCapCondition = false;
        }
    }

    public bool CheckWaitToSpawnPopup()
    {
        // A missing key reads as PlayerPrefs' default of 0, so no request is pending.
        return (this.getIntValue("WaitToSpawnPopup") == 1);
    }

    public void ResetWaitToSpawnRateUsPopup()
    {
        this.SetWaitToSpawnPopup(false);
    }

    public void SpawnRateUsPopup()
    {
        PopupManager.Instance.SpawnPopup("RateUsPopup", false, false, false);
    }

    public void SetWaitToSpawnPopup(bool wait)
    {
        int value = !wait ? 0 : 1;
        this.saveToPlayerPrefsInt("WaitToSpawnPopup", value);
    }

    public void SetAlreadyRated(bool rated)
    {
        int value = !rated ? 0 : 1;
        this.saveToPlayerPrefsInt("AlreadyRated", value);
    }

    private void saveToPlayerPrefsInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    private bool hasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    private int getIntValue(string key)
    {
        return PlayerPrefs.GetInt(key);
    }
}
