/*
 * Moves an object back and forth in a straight line, bouncing linearly between its local position
 * captured in OnEnable and that position plus moveMax. Synced objects share Time.time as their
 * phase. OnDisable puts the object back unless Game.Exited is set.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class PulseMove : MonoBehaviour {
    private Vector3 originalPosition;
    public float animSpeed = 4.0f;
    public Vector3 moveMax;
    public bool synced = false;
    private Transform _transform;
    private float timer = 0f;

    void OnDisable() {
        if (!QuateVia.Game.Exited) {
            timer = 0;
            _transform.localPosition = originalPosition;
        }
    }

    void OnEnable() {
        _transform = transform;
        originalPosition = _transform.localPosition;
        timer = 0;
    }

    void Update() {
        if (synced) {
            Vector3 move = Mathf.PingPong(Time.time * animSpeed, 1.0f) * moveMax;
            _transform.localPosition = originalPosition + move;
        } else {
            timer += Time.deltaTime;
            Vector3 move = Mathf.PingPong(timer * animSpeed, 1.0f) * moveMax;
            _transform.localPosition = originalPosition + move;
        }
    }
}
