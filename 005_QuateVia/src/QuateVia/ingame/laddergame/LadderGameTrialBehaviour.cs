/*
 * Before the base trial-end animation, waits frame by frame until the ghost animation ends. When
 * GetTrialsLeft(true) reports none left, it also plays the ending climb to the top floor.
 */
using System.Collections;
using QuateVia.game;

namespace QuateVia.ingame.laddergame
{
    /// <summary>
    /// Out of game behaviour code for the ladder game.
    /// </summary>
    public class LadderGameTrialBehaviour : BaseTrialBehaviour
    {
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            LadderGame game = (LadderGame)this.baseModule;

            while (game.levelAnimPlaying)
            {
                yield return null;
            }

            if (baseModule.trialCountBehaviour.GetTrialsLeft(true) == 0)
            {
                yield return StartCoroutine(game.PlayGhostCinematics(true));
            }

            yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());

        }


    }
}
