/*
 * Writes speedValue into the animator's float parameter every frame; SetSpeed only stores the
 * value, so it takes effect on the next Update.
 */
using UnityEngine;

public class SetAnimatorSpeed : MonoBehaviour {
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private float speedValue = 1;
    [SerializeField]
    private string speedParam = "Speed";

    public void SetSpeed(float speed) {
        speedValue = speed;
    }

    private void Update() {
        if (animator != null) {
            animator.SetFloat(speedParam, speedValue);
        }
    }
}
