/*
 * Shows or hides the kiosk button's two markers, one for new coins and one for new coupons, by
 * activating or deactivating each marker's object.
 */
using UnityEngine;

public class KioskButtonNotificationController : MonoBehaviour
{
	[SerializeField]
	private RectTransform notificationNewCoin;
	[SerializeField]
	private RectTransform notificationNewCoupon;

	public void DisplayNewCoinNotification(bool display)
	{
		this.notificationNewCoin.gameObject.SetActive(display);
	}

	public void DisplayNewCouponNotification(bool display)
	{
		this.notificationNewCoupon.gameObject.SetActive(display);
	}
}
