/*
 * Holds wisp hover settings. When the object is selected in the editor, it draws a yellow wire
 * sphere of the maximum hover radius at the offset position.
 */
using UnityEngine;

public class WispTarget : MonoBehaviour {

	public float wispHoverMinDistance = 0.2f;
	public float wispHoverMaxDistance = 0.25f;
	public Vector3 positionOffset;

	void OnDrawGizmosSelected() 
	{ 
		Gizmos.color = Color.yellow; 
		Gizmos.DrawWireSphere(transform.position+positionOffset, wispHoverMaxDistance);
	}
}
