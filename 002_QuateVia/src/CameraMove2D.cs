/*
 * Moves the camera linearly from its current position to a target over a given time, then disables
 * itself. MoveTo starts the move and re-enables the component.
 */
using UnityEngine;

public class CameraMove2D : MonoBehaviour
{
	public float cameraSpeed = 5f;

	private Transform cameraTransform;

	private float timer;

	private float moveTime;

	private Vector3 targetPos;

	private Vector3 startPos;

	private void Awake()
	{
		cameraTransform = GetComponent<Camera>().transform;
		targetPos = cameraTransform.position;
	}

	public void MoveTo(Vector3 targetPos, float moveTime)
	{
		startPos = cameraTransform.position;
		this.targetPos = targetPos;
		this.moveTime = moveTime;
		base.enabled = true;
		timer = 0f;
	}

	private void Update()
	{
		timer += Time.deltaTime;
		// A moveTime of zero makes the first frame snap straight to the target.
		if (timer >= moveTime)
		{
			cameraTransform.position = targetPos;
			base.enabled = false;
			moveTime = 0f;
			timer = 0f;
		}
		else
		{
			cameraTransform.position = Vector3.Lerp(startPos, targetPos, timer / moveTime);
		}
	}
}
