/*
 * Each LateUpdate eases the object toward the target position plus offset with SmoothDamp, keeping
 * the z it had when enabled.
 */
using UnityEngine;

/** 
 * Smoothly follows target's position, only 2D values. Z-axis position is handled by producer itself.
 * Uses x and y defined as forward and up.
 */
public class Follow2D : FollowWithOffset
{
	public float smoothTime = 0.2f;
	private float zPos = 0;
	/// <summary>
	/// Velocity that SmoothDamp carries from frame to frame.
	/// </summary>
	private Vector3 speed;

	void OnEnable()
	{
		zPos = transform.position.z;
		Vector3 initPos = transform.position + offset;
		initPos.z = zPos;
	}

	void LateUpdate()
	{
		Vector3 newPos = Vector3.SmoothDamp(transform.position, followTarget.position + offset, ref speed, smoothTime);
		newPos.z = zPos;
		transform.position = newPos;
	}
}
