/*
 * Sets this object's local scale to the same value on all three axes.
 */
using UnityEngine;

public class SetScale : MonoBehaviour {
    public void SetTransformScale(float scale) {
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
