/*
 * Stretches and turns this sprite in each LateUpdate so that it spans from the object's position
 * to endPoint. endPoint is a local offset or a world point, depending on relativeTo. The X scale
 * is the distance divided by the sprite's width and the inherited scale, and Y is set the same way
 * from lineWidth. When the span or the inherited scale is near zero, the renderer is hidden at a
 * small default scale, and it is shown again once a real length returns.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteLineRenderer : MonoBehaviour {
    public float lineWidth = 0.05f;
    public Vector3 endPoint;
    public Space relativeTo;

    private SpriteRenderer _renderer;
    private Vector2 spriteSize = Vector2.one;
    private Transform _transform;

    void Awake() {
        _renderer = GetComponent<SpriteRenderer>();
        _transform = transform;

        // Resets the scale to 1 first so that bounds give the size at scale 1, which later divides
        // the scale. Without a sprite the size stays 1 by 1.
        if (!(!_renderer || !_renderer.sprite)) {
            _transform.localScale = Vector3.one;
            spriteSize = _renderer.bounds.size;
        }
    }
    private bool wasZero = false;

    void LateUpdate() {
        Vector3 toEndPoint = relativeTo == Space.Self ? endPoint : endPoint - _transform.position;
        float distance = toEndPoint.magnitude;
        if (distance < Mathf.Epsilon) {
            //Sprite renderer does not like scale zero...
            _transform.right = Vector3.right;
            _transform.localScale = new Vector3(lineWidth / spriteSize.x, lineWidth / spriteSize.y, 1f);
            _renderer.enabled = false;
            wasZero = true;
            return;
        }
        if (relativeTo == Space.Self) {
            // LookRotation aims local Z along the offset, and the second rotation first turns X
            // onto Z, so the sprite's X axis ends up pointing at endPoint.
            _transform.localRotation = Quaternion.LookRotation(toEndPoint, Vector3.right) *
                                       Quaternion.FromToRotation(Vector3.right, Vector3.forward);
        } else {
            _transform.right = toEndPoint;
        }
        _transform.localScale = Vector3.one;
        // Measured with the local scale at 1, so this is the scale inherited from the parents.
        var lossyScale = _transform.lossyScale;
        if (lossyScale.x*lossyScale.x + lossyScale.y*lossyScale.y < Mathf.Epsilon) {
            //Sprite renderer does not like scale zero...
            _transform.right = Vector3.right;
            _transform.localScale = new Vector3(lineWidth / spriteSize.x, lineWidth / spriteSize.y, 1f);
            _renderer.enabled = false;
            wasZero = true;
            return;
        }
        if (wasZero) {
            _renderer.enabled = true;
            wasZero = false;
        }

        // E.g. distance 2, sprite 0.5 wide and an inherited scale of 1 give an X scale of 4, so
        // the sprite spans 2 units; lineWidth 0.05 on a sprite 0.5 tall gives a Y scale of 0.1.
        _transform.localScale = new Vector3(distance / spriteSize.x / lossyScale.x, lineWidth / spriteSize.y / lossyScale.y, 1f);

    }
}
