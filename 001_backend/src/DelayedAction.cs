/*
 * Runs a callback after a delay, passing it this component's GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DelayedAction : MonoBehaviour
{
    public void Trigger(float delay, UnityAction<GameObject> actionToTrigger)
    {
        StartCoroutine(triggerAction(delay, actionToTrigger));
    }

    IEnumerator triggerAction(float delay, UnityAction<GameObject> actionToTrigger)
    {
        // The wait is in scaled time, so a delay of 2 at timeScale 0.5 waits 1 scaled second,
        // which is roughly 2 real seconds.
        yield return new WaitForSeconds(delay * Time.timeScale);
        actionToTrigger(this.gameObject);
    }
}
