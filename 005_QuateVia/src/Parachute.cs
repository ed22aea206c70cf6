/*
 * Makes an avatar parachute down. Deploy triggers the avatar's parachute animation, locks an angry
 * face, puts on a tiny parachute item, detaches this object and tweens it in a straight line.
 * Update then grows the parachute in step with the animator's layer-0 transition.
 */
using QuateVia.avatar;
using QuateVia.avatar.items;
using Prime31.GoKitLite;
using UnityEngine;

public class Parachute : MonoBehaviour
{
	private const float VERTICAL_DROP_SPEED = 4.0f;
	private const float DROP_DISTANCE = 40.0f;
	private static readonly int AVATAR_PARACHUTE_TRIGGER_ID = Animator.StringToHash("DeployParachute");

	/// <summary>
	/// Only the direction and length of this vector are used: it is moved 40 units along it at its
	/// length in units per second.
	/// </summary>
	public Vector3 droppingSpeed = new Vector3(0.0f, -VERTICAL_DROP_SPEED, 0.0f);

	public BaseAvatar avatar;
	public WearableItem parachuteItem;

	private Animator animator;
	private GameObject instantiatedParachuteObject;
	private bool parachuteTransitionStarted;

    public void Deploy()
    {
        animator = avatar.GetAnimator();
        parachuteTransitionStarted = false;
        animator.SetTrigger(AVATAR_PARACHUTE_TRIGGER_ID);

        // make the avatar angry!
        BaseAvatarExpressions avatarExpressions = avatar.GetComponent<BaseAvatarExpressions>();
        if (avatarExpressions != null)
        {
            avatarExpressions.holdExpression = true;
            avatarExpressions.SetCurrentExpression(ExpressionName.Angry);
        }

        // The worn parachute starts at 1% scale, and Update grows it.
        instantiatedParachuteObject = avatar.WearItem(parachuteItem.gameObject, saveToProfile: false);
        instantiatedParachuteObject.transform.localScale = Vector3.one * 0.01f;

        // start dropping down
        transform.parent = null;
        // With the default speed of 4 the 40-unit drop takes 10 seconds.
        float duration = DROP_DISTANCE / droppingSpeed.magnitude;
        GoKitLite.instance.positionTo(transform, duration, transform.position + droppingSpeed.normalized * DROP_DISTANCE)
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
    }

    void Update()
    {
        if (animator != null && instantiatedParachuteObject != null)
        {
            if (animator.IsInTransition(0))
            {
                parachuteTransitionStarted = true;
                AnimatorTransitionInfo transitionInfo = animator.GetAnimatorTransitionInfo(0);

                // The clamp keeps the scale between 1% and full size while the transition plays.
                float transitionProgressNormalized = Mathf.Clamp(transitionInfo.normalizedTime, 0.01f, 1f);

                instantiatedParachuteObject.transform.localScale = Vector3.one * transitionProgressNormalized;
            }
            else if (parachuteTransitionStarted)
            {
                instantiatedParachuteObject.transform.localScale = Vector3.one;
                animator = null;
            }
        }
    }
}
