/*
 * Runs a reading minigame in which first-try correct answers add boost to a meter that drains
 * while a trial is active, and the boost sets the avatar's pumping speed and makes the meter
 * shake. Start sets the drain rate from the number of trials left, hooks the trial events and
 * starts the looping pump timeline. OnTrialActive starts the drain; OnTrialEnding stops it and
 * adds boost. Wrong clicks play a resting animation, and HideTrialItemsAfterDelay waits for it to
 * finish. The ending routine waits for the launch button or a timeout, then picks a good or bad
 * launch by accuracy, follows the rocket with the camera and stores a new distance record.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace QuateVia.ingame.rocketgame
{
	public class RocketGame : BaseTrialGame
	{
		/// <summary>
		/// World units along x per displayed meter; a rocket at x = 25 shows 20 m.
		/// </summary>
		private const float UNITS_PER_METER = 1.25f;

		/// <summary>
		/// Scales the drain rate in Update; 1 leaves boostDecaySpeed as computed in Start.
		/// </summary>
		[SerializeField] private float boostDecayMul = 1f;
		[Header("RocketGame")]
		[SerializeField] private GameObject distanceMeter = null;
		[SerializeField] private TMP_Text meterText = null;
		[SerializeField] private TMP_Text recordMeterText = null;
		[SerializeField] private Transform recordLine = null;
		[SerializeField] private Image boostMeterFill = null;
		[SerializeField] private Image boostMeterFillExtra = null;
		[SerializeField] private GameObject boostMeter = null;
		[SerializeField] private Transform backgroundSky = null;
		[SerializeField] private GameObject launchButton = null;
		private bool launchButtonPressed;

		/// <summary>
		/// Scrolling texture layers inside the two fill images, found in Start: the first RawImage
		/// in each fill and the one at child index 1.
		/// </summary>
		private RawImage fillPattern, fillPattern2, fillPatternExtra, fillPatternExtra2;

		[SerializeField] private Vector3 rocketHolderRaisedPos = Vector3.zero;
		[Header("Rocket")]
		[SerializeField] private Rocket rocket;
		[SerializeField] private Transform rocketHolder;

		[Header("Animations")]
		[SerializeField] private TimelineAsset pumpingAnim = null;
		[SerializeField] private TimelineAsset restingAnim = null;
		[SerializeField] private TimelineAsset goodEndingAnim = null;
		[SerializeField] private TimelineAsset badEndingAnim = null;
		[SerializeField] private Animator pumpAnimator = null;
		[SerializeField] private WearableItem remoteControlItem = null;
		private GameObject remoteControlObj;
		/// <summary>
		/// While true, Update sets the pump timeline's playback speed from the boost; it is cleared
		/// while the resting or ending animation plays.
		/// </summary>
		private bool isPumping = true;


		[Header("Camera")]
		[SerializeField] private Camera rocketCamera;
		[SerializeField] private float cameraOffset;
		[SerializeField] private float cameraTrackingSmooth = 0.3f;
		/// <summary>
		/// SmoothDamp velocities that UpdateCamera carries from frame to frame.
		/// </summary>
		private float cameraVelocityX;
		private float cameraVelocityY;
		private Camera mainCamera;

		private bool boostMeterIsDecaying;
		private float boostPerCorrectAnswer,
			boostDecaySpeed,
			boostAmount,
			shakeTimer,
			shakeTimer2;
		private Vector3 meterLocalPos;
		/// <summary>
		/// Read-only view of the boost; decay keeps it at 0 or more and answers cap it at 2, but
		/// SetBoostValue writes it unchecked.
		/// </summary>
		internal float BoostAmount => boostAmount;

		private PlayableDirector avatarDirector;
		/// <summary>
		/// Last whole-meter value written to meterText, so the text is only set again when the
		/// rounded distance changes.
		/// </summary>
		private int lastDistanceValue;
		/// <summary>
		/// Record distance in world units, as stored in player progress; 0 means no record yet.
		/// </summary>
		private float lastPlayerRecordDistance;

		private bool restingAnimPlaying;

		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = null;
			level = new GameLevel("RocketGame");
			level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
			level.settings.adaptationSettings.minItems = 3;

			ApplyFeedbackTestSettings(level);

			return level;
		}

		protected override void Start()
		{
			base.Start();

			// Older avatar models get a PlayableDirector added to their model instance; newer ones
			// already carry one in their children.
			if (!playerAvatar.IsNewAvatarModel)
			{
				avatarDirector = playerAvatar.ModelInstance.AddComponent<PlayableDirector>();
			}
			else
			{
				avatarDirector = playerAvatar.GetComponentInChildren<PlayableDirector>();
			}

			avatarDirector.timeUpdateMode = DirectorUpdateMode.GameTime;
			BindAvatarTimelineAndPlay(avatarDirector, pumpingAnim, loop: true);

			rocket.Game = this;

			launchButton.SetActive(false);
			boostMeter.SetActive(false);
			boostMeterFill.fillAmount = 0;
			boostMeterFillExtra.fillAmount = 0;
			meterLocalPos = boostMeter.transform.localPosition;
			distanceMeter.SetActive(false);

			fillPattern = boostMeterFill.GetComponentInChildren<RawImage>();
			fillPatternExtra = boostMeterFillExtra.GetComponentInChildren<RawImage>();
			fillPattern2 = boostMeterFill.transform.GetChild(1).GetComponent<RawImage>();
			fillPatternExtra2 = boostMeterFillExtra.transform.GetChild(1).GetComponent<RawImage>();


			backgroundSky.position = backgroundSky.position.WithX(rocketCamera.transform.position.x);

			mainCamera = Camera.main;

			trialBehaviour.trialEvents.TrialActiveEvent += OnTrialActive;
			trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;

			// The number of trials left sets the drain rate; a count of zero or less is logged and
			// treated as 5.
			int trialCount = adaptation.GetTrialsLeft();
			if (trialCount <= 0)
			{
				Debug.LogError("GetTrialsLeft() returned invalid value: " + trialCount);
				trialCount = 5;
			}
			// Capped at 30, so the drain rate never exceeds 0.05 + 30/150 = 0.25 per second.
			int curveTrialCount = Mathf.Min(trialCount, 30);

			boostPerCorrectAnswer = 0.2f;

			// More trials drain faster: 5 trials give 0.05 + 5/150 ≈ 0.083 boost per second, so a
			// full main bar (1.0) empties in about 12 s.
			boostDecaySpeed = 0.05f + curveTrialCount / 150f;

			// Starts at 0.3, worth one and a half correct answers.
			boostAmount = boostPerCorrectAnswer * 1.5f;

			ResolutionChange.Instance.AttachListener(OnResolutionChange);

			rocketHolder.LocalMoveTo(rocketHolderRaisedPos, 1f, false).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

			PlayLevelInstructionsAndStartTrial(1f);

			// The stored record places the record line directly at that x, and its label shows
			// meters; 50 units reads 40 m.
			lastPlayerRecordDistance = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.RocketGameRecord, 0f);

			if (lastPlayerRecordDistance > 0f)
			{
				recordLine.position = recordLine.position.WithX(lastPlayerRecordDistance);
				recordMeterText.SetText("{0} m", Mathf.RoundToInt(lastPlayerRecordDistance / UNITS_PER_METER));
			}
			else
			{
				recordLine.gameObject.SetActive(false);
			}
		}

		protected override void OnDestroy()
		{
			ResolutionChange.DetachListener(OnResolutionChange);
			base.OnDestroy();
		}

		private void OnResolutionChange()
		{
			// Meter local pos may change when resolution changes, so lets update it
			LayoutRebuilder.ForceRebuildLayoutImmediate(boostMeter.transform.parent as RectTransform);
			// Without this, the shake in LateUpdate would keep offsetting from an outdated rest
			// position.
			meterLocalPos = boostMeter.transform.localPosition;
		}

		private void OnTrialActive()
		{
			boostMeterIsDecaying = true;
		}

		/// <summary>
		/// Only a first-try correct answer stops the drain and adds 0.2 boost, capped at 2, which
		/// is a full main bar plus a full extra bar. Other results leave the drain running.
		/// </summary>
		private void OnTrialEnding()
		{
			if (trialResult != TrialResult.CorrectOnFirst)
				return;

			boostMeterIsDecaying = false;
			boostAmount = Mathf.Min(2f, boostAmount + boostPerCorrectAnswer);
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			// Lays the items out in a line, then shifts them all so the top of the highest one
			// sits 0.1 units below the top edge of the main camera's view.
			var items = (trialItemFactory as PositioningItemFactory).GenerateLineTrial(
			                                                                           activeTrial, 0,
			                                                                           itemBehaviour.ItemClicked);

			// Viewport y = 1, taken at the camera's distance along z, gives the world y of the top
			// screen edge; only y is used.
			Vector3 viewpointTopCenter = mainCamera.ViewportToWorldPoint(new Vector3(0f, 1f, -mainCamera.transform.position.z));
			float originalItemsTop = float.MinValue;

			foreach (var item in items)
			{
				Vector3 pos = item.transform.position;
				if (pos.y > originalItemsTop)
				{
					originalItemsTop = pos.y;
				}
			}

			float itemHeight = items[0].gameObject.GetBounds().size.y;

			// Example: top edge 5, item height 1, highest item at y 6 gives 5 − 0.5 − 0.1 − 6 =
			// −1.6, which moves every item down 1.6.
			float moveDiff = (viewpointTopCenter.y - itemHeight * 0.5f - 0.1f) - originalItemsTop; // This should be negative!
			foreach (var item in items)
			{
				Vector3 pos = item.transform.position;
				pos.y += moveDiff;
				item.transform.position = pos;
			}

			boostMeter.SetActive(true);

			SetTrialInstruction();
			PlayTrialInstruction();

			return activeTrial.Items;
		}

		protected override void Update()
		{
			base.Update();

			// Frames with zero deltaTime, such as paused ones, skip the drain, the readout and the
			// pattern scrolling.
			if (Time.deltaTime <= 0f) return;

			if (boostMeterIsDecaying)
			{
				boostAmount = Mathf.Max(0f, boostAmount - boostDecaySpeed * boostDecayMul * Time.deltaTime);
			}

			if (levelAnimPlaying)
			{
				// Only positive rocket x counts, rounded to whole meters.
				int distanceValue = Mathf.RoundToInt(Mathf.Max(0f, rocket.transform.position.x) / UNITS_PER_METER);

				if (lastDistanceValue != distanceValue)
				{
					meterText.SetText("{0} m", distanceValue);
					lastDistanceValue = distanceValue;
				}

			}

			if (isPumping)
			{
				// Speed is 1 + 5 × boost: at a boost of 0.3 the pump plays at 2.5×, and at 2 it
				// plays at 11×.
				avatarDirector.playableGraph.GetRootPlayable(0).SetSpeed((1f + boostAmount * 5f));
			}
			// The main bar shows 0 to 1 and the extra bar shows the part above 1, so a boost of
			// 1.4 gives 1 and 0.4. Below 1, the negative value leaves the extra bar empty.
			boostMeterFill.fillAmount = Mathf.Min(1f, boostAmount);
			boostMeterFillExtra.fillAmount = Mathf.Min(1f, boostAmount - 1f);

			// Fill pattern


			float offset = Mathf.Sin(Time.timeSinceLevelLoad * 3f) * 0.1f;
			// Each layer sways sideways on a sine or cosine and scrolls down at its own rate, with
			// the extra bar's layers faster, so the layers drift against each other.
			var rect = fillPattern.uvRect;
			rect.x = offset;
			rect.y -= Time.deltaTime * 0.5f;
			fillPattern.uvRect = rect;

			rect = fillPatternExtra.uvRect;
			rect.x = offset;
			rect.y -= Time.deltaTime;
			fillPatternExtra.uvRect = rect;

			offset = Mathf.Cos(Time.timeSinceLevelLoad * 3.5f) * 0.05f;
			rect = fillPattern2.uvRect;
			rect.x = offset + 0.6f;
			rect.y -= Time.deltaTime * 0.33f;
			fillPattern2.uvRect = rect;

			rect = fillPatternExtra2.uvRect;
			rect.x = offset + 0.6f;
			rect.y -= Time.deltaTime * 0.75f;
			fillPatternExtra2.uvRect = rect;
		}

		private void LateUpdate()
		{
			if (Time.deltaTime <= 0f) return;

			Transform meterRect = boostMeter.transform;


			// Above 0.8 the meter shakes. Its tilt amplitude grows with the boost beyond 0.8 and
			// reaches 1 degree at 1.8, while its position circles the stored rest position with
			// radius 1.
			if (boostAmount > 0.8f)
			{
				shakeTimer += Time.deltaTime * 50f;
				shakeTimer2 += Time.deltaTime * 40f;
				float angleMul = Mathf.Min(1f, boostAmount - 0.8f);

				meterRect.localEulerAngles = new Vector3(0f, 0f, angleMul * Mathf.Sin(shakeTimer));
				meterRect.localPosition = meterLocalPos + new Vector3(Mathf.Sin(shakeTimer2), Mathf.Cos(shakeTimer2));
			}
			else
			{
				meterRect.transform.localEulerAngles = Vector3.zero;
				meterRect.transform.localPosition = meterLocalPos;
			}

			// Runs in LateUpdate so it uses the rocket position after this frame's updates.
			UpdateCamera();
		}

		/// <summary>
		/// Called by the item behaviour on a wrong click; ignored while a resting animation is
		/// already running, so repeated wrong clicks don't stack routines.
		/// </summary>
		internal void WrongAnswerAnim()
		{
			if (!restingAnimPlaying)
			{
				StartCoroutine(RestingAnimationRoutine());
			}
		}

		private IEnumerator RestingAnimationRoutine()
		{
			restingAnimPlaying = true;

			// Wait until pumping anim ends
			avatarDirector.extrapolationMode = DirectorWrapMode.Hold;
			// Hold stops the looping pump at its last frame, and the loop waits for that, so the
			// resting clip starts from the end of a pump cycle.
			while (avatarDirector.time < avatarDirector.duration)
			{
				yield return null;
			}
			isPumping = false;

			EyeFollower eyes = playerAvatar.GetComponent<EyeFollower>();

			Vector3 originalLookAtOffset = eyes.lookAtOffset;

			// The eyes look down to the side during the rest; the original offset is restored
			// afterwards.
			eyes.lookAtOffset = new Vector3(-3.25f, -4f, -1f);

			PlayerAvatarExpressions.SetRandomSadExpression(1.5f);

			// The sigh starts 1 s in and lasts until about the end of the resting clip.
			EventScheduler.Instance.ScheduleEvent(() =>
			                                      {
				                                      PlayerAvatarExpressions.SetCurrentExpression("Sigh", (float) restingAnim.duration - 1f);

			                                      }, 1f);

			BindAvatarTimelineAndPlay(avatarDirector, restingAnim, loop: false);
			yield return new WaitForSeconds((float) restingAnim.duration);

			// Reset
			eyes.lookAtOffset = originalLookAtOffset;

			// Resumes the looping pump so Update drives its speed again.
			BindAvatarTimelineAndPlay(avatarDirector, pumpingAnim, loop: true);

			isPumping = true;
			restingAnimPlaying = false;
		}

		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
		{
			yield return StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, delay));

			// After any result other than a first-try correct answer, the flow waits until the
			// resting animation has finished.
			if (trialResult != TrialResult.CorrectOnFirst)
			{
				while (restingAnimPlaying)
				{
					yield return null;
				}
			}
		}

		protected override IEnumerator PlayEndingAnimationRoutine()
		{
			boostMeterIsDecaying = false;

			// A skipped level ends without any launch.
			if (levelWasSkipped) yield break;

			float timer = 3f;

			launchButton.SetActive(true);

			// Wait until player presses the launch button or a timeout happens
			while (!launchButtonPressed && timer > 0f)
			{
				timer -= Time.deltaTime;
				yield return null;
			}

			// As in the resting routine, the current pump cycle finishes before the timeline
			// switches.
			avatarDirector.extrapolationMode = DirectorWrapMode.Hold;
			while (avatarDirector.time < avatarDirector.duration)
			{
				yield return null;
			}

			launchButton.SetActive(false);
			isPumping = false;



			// Instantiate remote control item
			remoteControlObj = playerAvatar.WearItem(remoteControlItem.gameObject, false);

			var remoteRenderer = remoteControlObj.GetComponentInChildren<SkinnedMeshRenderer>();

			if (remoteRenderer != null)
			{
				remoteRenderer.shadowCastingMode = ShadowCastingMode.Off;
				// After 4.5 s, tweens blend shape 0 over 0.25 s, scaling the tween value by 100.
				GoKitLite.instance.customAction(remoteRenderer.transform, 0.25f, (tr, value) =>
				{
					remoteRenderer.SetBlendShapeWeight(0, value * 100f);
				}).setDelay(4.5f);
			}


			int trialsSeen = correctTrialsInLevel + wrongTrialsInLevel;

			// Accuracy is correct / (correct + wrong) and must exceed one half: 3 of 6 fails and 4
			// of 6 launches. If no trials were seen, accuracy counts as 0.
			float accuracy = trialsSeen > 0 ? (correctTrialsInLevel / (float) trialsSeen) : 0f;
			if (accuracy > 0.5f)
			{
				BindAvatarTimelineAndPlay(avatarDirector, goodEndingAnim, loop: false);

				playerAvatar.transform.LocalRotateTo(new Vector3(0f, -45f, 0f), 0.5f, true).setDelay(2f);

				yield return new WaitForSeconds((float) goodEndingAnim.duration * 0.65f);

				// levelAnimPlaying turns on the distance readout in Update and rocket tracking in
				// UpdateCamera.
				levelAnimPlaying = true;
				distanceMeter.SetActive(true);

				PlayerAvatarExpressions.SetCurrentExpression("Laugh", 2f);

				// Unparenting keeps the world pose, so the rocket flies free of the holder.
				rocket.transform.SetParent(null, true);

				yield return StartCoroutine(rocket.RocketLaunchRoutine());

				float playerDistance = Mathf.Max(0f, rocket.transform.position.x);

				// The record is compared and stored in world units and saved without triggering a
				// server save.
				if (playerDistance > lastPlayerRecordDistance)
				{
					PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.RocketGameRecord, playerDistance, DataChangeImportance.DoesNotTriggerSaveToServer);
					recordLine.position = recordLine.position.WithX(playerDistance);
					recordMeterText.SetText("{0} m", Mathf.RoundToInt(playerDistance / UNITS_PER_METER));
					recordLine.gameObject.SetActive(true);
				}

				yield return new WaitForSeconds(3f);
			}
			else
			{
				BindAvatarTimelineAndPlay(avatarDirector, badEndingAnim, loop: false);
				playerAvatar.transform.LocalRotateTo(new Vector3(0f, -45f, 0f), 0.5f, true).setDelay(2f);

				NewAvatarExpressions newExpressions = PlayerAvatarExpressions as NewAvatarExpressions;
				if (newExpressions != null)
				{
					newExpressions.expressionTransitionTime = 1f;
					EventScheduler.Instance.ScheduleEvent(() =>
					                                      {
						                                      newExpressions.SetCurrentExpression("Angry", 2f);

					                                      }, 6f);
					EventScheduler.Instance.ScheduleEvent(() =>
					                                      {
						                                      newExpressions.SetCurrentExpression("Shout", 1f);
						                                      playerAvatar.GetComponent<EyeFollower>().lookAt = null;
						                                      playerAvatar.GetComponent<EyeFollower>().lookAtPosition = Camera.main.transform.position + new Vector3(1f, 1f);

					                                      }, 9f);
				}


				rocketHolder.GetComponentInChildren<Collider>().enabled = true;
				yield return StartCoroutine(rocket.FailedLaunchRoutine());

				yield return new WaitForSeconds(2f);
			}

			// Stops rocket tracking and the distance readout.
			levelAnimPlaying = false;
		}


		private void UpdateCamera()
		{
			Transform cam = rocketCamera.transform;

			Vector3 camPos = cam.position;
			Vector3 rocketPos = rocket.transform.position;

			if (levelAnimPlaying)
			{
				// In flight the camera x follows the rocket rigidly at cameraOffset; after landing
				// it eases over 0.25 s. The y always smooths and is never set below 2.
				if(!rocket.IsLanded)
					camPos.x = rocketPos.x + cameraOffset;
				else
					camPos.x = Mathf.SmoothDamp(camPos.x, rocketPos.x + cameraOffset, ref cameraVelocityX, 0.25f, 10000f);
				camPos.y = Mathf.SmoothDamp(camPos.y, rocketPos.y, ref cameraVelocityY, cameraTrackingSmooth, 10000f);

				if (camPos.y < 2f)
					camPos.y = 2f;
			}

			cam.position = camPos;
			// The sky keeps the camera's x so it always stays behind the view.
			backgroundSky.position = backgroundSky.position.WithX(camPos.x);
		}

		/// <summary>
		/// Binds tracks by stream name: the "AvatarAnimator" Animator track to the avatar, "Pump"
		/// to pumpAnimator, and "Item" to the remote control object, which is null until worn. Loop
		/// selects the Loop wrap mode, otherwise None.
		/// </summary>
		private void BindAvatarTimelineAndPlay(PlayableDirector director, TimelineAsset timeline, bool loop)
		{
			foreach (var binding in timeline.outputs)
			{
				if (binding.outputTargetType == typeof(Animator) && binding.streamName.Equals("AvatarAnimator"))
				{
					director.SetGenericBinding(binding.sourceObject, playerAvatar.GetAnimator());
				}

				else if (binding.streamName.Equals("Pump"))
				{
					director.SetGenericBinding(binding.sourceObject, pumpAnimator);
				}

				else if (binding.streamName.Equals("Item"))
				{
					director.SetGenericBinding(binding.sourceObject, remoteControlObj);
				}
			}
			director.extrapolationMode = loop ? DirectorWrapMode.Loop : DirectorWrapMode.None;
			director.Play(timeline);
		}

		public void RemoteControlPressed()
		{
			SoundEngine.Instance.PlayClickEffect();

			// The ending routine polls this flag to stop waiting.
			launchButtonPressed = true;
		}

		public void SetBoostValue(float val)
		{
			// Overwrites the boost with no clamping.
			boostAmount = val;
		}
	}
}
