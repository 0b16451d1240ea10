/*
 * Shows a set's collection progress. SetData shows the lock group only while the slammer is locked
 * and the notification badge only for a positive count. It also sets a progress bar, a status text
 * and a locked or unlocked icon from the owned and total counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class PogStackUI : MonoBehaviour
{
    public GameObject NotificationGroup;
    public GameObject SetLockGroup;
    public Image LockImage;
    public Text LockAmount;
    public Text StatusText;
    public RectTransform Notification;
    public Text NotificationText;

    public Image LockBar;
    public Image LockedIcon;
    public Image UnlockedIcon;
    public RectTransform ProgressBar;

    public string ReadyText = "Ready";

    public void SetData(int owned, int total, bool unlocked, int notificationCount)
    {
        SetLockGroup.SetActive(!unlocked);
        NotificationGroup.SetActive(notificationCount > 0);

        SetNotificationCount(notificationCount);
        SetCollectionStatus(owned, total, unlocked);
    }

    private void SetCollectionStatus(int owned, int total, bool unlocked)
    {
        ProgressBar.gameObject.SetActive(!unlocked);

        // With 3 of 8 owned this shows "3/8" and fills the bar to 0.375; with 8 of 8 it shows
        // ReadyText, hides the locked icon and shows the unlocked one.
        StatusText.text = owned != total ? string.Format("{0}/{1}", owned, total) : ReadyText;
        LockBar.fillAmount = (float) owned/total;

        LockedIcon.gameObject.SetActive(owned < total);
        UnlockedIcon.gameObject.SetActive(owned >= total);
    }

    private void SetNotificationCount(int count)
    {
        Notification.gameObject.SetActive(count > 0);
        NotificationText.text = count.ToString();
    }
}
