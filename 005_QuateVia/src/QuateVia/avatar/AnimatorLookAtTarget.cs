/*
 * Feeds the Animator's inverse kinematics on each IK pass. It turns the head and body toward
 * lookAtTarget and pins each hand to its target transform when one is assigned. After
 * StartLookingAt, the look point trails the target through SmoothDamp instead of snapping to it.
 * SetCurrentLookAtTargetPos lets a caller place that trailing point directly.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
	public class AnimatorLookAtTarget : MonoBehaviour
	{
		public Animator animator;

		[Header("Look At IK Target")]
		public float lookAtWeight = 1f;
		public float lookAtBodyWeight = 0.5f;
		public float lookAtHeadWeight = 1f;
		[FormerlySerializedAs("target")]
		public Transform lookAtTarget;

		[Header("Hand IK Targets")]
		public Transform leftHandIKTarget;
		public Transform rightHandIKTarget;

		private Vector3 currentLookAtTargetPos;
		private Vector3 headVelocity;
		/// <summary>
		/// Smoothing time handed to SmoothDamp; larger values make the head catch up more slowly.
		/// </summary>
		private float headTrackingTime = 1;

		private bool animatedLookAt;
		public float leftHandIKWeight = 1f;
		public float rightHandIKWeight = 1f;


		public void StartLookingAt(Transform target, float headTrackingTime)
		{
			// With no earlier target, the trailing point starts on the new target so the head does
			// not sweep in from an old position. Otherwise it glides from where it was looking,
			// with its velocity reset to zero below.
			if (lookAtTarget == null)
			{
				currentLookAtTargetPos = target.position;
			}

			this.lookAtTarget = target;
			headVelocity = Vector3.zero;
			this.headTrackingTime = headTrackingTime;
			// Nothing in this class sets this back to false, so once started, the smoothed look
			// stays on.
			animatedLookAt = true;
		}

		public void SetCurrentLookAtTargetPos(Vector3 pos)
		{
			currentLookAtTargetPos = pos;
		}

		void Start()
		{
			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
				if (animator == null)
				{
					Debug.LogWarning("Didn't find Animator for AnimatorLookAtTarget!");
					enabled = false;
					return;
				}
			}
		}

		/// <summary>
		/// Callback for setting up animation IK (inverse kinematics).
		/// </summary>
		void OnAnimatorIK(int layerIndex)
		{
			if (lookAtTarget != null)
			{
				if (animatedLookAt)
				{
					currentLookAtTargetPos = Vector3.SmoothDamp(currentLookAtTargetPos, lookAtTarget.position, ref headVelocity, headTrackingTime);
					animator.SetLookAtPosition(currentLookAtTargetPos);
				}
				else
				{
					animator.SetLookAtPosition(lookAtTarget.position);
				}
				// The eyes get weight 0, and the clamp weight of 0.5 limits the look to half of
				// its possible range.
				animator.SetLookAtWeight(lookAtWeight, lookAtBodyWeight, lookAtHeadWeight, 0.0f, 0.5f);
			}
			// Set the left hand target position and rotation, if one has been assigned
			if (leftHandIKTarget != null)
			{
				animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandIKTarget.position);
				animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandIKTarget.rotation);
				animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, leftHandIKWeight);
				animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, leftHandIKWeight);
			}
			// Set the right hand target position and rotation, if one has been assigned
			if (rightHandIKTarget != null)
			{
				animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandIKTarget.position);
				animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandIKTarget.rotation);
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, rightHandIKWeight);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rightHandIKWeight);
			}
		}
	}
}
