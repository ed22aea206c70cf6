/*
 * Handles taps on the memory task's coloured items. Every tap is appended to SelectionOrder before
 * the shared base handling runs, so wrong taps are logged too. A correct item fades away, and a
 * wrong item is disabled, which ends the trial once no active items remain. The shared globalOrder
 * counter advances on each tap and is reset to zero when each trial starts.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskItemBehaviour : BaseItemBehaviour
    {
        public List<string> SelectionOrder { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // Created once with room for six names. MemoryTaskColours clears it at the start of
            // each trial.
            this.SelectionOrder = new List<string>(6);
        }

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            this.baseModule.FadeAndResetTrialItem(gameItem);
        }

        internal override void ItemClicked(BaseEvent e)
        {
            BaseTrialObject item = e.sender.GetComponent<BaseTrialObject>();
            // Recorded before base handling, so the log keeps the tap even if the base logic
            // removes the item.
            this.SelectionOrder.Add(item.Item.loggingName);
            base.ItemClicked(e);
            TrialItemWithOrder.globalOrder++;

            baseModule.UpdateTrialInfo();
            // Restarts the hint wisp when the object found next is a target. This relies on
            // MemoryTaskTrialBehaviour returning a non-null object here.
            if (this.baseModule.WispInstance != null && baseModule.trialBehaviour.GetTargetAnswerObject(true).Item.isTarget)
            {
                this.baseModule.WispInstance.TrialStarted();
            }

        }

        protected override void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
        {
            this.itemEvents.InvokeItemSelectedEvent(trialObject, answerWasCorrect);
        }

        public override bool HasMoreCorrectAnswers()
        {
            // Counts any active item on screen, not only targets, so the trial continues while
            // anything can still be tapped.
            return this.baseModule.GetActiveIngameObjectsCount() > 0;
        }

        protected override void HandleWrongAnswer(GameObject clickedObject)
        {
            BaseTrialObject baseTrialObject = clickedObject.GetComponent<BaseTrialObject>();
            if (baseTrialObject != null)
            {
                this.DisableTrialItem(baseTrialObject);
            }


            // Ends the trial once the last item has been disabled.
            if (!HasMoreCorrectAnswers())
            {
                this.baseModule.trialBehaviour.EndTrial();
            }
        }
    }
}
