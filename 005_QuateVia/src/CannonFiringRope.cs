/*
 * Ties a firing rope between the cannon and an avatar's right hand, lets either end be released,
 * and makes the avatar pull the rope through an animator trigger.
 */
using UnityEngine;

public class CannonFiringRope : MonoBehaviour
{
    static readonly int AVATAR_FIRING_TRIGGER_ID = Animator.StringToHash("Fire");

	[SerializeField] Joint cannonJointToRope;
	[SerializeField] Joint ropeJointToAvatar;
	[SerializeField] Rigidbody ropePlayerJoint;
    Animator avatarAnimator;

    public Transform avatar;


    void Start()
    {
        avatarAnimator = avatar.GetComponentInChildren<Animator>();

        // Tries the name "RightHand" first, then "hand.R", and pins the rope end to the hand's
        // origin.
        Transform rightHand = avatar.FindTransformInChildren("RightHand");
        if (rightHand == null)
        {
            rightHand = avatar.FindTransformInChildren("hand.R");
        }
        ropePlayerJoint.transform.parent = rightHand;
        ropePlayerJoint.transform.localPosition = Vector3.zero;
    }

    public void DetachFromCannon()
    {
        cannonJointToRope.connectedBody = null;
        EnableColliders();
    }

    public void DetachFromAvatar()
    {
        ropeJointToAvatar.connectedBody = null;
        // Unlike DetachFromCannon, this also destroys the avatar joint.
        Destroy(ropeJointToAvatar);
        EnableColliders();
    }

    void EnableColliders()
    {
        //activate all colliders
        foreach (var collider in GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = true;
        }
    }
    public void Yank () {
		// Clears any pending trigger before setting it, so repeated yanks leave at most one
		// queued.
		avatarAnimator.ResetTrigger(AVATAR_FIRING_TRIGGER_ID);
		avatarAnimator.SetTrigger(AVATAR_FIRING_TRIGGER_ID);
	}
}
