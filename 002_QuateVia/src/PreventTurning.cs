/*
 * Holds this object's world rotation at its value from Start by writing it back in LateUpdate,
 * after other scripts have had their Update, so rotation inherited from parents is undone.
 */
using UnityEngine;

/// <summary>
/// This component prevents children of this go from ever turning.
/// </summary>
public class PreventTurning : MonoBehaviour
{
	private Quaternion defaultRotation = Quaternion.identity;

	#region MonoBehaviour functions

	void Start()
	{
		defaultRotation = transform.rotation;
	}

	void LateUpdate()
	{
		transform.rotation = defaultRotation;

	}
	#endregion
}
