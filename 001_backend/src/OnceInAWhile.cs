/*
 * Invokes TriggerEvent repeatedly, at random intervals between MinFrequency and MaxFrequency
 * seconds.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnceInAWhile : MonoBehaviour {

    public float MinFrequency, MaxFrequency;
    public UnityEvent TriggerEvent;

    private float secondsTillNextTrigger;

    private void Start()
    {
        secondsTillNextTrigger = UnityEngine.Random.Range(MinFrequency, MaxFrequency);
    }

    private void Update()
    {
        if (secondsTillNextTrigger > 0)
        {
            secondsTillNextTrigger -= Time.deltaTime;
            return;
        }

        TriggerEvent.Invoke();

        // Adding to the leftover negative time carries the overshoot forward: at -0.02, a new
        // interval of 3 leaves 2.98.
        secondsTillNextTrigger += UnityEngine.Random.Range(MinFrequency, MaxFrequency);
    }

}
