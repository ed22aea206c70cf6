/*
 * This follower does
 * something rather simple: Takes the viewport points and
 * projects them as it would with the target camera, and
 * just moves self with the difference.
 */
using UnityEngine;

public class RelativeFollower : MonoBehaviour {

	public Camera targetCamera;

	public float horizontal, vertical;
	public Transform target;

	private Vector3 m_targetLastPosition;
	private Plane m_yPlane;

	void Awake()
	{
		// Plane facing along Vector3.back through the target's position at Awake; it is not
		// rebuilt when the target later changes depth.
		m_yPlane = new Plane (Vector3.back, target.position);
		Update ();
	}

	// Update is called once per frame
	void Update () {
		if( m_targetLastPosition != target.position ) 
		{
			m_targetLastPosition = target.position;
			float distance;
			Ray ray = targetCamera.ViewportPointToRay (new Vector3 (this.horizontal, this.vertical));
			m_yPlane.Raycast( ray, out distance );
			// Ray origin plus direction times distance is the hit point, so this is where the ray
			// would start if it hit the target itself. z keeps this object's own value.
			Vector3 modifiedTarget = target.position - ray.direction.normalized * distance;
			modifiedTarget.z = transform.position.z;
			transform.position = modifiedTarget;
		}
	}
}
