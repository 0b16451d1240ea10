/*
 * Shows or hides two notification marks, one for a free pack and one for a prize pack, by
 * switching their assigned objects on or off.
 */
using UnityEngine;

public class BattleButtonNotificationController : MonoBehaviour
{
	[SerializeField]
	private RectTransform notificationFreePack;
	[SerializeField]
	private RectTransform notificationPrizePack;

	public void DisplayFreePackNotification(bool display)
	{
		this.notificationFreePack.gameObject.SetActive(display);
	}

	public void DisplayPrizePackNotification(bool display)
	{
		this.notificationPrizePack.gameObject.SetActive(display);
	}
}
