/*
 * Keeps the clicked trial object in LastClickedTrialObject only while the base click handling
 * runs, so ShootingRangeGame.FadeAndResetTrialItem can recognise that object and throw at it.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.adaptation;

namespace QuateVia.ingame.shootingrangegame
{
    public class ShootingRangeItemBehaviour : BaseItemBehaviour
    {
        private ShootingRangeGame module {  get { return baseModule as ShootingRangeGame;  } }

        public BaseTrialObject LastClickedTrialObject { get; private set; }

        internal override void ItemClicked(BaseEvent e)
        {
            LastClickedTrialObject = e.sender.GetComponent<BaseTrialObject>();

            // Read before base.ItemClicked, which can change the trial state.
            bool successful = LastClickedTrialObject.Item.isTarget;
            base.ItemClicked(e);
            LastClickedTrialObject = null;

            // Locks level animation at once when this click ends the trial, leaves no objects, or
            // is a wrong answer that the feedback settings do not let the child follow with more
            // clicks.
            if ( !baseModule.itemBehaviour.HasMoreCorrectAnswers() || baseModule.trialItemFactory.activeTrialObjects.Count == 0 
                || ( !baseModule.trialBehaviour.feedback.AllowClickingAfterWrong && !successful)
            )
            {
                // Avoid a tiny moment (one frame in Update()) where at least on some level the animation for choosing
                // a point or getting a new trial has not yet begun.
                baseModule.levelAnimPlaying = true;
            }
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            base.MarkSelectedItem(trialObject);
            // A selected item is disabled immediately with a 0.6 s time.
            DisableTrialItem(trialObject, 0.6f, 0);
        }
    }
}
