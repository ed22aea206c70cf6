/*
 * Copies aspectRatioFromCamera's aspect onto the camera on this object each time ResolutionChange
 * calls FixAspect. It registers on enable and detaches on disable.
 */
using UnityEngine;

[RequireComponent( typeof( Camera ) )]
public class ForceCameraAspectRatio : MonoBehaviour {

	public Camera aspectRatioFromCamera;
	Camera cam;

	void Awake() {
		cam = GetComponent<Camera>();
	}

	void OnEnable() {
		ResolutionChange.Instance.AttachListener( FixAspect, true );
	}
	void OnDisable() {
		ResolutionChange.DetachListener( FixAspect );
	}
	void FixAspect() {
		if ( cam != null && aspectRatioFromCamera != null )
		{
			cam.aspect = aspectRatioFromCamera.aspect;
		}
	}
}
