/*
 * Publishes the last CouponCounter to run Awake as a static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class CouponCounter : CurrencyCounter
{
	public static CouponCounter Instance { get; private set; }

	private void Awake()
	{
		CouponCounter.Instance = this;
	}
}
