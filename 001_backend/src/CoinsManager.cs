/*
 * Tracks coins flying toward a UI target and raises events around them. SpawnCoin creates a coin,
 * points it at the target and counts it. When the coin arrives, it raises CoinReachedDestination,
 * lowers the count and is destroyed. FlippedCoin rising from 0 fires OnCoinSpawnedBegin, and
 * falling back to 0 fires OnCoinSpawnedEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CoinsManager : MonoBehaviour
{
    public static CoinsManager Instance;

    public UnityEvent OnCoinSpawnedBegin;
    public UnityEvent OnCoinSpawned;
    public UnityEvent OnCoinSpawnedEnd;

    [SerializeField] Transform[] CoinsPrefab;
    [SerializeField] BezierCurve bezierRefCurve;
    [SerializeField] GameObject targetUIElement;
    [SerializeField] string UIAnimationTrigger;

    public int FlippedCoin { get; private set; }

    public event Action CoinReachedDestination;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void StartSpawningCoin()
    {
        OnCoinSpawnedBegin.Invoke();
    }

    public void EndSpawningCoin()
    {
        OnCoinSpawnedEnd.Invoke();
    }

    /// <summary>
    /// coinIndex picks the prefab, which must carry a FlyingCoin. The coin is counted before
    /// OnCoinSpawned, so for the first coin OnCoinSpawnedBegin fires ahead of it.
    /// </summary>
    public void SpawnCoin(Vector3 location, int coinIndex)
    {
        Transform coin = Instantiate<Transform>(CoinsPrefab[coinIndex], location, Quaternion.identity);
        FlyingCoin flyingCoin = coin.GetComponent<FlyingCoin>();
        flyingCoin.EndingAnimatedObject = targetUIElement;
        flyingCoin.AnimationTrigger = UIAnimationTrigger;
        flyingCoin.refCurve = bezierRefCurve;
        flyingCoin.arriveAtDestination += () =>
        {
            HandleUpdateCoinCount();
            RemoveFlippedCoin();
            Destroy(coin.gameObject);
        };
        AddFlippedCoin();
        OnCoinSpawned.Invoke();
    }

    public void AddFlippedCoin(bool autoStartSpawning = true, int amount = 1)
    {
        if (FlippedCoin == 0)
        {
            if (autoStartSpawning)
                StartSpawningCoin();
        }
        FlippedCoin += amount;
    }

    /// <summary>
    /// The count is clamped at zero, so a call made when it is already zero still fires
    /// OnCoinSpawnedEnd again.
    /// </summary>
    public void RemoveFlippedCoin(bool autoEndSpawning = true)
    {
        FlippedCoin--;
        if (FlippedCoin < 0) FlippedCoin = 0;

        if (FlippedCoin == 0)
        {
            if (autoEndSpawning)
                EndSpawningCoin();
        }
    }

    /// <summary>
    /// The condition is checked before each trigger, so if it starts false nothing fires. Run this
    /// with StartCoroutine.
    /// </summary>
    public IEnumerator TriggerTargetUIWhile(float triggerTimeInterval, Func<bool> condition)
    {
        Animator targetAnim = targetUIElement.GetComponent<Animator>();
        while (condition.Invoke())
        {
            targetAnim.SetTrigger(UIAnimationTrigger);
            yield return new WaitForSeconds(triggerTimeInterval);
        }
    }

    /// <summary>
    /// CoinReachedDestination is invoked without a null check, so at least one handler must be
    /// subscribed.
    /// </summary>
    public void HandleUpdateCoinCount()
    {
        CoinReachedDestination.Invoke();
    }

    public void UpdateAmountAndRemove()
    {
        CoinReachedDestination.Invoke();
        RemoveFlippedCoin();
    }

    private IEnumerator UpdateCoin(Transform coin)
    {
        yield return new WaitForSeconds(6);
        if (coin != null)
        {
            Destroy(coin.gameObject);
        }
        RemoveFlippedCoin();
    }

    /// <summary>
    /// Zeroes the count and raises CoinReachedDestination once, but does not fire OnCoinSpawnedEnd.
    /// </summary>
    public void RemoveAllCoins()
    {
        FlippedCoin = 0;
        HandleUpdateCoinCount();
    }
}
