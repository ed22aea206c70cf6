/*
 * Scales an object by 1 + sin(timer·animSpeed)·scaleVariation around the local scale captured in
 * OnEnable, so the default 0.25 swings it between 0.75 and 1.25 times. When randomizePhase is set,
 * the timer starts at a random value up to 2π.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class SinPulse : MonoBehaviour {
    private Transform _transform;
    private Vector3 defaultScale;
    public float animSpeed = 4.0f;
    public float scaleVariation = 0.25f;

    [SerializeField]
    private bool randomizePhase;

    private float timer;

    void OnEnable() {
        _transform = transform;
        defaultScale = _transform.localScale;
        timer = randomizePhase ? (UnityEngine.Random.value * (float)Math.PI * 2f) : 0f;
    }

    void OnDisable() {
        timer = 0;
        _transform.localScale = defaultScale;
    }

    void Update() {
        timer += Time.deltaTime;
        float scale = 1 + Mathf.Sin(timer * animSpeed) * scaleVariation;
        _transform.localScale = defaultScale * scale;
    }
}
