/*
 * Each physics step, moves the avatar's rigidbody toward the follow target plus offset, and drives
 * the walk animation from the resulting speed.
 */
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
	public class AvatarMover : FollowWithOffset
	{
		public float smoothTime = 0.4f;
		private float zPos;

		static readonly int AVATAR_SPEED_ID = Animator.StringToHash("Speed");
		private Animator avatarAnimator;

		public float currentSpeed { get; private set; }

		private Rigidbody body;


		void Start()
		{
			body = GetComponent<Rigidbody>();
			avatarAnimator = GetComponentInChildren<Animator>();
			body.velocity = Vector3.right;
		}

		void OnEnable()
		{
			zPos = transform.position.z;
			var startPos = transform.position + offset;
			startPos.z = zPos;
		
		}

		void FixedUpdate()
		{
			var targetPos = followTarget.position + offset;

			Vector3 movePos = targetPos - transform.position;

			// Velocity that would close the gap in smoothTime. It is recomputed every step, so
			// speed falls as the gap shrinks: a 2 m gap at 0.4 s gives 5 m/s.
			body.velocity = movePos / smoothTime;

			avatarAnimator.SetFloat(AVATAR_SPEED_ID, body.velocity.magnitude * 0.33f);
		}

	}
}
