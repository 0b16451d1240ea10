/*
 * Shows the reward animation for a cleared stack from CurrentClearStackBonus, which must be
 * assigned before ShowClearStackAnim and is cleared when the routine finishes or skips. The
 * coroutine marks PVP unavailable, opens an empty popup, spawns the reward prefab, waits for its
 * RewardCoinManager to appear, runs the coin sequence, then closes the popup and restores PVP
 * availability.
 */
using UnityEngine;
using System.Collections;
using backend;
using UnityEngine.Events;


public class ClearStackManager : MonoBehaviour {
    public static ClearStackManager Instance { get; private set; }
    public bool IsClearStackAnimating { get; private set; }


    public RewardCoinManager ClearStackAnimPrefab;
    public UnityEvent OnClearStackAnimStart;
    public UnityEvent OnClearStackAnimEnd;
    public UnityEvent OnClearStackSkipped;

    [HideInInspector]
    public ClearStackBonus CurrentClearStackBonus = null;


    private void Awake() {
        Instance = this;
    }

    private void Update() {
    }

    public void ShowClearStackAnim() {
        if (this.CurrentClearStackBonus == null) return;

        int coinAmount = CurrentClearStackBonus.CapsFlippedCoinBonus;
        int coinBonus = CurrentClearStackBonus.SkillRatingCoinBonus;
        int couponAmount = CurrentClearStackBonus.BillFirstDailyStack;

        // When every amount is zero or less nothing is shown and the bonus is left assigned.
        if (coinAmount <= 0 && coinBonus <= 0 && couponAmount <= 0) return;

        Debug.Log(string.Format("Showing clear stack animation: coin amount={0}, coin bonus={1}, coupon amount={2}", coinAmount, coinBonus, couponAmount));
        if ( ATManager.Instance != null )
        {
            ATManager.Instance.RecordSoloStackClearedReward(coinAmount,coinBonus,couponAmount);
        }
        StartCoroutine(this.ShowClearStackAnimRoutine(coinAmount, coinBonus, couponAmount));
    }

    private IEnumerator ShowClearStackAnimRoutine(int coinAmount, int coinBonus, int couponAmount) {
        // If an incoming invitation popup is showing, the animation is skipped after two unscaled
        // seconds; the bonus is dropped and PVP availability is left as it was.
        if (PopupManager.Instance.PopupDidDisplay("IncomingPopup(Clone)")) {
            yield return CoroutineUtil.WaitForUnscaledSeconds(2f);
            Debug.Log("PVP invitation coming in during clear stack animation... update ui and skip it");
            OnClearStackSkipped.Invoke();
            CurrentClearStackBonus = null;
            yield break;
        }

        UserManager.Instance.User.PVP.IsAvailable = false;
        IsClearStackAnimating = true;
        PopupManager.Instance.SpawnPopup("EmptyPopup", false, true, false);
        Instantiate(ClearStackAnimPrefab);
        // The spawned prefab is expected to set RewardCoinManager.Instance; this waits frame by
        // frame until it does.
        yield return new WaitWhile(() => RewardCoinManager.Instance == null);

        RewardCoinManager.Instance.Sequence(coinAmount, coinBonus, (couponAmount > 0));

        // Unscaled waiting keeps the two-second delay the same under slow motion or pause.
        yield return CoroutineUtil.WaitForUnscaledSeconds(2f);
        CoinsManager.Instance.RemoveAllCoins();

        OnClearStackAnimStart.Invoke();

        yield return new WaitWhile(() => RewardCoinManager.Instance.IsSequence);

        PopupManager.Instance.SpecialClosePopup("EmptyPopup");
        IsClearStackAnimating = false;
        OnClearStackAnimEnd.Invoke();
        CurrentClearStackBonus = null;

        // PVP becomes available again only on this full path, after the sequence has ended.
        UserManager.Instance.User.PVP.IsAvailable = true;
    }
}
