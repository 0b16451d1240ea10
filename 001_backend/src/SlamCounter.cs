/*
 * A CurrencyCounter that sets itself as the static Instance on Awake.
 */
using UnityEngine;

public class SlamCounter : CurrencyCounter
{
	public static SlamCounter Instance { get; private set; }

	private void Awake()
	{
		SlamCounter.Instance = this;
	}
}
