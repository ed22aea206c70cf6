/*
 * Builds the six frustum planes of a camera by hand, with normals pointing inward, and optionally
 * the eight corner points of a perspective camera. IsInsideFrustum then tests a point against
 * those planes, and IsPointVisibleInViewPort tests a point in viewport coordinates instead.
 */
using UnityEngine;

public static class CameraFrustumPlanes
{
	public struct FrustumPoints
	{
		public Vector3 farLeftTop;

		public Vector3 farRightTop;

		public Vector3 farLeftBottom;

		public Vector3 farRightBottom;

		public Vector3 nearLeftTop;

		public Vector3 nearRightTop;

		public Vector3 nearLeftBottom;

		public Vector3 nearRightBottom;
	}

	/// <summary>
	/// planes must have at least six slots. Indices 0 to 3 hold top, bottom, right and left, 4
	/// holds far and 5 holds near.
	/// </summary>
	public static FrustumPoints CalculateFrustumPlanes(this Camera camera, ref Plane[] planes, bool calculateFrustumCorners = false)
	{
		Vector3 position = camera.transform.position;
		Vector3 forward = camera.transform.forward;
		Vector3 right = camera.transform.right;
		Vector3 up = camera.transform.up;
		float num = camera.farClipPlane;
		float num2 = camera.nearClipPlane;
		Vector3 vector = position + forward * num;
		Vector3 vector2 = position + forward * num2;
		FrustumPoints result = default(FrustumPoints);
		// The far plane faces back toward the camera and the near plane faces forward, so points
		// between them have positive distance to both.
		planes[4] = new Plane(-forward, vector);
		planes[5] = new Plane(forward, vector2);
		// Orthographic sides are parallel planes offset by orthographicSize and by
		// orthographicSize times aspect; the returned corners stay at their default zero here.
		if (camera.orthographic)
		{
			Vector3 vector3 = right * camera.aspect * camera.orthographicSize;
			Vector3 vector4 = up * camera.orthographicSize;
			planes[0] = new Plane(-up, position + vector4);
			planes[1] = new Plane(up, position - vector4);
			planes[2] = new Plane(-right, position + vector3);
			planes[3] = new Plane(right, position - vector3);
		}
		else
		{
			// This is the tangent of half the vertical fov; fov 60 gives about 0.577, so at far
			// 1000 the top edge sits about 577 units above the axis.
			float num3 = Mathf.Tan(camera.fieldOfView * Mathf.PI / 360f);
			float num4 = num3 * camera.aspect;
			Vector3 vector5 = vector + up * num3 * num;
			Vector3 vector6 = vector - up * num3 * num;
			Vector3 vector7 = vector + num * right * num4;
			Vector3 vector8 = vector - num * right * num4;
			Vector3 vector9 = vector2 + up * num3 * num2;
			Vector3 vector10 = vector2 - up * num3 * num2;
			Vector3 vector11 = vector2 + num2 * right * num4;
			Vector3 vector12 = vector2 - num2 * right * num4;
			// Each side plane runs through the far and near edge midpoints. The crossed axis is
			// chosen so that the normal points into the frustum.
			planes[0] = new Plane(Vector3.Cross(vector5 - vector9, -right).normalized, vector5);
			planes[1] = new Plane(Vector3.Cross(vector6 - vector10, right).normalized, vector6);
			planes[2] = new Plane(Vector3.Cross(vector7 - vector11, up).normalized, vector7);
			planes[3] = new Plane(Vector3.Cross(vector8 - vector12, -up).normalized, vector8);
			if (calculateFrustumCorners)
			{
				result.farRightTop = vector5 + right * num4 * num;
				result.farLeftTop = vector5 - right * num4 * num;
				result.farRightBottom = vector6 + right * num4 * num;
				result.farLeftBottom = vector6 - right * num4 * num;
				result.nearRightTop = vector9 + right * num4 * num2;
				result.nearLeftTop = vector9 - right * num4 * num2;
				result.nearRightBottom = vector10 + right * num4 * num2;
				result.nearLeftBottom = vector10 - right * num4 * num2;
			}
		}
		return result;
	}

	public static bool IsInsideFrustum(this Camera camera, Vector3 point)
	{
		// A new array is allocated on every call; reusing one with the other overload avoids that.
		Plane[] planes = new Plane[6];
		camera.CalculateFrustumPlanes(ref planes, false);
		return IsInsideFrustum(point, planes);
	}

	public static bool IsInsideFrustum(Vector3 point, Plane[] planes)
	{
		bool result = true;
		for (int i = 0; i < planes.Length; i++)
		{
			Plane plane = planes[i];
			// A negative distance means the point is outside that plane, and one failing plane is
			// enough to reject it.
			if (plane.GetDistanceToPoint(point) < 0f)
			{
				result = false;
				break;
			}
		}
		return result;
	}

	public static bool IsPointVisibleInViewPort(this Camera camera, Vector3 point)
	{
		Vector3 vector = camera.WorldToViewportPoint(point);
		// Only x and y are tested, and points exactly on the edges count as visible.
		if (vector.x >= 0f && vector.y >= 0f && vector.x <= 1f && vector.y <= 1f)
		{
			return true;
		}
		return false;
	}
}
