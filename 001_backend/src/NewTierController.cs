using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The tier-up display that CollectionController spawns when unlocking a slammer raises the user's
/// tier: it shows the new tier for AnimationLength seconds, then raises OnAnimationEnded. The
/// spawner removes it.
/// </summary>
public class NewTierController : MonoBehaviour
{
	public Text TierText;
	public float AnimationLength = 2.0f;

	public UnityEvent OnAnimationEnded = new UnityEvent();

	private IEnumerator Start()
	{
		TierText.text = backend.UserManager.Instance.User.Tier.ToString();

		yield return new WaitForSeconds(AnimationLength);

		OnAnimationEnded.Invoke();
	}
}
