/*
 * Drives phonology test trials. After the base trial start, and only if the level has not ended,
 * PlayTrial plays the instruction while items cannot be clicked. With a model, the items are shown
 * disabled and each active item's sounds play in turn, with the model sound before or after them.
 * Without a model, only the first target's sounds play. The hourglass pause flag is saved and
 * restored around the instruction, and trialAnimPlaying reports true while it plays.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.game.Logging;
using QuateVia.ingame;
using UnityEngine;

/// <summary>
/// Trial behaviour for PhonologyTest
/// </summary>
public class PhonologyTestTrialBehaviour : BaseTrialBehaviour {

	private new PhonologyTest module;
	private bool _instructionPlaying = false;

	public override bool trialAnimPlaying {
		get {
			return base.trialAnimPlaying || _instructionPlaying;
		}
		set { base.trialAnimPlaying = value; }
	}

	protected override void Start() {
		base.Start();
		this.module = baseModule as PhonologyTest;
	}

	/// <summary>
	/// Enables or disables interactions with the items. Note that disabling interactions using this method will have visual effects
	/// as in <see cref="SpriteTrialObject.AnimateDisable"/>
	/// </summary>
	/// <param name="enabled"><c>true</c> to enablle items.</param>
	private void SetItemsEnabled(bool enabled) {
		foreach (var trialObject in module.trialItemFactory.activeTrialObjects) {
			// Inactive objects are skipped; the cast expects SpriteTrialObject items.
			if (trialObject.isActiveAndEnabled) {
				(trialObject as SpriteTrialObject).IsDisabled = !enabled;
			}
		}
	}

	/// <summary>
	/// Plays the model sound and highlights the items where applicable
	/// </summary>
	/// <returns></returns>
	public IEnumerator PlayTrial() {
		_instructionPlaying = true;
		if (trialState == TrialState.Active && ItemsClickableStatus) {
			SetTrialItemsClickable(false);
		}

		// User may pause instructions with the pause button if there is one, this will mess with the hourglass
		var hourglassWasPaused = module.pauseTimeOutTimer;
		if (module.StopHourglassDuringInstruction) {
			module.pauseTimeOutTimer = true;
		}

		// When replayed outside an active trial, a half-second wait comes first.
		if (trialState != TrialState.Active) {
			yield return new WaitForSeconds(0.5f);
		}

		if (QuateVia.game.GameSettings.logging.fullLogs) {
			GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
		}

		if (module.HasModel) {
			SetItemsEnabled(false);

			if (module.PlayModelSoundFirst) {
				yield return StartCoroutine(module.PlayModelSound());
			}
			// Items play one after another, each waiting for its sounds to finish.
			for (int i = 0; i < module.trialItemFactory.activeTrialObjects.Count; i++) {
				if (module.trialItemFactory.activeTrialObjects[i].isActiveAndEnabled) {
					yield return StartCoroutine(PlayItem(module.trialItemFactory.activeTrialObjects[i]));
				}
			}
			if (!module.PlayModelSoundFirst) {
				yield return StartCoroutine(module.PlayModelSound());
			}
			// Items are enabled again only if the trial is still active, so not when it ended
			// during the sounds.
			if (trialState == TrialState.Active) {
				SetItemsEnabled(true);
			}
		} else {
			var targetItem = module.activeTrial.firstTarget;
			yield return StartCoroutine(module.PlaySounds(targetItem.ItemSounds));
		}
		if (QuateVia.game.GameSettings.logging.fullLogs) {
			GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
		}

		module.pauseTimeOutTimer = hourglassWasPaused;

		if (trialState == TrialState.Active) {
			SetTrialItemsClickable(true);
		}

		_instructionPlaying = false;
	}

	/// <summary>
	/// Left empty so the base routine does not make items clickable before PlayTrial does.
	/// </summary>
	protected override void SetTrialItemsClickableAfterTrialActive() {
		// Clickable is set in PlayTrial()
	}

	protected internal override IEnumerator StartTrialRoutine(float startDelay = 0f) {
		// Set before the base start, so the hourglass is already held during it whenever the
		// module stops it for instructions.
		module.pauseTimeOutTimer = module.StopHourglassDuringInstruction;
		yield return StartCoroutine(base.StartTrialRoutine(startDelay));

		if (!module.levelEnded) {
			if (module.StopHourglassDuringInstruction) {
				module.pauseTimeOutTimer = true;
			}
			yield return StartCoroutine(this.PlayTrial());
			// Cleared once the first instruction is done, whatever the flag was before.
			module.pauseTimeOutTimer = false;
		}
	}

	protected override IEnumerator PlayTrialEndAnimationRoutine() {
		// Checks every frame until the level animation is over, then runs the base end animation.
		while (module.levelAnimPlaying) {
			// Wait for the MPU to stop animating
			yield return null;
		}

		yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
	}

	/// <summary>
	/// Play one item
	/// </summary>
	/// <param name="trialObject">Trial object within which the itemsoundss reside</param>
	/// <returns></returns>
	private IEnumerator PlayItem(BaseTrialObject trialObject) {
		SpriteTrialObject spriteObject = trialObject as SpriteTrialObject;
		// With highlighting on, each item is shown enabled only while its own sounds play, then
		// disabled again.
		if (module.HighlightItemDuringInstruction) {
			spriteObject.IsDisabled = false;
		}

		yield return StartCoroutine(module.PlaySounds(trialObject.Item.ItemSounds));
		if (module.HighlightItemDuringInstruction) {
			spriteObject.IsDisabled = true;
		}
	}
}
