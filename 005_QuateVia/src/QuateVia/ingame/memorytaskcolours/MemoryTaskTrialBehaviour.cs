/*
 * Controls each memory-task trial. StartTrialRoutine resets the shared tap counter, runs the base
 * start, and then keeps the items disabled while the trial instruction plays, waiting for the
 * sound listener to report the end. Only then does it activate the items and the flower button.
 * EndTrial makes the flower unclickable again.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskTrialBehaviour : BaseTrialBehaviour
    {
        public bool IsPlayingInstruction { get; private set; }
        private MemoryTaskColours module;

        protected override void Awake()
        {
            // Cleared before base.Awake, so the flag is false from the start.
            this.IsPlayingInstruction = false;
            base.Awake();
            this.module = this.baseModule as MemoryTaskColours;
        }

        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
            // When the base finds no matching object, this falls back to the first on-screen
            // object if it is still ACTIVE. Example: with no target left but one active
            // distractor, that distractor is returned. It returns null when nothing qualifies.
            if (this.baseModule.trialItemFactory != null)
            {
                BaseTrialObject targetObject = base.GetTargetAnswerObject(target);
                if (targetObject != null)
                {
                    return targetObject;
                }
                if (this.baseModule.GetActiveIngameObjectsCount() > 0)
                {
                    var candidate = this.baseModule.trialItemFactory.activeTrialObjects[0];
                    if (candidate.ItemState == BaseTrialObject.TrialItemState.ACTIVE)
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        private void SetItemsState(BaseTrialObject.TrialItemState newState)
        {
            for (int i = 0; i < this.baseModule.trialItemFactory.activeTrialObjects.Count; i++)
            {
                this.baseModule.trialItemFactory.activeTrialObjects[i].ItemState = newState;
            }
        }

        protected internal override void EndTrial()
        {
            // The flower is made unclickable before the base ends the trial, so the trial cannot
            // be confirmed twice.
            this.module.flowerButton.SetClickable(false);
            base.EndTrial();
        }

        protected internal override IEnumerator StartTrialRoutine(float startDelay = 0f)
        {
            // Resets the counter that MemoryTaskItemBehaviour advances on each tap.
            TrialItemWithOrder.globalOrder = 0;
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));
            // The base start may leave no trial to run. In that case the items are not disabled
            // and the flower stays off.
            if (this.baseModule.levelEnded || this.baseModule.activeTrial == null)
            {
                yield break;
            }

            this.SetItemsState(BaseTrialObject.TrialItemState.DISABLED);
            this.IsPlayingInstruction = true;
            // Starts as false when the trial has no instructions, so the wait below is skipped.
            bool playingSounds = this.baseModule.activeTrial.HasInstructions();
            // The listener callback clears the flag, which releases the wait loop once the
            // instruction sound finishes.
            SoundListener listener = new SoundListener(delegate (QueuedSound sound)
            {
                playingSounds = false;
            });
            this.baseModule.PlayTrialInstruction(0f, listener, false);
            while (playingSounds)
            {
                yield return null;
            }
            this.IsPlayingInstruction = false;
            // Items and flower are enabled only after the instruction, so taps cannot come in
            // while it plays.
            this.SetItemsState(BaseTrialObject.TrialItemState.ACTIVE);
            this.module.flowerButton.SetClickable(true);
        }
    }
}
