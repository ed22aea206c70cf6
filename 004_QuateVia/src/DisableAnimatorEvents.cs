/*
 * Once, on Awake, turns off animation event firing on this GameObject's Animator, so clip events
 * call no handlers.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class DisableAnimatorEvents : MonoBehaviour {
    private void Awake()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null) {
            animator.fireEvents = false;
        }
    }
}
