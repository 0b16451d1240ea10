using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves a group of objects to one target, one after the other: each sets off Interval seconds
/// after the one before and takes MoveTime seconds (scaled time) to get there.
/// </summary>
public class PosToPosGroupMover : MonoBehaviour
{
    public float MoveTime = 0.5f;
    public float Interval = 0.1f;

    /// <summary>
    /// Raised once, when the first object gets to the target.
    /// </summary>
    public event Action FirstObjectReachTarget;

    /// <summary>
    /// Raised once, when the last object gets to the target.
    /// </summary>
    public event Action FinishTransition;

    private int moving;

    public void MoveObjectsToPosition(Transform[] items, Transform target)
    {
        moving = items.Length;
        for (int i = 0; i < items.Length; i++)
        {
            StartCoroutine(move(items[i], target, i * Interval, i == 0));
        }
    }

    private IEnumerator move(Transform item, Transform target, float delay, bool first)
    {
        yield return new WaitForSeconds(delay);

        Vector3 start = item.position;
        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / MoveTime);
            // The target is read each frame, in case it moves.
            item.position = Vector3.Lerp(start, target.position, t);
            yield return null;
        }

        moving--;
        if (first && FirstObjectReachTarget != null)
        {
            FirstObjectReachTarget();
        }
        if (moving == 0 && FinishTransition != null)
        {
            FinishTransition();
        }
    }
}
