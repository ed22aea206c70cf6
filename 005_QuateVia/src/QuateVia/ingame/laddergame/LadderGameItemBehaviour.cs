/*
 * Handles item clicks and item timing for the ladder level. A click records the clicked holder on
 * LadderGame, runs the base handling and fires an avatar reaction. It starts the ghost animation
 * only if the ghost is idle. Removed items are reparented to the pool. Re-enabling items, and
 * forcing the correct answer after a wrong pick, both wait until levelAnimPlaying clears.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
    public class LadderGameItemBehaviour : BaseItemBehaviour
    {
        internal override void ItemClicked(BaseEvent e)
        {
            LadderGame game = (LadderGame)baseModule;
            GameObject clickedObj = e.sender;
            // A click while no trial is active is logged and ignored.
            if (baseModule.activeTrial == null)
            {
                Debug.LogWarning("Clicked an item while a trial wasn't active!");
                return;
            }

            BaseTrialObject to = clickedObj.GetComponent<BaseTrialObject>();
            // Set before the base handling, because PlayGhostCinematics reads ClickedItem to
            // choose between climbing and falling.
            game.ClickedItem = to.ItemHolder;
            base.ItemClicked(e);
            bool ansCorrect = to.Item.isTarget;
            game.PlayAvatarReaction(ansCorrect);

            bool ghostIdle = game.ghost.GhostIdle();
            // If the ghost is still animating, this click starts no new animation.
            if (ghostIdle)
            {
                StartCoroutine(game.PlayGhostCinematics());
            }
        }

        /// <summary>
        /// Animate the item out from the scene
        /// </summary>
        /// <param name="itemObject">Item object.</param>
        /// <param name="fadeTime">Fade time.</param>
        internal protected override void DisableTrialItem(BaseTrialObject itemObject,
                                                          float fadeTime, float delay)
        {
            // The item is moved to the pool before the base fade starts.
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
            base.DisableTrialItem(itemObject, fadeTime, delay);
        }

        protected override IEnumerator ShowCorrectAnswersAndEndTrial()
        {
            yield return StartCoroutine(base.ShowCorrectAnswersAndEndTrial());
            // Loops over a copy, so reparenting cannot disturb iteration over activeTrialObjects.
            List<BaseTrialObject> allItems = new List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects);
            foreach (BaseTrialObject o in allItems)
            {
                baseModule.trialItemFactory.SetTrialItemParent(o.transform, false, true);
            }
        }

        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            // Wait until animations are finished
            while (baseModule.levelAnimPlaying)
            {
                yield return null;
            }

            // The base is called with zero delay, since the delay was already waited here.
            yield return StartCoroutine(base.EnableItemsAfterDelay(0f));
        }

        protected override void ScheduleForceCorrectAfterWrong()
        {
            StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
        }

        private IEnumerator ScheduleForceCorrectAfterWrongRoutine()
        {
            // Marks a trial animation as playing. It then waits the default after-wrong time, and
            // for the ghost to finish, before calling AfterWrongAnswersFaded.
            baseModule.trialBehaviour.trialAnimPlaying = true;
            // Wait for some time
            yield return new WaitForSeconds(GameSettings.generalSettings.defaultWaitAfterWrong);

            // Wait while ghost animates 
            while (baseModule.levelAnimPlaying)
            {
                yield return null;
            }
            AfterWrongAnswersFaded();
        }
    }
}
