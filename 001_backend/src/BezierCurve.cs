/*
 * Evaluates a curve from control points held in this object's local space and returns results in
 * world space through the object's transform; the cubic methods read four points, GetPoint6 reads
 * six.
 */
using UnityEngine;

public class BezierCurve : MonoBehaviour {
	public Vector3[] points;

	public Vector3 GetPoint (float t) {
		return transform.TransformPoint(Bezier.GetPoint(points[0], points[1], points[2], points[3], t));
	}

	public Vector3 GetPoint6 (float t) {
		return transform.TransformPoint(Bezier.GetPoint(points[0], points[1], points[2], points[3], points[4], points[5], t));
	}

	/// <summary>
	/// Transforming the derivative as a point and then subtracting the world position keeps the
	/// object's rotation and scale but removes its translation, leaving a pure world-space vector.
	/// </summary>
	public Vector3 GetVelocity (float t) {
		return transform.TransformPoint(Bezier.GetFirstDerivative(points[0], points[1], points[2], points[3], t)) - transform.position;
	}

	public Vector3 GetDirection (float t) {
		return GetVelocity(t).normalized;
	}

	public void Reset () {
		points = new Vector3[] {
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(3f, 0f, 0f),
			new Vector3(4f, 0f, 0f)
		};
	}
}
