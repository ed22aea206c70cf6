/*
 * Makes an object pulse by multiplying the local scale captured in OnEnable by a factor that
 * bounces linearly between 1 and 1 + maxExtraScale. OnDisable restores that scale unless
 * Game.Exited is set.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class PulseAnimation : MonoBehaviour {
    private Vector3 defaultScale;
    public float animSpeed = 4.0f;
    public float maxExtraScale = 0.05f;
    private float scale;
    private Transform _transform;
    private float timer = 0f;
    public bool synced = false;

    void OnDisable() {
        if (!QuateVia.Game.Exited) {
            scale = 1.0f;
            timer = 0;
            _transform.localScale = defaultScale;
        }
    }

    void OnEnable() {
        _transform = transform;
        defaultScale = _transform.localScale;
        scale = 1.0f;
        timer = 0;
    }

    void Update() {
        if (synced) {
            // Time.time gives every synced pulse the same phase; with animSpeed 4, PingPong's
            // period of 2 becomes one full grow-and-shrink every 0.5 seconds.
            scale = 1.0f + (Mathf.PingPong(Time.time * animSpeed, 1.0f) * maxExtraScale);
            _transform.localScale = defaultScale * scale;
        } else {
            timer += Time.deltaTime;
            scale = 1.0f + (Mathf.PingPong(timer * animSpeed, 1.0f) * maxExtraScale);
            _transform.localScale = defaultScale * scale;
        }

    }
}
