/*
 * Moves an avatar toward targetPosition each frame, feeds the motion into the Animator's Speed and
 * Direction parameters, and wanders an eye target. Update calls MoveTowards while the avatar is
 * far enough from the target and Idle otherwise. Idle turns the avatar toward facingTarget and
 * eases Speed down. MoveTowards smooth-damps the position, snaps it closer if it falls more than
 * maxDistance behind, and turns it toward its direction of motion. Other scripts steer it through
 * targetPosition, SetTargetX and NextLookAtPosition, and MoveTowards keeps previousPosition for
 * the case where followTarget is off.
 */
using UnityEngine;
using QuateVia.avatar;

public class AvatarAnimationAdjuster : MonoBehaviour
{
	private const float DEFAULT_AVATAR_MOVING_SPEED = 30f;
	/// <summary>
	/// This is 2π radians, one full turn, the same value avatarRotatingSpeed defaults to.
	/// </summary>
	private const float DEFAULT_AVATAR_ROTATING_SPEED = 6.2831855f;

	[Header ("Set up")]
	public Transform positionTransform;
	public Transform rotationTransform;
	public Transform facingTarget;

	[Header ("Animation speeds")]
	public float avatarMovingSpeed = 30f; // speed modifier of avatar, in running or walk mode
	/// <summary>
	/// In radians. Idle multiplies it by deltaTime, while MoveTowards multiplies it by the distance
	/// moved this frame.
	/// </summary>
	public float avatarRotatingSpeed = 360f * Mathf.Deg2Rad; // speed of avatar rotation

	[Header ("Movement")]
	public Vector3 targetPosition;
	public bool followTarget = true;
	[SerializeField]
	private float moveSmoothDamp = 0.1f;
	[SerializeField]
	private float moveMaxVelocity = 3f;
	/// <summary>
	/// Zero turns the catch-up snap off, because MoveTowards checks it against Epsilon first.
	/// </summary>
	public float maxDistance = 5f; // maximum distance to allow avatar catching up if too far behind
	private Vector3 previousPosition;
	private Vector3 velocity = Vector3.zero;

	[SerializeField]
	private float randomLookAtOffset = 1f;
	[SerializeField]
	private float eyeAdjustIntervalMin = 1f;
	[SerializeField]
	private float eyeAdjustIntervalMax = 5f;
	
	private bool allowRotationWhileMoving = true;
	/// <summary>
	/// Sets whether the avatar will rotate towards the moving direction.
	/// </summary>
	/// <value><c>true</c> to allow; otherwise, <c>false</c>.</value>
	public bool AllowRotationWhileMoving {
		get { return allowRotationWhileMoving; }
		set { allowRotationWhileMoving = value; }
	}

	private bool allowRotationWhileIdling = true;
	/// <summary>
	/// Sets whether the avatar will rotate towards the facing direction when idling.
	/// </summary>
	/// <value><c>true</c> to allow; otherwise, <c>false</c>.</value>
	public bool AllowRotationWhileIdling {
		get { return allowRotationWhileIdling; }
		set { allowRotationWhileIdling = value; }
	}

	[Header ("Facing direction altered axis")]
	public bool x;
	public bool y;
	public bool z;

	private bool moving = false;
	public bool IsMoving {
		get { return moving; }
	}

    private static readonly int AVATAR_SPEED_ID = Animator.StringToHash("Speed");
    private static readonly int AVATAR_DIRECTION_ID = Animator.StringToHash("Direction");

	private Animator avatarAnimator;

    [Header("Eye targeting")]
	public Transform eyeTarget;
	private float eyeTimer;
	private Vector3 eyeTargetLocalPos;
	/// <summary>
	/// When set, the eye target jumps to this point on the next eye update instead of taking a
	/// random offset.
	/// </summary>
	private Vector3? nextLookAtPos;
	public Vector3? NextLookAtPosition {
		get {
			return nextLookAtPos;
		}
		set {
			nextLookAtPos = value;
			if(value != null) {
				// Resetting the timer applies the pending look position on the next Update rather
				// than after the current interval.
				eyeTimer = 0f;
			}
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Idle and MoveTowards read this every frame without a null check, so a child Animator
		// must exist.
		avatarAnimator = gameObject.GetComponentInChildren<Animator> ();
		if(positionTransform == null) {
			positionTransform = transform;
		}
		if(rotationTransform == null) {
			rotationTransform = transform;
		}

		previousPosition = positionTransform.position;

		if(eyeTarget != null) {
			// The authored local position is kept as the centre that the random eye offsets are
			// added to.
			eyeTargetLocalPos = eyeTarget.localPosition;

			EyeFollower eyeFollower = this.GetComponent<EyeFollower>();
			if(eyeFollower != null) {
				eyeFollower.lookAt = eyeTarget;
			} else {
				Debug.LogWarning("Eye target transform set but no eye follower present!");
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{
        Vector3 currentPosition = positionTransform.position;

        Vector3 moveToDirection = targetPosition - currentPosition;
        float moveToDirectionSqrMag = moveToDirection.sqrMagnitude;

        // Allow slower updates for speed, but don't hog resources while idling.
        const float UPDATE_MOVING_SPEED_THRESHOLD = 0.001f;
        const float UPDATE_IDLING_SPEED_THRESHOLD = 0.1f;

        // The thresholds are squared distances, about 0.032 units while moving and 0.32 while
        // idle. Once moving, the avatar keeps going until it is very close, but a small drift does
        // not start it walking.
        if ((moveToDirectionSqrMag > UPDATE_MOVING_SPEED_THRESHOLD && moving) || (moveToDirectionSqrMag > UPDATE_IDLING_SPEED_THRESHOLD && !moving))
        {
            MoveTowards(targetPosition);
        }
        else
        {
            Idle();
        }

		if(eyeTarget != null) {
			// Roll eye target a little.
			eyeTimer -= Time.deltaTime;
			if(eyeTimer <= 0f) {
				// Adding rather than assigning carries any overshoot into the next interval.
				eyeTimer += Random.Range(eyeAdjustIntervalMin, eyeAdjustIntervalMax);
				if(NextLookAtPosition != null) {
					// The pinned position then holds for a whole random interval before the random
					// offsets resume.
					eyeTarget.position = NextLookAtPosition.Value;
					NextLookAtPosition = null;
					return;
				}

				Vector3 randomOffset = new Vector3(Random.Range(-randomLookAtOffset, randomLookAtOffset), Random.Range(-randomLookAtOffset, randomLookAtOffset), 0f);
				eyeTarget.localPosition = eyeTargetLocalPos + randomOffset;
			}
		}
	}

	// Constrain movement to axes
	void ApplyAxes(Vector3 fromDirection, ref Vector3 targetDirection) {
		// For example, with x and z set and y clear, the vertical component is taken from the
		// current forward vector, so the avatar turns only around the vertical axis.
		if (!x) { targetDirection.x = fromDirection.x; }
		if (!y) { targetDirection.y = fromDirection.y; }
		if (!z) { targetDirection.z = fromDirection.z; }
	}
	
	void Idle ()
	{
		moving = false;
		float directionAngle = 0f;
		if (AllowRotationWhileIdling && facingTarget != null && rotationTransform != null) {
			Vector3 fromDirection = rotationTransform.forward;
			
			// Measured from this object's position, not from rotationTransform.
			Vector3 toDirection = facingTarget.position - transform.position;
			
			ApplyAxes(fromDirection, ref toDirection);
			
			// Turns by at most avatarRotatingSpeed times deltaTime radians per frame; a magnitude
			// step of 0 keeps the vector's length.
			Vector3 updatedFacingDirection = Vector3.RotateTowards (fromDirection, toDirection, avatarRotatingSpeed * Time.deltaTime, 0.0f);
			rotationTransform.forward = updatedFacingDirection;
			directionAngle = Vector3.Angle(rotationTransform.forward, toDirection);
		}

		float currentSpeed = avatarAnimator.GetFloat (AVATAR_SPEED_ID);
		// Speed decays by avatarMovingSpeed per second but never below angle/90, capped at 0.5. A
		// 45° turn still left keeps Speed at 0.5, and an 18° turn keeps it at 0.2.
		float targetSpeed = Mathf.Max(Mathf.Clamp(directionAngle / 90f, 0f, 0.5f), currentSpeed - avatarMovingSpeed * Time.deltaTime);
		if (Mathf.Abs (targetSpeed - currentSpeed) > Mathf.Epsilon) {
			avatarAnimator.SetFloat (AVATAR_SPEED_ID, targetSpeed);
        }
    }

	public void MoveTowards (Vector3 target)
	{
		moving = true;
		Vector3 fromPosition = positionTransform.position;

		// With time paused, the avatar is marked moving but nothing else changes, which avoids a
		// SmoothDamp over zero time.
		if (Time.deltaTime <= 0f) {
			return;
		}

		// Correct for too long distance
		float maxDistSqr = maxDistance * maxDistance;
		if (Mathf.Abs(maxDistance) > Mathf.Epsilon
			&& Vector3.SqrMagnitude (fromPosition - target) > maxDistSqr) {

			// With maxDistance 5, the avatar lands 4.75 units from the target on the line between
			// them. Speed and Direction are not updated that frame.
			Vector3 tooFarAwayCorrectedPosition = target - ((target - fromPosition).normalized * maxDistance) * 0.95f;
			this.positionTransform.position = tooFarAwayCorrectedPosition;

			previousPosition = fromPosition;
			return;
		}

		// With followTarget off, the position stays put, and the step measured below is how far
		// something else moved the avatar since the last call.
		Vector3 smoothDampedPosition = followTarget ? Vector3.SmoothDamp(fromPosition, target, ref velocity, moveSmoothDamp, moveMaxVelocity) : fromPosition;

		// Determine move direction
		Vector3 moveDirection = smoothDampedPosition - (followTarget ? fromPosition : previousPosition); 

		// ... and its length
		float targetSpeed = moveDirection.magnitude;

		// Set direction (now that moveDirection is queried for velocity and direction (smooth modifier for positioning as well)
		Vector3 fromDirection = rotationTransform.forward;

		// Set avatar speed animation attributes
		const float MAX_SPEED_UP = 2f;
		float maxSpeedUpPerFrame = MAX_SPEED_UP * Time.deltaTime;
		float oldSpeed = avatarAnimator.GetFloat (AVATAR_SPEED_ID);
		// For example, a 0.02-unit step times 30 gives a target of 0.6; Speed moves toward min(1,
		// that) by at most 2 per second.
		float speedUp = Mathf.Clamp(Mathf.Min(1f, targetSpeed * avatarMovingSpeed) - oldSpeed, -maxSpeedUpPerFrame, maxSpeedUpPerFrame);

		float newSpeed = oldSpeed + speedUp;
		avatarAnimator.SetFloat (AVATAR_SPEED_ID, newSpeed);

		// Rotation while moving
		if (AllowRotationWhileMoving) {
			Vector3 toDirection = moveDirection;
			// The turn per frame is proportional to the distance moved, so a step of zero length
			// does not rotate the avatar here.
			Vector3 updatedDirection = Vector3.RotateTowards (fromDirection, toDirection, targetSpeed * avatarRotatingSpeed, 0.0f);

			ApplyAxes(fromDirection, ref updatedDirection);

			rotationTransform.forward = updatedDirection;
			float directionAngle = Vector3.Angle (fromDirection, toDirection);
			// The sign comes from which side of the new facing the old one lies on, so left and
			// right turns give opposite signs. Dividing by 90 maps a 90° turn to ±1.
			directionAngle *= Vector3.Dot(rotationTransform.right, fromDirection) >= 0 ? -1 : 1;

			avatarAnimator.SetFloat (AVATAR_DIRECTION_ID, directionAngle / 90f);
		} else {
			avatarAnimator.SetFloat (AVATAR_DIRECTION_ID, 0f);
		}

		// Move
		if (followTarget) {
			// Moves five times the smoothed step, scaled by world x scale, but never past the
			// target.
			Vector3 moveVector = moveDirection * 5f * transform.lossyScale.x;
			if(moveVector.sqrMagnitude > Vector3.SqrMagnitude(target - fromPosition)) {
				moveVector = target - fromPosition;
			}
			positionTransform.position += moveVector;
		}

		previousPosition = fromPosition;
	}

	internal void SetTargetX (float x)
	{
		targetPosition.x = x;
	}
}
