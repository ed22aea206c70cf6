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
		float farClip = camera.farClipPlane;
		float nearClip = camera.nearClipPlane;
		Vector3 farCenter = position + forward * farClip;
		Vector3 nearCenter = position + forward * nearClip;
		FrustumPoints result = default(FrustumPoints);
		// The far plane faces back toward the camera and the near plane faces forward, so points
		// between them have positive distance to both.
		planes[4] = new Plane(-forward, farCenter);
		planes[5] = new Plane(forward, nearCenter);
		// Orthographic sides are parallel planes offset by orthographicSize and by
		// orthographicSize times aspect; the returned corners stay at their default zero here.
		if (camera.orthographic)
		{
			Vector3 halfWidth = right * camera.aspect * camera.orthographicSize;
			Vector3 halfHeight = up * camera.orthographicSize;
			planes[0] = new Plane(-up, position + halfHeight);
			planes[1] = new Plane(up, position - halfHeight);
			planes[2] = new Plane(-right, position + halfWidth);
			planes[3] = new Plane(right, position - halfWidth);
		}
		else
		{
			// This is the tangent of half the vertical fov; fov 60 gives about 0.577, so at far
			// 1000 the top edge sits about 577 units above the axis.
			float tanHalfFov = Mathf.Tan(camera.fieldOfView * Mathf.PI / 360f);
			float tanHalfHorizontalFov = tanHalfFov * camera.aspect;
			Vector3 farTop = farCenter + up * tanHalfFov * farClip;
			Vector3 farBottom = farCenter - up * tanHalfFov * farClip;
			Vector3 farRight = farCenter + farClip * right * tanHalfHorizontalFov;
			Vector3 farLeft = farCenter - farClip * right * tanHalfHorizontalFov;
			Vector3 nearTop = nearCenter + up * tanHalfFov * nearClip;
			Vector3 nearBottom = nearCenter - up * tanHalfFov * nearClip;
			Vector3 nearRight = nearCenter + nearClip * right * tanHalfHorizontalFov;
			Vector3 nearLeft = nearCenter - nearClip * right * tanHalfHorizontalFov;
			// Each side plane runs through the far and near edge midpoints. The crossed axis is
			// chosen so that the normal points into the frustum.
			planes[0] = new Plane(Vector3.Cross(farTop - nearTop, -right).normalized, farTop);
			planes[1] = new Plane(Vector3.Cross(farBottom - nearBottom, right).normalized, farBottom);
			planes[2] = new Plane(Vector3.Cross(farRight - nearRight, up).normalized, farRight);
			planes[3] = new Plane(Vector3.Cross(farLeft - nearLeft, -up).normalized, farLeft);
			if (calculateFrustumCorners)
			{
				result.farRightTop = farTop + right * tanHalfHorizontalFov * farClip;
				result.farLeftTop = farTop - right * tanHalfHorizontalFov * farClip;
				result.farRightBottom = farBottom + right * tanHalfHorizontalFov * farClip;
				result.farLeftBottom = farBottom - right * tanHalfHorizontalFov * farClip;
				result.nearRightTop = nearTop + right * tanHalfHorizontalFov * nearClip;
				result.nearLeftTop = nearTop - right * tanHalfHorizontalFov * nearClip;
				result.nearRightBottom = nearBottom + right * tanHalfHorizontalFov * nearClip;
				result.nearLeftBottom = nearBottom - right * tanHalfHorizontalFov * nearClip;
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
		Vector3 viewportPoint = camera.WorldToViewportPoint(point);
		// Only x and y are tested, and points exactly on the edges count as visible.
		if (viewportPoint.x >= 0f && viewportPoint.y >= 0f && viewportPoint.x <= 1f && viewportPoint.y <= 1f)
		{
			return true;
		}
		return false;
	}
}
