using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Fires triggers on the Animator of its own object, once or repeatedly while a condition holds.
/// </summary>
public class AnimTrigger : MonoBehaviour
{
    public void TriggerAnim(string trigger)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger(trigger);
        }
    }

    /// <summary>
    /// Fires the trigger every interval seconds (scaled time) for as long as condition returns
    /// true. A condition that is false at once fires nothing. A new call replaces a running one.
    /// </summary>
    public void TriggerAnimWhile(string trigger, float interval, Func<bool> condition)
    {
        StopAllCoroutines();
        StartCoroutine(triggerWhile(trigger, interval, condition));
    }

    /// <summary>
    /// Ends a running TriggerAnimWhile.
    /// </summary>
    public void Stop()
    {
        StopAllCoroutines();
    }

    private IEnumerator triggerWhile(string trigger, float interval, Func<bool> condition)
    {
        while (condition())
        {
            TriggerAnim(trigger);
            yield return new WaitForSeconds(interval);
        }
    }
}
