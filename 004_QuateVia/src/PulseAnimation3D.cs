/*
 * Oscillates an object's local scale, and optionally its local Euler angles, around the values
 * captured in OnEnable. Each axis uses its own sine with its own speed, amplitude and phase
 * offset. OnDisable restores both captured values unless Game.Exited is set.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class PulseAnimation3D : MonoBehaviour {
    private Vector3 defaultScale;
    public Vector3 animSpeed = new Vector3(4f, 4f, 4f);
    public Vector3 maxExtraScale = new Vector3(1f, 1f, 1f);
    public Vector3 maxExtraRotation = new Vector3(1f, 1f, 1f);
    public Vector3 animOffset = new Vector3(0, 0, 0);
    public bool synced = false;
    public bool rotation = false;

    private Vector3 defaultRotation;
    private Transform _transform;
    private float timer = 0f;

    void OnDisable() {
        if (!QuateVia.Game.Exited) {
            timer = 0;
            _transform.localScale = defaultScale;
            _transform.localEulerAngles = defaultRotation;
        }
    }

    void OnEnable() {
        _transform = transform;
        defaultScale = _transform.localScale;
        defaultRotation = _transform.localEulerAngles;
        timer = 0;
    }

    void Update() {
        if (synced) {
            timer = Time.time;
        } else {
            timer += Time.deltaTime;
        }
        // The offset is added to the scale, not multiplied: with maxExtraScale 1 on an axis whose
        // default is 1, that axis swings between 0 and 2.
        _transform.localScale = defaultScale
            + new Vector3(maxExtraScale.x * Mathf.Sin(timer * animSpeed.x + animOffset.x), maxExtraScale.y * Mathf.Sin(timer * animSpeed.y + animOffset.y), maxExtraScale.z * Mathf.Sin(timer * animSpeed.z + animOffset.z));

        if (rotation) {
            // Rotation reuses the scale speeds and offsets, so on each axis the angle and the
            // scale move in step.
            _transform.localEulerAngles = defaultRotation
                + new Vector3(maxExtraRotation.x * Mathf.Sin(timer * animSpeed.x + animOffset.x), maxExtraRotation.y * Mathf.Sin(timer * animSpeed.y + animOffset.y), maxExtraRotation.z * Mathf.Sin(timer * animSpeed.z + animOffset.z)); ;
        }
    }
}
