using UnityEngine;

/// <summary>
/// A counter of the top panel (coins, coupons, slams). Its AnimTrigger animates the counter's icon
/// when currency arrives.
/// </summary>
public abstract class CurrencyCounter : MonoBehaviour
{
	public AnimTrigger AnimTrigger;
}
