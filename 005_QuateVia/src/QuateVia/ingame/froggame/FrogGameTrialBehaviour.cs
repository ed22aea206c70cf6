/*
 * Coordinates frog game trials. When a trial ends, it waits for any trial animation, hands the
 * current flowers to previousFlowers and reparents them with animators disabled, leaving flowers
 * empty for the next trial. After the base start routine it plays the trial instruction once more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.froggame
{
    /// <summary>
    /// Controls the event coordination and trial logic for the FrogGame's trials.
    /// </summary>
    public class FrogGameTrialBehaviour : BaseTrialBehaviour
    {
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            while (trialAnimPlaying) yield return null;
            ClearFlowers();
            yield return null;
        }

        protected internal override IEnumerator StartTrialRoutine(float startDelay)
        {
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));

            // Double start the trial instruction here. Trial state is not yet active, as it is weeded by
            // start delay. Play delay is only a frame, so somewhere before or after StartTrial the first instruction
            // hasn't been played (it's still only on the play queue).
            ((FrogGame)baseModule).PlayTrialInstruction(0);
        }

        private void ClearFlowers()
        {
            FrogGame m = (FrogGame)baseModule;
            // previousFlowers is cleared first so it holds only the last trial's flowers, never an
            // accumulation over several trials.
            m.previousFlowers.Clear();
            m.previousFlowers.AddRange(m.flowers);
            m.flowers.Clear();
            for (int i = 0; i < m.previousFlowers.Count; i++)
            {
                var flower = m.previousFlowers[i];
                FrogGameItemBehaviour.MoveToInactive(baseModule.trialItemFactory, flower.transform);
            }
        }
    }
}
