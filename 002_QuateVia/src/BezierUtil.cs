/*
 * Evaluates a cubic Bezier curve and its derivative from four control points, with t clamped to
 * 0..1.
 */
using UnityEngine;

public static class BezierUtil
{
	public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		float oneMinusTCubed = oneMinusTSquared * oneMinusT;
		float tSquared = t * t;
		float tCubed = tSquared * t;
		// Bernstein weights; at t 0.5 they are 0.125, 0.375, 0.375 and 0.125, giving the midpoint.
		return oneMinusTCubed * p0 + 3f * oneMinusTSquared * t * p1 + 3f * oneMinusT * tSquared * p2 + tCubed * p3;
	}

	public static Vector3 GetBezierDirection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		float tSquared = t * t;
		// Derivative of the cubic, which is not normalized; its length grows with the control
		// point spacing.
		float x = 3f * oneMinusTSquared * (p1.x - p0.x) + 6f * oneMinusT * t * (p2.x - p1.x) + 3f * tSquared * (p3.x - p2.x);
		float y = 3f * oneMinusTSquared * (p1.y - p0.y) + 6f * oneMinusT * t * (p2.y - p1.y) + 3f * tSquared * (p3.y - p2.y);
		float z = 3f * oneMinusTSquared * (p1.z - p0.z) + 6f * oneMinusT * t * (p2.z - p1.z) + 3f * tSquared * (p3.z - p2.z);
		return new Vector3(x, y, z);
	}
}
