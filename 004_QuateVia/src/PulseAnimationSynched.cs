/*
 * Pulses a list of registered transforms together, scaling each one by a factor that bounces
 * between 1 and 1 + maxExtraScale relative to the scale it had when added. AddTarget registers a
 * transform and Clear empties the list. Disabling restores the recorded scales.
 */
using System.Collections.Generic;
using UnityEngine;

public class PulseAnimationSynched : MonoBehaviour {

    public float animSpeed = 4.0f;

    public float maxExtraScale = 0.05f;

    [Range(1, 10)]
    public int phaseDiff = 1;

    private List<Transform> targets = new List<Transform>();
    /// <summary>
    /// Kept parallel to targets: index i holds the scale targets[i] had when AddTarget was called.
    /// </summary>
    private List<Vector3> defaultScales = new List<Vector3>();

    private float timer = 0f;

    private void OnEnable() {
        timer = 0;
    }

    private void OnDisable() {
        timer = 0;
        for (int i = 0; i < targets.Count; i++) {
            targets[i].localScale = defaultScales[i];
        }
    }

    public void AddTarget(Transform trans) {
        targets.Add(trans);
        defaultScales.Add(trans.localScale);
    }

    void Update() {
        timer += Time.deltaTime;
        if (phaseDiff == 1) {
            float scale = 1.0f + (Mathf.PingPong(timer * animSpeed, 1.0f) * maxExtraScale);
            for (int i = 0; i < targets.Count; i++) {
                targets[i].localScale = defaultScales[i] * scale;
            }
        } else {
            int count = targets.Count;
            for (int i = 0; i < count; i++) {
                // Targets are grouped by index modulo phaseDiff; with phaseDiff 3, target 4 gets
                // phase 1/3 and runs a third of a timer unit behind target 3, which has phase 0.
                float phase = i % phaseDiff / ((float)phaseDiff);
                float scale = 1.0f + (Mathf.PingPong((timer - phase) * animSpeed, 1.0f) * maxExtraScale);
                targets[i].localScale = defaultScales[i] * scale;
            }
        }
    }

    public void Clear() {
        timer = 0;
        targets.Clear();
        defaultScales.Clear();
    }
}
