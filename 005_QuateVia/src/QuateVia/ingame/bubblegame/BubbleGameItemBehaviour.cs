/*
 * Routes bubble clicks to BubbleGame and counts correct clicks, wrong clicks and missed targets
 * for the current trial. BubbleGameTrialBehaviour scores the trial from the three counters and
 * then calls ResetCounters.
 */
using QuateVia.game;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.bubblegame
{
    public class BubbleGameItemBehaviour : BaseItemBehaviour
    {
        public int CorrectClicks { get; set; }
        
        public int WrongClicks { get; set; }
        
        public int MissedTargets { get; set; }
        
        private BubbleGame game;
        
        protected override void Awake()
        {
            base.Awake();
            
            game = (BubbleGame) baseModule;
        }

        internal void ResetCounters()
        {
            MissedTargets = WrongClicks = CorrectClicks = 0;
        }
        
        /// <summary>
        /// Disables the bubble first so it cannot be clicked again while it bursts or flies to the
        /// funnel, then lets the game animate it before the base correct handling runs.
        /// </summary>
        protected internal override void CorrectItemClicked(GameObject item)
        {
            var to = item.GetComponent<BaseTrialObject>();
            SetCanClickItem(to, false);
            item.SetClickable(false);
            
            game.ItemClicked(item, true);
            
            HandleCorrectAnswer(to);
            
            CorrectClicks++;
        }

        /// <summary>
        /// A selected bubble gets the highlighted sprite in the correct colour with plain white
        /// text, and is not greyed out when disabled.
        /// </summary>
        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            (trialObject as BubbleTrialObject).IgnoreDisabledGreyout = true;
            (trialObject as BubbleTrialObject).BackSprite = game.highlightedBubbleSprite;
            (trialObject as BubbleTrialObject).BackSpriteColor = game.correctBubbleColor;
            
            BubbleTrialObject bubble = (trialObject as BubbleTrialObject);
            bubble.text.color = Color.white;
            bubble.text.enableVertexGradient = false;
        }

        protected internal override void WrongItemClicked(GameObject item)
        {
            game.ItemClicked(item, false);
            
            HandleWrongAnswer(item);
            
            WrongClicks++;
        }

        /// <summary>
        /// Left empty so no base wrong-answer handling runs; BubbleGame.ItemClicked already gives
        /// feedback and bursts the bubble.
        /// </summary>
        protected override void HandleWrongAnswer(GameObject clickedObject)
        {
        }

        /// <summary>
        /// Always reports more correct answers, so the trial is ended from BubbleGame.Update once
        /// its bubbles are gone.
        /// </summary>
        public override bool HasMoreCorrectAnswers()
        {
            return true;
        }
    }
}
