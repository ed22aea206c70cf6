/*
 * Drives the player character through the ladder floors as a small state machine. Climb, Fall and
 * ClimbTop request a move through MoveGhost, which starts only from IDLE and first glides to the
 * ladder nearest the clicked item. Every tween coroutine ends by calling GhostMoveCompleted, which
 * picks the next step from currentMoveType, so steps chain until the state returns to IDLE.
 * LadderGame supplies the floors, the current floor id and ladder positions, and climbing raises
 * CurrentFloorId.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;
using QuateVia.sound;

namespace QuateVia.ingame.laddergame
{
	public class Ghost : MonoBehaviour
	{
		public enum GhostState
		{
			IDLE,
			MOVING,
			CLIMBING,
			FALLING
		};

		public enum MoveType
		{
			NONE,
			CLIMB,
			FALL,
			CLIMB_TOP
		};

		bool _playAdhdEffects = false;
		GhostState _state = GhostState.IDLE;
		bool _jumping = false;

		[SerializeField] float ghostMoveSpeed = 2f;
		/// <summary>
		/// Tween durations are distance divided by Speed, so motion runs at constant speed: a glide
		/// of 1 unit takes 0.5 s at the default 2, or about 0.33 s while ADHD effects play.
		/// </summary>
		public float Speed {
			get {
				if (PlayAdhdEffects) {
					return ghostMoveSpeed * 1.5f;
				}
				return ghostMoveSpeed;
			}
		}

		public GhostState State
		{
			get
			{
				return _state;
			}
			private set
			{
				_state = value;
			}
		}
		
		public bool PlayAdhdEffects
		{
			get
			{
				return _playAdhdEffects;
			}
			set
			{
				// Acts only on a change, so repeated sets do not restart the sound, animation or
				// particles.
				if (value != _playAdhdEffects) {
					if (value) {
						IsJumping = false;
					}
					_playAdhdEffects = value;
					var main = adhdParticles.main;
					if (value) {
						if (adhdAudioEffect != null) {
							SoundEngine.Instance.Play(adhdAudioEffect);
						}
						rootAnimation.Play(adhdAnimation.name);
						main.loop = true;
						adhdParticles.Play(false);
					}
					else {						
						rootAnimation.Stop(adhdAnimation.name);
						// Stop, rewind and sample put the ghost back in the clip's first pose, and
						// the tint is reset to white; looping is turned off so the particles stop
						// after their current cycle.
						rootAnimation.Rewind(adhdAnimation.name);
						rootAnimation.Sample();
						GetComponentInChildren<SpriteRenderer>().color = Color.white;
						main.loop = false;
					}
				}
			}
		}

		public bool IsJumping
		{
			get
			{
				return _jumping;
			}
			set
			{
				// Ignored while ADHD effects play. Turning jumping off only switches the wrap mode
				// to Once instead of stopping the clip.
				if (!PlayAdhdEffects && _jumping != value)
				{
					_jumping = value;
					if (value)
					{
						rootAnimation.Play(jumpingAnimation.name);
					}
					else
					{
						rootAnimation.wrapMode = WrapMode.Once;
					}
				}
			}
		}

		public LadderGame game;
		public GhostEyes eyes;
		public AudioClip fallingSound;

		[SerializeField]
		AudioClip adhdAudioEffect = null;

		[SerializeField]
		Animation rootAnimation = null;

		[SerializeField]
		ParticleSystem adhdParticles = null;
		[SerializeField]
		ParticleSystem stunnedParticles = null;
		[SerializeField]
		Animation stunnedAnimation = null;

		[Header("Animations")]
		[SerializeField]
		AnimationClip adhdAnimation = null;
		[SerializeField]
		AnimationClip jumpingAnimation = null;

		public IEnumerator PlayStunEffect()
		{
			// Particles are replayed only when a stunned animation is assigned; the 1.5 s wait
			// matches the length of the eye spin.
			if (stunnedAnimation != null) {
				stunnedParticles.Clear();
				stunnedParticles.Play();
				stunnedAnimation.Stop();
				stunnedAnimation.Rewind();
				stunnedAnimation.Play();
			}
			eyes.Spin(1.5f);
			yield return new WaitForSeconds(1.5f);
		}

		public bool GhostIdle()
		{
			return State == GhostState.IDLE;
		}

		// 2. climb
		protected internal IEnumerator Climb()
		{
			this.MoveGhost(this.game.ClickedItem.gameObject, MoveType.CLIMB);
			while (!GhostIdle())
			{
				yield return null;
			}
		}

		// 4.1.1.1. climbtop
		protected internal IEnumerator ClimbTop()
		{
			yield return new WaitForSeconds(0.5f);
			// ADHD effects stay on for the whole run, so every climb uses the faster speed, and
			// they are turned off once the ghost is IDLE on the last floor.
			PlayAdhdEffects = true;
			this.MoveGhost(this.game.ClickedItem.gameObject, MoveType.CLIMB_TOP);
			while (!GhostIdle())
			{
				yield return null;
			}
			PlayAdhdEffects = false;
		}

		// 3. fall
		protected internal IEnumerator Fall()
		{
			this.MoveGhost(this.game.ClickedItem.gameObject, MoveType.FALL);
			while (!GhostIdle())
			{
				yield return null;
			}
		}

		// state FALLING only
		IEnumerator PlayGhostFalling()
		{
			if (this.State != GhostState.FALLING)
			{
				Debug.LogError("Unexpected ghost state: " + this.State);
			}
			else
			{
				// Climb a bit
				float climbDistance = 0.33333334f;
				// The ghost rises by climbDistance and drops back by the same amount, then stays
				// stunned; the falling sound is skipped when the feedback settings repeat the
				// sound after a wrong answer.
				GoKitLite.Tween climbingTween = GoKitLite.instance.positionTo(transform, climbDistance / Speed, transform.position + (Vector3.up * climbDistance));
				climbingTween.setEaseFunction(GoKitLiteEasing.Quintic.EaseOut);
				while(GoKitLite.instance.isTweenActive(climbingTween.getId()))
				{
					yield return null;
				}

				GoKitLite.Tween fallingTween = GoKitLite.instance.positionTo(transform, climbDistance / Speed, transform.position + (Vector3.down * climbDistance));
				fallingTween.setEaseFunction(GoKitLiteEasing.Quintic.EaseIn);
				if (!this.game.trialBehaviour.feedback.repeatSoundAfterWrong)
				{
					SoundEngine.Instance.Play(this.fallingSound);
				}
				while(GoKitLite.instance.isTweenActive(fallingTween.getId()))
				{
					yield return null;
				}
				yield return StartCoroutine(PlayStunEffect());
			}
			// Also called on the error path, so the move chain still finishes.
			GhostMoveCompleted(transform);
		}

		protected MoveType currentMoveType = MoveType.NONE;

		public IEnumerator MoveTo(GameObject target)
		{
			this.MoveGhost(target, MoveType.NONE);
			// Unlike Climb and Fall, this waits only until the ghost has left IDLE, not until the
			// move ends.
			while (GhostIdle())
			{
				yield return null;
			}
		}

		private void MoveGhost(GameObject target, MoveType type)
		{
			if (this.State != GhostState.IDLE)
			{
				return;
			}
			Vector3 moveTarget;
			// The last floor has no ladders, so the ghost glides straight to the target's x at its
			// own height.
			if (!this.game.GetFloor(this.game.CurrentFloorId).IsLastFloor)
			{
				moveTarget = this.game.FindClosestLadder(target.transform.position);
			}
			else
			{
				moveTarget = new Vector3(target.transform.position.x, this.transform.position.y, this.transform.position.z);
			}
			currentMoveType = type;
			StartCoroutine(PlayGhostHorizontalMoving(moveTarget));
		}
		
		private void GhostMoveCompleted(Transform objTransform)
		{
			// Stop all ghost actions when game ended
			if (game.levelEnded)
			{
				return;
			}

			if (currentMoveType == MoveType.NONE)
			{
				this.State = GhostState.IDLE;
			}
			else if (currentMoveType == MoveType.CLIMB)
			{
				currentMoveType = MoveType.NONE;
				StartCoroutine(PlayGhostClimbing());
			}
			else if (currentMoveType == MoveType.FALL)
			{
				currentMoveType = MoveType.NONE;
				this.State = GhostState.FALLING;
				StartCoroutine(PlayGhostFalling());
			}
			else if (currentMoveType == MoveType.CLIMB_TOP)
			{
				// ClimbTop alternates gliding and climbing: after each climb it glides to the
				// nearest ladder on the new floor, and it returns to IDLE only on the last floor.
				if (this.State == GhostState.CLIMBING)
				{
					Floor lastFloor = this.game.GetFloor(this.game.CurrentFloorId);
					if (lastFloor == null)
					{
						Debug.LogError("Cannot find last floor: " + this.game.CurrentFloorId);
						currentMoveType = MoveType.NONE;
						this.State = GhostState.IDLE;
						return;
					}
					if (lastFloor.IsLastFloor)
					{
						currentMoveType = MoveType.NONE;
						State = GhostState.IDLE;
						return;
					}

					Vector3 moveTarget = this.game.FindClosestLadder(transform.position);
					StartCoroutine(PlayGhostHorizontalMoving(moveTarget));
				}
				else if (this.State == GhostState.MOVING)
				{
					StartCoroutine(PlayGhostClimbing());
				}
			}
		}

		private IEnumerator PlayGhostClimbing()
		{
			// The floor id is raised before the tween, so FindClosestLadder and the last-floor
			// check in GhostMoveCompleted already see the floor being climbed to.
			this.game.CurrentFloorId++;
			this.State = GhostState.CLIMBING;

			GoKitLite.Tween climbingTween = GoKitLite.instance.positionTo(transform, Floor.logicalHeight / Speed, transform.position + (Vector3.up * Floor.logicalHeight)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			int climbingTweenId = climbingTween.getId();
			while(GoKitLite.instance.isTweenActive(climbingTweenId))
			{
				yield return null;
			}
			
			GhostMoveCompleted(transform);
		}

		private IEnumerator PlayGhostHorizontalMoving(Vector3 position)
		{
			this.State = GhostState.MOVING;

			float distance = Mathf.Abs(transform.position.x - position.x);
			// With no horizontal distance, the next step runs at once without a tween.
			if (distance <= Mathf.Epsilon)
			{
				GhostMoveCompleted(transform);
				yield break;
			}

			GoKitLite.Tween glidingTween = GoKitLite.instance.positionTo(transform, distance / Speed, position).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			int glidingTweenId = glidingTween.getId();
			while(GoKitLite.instance.isTweenActive(glidingTweenId))
			{
				yield return null;
			}
			GhostMoveCompleted(transform);
		}
	}
}
