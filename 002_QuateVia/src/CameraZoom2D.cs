/*
 * Zooms an orthographic camera to a ratio of the size it had in Awake, over a given time, then
 * disables itself.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraZoom2D : MonoBehaviour
{
	public float targetRatio = 1f;

	private float defaultSize;

	private Camera _cam;

	private float zoomTime;

	private float timer;

	private float startSize;

	public void Awake()
	{
		_cam = GetComponent<Camera>();
		defaultSize = _cam.orthographicSize;
	}

	public void ZoomTo(float targetRatio, float zoomTime)
	{
		this.targetRatio = targetRatio;
		this.zoomTime = zoomTime;
		startSize = _cam.orthographicSize;
		base.enabled = true;
		timer = 0f;
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (timer >= zoomTime)
		{
			// The ratio is relative to the size captured in Awake, not the current one; with a
			// default of 5 and ratio 0.5 the size ends at 2.5.
			_cam.orthographicSize = defaultSize * targetRatio;
			base.enabled = false;
			zoomTime = 0f;
			timer = 0f;
		}
		else
		{
			_cam.orthographicSize = Mathf.Lerp(startSize, defaultSize * targetRatio, timer / zoomTime);
		}
	}
}
