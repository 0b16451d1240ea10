using UnityEngine;

/// <summary>
/// Records a Facebook-like tap for analytics when a tracker exists, then opens the Facebook follow
/// link.
/// </summary>
public class ComingSoonPanel : MonoBehaviour
{
	public void OnFollowUsButtonClicked()
	{
		if (ATManager.Instance != null)
		{
			ATManager.Instance.RecordTapFacebookLike("CollectionComingSoon");
		}
		ShareManager.Instance.OpenFollowUsLink(ShareManager.SocialType.Facebook);
	}
}
