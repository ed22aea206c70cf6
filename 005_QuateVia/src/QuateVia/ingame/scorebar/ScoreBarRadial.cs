/*
 * Shows trial progress as a radial meter whose green and red fillers are the correct and wrong
 * counts as fractions of MaxValue. EndTrial decides, per progress type, whether the trial adds a
 * step, starts a delayed increment coroutine and recomputes MaxValue from the trials left.
 * WrongClick adds red steps for single-choice trials. Correct steps can also queue a pointer
 * position that Update turns into a particle trail flying to the meter. Initialize must run first
 * to set MaxValue and the progress type.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using UnityEngine.UI;
using QuateVia.game;

namespace QuateVia.ingame.scorebar {
	public class ScoreBarRadial : MonoBehaviour, ScoreBarSystem {
		private static readonly int ANIM_TRIGGER_JUMP = Animator.StringToHash("jump");
		private static readonly int ANIM_TRIGGER_ROLL = Animator.StringToHash("roll");
		private static readonly int ANIM_TRIGGER_SAD = Animator.StringToHash("sad");
		private static readonly int ANIM_TRIGGER_DANCE = Animator.StringToHash("dance");

		private static readonly int ANIM_TRIGGER_INCREASE = Animator.StringToHash("increase");
		private static readonly int ANIM_TRIGGER_WRONG = Animator.StringToHash("wrong");

		public Image filler;
		public Image redFiller;

		public Animator radialAnimator;
		public Animator starAnimator;

		int _currentValue;
		int _currentWrongValue;

		public ParticleSystem particles;
		/// <summary>
		/// Each entry is one live trail; Update moves it toward the meter and removes it once it is
		/// close.
		/// </summary>
		private List<ClickPos> clickPositions = new List<ClickPos>();
		/// <summary>
		/// One shared wait object is reused for every increment instead of allocating a new one.
		/// </summary>
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		private ScoreMeterProgressType progressType;

		public Camera guiCam;

		private class ClickPos {
			public Vector3 position;
			public float time;
			public Vector3 speed;
			public float emitValue;
			public ClickPos(Vector3 position) {
				this.position = position;
			}
		}

		/// <summary>
		/// Setting either count refreshes its filler and logs an error if the two counts together
		/// exceed MaxValue; nothing is clamped.
		/// </summary>
		private int CurrentValue {
			get { return _currentValue; }
			set {
				_currentValue = value;
				UpdateCorrectValue();
				SanityCheck();
			}
		}

		private int CurrentWrongValue {
			get { return _currentWrongValue; }
			set {
				_currentWrongValue = value;
				UpdateWrongValue();
				SanityCheck();
			}
		}

		private int MaxValue { get; set; }

		public virtual bool scoreBarActsAsReplayButton {
			get { return false; }
		}
		
		public virtual bool IgnorePracticeTrials { get; set; }

		public void Start() {
			if (this.guiCam == null) {
				this.guiCam = Game.GetGUICamera();
				if (this.guiCam == null) {
					this.guiCam = Camera.main;
				}
			}
		}

		private void UpdateCorrectValue() {
			// For example, 3 correct out of MaxValue 10 fills 0.3 of the circle.
			filler.fillAmount = (float) _currentValue / MaxValue;
		}
		
		private void UpdateWrongValue() {
			if (redFiller == null)
				return;
			redFiller.fillAmount = (float) _currentWrongValue / MaxValue;
		}

		private void SanityCheck() {
			if (CurrentValue + CurrentWrongValue > MaxValue) {
				Debug.LogErrorFormat("Score bar filled overboard. Problem with adaptation trialsLeft?\nCorrect: {0}, Wrong: {1}, Max: {2}", CurrentValue, CurrentWrongValue, MaxValue);
			}
		}
		
		public void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft) {
			// Starts at the correct count and gains one when this trial counts, because
			// CurrentValue itself rises only later in IncreaseValue.
			int LastMaxValue = CurrentValue;
			switch (progressType) {
					case ScoreMeterProgressType.ONLY_CORRECT:
					case ScoreMeterProgressType.CORRECT_AND_INCORRECT:
						// Only first-try correct answers with feedback count; a wrong
						// multiple-choice answer adds a red step, and single-choice wrongs are
						// counted in WrongClick instead.
						if (result == TrialResult.CorrectOnFirst && correctFeedback!= TrialCorrectFeedback.NONE) {
							CorrectClick();
							LastMaxValue++;
							break;
						}
						if (result == TrialResult.Wrong && redFiller != null && wrongFeedback != TrialWrongFeedback.NONE) {
							if (isMultipleChoiseTrial)
								CurrentWrongValue++;
						}
						break;
					case ScoreMeterProgressType.ALL:
						if (result == TrialResult.Undetermined || result == TrialResult.CorrectOnFirst || result == TrialResult.Wrong) {
							CorrectClick();
							LastMaxValue++;
						}
						break;
			}
			// For example, 3 correct before this trial plus this one gives 4; with 2 wrong and 5
			// trials left, MaxValue becomes 11.
			MaxValue = trialsLeft + LastMaxValue + CurrentWrongValue;
		}

		public void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType) {
			this.progressType = progressType;
			this.MaxValue = trialCount;
			CurrentValue = 0;

			if (redFiller != null) {
				CurrentWrongValue = 0;
			}
		}

		public void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial) {

		}
		/// <summary>
		/// Random.Range with integers excludes the upper bound, so this picks jump or roll.
		/// </summary>
		private void CorrectClick() {
			// star animator
			switch (UnityEngine.Random.Range(0, 2)) {
				case 0: starAnimator.SetTrigger(ANIM_TRIGGER_JUMP); break;
				case 1: starAnimator.SetTrigger(ANIM_TRIGGER_ROLL); break;
			}
			
			// A trail starts at the pointer's world position, and only when the default reward is
			// not coin collecting.
			if (GameSettings.rewardSettings.defaultReward != Reward.RewardType.CollectCoins) {

				var position = this.guiCam.MouseToWorldPoint();
				clickPositions.Add(new ClickPos(position));
			}

			StartCoroutine(this.IncreaseValue(0.2f));
		}

		/// <summary>
		/// The count rises 0.3 s after the click, once the increase animation has started; the red
		/// filler is redrawn too because EndTrial may have changed MaxValue in the meantime.
		/// </summary>
		public IEnumerator IncreaseValue(float waitTime) {
			yield return new WaitForSeconds(waitTime);

			// radial animator
			radialAnimator.SetTrigger(ANIM_TRIGGER_INCREASE);

			yield return wait;

			CurrentValue++;
			UpdateWrongValue();
		}

		public void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial) {
			// star animator
			starAnimator.SetTrigger(ANIM_TRIGGER_SAD);
			radialAnimator.SetTrigger(ANIM_TRIGGER_WRONG);

			switch (progressType) {
				case ScoreMeterProgressType.CORRECT_AND_INCORRECT:
					// A red step is added only when a single-choice trial turns Wrong, so repeated
					// wrong clicks on the same trial count once.
					if (!isMultipleChoiseTrial) {
						if (redFiller != null) {
							if (trialResultBefore != TrialResult.Wrong) {
								if (trialResultAfter == TrialResult.Wrong) {

									CurrentWrongValue++;
									UpdateCorrectValue();
								}
							}
						}
					}
					break;
			}
		}

		public void UndeterminedTrial() {
			switch (UnityEngine.Random.Range(0, 2)) {
				case 0: starAnimator.SetTrigger(ANIM_TRIGGER_JUMP); break;
				case 1: starAnimator.SetTrigger(ANIM_TRIGGER_ROLL); break;
			}
		}

		public void LevelFinished() {
		}

		public void PlayVictorySequence() {
			starAnimator.SetTrigger(ANIM_TRIGGER_DANCE);
		}

		/// <summary>
		/// Steps every trail at a fixed 1/80 s rate using unscaled time, so trails keep moving when
		/// the time scale is zero; a 0.05 s frame emits about four particles per trail.
		/// </summary>
		void Update() {
			var targetPosition = transform.position;

			float maxTime = 0.15f;
			float emitRate = 1f / 80f;
			float maxEmitDistance = 0.1f;

			for (int i=0; i<clickPositions.Count; i++) {
				var clickPos = clickPositions[i];

				clickPos.emitValue += Time.unscaledDeltaTime;

				while (clickPos.emitValue > emitRate) {
					clickPos.emitValue -= emitRate;

					clickPos.time += emitRate;

					// SmoothDamp with a 0.15 s smoothing time and max speed 100 pulls the trail
					// toward the meter one emit step at a time.
					var position = Vector3.SmoothDamp(clickPos.position, targetPosition, ref clickPos.speed, maxTime, 100f, emitRate);

					clickPos.position = position;

					ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
					// Particles take the meter's depth so they are drawn in its plane.
					emitParams.position = new Vector3(position.x, position.y, targetPosition.z);
					emitParams.velocity = UnityEngine.Random.insideUnitSphere * maxEmitDistance;
					emitParams.startSize = 0.1f;
					emitParams.startLifetime = maxTime;
					emitParams.startColor = Color.white;

					particles.Emit(emitParams, 1);

				// Within about 0.22 units of the meter the trail is removed; i-- keeps the loop on
				// the entry that shifted into this slot, and the break stops emitting for the
				// removed trail.
				if ((clickPos.position - targetPosition).sqrMagnitude < 0.05f) {
					clickPositions.RemoveAt(i);
					i--;
							break;
						}
					}
				}
		}
	}
}
