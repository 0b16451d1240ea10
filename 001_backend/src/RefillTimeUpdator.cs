/*
 * Counts a refill timer down in unscaled time once StartCounting is called. It raises
 * OnRemainingTimeChangedInSeconds whenever the whole-second value, rounded up, changes, and raises
 * OnRefill once on reaching zero, which also stops counting. SetRemainingTime loads a new duration
 * but does not start counting.
 */
using System;
using UnityEngine;

public class RefillTimeUpdator : MonoBehaviour
{
	public event Action OnRefill;
	public event Action<int> OnRemainingTimeChangedInSeconds;

	public bool IsReady { get; private set;}

	protected float remainingTime = 0;
	public float RemainingTime { get { return remainingTime; } }

	protected int lastRemainingTimeInSeconds;

	public void StartCounting()
	{
		IsReady = true;
	}

	public void StopCounting()
	{
		IsReady = false;
	}

	void Update()
	{
		if (!IsReady)
			return;

		// The seconds are computed before the subtraction, so the reported second reflects the
		// previous frame's remaining time.
		UpdateRemainingSeconds();
		UpdateRemainingTime();
	}

	protected void UpdateRemainingTime()
	{
		// Unscaled delta time keeps the countdown running when Time.timeScale is zero.
		remainingTime -= Time.unscaledDeltaTime;

		if (remainingTime <= 0)
		{
			StopCounting();

			remainingTime = 0;
			if (OnRefill != null)
				OnRefill();
		}
	}

	protected void UpdateRemainingSeconds()
	{
		// Rounds up, so 4.3 reports 5 and 4.0 reports 4.
		int remainingTimeInSeconds = Mathf.CeilToInt(remainingTime);
		if (lastRemainingTimeInSeconds != remainingTimeInSeconds)
		{
			lastRemainingTimeInSeconds = remainingTimeInSeconds;

			if (OnRemainingTimeChangedInSeconds != null)
				OnRemainingTimeChangedInSeconds(lastRemainingTimeInSeconds);
		}
	}

	public void SetRemainingTime(float remainingTimeInSeconds)
	{
		Debug.Log("RefillTimeUpdator: SetRemainingTime = " + remainingTimeInSeconds);
		remainingTime = remainingTimeInSeconds;

		if (remainingTime < 0)
			remainingTime = 0;
		
		UpdateRemainingSeconds();
	}

	/// <summary>
	/// Raises the event even when the value is unchanged, for listeners that need the current
	/// value.
	/// </summary>
	public void NotifyTimeChanged()
	{
		if (OnRemainingTimeChangedInSeconds != null)
			OnRemainingTimeChangedInSeconds(Mathf.CeilToInt(remainingTime));
	}
}
