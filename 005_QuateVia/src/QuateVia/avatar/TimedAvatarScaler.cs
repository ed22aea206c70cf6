/*
 * Scales the player's avatar, or only its head, by a multiplier for a set number of minutes and
 * then scales it back. ScalerTransition, advanced in Update each frame, makes these changes
 * smooth. The multiplier, duration, body part and start time live in _protoData, which is saved in
 * the player's progress settings. After a non-additive scene load, OnSceneLoaded finds the new
 * avatar and applies the scale again if the time has not run out. The active game module can
 * change or veto the scale through OnAvatarScale and is told through OnAvatarScaleFinished when
 * the component is destroyed. The component destroys itself when time runs out, the player
 * changes, or the avatar disappears.
 */
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf;
using QuateVia.player;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.avatar
{
	/// <summary>
	/// Does a smooth size change on the player's avatar tracked by PlayerAvatar on scene load
	/// and returns the avatar to its original size after the given time has elapsed.
	/// </summary>
	[DisallowMultipleComponent]
	public class TimedAvatarScaler: MonoBehaviour
	{
		/// <summary>
		/// Must be set, through ProtoData or StartScaler, before SetAvatar or a scene reload,
		/// because both read it without a null check.
		/// </summary>
		private ProtoTimedAvatarScaler _protoData;
		private GameObject avatar;
		private Transform targetTransform;
		/// <summary>
		/// The unscaled size the avatar returns to; CleanUp restores it when the component is
		/// destroyed.
		/// </summary>
		private Vector3 initialScale;
		/// <summary>
		/// Recorded when scaling starts and compared on each scene load to detect a change of
		/// player.
		/// </summary>
		private long playerId;
		/// <summary>
		/// Lets OnSceneLoaded skip a scene that loads on the same frame scaling was started, so the
		/// scale is not applied twice.
		/// </summary>
		private int scaleStartedOnFrame;
		private IAvatarScaler lastGameModule;
		public float transitionDuration = 1.5f;

		public ProtoTimedAvatarScaler ProtoData
		{
			get { return _protoData; }
			set { _protoData = value; }
		}
		/// <summary>
		/// If true, scaling-up and -down will be smoothed.
		/// </summary>
		public bool DoTransitions { get { return this.doTransitions; } set { this.doTransitions = value; } }
		private bool doTransitions = true;
		private ScalerTransition transition;
		/// <summary>
		/// A struct kept in a field, so Update and CancelTransitions change that field directly. A
		/// default value has active false, so nothing happens until one is assigned. Assigning a
		/// new transition replaces a running one without calling its finish action.
		/// </summary>
		private struct ScalerTransition
		{
			public bool active;
			private float timer;
			private float duration;
			private Vector3 startScale;
			private Vector3 endScale;
			private Action onFinishAction;

			public ScalerTransition(float duration, Vector3 startScale, Vector3 endScale, Action onFinishAction = null)
			{
				this.active = true;
				this.timer = 0;
				this.duration = duration;
				this.startScale = startScale;
				this.endScale = endScale;
				this.onFinishAction = onFinishAction;
			}

			public void Apply(Transform target, float deltaTime)
			{
				if (target == null)
				{
					Debug.Log("Target to scale not found. We're probably changing " + 
						"the scene, that might destroy the avatar before this " +
						"script is stopped.");
					return;
				}
				// Progress is elapsed time over duration. For example, with a duration of 1.5 and
				// 0.75 seconds elapsed, the ratio is 0.5 and SmoothStep eases each axis halfway.
				// Once the ratio reaches 1, the transition snaps to the end scale.
				timer += deltaTime;
				float lerp = timer / duration;
				if (lerp >= 1)
				{
					Finish(target);
					return;
				}
				Vector3 scale;
				scale.x = Mathf.SmoothStep(startScale.x, endScale.x, lerp);
				scale.y = Mathf.SmoothStep(startScale.y, endScale.y, lerp);
				scale.z = Mathf.SmoothStep(startScale.z, endScale.z, lerp);
				target.localScale = scale;
			}

			/// <summary>
			/// Runs at most once per transition because active is cleared first. It sets the exact
			/// end scale, and the finish action can be suppressed.
			/// </summary>
			public void Finish(Transform target, bool callOnFinishAction = true)
			{
				if (!active)
					return;
				active = false;

				if (target != null)
				{
					target.localScale = endScale;
				}
				if (callOnFinishAction && onFinishAction != null)
				{
					onFinishAction();
				}
			}
		}

		void Awake()
		{
			// Subscribe to OnSceneLoaded events so we can restore the avatar scale after a scene change.
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		/// <summary>
		/// Unsubscribes, stops the timer coroutine and restores the initial scale, then tells the
		/// module the scaling is over.
		/// </summary>
		void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			CleanUp();
			if (lastGameModule != null)
				lastGameModule.OnAvatarScaleFinished();
		}

		void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
		{
			// We do not want to continue when another scene is loaded on top of the current one.
			if (loadMode == LoadSceneMode.Additive)
				return;

			// Guards against applying the scale again in the same frame that StartScaler began it.
			if (Time.frameCount == scaleStartedOnFrame)
			{
				if (Game.IsDebugBuild)
					Debug.Log("Avatar already scaled on this frame!");
				return;
			}

			// Cleared before the logout check, so destroying the component here does not notify
			// the previous scene's module.
			lastGameModule = null;

			// Did we log out?
			if (PlayerHandler.CurrentPlayer == null || playerId != PlayerHandler.CurrentPlayer.playerID)
			{
				if (PlayerHandler.CurrentPlayer != null)
				{
					Debug.Log("Player ID change detected: " + playerId + " vs " +
						PlayerHandler.CurrentPlayer.playerID + ", removing avatar scaler..");
				}

				Destroy(this);
				return;
			}

			// Ends any running transition on the old target without its finish action, so a
			// pending scale-down does not destroy the component.
			CancelTransitions(false);

			// If false, the player avatar is not found, there is no point to
			// restart staying enlarged (luckily we won't check that again, always).
			if (!FindAvatar())
			{
				Debug.Log("Avatar could not be found after changing scene, still running...");
				return;
			}
			RefreshAvatarScale();
		}

		/// <summary>
		/// Takes the avatar's current size as the base and checks the saved start time. For
		/// example, with a start at 600 s and 2 minutes of duration, a current total of 700 s gives
		/// 100 elapsed, under 120, so the scale is applied again. At 730 s the setting is removed
		/// and the component destroyed.
		/// </summary>
		private void RefreshAvatarScale()
		{
			initialScale = targetTransform.localScale;
			lastGameModule = GameModule.FindModule();

			// Has the timer already run out?
			var elapsed = PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeSeconds - _protoData.startTimeStamp;

			if ((elapsed) > _protoData.durationInMinutes * 60)
			{
				// Remove the saved setting from the server.
				PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData);
				Destroy(this);
			}
			else
			{
				bool applyScale = true;
				var newTargetScale = _protoData.targetScaleMul.ProtoToVec3();
				// The module can change the multiplier through ref, or return false to leave the
				// avatar unscaled.
				if (lastGameModule != null)
					applyScale = lastGameModule.OnAvatarScale(ref newTargetScale, (AvatarBodyPart)_protoData.avatarBodyPart);

				if (applyScale)
				{
					// The multiplier is applied per axis and at once, with no transition. For
					// example, a size of (1,1,1) with (1.5,1.5,1) becomes (1.5,1.5,1).
					var beginScale = initialScale;
					beginScale.x *= newTargetScale.x;
					beginScale.y *= newTargetScale.y;
					beginScale.z *= newTargetScale.z;
					targetTransform.localScale = beginScale;
				}
			}
		}

		/// <summary>
		/// Uses the given object instead of searching for the active avatar, then applies the saved
		/// scale right away.
		/// </summary>
		public void SetAvatar(GameObject avatar)
		{
			this.avatar = avatar;
			SetupTargetTransform();
			RefreshAvatarScale();
		}

		/// <summary>
		/// Reuses whatever settings _protoData already holds. If no avatar is found, an error is
		/// logged and nothing starts.
		/// </summary>
		public void StartScaler(bool skipScaleUpTransition = false)
		{
			if (_protoData == null)
				_protoData = new ProtoTimedAvatarScaler();

			if (!FindAvatar(true))
				return;

			scaleStartedOnFrame = Time.frameCount;
			StartCoroutine(ScaleToSizeAndBack(0.0f, skipScaleUpTransition));
		}

		/// <summary>
		/// Overwrites the saved multiplier, duration and body part before starting.
		/// </summary>
		public void StartScaler(Vector3 targetScaleMul, float durationInMinutes, AvatarBodyPart targetBodyPart, float transitionDuration, bool skipScaleUpTransition = false)
		{
			if (_protoData == null)
				_protoData = new ProtoTimedAvatarScaler();

			_protoData.targetScaleMul = targetScaleMul.Vec3ToProto();
			_protoData.durationInMinutes = durationInMinutes;
			_protoData.avatarBodyPart = (byte)targetBodyPart;
			this.transitionDuration = transitionDuration;

			if (!FindAvatar(true))
				return;

			scaleStartedOnFrame = Time.frameCount;
			StartCoroutine(ScaleToSizeAndBack(0.0f, skipScaleUpTransition));
		}

		private void CleanUp()
		{
			StopAllCoroutines();
			CancelTransitions(true);
			if (avatar)
			{
				targetTransform.localScale = initialScale;
			}
		}

		public void CancelTransitions(bool callOnFinishAction = true)
		{
			transition.Finish(targetTransform, callOnFinishAction);
		}

		private bool FindAvatar(bool complain = false)
		{
			this.avatar = PlayerAvatar.FindActivePlayerAvatar();

			if (!avatar)
			{
				if (complain)
					Debug.LogError("Avatar with tag 'Player' could not be found!");

				targetTransform = null;
				return false;
			}

			SetupTargetTransform();

			return true;
		}

		/// <summary>
		/// A head lookup that fails logs an error and falls back to the avatar root, so
		/// targetTransform is set whenever avatar exists.
		/// </summary>
		private void SetupTargetTransform()
		{
			switch ((AvatarBodyPart)_protoData.avatarBodyPart)
			{
				case AvatarBodyPart.Avatar: default: targetTransform = avatar.transform; break;
				case AvatarBodyPart.Head: targetTransform = avatar.transform.FindTransformInChildrenIgnoreCase("Head"); break;
			}
			if (!targetTransform)
			{
				Debug.LogError("Body transform '" + (AvatarBodyPart)_protoData.avatarBodyPart + "' was not found!");
				targetTransform = avatar.transform;
			}
			if (targetTransform == null)
				Debug.LogError("Transform target not found");
		}

		IEnumerator ScaleToSizeAndBack(float delay, bool skipScaleUpTransition)
		{
			// Make sure the avatar is still there
			if (!avatar)
				yield break;

			playerId = PlayerHandler.CurrentPlayer.playerID;

			if (delay > 0.0f)
				yield return new WaitForSeconds(delay);

			// The start time combines total game time with the current module's elapsed time;
			// RefreshAvatarScale measures against this after scene loads.
			_protoData.startTimeStamp = PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeSeconds + 
				(float)ModuleTime.instance.elapsedModuleTime.TotalSeconds;

			// Save the size to the progress for restarting the effect after changing scene.
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.avatarScalerData, _protoData);

			bool applyScale = true;
			var newTargetScale = _protoData.targetScaleMul.ProtoToVec3();

			// Find active game module and notify it about the scale change.
			lastGameModule = GameModule.FindModule();
			if (lastGameModule != null)
				applyScale = lastGameModule.OnAvatarScale(ref newTargetScale, (AvatarBodyPart)_protoData.avatarBodyPart);

			// Remember current avatar size
			initialScale = targetTransform.localScale;

			if (applyScale)
			{
				var beginScale = initialScale;
				beginScale.x *= newTargetScale.x;
				beginScale.y *= newTargetScale.y;
				beginScale.z *= newTargetScale.z;
				if (DoTransitions && !skipScaleUpTransition)
					transition = new ScalerTransition(transitionDuration, initialScale, beginScale);
				else
					targetTransform.localScale = beginScale;
			}

			// Wait for the timer.
			yield return new WaitForSeconds(_protoData.durationInMinutes * 60);

			if (!avatar)
			{
				Destroy(this);
				yield break;
			}

			// If the player did not do anything while this timer was running,
			// scale back the avatar and remove the timer.
			if (applyScale)
			{
				// The scale-down starts from the current size; the component destroys itself only
				// when it finishes, and OnDestroy then restores initialScale.
				if (DoTransitions)
				{
					// Scale back the avatar.
					transition = new ScalerTransition(
						transitionDuration, targetTransform.localScale, initialScale,
						() => { Destroy(this); }
					);
				}
				else
				{
					targetTransform.localScale = initialScale;
					Destroy(this);
				}
			}
			else
			{
				Destroy(this);
			}

			// Remove the saved setting from the server.
			PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData);
		}

		// Update is called once per frame
		void Update()
		{
			if (transition.active)
				transition.Apply(targetTransform, Time.deltaTime);
		}
	}
}
