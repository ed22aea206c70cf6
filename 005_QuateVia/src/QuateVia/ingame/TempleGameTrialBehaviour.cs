/*
 * Extends the Temple game's trial flow. The end animation runs the base routine to completion and
 * then, only for a canceled trial, animates the floor tiles to 0. Ending a trial strips the click
 * handlers from every trial symbol before the base end logic runs, then hides the banner.
 */
using UnityEngine;
using System.Collections;
using QuateVia.ingame;
using QuateVia.Analysis;
using QuateVia.game;

namespace QuateVia.ingame
{
    public class TempleGameTrialBehaviour : BaseTrialBehaviour
    {
        TempleGame templeGame;

        protected override void Awake()
        {
            base.Awake();
            templeGame = baseModule as TempleGame;
        }

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());

            // after banner animation, move items back to the ground level if the trial is canceled
            if (templeGame.trialResult == TrialResult.Canceled)
            {
                yield return StartCoroutine(templeGame.AnimateFloorTiles(0f));
            }
        }

        // detach all answer managers so no answers can be chosen anymore
        protected internal override void EndTrial()
        {
            // Handlers are removed first, so no symbol is still clickable while base.EndTrial
            // runs.
            foreach (TempleTrialObject templeTrial in templeGame.TrialSymbols)
            {
                templeTrial.RemoveClickHandlers();
            }
            
            base.EndTrial();
            templeGame.SetBannerVisible(false);
        }
    }
}
