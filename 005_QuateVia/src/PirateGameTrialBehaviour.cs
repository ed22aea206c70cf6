/*
 * Sequences the start and end of a balloon trial for PirateGame. ShowBalloons, started from
 * PirateGame.GenerateTrial, holds trialAnimPlaying until every balloon has finished rising or
 * dropping, then reveals their text and plays the instruction. The end routine waits for that flag
 * before running the base end animation.
 */
using QuateVia.ingame;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PirateGameTrialBehaviour : BaseTrialBehaviour
{
    /// <summary>
    /// Caches baseModule cast to PirateGame on first access.
    /// </summary>
    private PirateGame _module;
    public PirateGame Module
    {
        get
        {
            if (_module == null) {
                _module = baseModule as PirateGame;
            }

            return _module;
        }
    }

    protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
        while (baseModule.trialBehaviour.trialAnimPlaying) {
            yield return null;
        }

        // Clears lastSelectedTrialTarget when that balloon was hit, so the losing cinematic does
        // not pick it as the shooter.
        for (int i = Module.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--) {
            HotAirBalloon balloon = Module.trialItemFactory.activeTrialObjects[i].GetComponent<HotAirBalloon>();
            if (balloon.isHit && balloon == Module.lastSelectedTrialTarget) {
                Module.lastSelectedTrialTarget = null;
            }
        }
        yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
    }

    public IEnumerator ShowBalloons()
    {
        trialAnimPlaying = true;

        List<HotAirBalloon> balloons = new List<HotAirBalloon>(Module.trialItemFactory.activeTrialObjects.Count);
        for (int i = 0; i < Module.trialItemFactory.activeTrialObjects.Count; i++) {
            HotAirBalloon trialObj = Module.trialItemFactory.activeTrialObjects[i].GetComponent<HotAirBalloon>();
            balloons.Add(trialObj);
        }
        int movingBalloons;
        // Polls every frame, at least once, until no balloon in the trial is rising or dropping.
        do {
            movingBalloons = 0;
            for (int i = 0; i < balloons.Count; i++) {
                HotAirBalloon balloon = balloons[i];
                if (balloon.IsRising || balloon.IsDropping) {
                    movingBalloons++;
                }
            }
            yield return null;
        }
        while (movingBalloons > 0);

        // Indexes activeTrialObjects and balloons together, relying on balloons having been built
        // from it in the same order.
        for (int i = 0; i < balloons.Count; i++) {
            var item = Module.trialItemFactory.activeTrialObjects[i];
            HotAirBalloon balloon = balloons[i];
            balloon.name = item.Item.RichText;
            balloon.FadeText(false, 0.25f);
            balloon.enableDrifting = true;
            balloon.ParticleTintColor = Module.ParticleTintColor;
        }

        baseModule.PlayTrialInstruction();

        trialAnimPlaying = false;
    }
}
