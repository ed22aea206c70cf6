/*
 * Scales the camera's field of view once in Awake by defaultAspect divided by the current aspect;
 * with aspect 1.333 and fov 60, fov becomes 72.
 */
using UnityEngine;

public class CameraFOV : MonoBehaviour
{
	[SerializeField]
	private float defaultAspect = 1.6f;

	[SerializeField]
	private Camera cam;

	private void Reset()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
	}

	private void Awake()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
		float aspectScale = defaultAspect / cam.aspect;
		cam.fieldOfView *= aspectScale;
	}
}
