/*
 * Keeps the camera trailing a target Transform plus an offset while holding the camera's starting
 * z.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFollow2D : MonoBehaviour
{
	public Transform target;

	public Vector3 offset;

	private Transform cameraTransform;

	private float cameraZ;

	private Vector3 speed;

	private void Awake()
	{
		cameraTransform = GetComponent<Camera>().transform;
		cameraZ = cameraTransform.position.z;
		// target must already be assigned in Awake, because the camera snaps straight to it.
		Vector3 position = target.position + offset;
		position.z = cameraZ;
		cameraTransform.position = position;
	}

	public void Follow(Transform followTarget, Vector3 offset = default(Vector3))
	{
		target = followTarget;
		this.offset = offset;
		base.enabled = true;
	}

	private void LateUpdate()
	{
		// speed carries SmoothDamp's velocity between frames, so the camera settles in about 0.2
		// seconds.
		Vector3 position = Vector3.SmoothDamp(cameraTransform.position, target.position + offset, ref speed, 0.2f);
		position.z = cameraZ;
		cameraTransform.position = position;
	}
}
