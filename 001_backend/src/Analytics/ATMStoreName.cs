/*
 * Names the three stores an analytics event can refer to.
 */
namespace Analytics
{
	public enum ATMStoreName
	{
		CoinStore,
		CouponStore,
		SlamStore
	}
}
