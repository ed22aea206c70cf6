/*
 * Keeps a black shadow sprite on the ground under a target and fades it as the target rises.
 * LateUpdate runs after other movement and drops the target's position to the height offset.y. It
 * then derives the alpha from the target's height above that level, using the alpha read once in
 * Start.
 */
using UnityEngine;

// asks for a SpriteRenderer to be present on the decorator shadow.
// this is used to show shadows.
[RequireComponent(typeof(SpriteRenderer))]
public class DecoratorShadow : MonoBehaviour {
	private const float SHADOW_ALPHA = 0.66f;	// alpha of the shadow

	private const float FADE_DISTANCE = 6f;		// distance after which alpha will start fading away (as shadows become smaller as the target gets further away
	private const float FADE_AMOUNT = 0.6f;		// decrease by this amount over distance FADE_DISTANCE

	// the objects connected the script

	// the transform of the target object
	public Transform target;

	// the transform of the gameobject this script is on
	private Transform _transform;

	// the sprite renderer attached to this script
	private SpriteRenderer spriteRenderer;

	// original alpha of the sprite renderer
	private float origAlpha;

	// shadow direction is strictly away from the light source (currently, which is in Z-),
	// so it is always in Z+ direction on this component
	public Vector3 offset = new Vector3(0, 0, 0);
	private Vector3 up = new Vector3(0, 0, 1);

	private bool applyOffset = false;
	public bool ApplyOffset {
		get
		{
			return applyOffset;
		}
		set
		{
			if (!value)
			{
				transform.localPosition = Vector3.one;
			}
			applyOffset = value;
		}
	}

	// Use this for initialization
	void Start () {
		_transform = transform;
		spriteRenderer = GetComponent<SpriteRenderer> ();
		// Read before LateUpdate starts overwriting the colour, so the fade never compounds on its
		// own output.
		origAlpha = spriteRenderer.color.a;
		ApplyOffset = true;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		_transform.up = up;

		Vector3 parentPos = target.position;

		Vector3 pos = parentPos;
		pos.y = 0 + offset.y;

		if (ApplyOffset)
		{
			//offset is relative, so yz switched
			Vector3 offsetFixed = offset;
			offsetFixed.y = offsetFixed.z;
			offsetFixed.z = 0;
			_transform.localPosition = offsetFixed;
		}

		_transform.position = pos;

		float diff = Mathf.Clamp(Mathf.Abs(parentPos.y - pos.y), 0, FADE_DISTANCE);
		// Height is clamped to 0 to 6. Example: original alpha 1 and a target 3 units up gives 1 −
		// 0.3 = 0.7, written as 0.7 × 0.66 ≈ 0.46. From 6 units up the alpha stays at 0.4 × 0.66 ≈
		// 0.26.
		float alpha = origAlpha - (diff / FADE_DISTANCE) * FADE_AMOUNT;
		this.spriteRenderer.color = new Color (0, 0, 0, alpha * SHADOW_ALPHA);
	}
}
