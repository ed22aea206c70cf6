/*
 * Extends the base trial flow with this module's instruction timing. After the base trial start,
 * and only if the level has not ended, it can play the model sound and wait for it. It then
 * schedules the trial instruction half a second later when the sound position is Before or
 * BeforeAndAfter. A trial-ending listener does the same for After or BeforeAndAfter.
 */
using System.Collections;
using QuateVia.game.Logging;
using QuateVia.ingame;
using UnityEngine;

/// <summary>
/// Trial behaviour for GarravoCustomClassic
/// </summary>
public class GarravoCustomClassicTrialBehaviour : BaseTrialBehaviour {
	private new GarravoCustomClassicGame module;

	protected override void Start() {
		base.Start();
		this.trialEvents.TrialEndingEvent += this.TrialEndListener;
		this.module = baseModule as GarravoCustomClassicGame;
	}

	protected internal override IEnumerator StartTrialRoutine(float startDelay = 0f) {
		// The base start runs to completion first, so the level-ended check sees its outcome.
		yield return StartCoroutine(base.StartTrialRoutine(startDelay));
		if (!this.module.levelEnded) {

            // If model sound is played first (model items are disabled during model sound), then all the target items should be enabled after autio is played. Else target items are enabled before model sound.
            if (this.module.playModelSoundFirst) {
				yield return StartCoroutine(module.PlayModelSound());
			}
			if (this.module.soundPosition == GarravoCustomClassicGame.TrialInstructionSoundPosition.BeforeAndAfter || this.module.soundPosition == GarravoCustomClassicGame.TrialInstructionSoundPosition.Before) {
				// This is not awaited, so the routine finishes while the instruction is still
				// pending.
				StartCoroutine(this.PlayTrialInstructionDelayed(delay: 0.5f));
			}
		}
	}

	private void TrialEndListener() {
		if (this.module.soundPosition == GarravoCustomClassicGame.TrialInstructionSoundPosition.BeforeAndAfter || this.module.soundPosition == GarravoCustomClassicGame.TrialInstructionSoundPosition.After) {
			StartCoroutine(this.PlayTrialInstructionDelayed(delay: 0.5f));
		}
	}

	private IEnumerator PlayTrialInstructionDelayed(float delay = 0.5f) {
		yield return new WaitForSeconds(delay);
		this.module.PlayTrialInstruction (automaticRepeat: false);
	}
}
