/*
 * Publishes the last CoinCounter to run Awake as a static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinCounter : CurrencyCounter
{
	public static CoinCounter Instance { get; private set; }

	private void Awake()
	{
		CoinCounter.Instance = this;
	}
}
