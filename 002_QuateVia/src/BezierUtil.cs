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
		float num = 1f - t;
		float num2 = num * num;
		float num3 = num2 * num;
		float num4 = t * t;
		float num5 = num4 * t;
		// Bernstein weights; at t 0.5 they are 0.125, 0.375, 0.375 and 0.125, giving the midpoint.
		return num3 * p0 + 3f * num2 * t * p1 + 3f * num * num4 * p2 + num5 * p3;
	}

	public static Vector3 GetBezierDirection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01(t);
		float num = 1f - t;
		float num2 = num * num;
		float num3 = t * t;
		// Derivative of the cubic, which is not normalized; its length grows with the control
		// point spacing.
		float x = 3f * num2 * (p1.x - p0.x) + 6f * num * t * (p2.x - p1.x) + 3f * num3 * (p3.x - p2.x);
		float y = 3f * num2 * (p1.y - p0.y) + 6f * num * t * (p2.y - p1.y) + 3f * num3 * (p3.y - p2.y);
		float z = 3f * num2 * (p1.z - p0.z) + 6f * num * t * (p2.z - p1.z) + 3f * num3 * (p3.z - p2.z);
		return new Vector3(x, y, z);
	}
}
