/*
 * Moves the object back and forth along axis in a sine wave around the position it had at Start,
 * in local or world space.
 */
using UnityEngine;

/// <summary>
/// A component to make a transform position move back and forth in given direction.
/// </summary>
public class HoverPosition : MonoBehaviour
{
	#region SerializeField variables
	[SerializeField]
	private Vector3 axis = Vector3.up;
	[SerializeField]
	private float hoverDistance = 1.0f;
	[SerializeField]
	private float hoverSpeed = 1.0f;

	[SerializeField]
	private bool useLocalPosition = true;
	#endregion

	private Vector3 origPos;
	private float time;

	void Start()
	{
		origPos = useLocalPosition ? transform.localPosition : transform.position;
		// Starts each instance at a random phase in [0, 2π), so several hovering objects don't
		// move in step.
		time = UnityEngine.Random.value * 2.0f * Mathf.PI;

		ApplyPos();
	}

	void ApplyPos()
	{
		// The offset ranges over ±hoverDistance times the length of axis. With hoverSpeed 1, one
		// full cycle takes about 6.28 seconds.
		Vector3 targetPos = origPos + Mathf.Sin(time) * axis * hoverDistance;

		if (useLocalPosition)
		{
			transform.localPosition = targetPos;
		}
		else
		{
			transform.position = targetPos;
		}
	}

	void Update()
	{
		time += Time.deltaTime * hoverSpeed;

		ApplyPos();
	}
}
