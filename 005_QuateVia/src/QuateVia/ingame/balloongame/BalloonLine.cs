/*
 * Keeps the end of a balloon's sprite rope on the CharacterRopeHanger object each frame.
 * LateUpdate runs after objects move. The hanger must exist at Start.
 */
using UnityEngine;

namespace QuateVia.ingame.balloongame {
public class BalloonLine : MonoBehaviour
{
	SpriteLineRenderer _lineRenderer;
	
	private Transform targetTransform;

	// Use this for initialization
	void Start () {
		_lineRenderer = GetComponent<SpriteLineRenderer>();
		targetTransform = GameObject.Find("CharacterRopeHanger").transform;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		_lineRenderer.endPoint = targetTransform.position;
	}
}
}
