using UnityEngine;

/// <summary>
/// Points on Bezier curves given by their control points, with t from 0 (first point) to 1 (last
/// point).
/// </summary>
public static class Bezier
{
    /// <summary>
    /// The cubic curve; t is clamped to [0, 1].
    /// </summary>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        return GetPointNoClamp(p0, p1, p2, p3, Mathf.Clamp01(t));
    }

    /// <summary>
    /// The quintic curve through p0 and p5 with p1 to p4 as control points; t is clamped to [0, 1].
    /// </summary>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 p5, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        return u * u * u * u * u * p0 +
            5f * u * u * u * u * t * p1 +
            10f * u * u * u * t * t * p2 +
            10f * u * u * t * t * t * p3 +
            5f * u * t * t * t * t * p4 +
            t * t * t * t * t * p5;
    }

    /// <summary>
    /// The cubic curve with t as given: an easing curve that overshoots 1 or undershoots 0
    /// extends the path beyond its ends.
    /// </summary>
    public static Vector3 GetPointNoClamp(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1f - t;
        return u * u * u * p0 +
            3f * u * u * t * p1 +
            3f * u * t * t * p2 +
            t * t * t * p3;
    }

    /// <summary>
    /// The derivative of the cubic curve with respect to t (its velocity); t is clamped to [0, 1].
    /// </summary>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        return 3f * u * u * (p1 - p0) +
            6f * u * t * (p2 - p1) +
            3f * t * t * (p3 - p2);
    }
}
