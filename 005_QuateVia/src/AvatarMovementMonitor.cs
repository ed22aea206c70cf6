/*
 * Drives an avatar's walk animation and facing from how far it moved in each physics step.
 * FixedUpdate compares the position with the one stored last step and feeds a scaled speed to the
 * Animator's Speed float. It then turns the avatar toward its motion or, when still, gradually
 * toward lookAtTarget. ResetMonitor runs at Start and can be called later; it stores the current
 * position so the next step sees no movement, zeroes Speed and turns toward the target.
 */
using QuateVia;
using UnityEngine;

public class AvatarMovementMonitor : MonoBehaviour
{
    private const float avatarWalkAnimationSpeed = 0.15f;
    private const float minCompareInterval = 0.005f;
    private const float AVATAR_ROTATING_SPEED = 360f;
    private int m_avatarAnimationSpeedId = -1;
    private Vector3 m_lastPosition;
    public bool faceTargetWhenIdling = true;
    public bool controlRotation = true;

    private Animator _avatarController;

    public Animator AvatarController
    {
        get
        {
            if (_avatarController == null)
            {
                // Searched lazily among this object and its children and then cached; a null
                // result is searched again on every access.
                _avatarController = gameObject.GetComponentInChildren<Animator>();
            }
            return _avatarController;
        }
    }

    public Transform lookAtTarget;

    void Start()
    {
        ResetMonitor();
    }

    void LookAt(Vector3 direction, float maxDeltaAngle = AVATAR_ROTATING_SPEED)
    {
        if( controlRotation )
        {
            // Dropping the part along up means the avatar only turns about its up axis, so
            // climbing or falling never tilts it. Mathf.Sign gives 1 for zero, so a direction
            // straight behind turns right.
            Vector3 directionProjectedToForwardPlane = (direction - Vector3.Project(direction, transform.up));
            //calculate delta angle in direction,
            //then multiply by sign of (rightside dot product) to get direction sign (left or right)
            float deltaAngle = Mathf.Min(maxDeltaAngle, Vector3.Angle(transform.forward, directionProjectedToForwardPlane)) *
            Mathf.Sign(Vector3.Dot(transform.right, directionProjectedToForwardPlane));

            //If delta angle is much larger than 0, turn it
            if( Mathf.Abs(deltaAngle) > 0.001f )
            {
                transform.localEulerAngles += transform.up * deltaAngle;
            }
        }
    }

    public void ResetMonitor()
    {
        m_avatarAnimationSpeedId = Animator.StringToHash("Speed");
        m_lastPosition = transform.position;
        if( AvatarController != null )
        { AvatarController.SetFloat("Speed", 0); }
        if( lookAtTarget != null )
        {
            LookAt(lookAtTarget.position - transform.position);
        }
    }

    private void FixedUpdate()
    {
        Vector3 now = transform.position;
        float floorDelta = Vector3.Distance(m_lastPosition, now);
        // Example: moving 0.04 units in a 0.02 second step is 2 units per second, giving Speed
        // 0.3.
        AvatarController.SetFloat(m_avatarAnimationSpeedId, avatarWalkAnimationSpeed * floorDelta / Time.fixedDeltaTime);

        if ( floorDelta > 0f )
        {
            Vector3 directionVector = (now - m_lastPosition);
            LookAt(directionVector);
        }
        else 
        {
            AvatarController.SetFloat(m_avatarAnimationSpeedId, 0);
            //If we are idling, but have some LookAtTarget, we can face it:
            if( lookAtTarget != null && faceTargetWhenIdling )
            {
                Vector3 wantedFaceDirection = (lookAtTarget.position - now);
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so idle turning is capped
                // at 360 degrees per second. Moving allows 360 degrees per step, so the avatar
                // faces its motion at once.
                LookAt(wantedFaceDirection, Time.deltaTime * AVATAR_ROTATING_SPEED);
            }
        }
        m_lastPosition = now;
    }
}
