/*
 * Shows or hides the notificationMission object: true activates it, false deactivates it.
 */
using UnityEngine;

public class TrophyButtonNotificationController : MonoBehaviour
{
	[SerializeField]
	private RectTransform notificationMission;

	public void DisplayMissionNotification(bool display)
	{
		this.notificationMission.gameObject.SetActive(display);
	}
}
