/*
 * Scores each bubble trial when BubbleGame ends it and carries the flow speed between trials.
 * EndTrial turns the click counters into a pass or fail, raises the saved gravity on a pass and
 * updates the score bar. It then lets the base class finish before the counters are cleared. The
 * end animation waits for BubbleGame's clear-out routine before its delay.
 */
using System.Collections;
using QuateVia.levels;
using UnityEngine;
using TrialResult = QuateVia.ingame.TrialResult;

namespace QuateVia.ingame.bubblegame
{
    public class BubbleGameTrialBehaviour : BaseTrialBehaviour
    {
        /// <summary>
        /// Gravity after the last passed trial, first set by BubbleGame.Start; each pass builds on
        /// it.
        /// </summary>
        internal Vector2 LastTrialGravity { get; set; }
        
        private BubbleGameItemBehaviour bubbleItemBehaviour;
        
        private WaitForSeconds trialEndWait;
        
        protected override void Start()
        {
            base.Start();
            
            bubbleItemBehaviour = baseModule.itemBehaviour as BubbleGameItemBehaviour;
            trialEndWait = new WaitForSeconds(defaultTrialDelay);
        }

        protected internal override void EndTrial()
        {
            // Missed targets count as attempts: 7 correct, 2 wrong and 1 missed gives 7/10 = 0.7,
            // a pass, while a trial with no clicks and no misses scores 0 and fails. More recorded
            // mistakes on the target than maxMistakesPerItem force -1, a fail, whatever the ratio;
            // a limit of 0 or less skips this check.
            int totalClicks = (bubbleItemBehaviour.CorrectClicks + bubbleItemBehaviour.WrongClicks + bubbleItemBehaviour.MissedTargets);
            
            float correctPercentage = totalClicks > 0 ? bubbleItemBehaviour.CorrectClicks / (float) totalClicks : 0f;
            
            int maxWrongPerItem = baseModule.currentLevel.settings.passSettings.maxMistakesPerItem;
            
            if (maxWrongPerItem > 0)
            {
                var targetItem = baseModule.activeTrial.firstTarget;
                
                if (targetItem != null)
                {
                    int wrongs = 0;
                    baseModule.itemMistakes.TryGetValue(targetItem.loggingName, out wrongs);
                    
                    if (wrongs > maxWrongPerItem)
                    {
                        correctPercentage = -1f;
                        
                        Debug.Log(" - too many mistakes on " + targetItem.name + ", " + wrongs + " > " + maxWrongPerItem);
                    }
                }
            }
            
            // 70% or more correct -> speed up
            if (correctPercentage >= 0.7f)
            {
                Physics2D.gravity = LastTrialGravity;
                
                BubbleGame.ChangeGravity(Physics2D.gravity.y * 0.1f);
                
                LastTrialGravity = Physics2D.gravity;
            }
            
            baseModule.trialResult = correctPercentage >= 0.7f ? TrialResult.CorrectOnFirst : TrialResult.Wrong;
            
            if (baseModule.trialResult == TrialResult.CorrectOnFirst)
            {
                baseModule.scoreBar.CorrectClick(TrialResult.Undetermined, TrialResult.CorrectOnFirst, false);
            }
            else
            {
                baseModule.scoreBar.WrongClick(TrialResult.Undetermined, TrialResult.Wrong, false);
            }
            
            print("" +
                  "CORRECT PERCENTAGE: " + correctPercentage + ", trial -> " + baseModule.trialResult + ", trial result before: " + baseModule.trialResultBefore + "\n" +
                  "Correct: " + bubbleItemBehaviour.CorrectClicks + ", wrong: " + bubbleItemBehaviour.WrongClicks + ", missed: " + bubbleItemBehaviour.MissedTargets
                  );
            
            baseModule.trialSoundEngine.ClearQueue(true);
            
            base.EndTrial();
            
            // Counters are cleared only after base.EndTrial, so the values above belong to this
            // trial alone.
            bubbleItemBehaviour.ResetCounters();
        }
        
        /// <summary>
        /// Waits while BubbleGame's clear-out routine holds trialAnimPlaying, then the default
        /// trial delay; canceled trials also hide their items over 0.66 s.
        /// </summary>
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            while (trialAnimPlaying)
            {
                yield return null;
            }
            
            yield return trialEndWait;
            
            if (baseModule.trialResult == TrialResult.Canceled)
            {
                yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(true, 0.66f));
            }
        }
    }
}
