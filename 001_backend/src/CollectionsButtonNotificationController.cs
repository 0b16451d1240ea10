/*
 * Switches the collections button between its normal look and its notification badges. Showing the
 * slammer-ready badge hides the normal set, and hiding the badge shows the normal set again.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionsButtonNotificationController : MonoBehaviour
{
	[SerializeField]
	private RectTransform notificationNewCaps;
	[SerializeField]
	private RectTransform slammerNotification;
	[SerializeField]
	private RectTransform normalSet;
	[SerializeField]
	private Text capNotificationText;

	private void Start()
	{
	}

	public void DisplayNewCapsNotification(bool display)
	{
		this.notificationNewCaps.gameObject.SetActive(display);
	}

	/// <summary>
	/// Writes the count as plain digits, so 3 shows "3".
	/// </summary>
	public void SetCapNotificationText(int newCaps)
	{
		this.capNotificationText.text = newCaps.ToString();
	}

	public void DisplayNewSlammerReadyToUnlockNotification(bool display)
	{
		this.slammerNotification.gameObject.SetActive(display);
		this.DisplayNormalButton(!display);
	}

	public void DisplayNormalButton(bool display)
	{
		this.normalSet.gameObject.SetActive(display);
	}
}
