/*
 * Identifies which store add button was pressed: coupon, coin, slam or cap.
 */
namespace Analytics
{
	public enum ATMStoreAddButton
	{
		AddCoupon,
		AddCoin,
		AddSlam,
		AddCap
	}
}
