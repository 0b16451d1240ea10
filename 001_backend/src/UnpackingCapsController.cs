using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Reveals the caps of an opened pack once they are shown: turns them over one by one, shows them
/// all, closes them, then raises OnAnimationComplete. The Animator's triggers (FlipCap1 to FlipCapN,
/// CloseCaps) start the clips, but the timing is kept here, so the reveal ends whether or not a clip
/// plays.
/// </summary>
public class UnpackingCapsController : MonoBehaviour
{
    public float FlipInterval = 0.5f;
    public float ShowTime = 2f;
    public float CloseTime = 1f;

    public UnityEvent OnAnimationComplete = new UnityEvent();

    /// <summary>
    /// Start runs the first time the caps are shown, not when they are made.
    /// </summary>
    IEnumerator Start()
    {
        Animator animator = GetComponent<Animator>();
        int count = GetComponent<UnpackingCapsData>().CapObjects.Length;
        for (int i = 1; i <= count; i++)
        {
            yield return new WaitForSeconds(FlipInterval);
            animator.SetTrigger("FlipCap" + i);
        }

        yield return new WaitForSeconds(ShowTime);
        animator.SetTrigger("CloseCaps");
        yield return new WaitForSeconds(CloseTime);
        OnAnimationComplete.Invoke();
    }
}
