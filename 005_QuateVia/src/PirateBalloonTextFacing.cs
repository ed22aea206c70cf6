/*
 * Moves the label each frame to where the line from its resting spot to the main camera crosses a
 * plane 3.15 units toward -z, so the text appears in front of the balloon from the camera's view.
 */
using UnityEngine;

[RequireComponent(typeof(TMPro.TextMeshPro))]
public class PirateBalloonTextFacing : MonoBehaviour
{
    private TMPro.TextMeshPro tmp;
    private Vector3 initialLocalPosition;
	private Camera mainCam;

	void Awake()
    {
        tmp = GetComponentInChildren<TMPro.TextMeshPro>();
        initialLocalPosition = transform.localPosition;
		mainCam = Camera.main;
	}

	void Update()
    {
        // The resting spot is the local offset saved in Awake, taken through the parent's transform.
        Vector3 globalInitialPos = transform.parent.TransformPoint(initialLocalPosition);
        Plane p = new Plane(-Vector3.forward, globalInitialPos + new Vector3(0f, 0f, -3.15f));
		Ray r = new Ray(globalInitialPos, mainCam.transform.position - globalInitialPos);

        float enter;
        // The position only changes when the ray meets the plane.
        if (p.Raycast(r, out enter))
        {
            tmp.transform.position = globalInitialPos + (r.direction.normalized * enter);
        }
	}
}
