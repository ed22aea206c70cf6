/*
 * Forwards the Animator's root-motion and IK callbacks, which Unity sends only to scripts on the
 * Animator's own GameObject, as events that other objects can subscribe to.
 */
using UnityEngine;

using QuateVia;

[RequireComponent(typeof(Animator))]
public class AnimatorEventDispatcher : MonoBehaviour {

    public event DefaultDelegate onAnimatorMove;
    public event IntDelegate onAnimatorIK;

    private void OnAnimatorMove()
    {
        if (onAnimatorMove != null) {
            onAnimatorMove();
        }
    }

    private void OnAnimatorIK(int layerIndex)
    {
        if (onAnimatorIK != null) {
            onAnimatorIK(layerIndex);
        }
    }
}
