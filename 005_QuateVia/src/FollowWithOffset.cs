/*
 * Shared target and world-space offset fields for the follow components.
 */
using UnityEngine;

public abstract class FollowWithOffset : MonoBehaviour 
{
	public Transform followTarget;
	public Vector3 offset;
}
