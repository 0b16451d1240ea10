using UnityEngine;

/// <summary>
/// Staggered animation of several items from one controller value.
/// </summary>
public static class Anim
{
    /// <summary>
    /// Item order (0 to count - 1) of count plays curve over a duration share of the controller's
    /// [0, 1], the items starting at even intervals so that the first starts at 0 and the last
    /// ends at 1. Returns the curve at the item's own progress, 0 before its start and 1 after its
    /// end. With duration 1 all items play together; with duration 0 each jumps at its start.
    /// </summary>
    public static float PlayWithIntervals(float controller, float duration, int order, AnimationCurve curve, int count)
    {
        float start = count > 1 ? order * (1f - duration) / (count - 1) : 0f;
        float t = duration > 0f ? Mathf.Clamp01((controller - start) / duration) : (controller >= start ? 1f : 0f);
        return curve.Evaluate(t);
    }
}
