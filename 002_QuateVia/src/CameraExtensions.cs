/*
 * Extension methods that turn the mouse position into world coordinates or into a RectTransform's
 * local coordinates.
 */
using UnityEngine;

public static class CameraExtensions
{
	public static Vector3 MouseToWorldPoint(this Camera camera)
	{
		return camera.MouseToWorldPoint(0f);
	}

	public static Vector3 MouseToWorldPoint(this Camera camera, float z)
	{
		Vector2 point = Input.mousePosition;
		// Clamping keeps a cursor outside the window from mapping past the screen edges.
		point.x = Mathf.Clamp(point.x, 0f, Screen.width);
		point.y = Mathf.Clamp(point.y, 0f, Screen.height);
		// z is the distance from the camera along its view; a NaN z would poison the whole result,
		// so it falls back to 0.
		if (float.IsNaN(z))
		{
			z = 0f;
		}
		return camera.ScreenToWorldPoint(new Vector3(point.x, point.y, z));
	}

	public static void MouseToPointInRectangle(this RectTransform t, Camera camera, out Vector2 pos)
	{
		Vector2 screenPoint = Input.mousePosition;
		screenPoint.x = Mathf.Clamp(screenPoint.x, 0f, Screen.width);
		screenPoint.y = Mathf.Clamp(screenPoint.y, 0f, Screen.height);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(t, screenPoint, camera, out pos);
	}
}
