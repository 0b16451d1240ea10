using UnityEngine;

/// <summary>
/// A path of cubic Bezier curves joined end to end, in this object's space: points 0 to 3 are the
/// first curve, 3 to 6 the second, and so on (3n + 1 points for n curves).
/// </summary>
public class BezierSpline : MonoBehaviour
{
    public Vector3[] points;

    /// <summary>
    /// t runs from 0 (the first point) to 1 (the last), each curve taking an equal share; it is
    /// clamped to [0, 1].
    /// </summary>
    public Vector3 GetPoint(float t)
    {
        int curveCount = (points.Length - 1) / 3;
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = curveCount - 1;
        }
        else
        {
            t = Mathf.Clamp01(t) * curveCount;
            i = (int)t;
            t -= i;
        }
        i *= 3;
        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }
}
