/*
 * Places targetTransform at a fraction of the camera's visible width and height, measured on the
 * world plane z = 0. It repositions on enable, after a resolution change notice, or whenever a
 * fraction moves.
 */
using UnityEngine;

public class ScreenPercentagePositioner : MonoBehaviour
{
	[SerializeField]
	private Transform targetTransform;

	[SerializeField]
	private Camera cam;

	[Range(0f, 1f)]
	public float horizontalPos = 0.5f;

	[Range(0f, 1f)]
	public float verticalPos = 0.5f;

	private bool needToUpdate;

	private float lastPosH = -1f;

	private float lastPosV = -1f;

	private void Awake()
	{
		if (cam == null)
		{
			cam = Camera.main;
		}
	}

	private void OnEnable()
	{
		ResolutionChange.Instance.AttachListener(ResolutionChanged, true);
		needToUpdate = true;
	}

	private void OnDisable()
	{
		ResolutionChange.DetachListener(ResolutionChanged);
	}

	private void ResolutionChanged()
	{
		needToUpdate = true;
	}

	public void UpdatePosition()
	{
		if (cam != null && targetTransform != null)
		{
			Vector3 position = cam.transform.position;
			// Depth minus the camera z reaches the plane z = 0, so these are that plane's top-left
			// and bottom-right corners.
			Vector3 topLeft = cam.ViewportToWorldPoint(new Vector3(0f, 1f, 0f - position.z));
			Vector3 bottomRight = cam.ViewportToWorldPoint(new Vector3(1f, 0f, 0f - position.z));
			Vector3 targetPosition = targetTransform.position;
			// With left -8, right 8 and horizontalPos 0.25, x = -8 + 16 * 0.25 = -4; verticalPos 0
			// is the bottom edge. The target keeps its own z.
			targetTransform.position = new Vector3(topLeft.x + (bottomRight.x - topLeft.x) * horizontalPos, bottomRight.y + (topLeft.y - bottomRight.y) * verticalPos, targetPosition.z);
		}
		needToUpdate = false;
		lastPosH = horizontalPos;
		lastPosV = verticalPos;
	}

	private void LateUpdate()
	{
		float deltaH = horizontalPos - lastPosH;
		float deltaV = verticalPos - lastPosV;
		// The last values start at -1 so the first frame repositions. A squared change above
		// 0.0001 means a move of more than 0.01.
		if (deltaH * deltaH > 0.0001f || deltaV * deltaV > 0.0001f)
		{
			needToUpdate = true;
		}
		if (needToUpdate)
		{
			UpdatePosition();
		}
	}
}
