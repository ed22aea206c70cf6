/*
 * On Start, moves this object under the descendant of targetTransform that FindTransformInChildren
 * finds by childTransformName. It does nothing when either setting is missing and logs a warning
 * when no such child exists. SetParent keeps the object's world position.
 */
using UnityEngine;

public class ReparentIntoChild : MonoBehaviour {
    [Tooltip("Target transform under which this gameobject is moved")]
    public Transform targetTransform;

    [Tooltip("Child transform name under the target transform")]
    public string childTransformName;

    void Start() {
        if( targetTransform == null || string.IsNullOrEmpty(childTransformName) ) {
            return;
        }
        Transform reparentTargetTransform = targetTransform.FindTransformInChildren(childTransformName);
        if ( reparentTargetTransform != null) {
            this.gameObject.transform.SetParent(reparentTargetTransform);
        } else {
            Debug.LogWarning("Didn't find " + childTransformName + " in " + targetTransform.name);
        }
    }

}
