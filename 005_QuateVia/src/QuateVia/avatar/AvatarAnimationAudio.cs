/*
 * Plays footstep sounds through SoundEngine when the step callbacks fire, with volume following
 * the Animator's Speed parameter. When it sits beside a BaseAvatar, Start adds a copy with the
 * same settings to the avatar's model instance and destroys the original. Normal steps cycle
 * through footStepAudio in order and are skipped while the last one is still playing. In
 * GiantMode, which every instance shares, each step plays giantStepAudio at a randomly lowered
 * volume.
 */
using UnityEngine;
using QuateVia.avatar;
using QuateVia.sound;

namespace QuateVia.avatar
{
	public class AvatarAnimationAudio : MonoBehaviour
	{
		[Range(0, 1)] public float footStepVolume = 1;
		[Range(0, 1)] public float giantFootStepVolume = 1;
		public bool playFootSteps = true;
		public AudioClip[] footStepAudio;
		public AudioClip giantStepAudio;
		private int footStepIndex;
		private static int AVATAR_ANIMATION_SPEED_FLOAT_ID = Animator.StringToHash("Speed");

		public static bool GiantMode { get; set; }

		private PlayingSound lastPlayedSound;
		private Animator avatarAnimator;
		public bool pitchVariation = false;

		/// <summary>
		/// One-time setup. Runs after all objects are created (but not necessarily initialized).
		/// </summary>
		void Start()
		{
			// check models instance game object
			var avatar = GetComponent<BaseAvatar>();
			if (avatar != null)
			{
				var instance = avatar.ModelInstance.AddComponent<AvatarAnimationAudio>();
				// The clips go into a new array, so the added component does not share the
				// original's list.
				instance.footStepAudio = new AudioClip[footStepAudio.Length];
				for (int i = 0; i < footStepAudio.Length; i++)
				{
					instance.footStepAudio[i] = footStepAudio[i];
				}
				instance.giantStepAudio = giantStepAudio;
				instance.playFootSteps = playFootSteps;
				instance.footStepVolume = footStepVolume;
				instance.giantFootStepVolume = giantFootStepVolume;
				instance.pitchVariation = pitchVariation;
				Destroy(this);
			}
			avatarAnimator = GetComponentInChildren<Animator>();
		}

		public virtual void FootStep(int stepId) { }
		public virtual void FootStepEnd(int stepId) { }
		public virtual void FootStepBegin(int stepId)
		{
			if (playFootSteps && footStepAudio != null && footStepAudio.Length > 0)
			{
				var pitchOffset = pitchVariation ? Random.Range(0.9f, 1.1f) : 1;
				if (!GiantMode)
				{
					var playFootStep = lastPlayedSound == null || lastPlayedSound.isPlaying == false;
					if (playFootStep)
					{
						// scale footstep sound effect volume based on movement speed
						var volume = footStepVolume;
						if (avatarAnimator != null)
						{
							var speed = avatarAnimator.GetFloat(AVATAR_ANIMATION_SPEED_FLOAT_ID);
							// Clamping keeps slow steps audible and caps fast ones: Speed 0.2
							// gives 0.4 × footStepVolume, and Speed 2 gives the full
							// footStepVolume.
							speed = Mathf.Clamp(speed, 0.4f, 1f);
							volume = speed * footStepVolume;
						}
						lastPlayedSound = SoundEngine.Instance.Play(footStepAudio[footStepIndex], volume, pitchOffset);
						// Wraps round, so with three clips the order is 0, 1, 2, 0.
						footStepIndex = (footStepIndex + 1) % footStepAudio.Length;
					}
				}
				else
				{
					// scale footstep sound effect volume based on movement speed
					var volume = giantFootStepVolume;
					if (avatarAnimator != null)
					{
						var speed = avatarAnimator.GetFloat(AVATAR_ANIMATION_SPEED_FLOAT_ID);
						speed = Mathf.Clamp(speed, 0.4f, 1f);
						volume = speed * giantFootStepVolume;
					}
					// Giant steps ignore whether the last sound is still playing, so they can
					// overlap.
					lastPlayedSound = SoundEngine.Instance.Play(giantStepAudio, volume * Random.Range(0.75f, 1f), pitchOffset);
				}
			}
		}
	}
}
