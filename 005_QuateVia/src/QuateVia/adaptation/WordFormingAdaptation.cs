/*
 * Grouped sets for the word forming game: each content line gives the parts of a word (and maybe
 * distractor parts), and the parser joins the parts into the word to form, the trial's target.
 * The grouped-set rules apply as they are (fixedOrder, requireCorrectAnswerGroupSize,
 * useContinuousCorrectAnswerGroupCheck are read under the same names). On top of them a word is
 * given up to `tries` tries: a wrong answer brings the same word back until the tries are used,
 * unless dontReplayWrongTrials is set, and playItemSounds gives the parts their own sounds too.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    public class WordFormingAdaptation : GroupedSetsAdaptation
    {
        public new enum AdaptationParams
        {
            [Template(typeof(int))] tries,
            [Template(typeof(bool))] dontReplayWrongTrials,
            [Template(typeof(bool))] useContinuousCorrectAnswerGroupCheck,
            [Template(typeof(string))] requireCorrectAnswerGroupSize,
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(bool))] playItemSounds
        }

        private int tries;
        private bool dontReplayWrongTrials;
        private bool playItemSounds;
        private Trial retryTrial;

        public override void SetupAdaptation()
        {
            base.SetupAdaptation();
            tries = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, 1);
            dontReplayWrongTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.dontReplayWrongTrials, false);
            playItemSounds = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.playItemSounds, false);
        }

        protected internal override List<List<TrialItem>> ParseGroupedSets(IList<string> content)
        {
            List<List<TrialItem>> sets = base.ParseGroupedSets(content);
            if (playItemSounds && sets != null)
            {
                foreach (List<TrialItem> set in sets)
                {
                    foreach (TrialItem item in set)
                    {
                        if (!item.isTarget && item.itemType != ItemType.INSTRUCTION && item.itemType != ItemType.ON_CORRECT)
                        {
                            item.InitItemSound(false);
                        }
                    }
                }
            }
            return sets;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return base.GetTrialsLeft(includePracticeTrials) + (retryTrial != null ? 1 : 0);
        }

        public override Trial GetNextTrialInternal()
        {
            if (retryTrial != null)
            {
                Trial trial = retryTrial;
                retryTrial = null;
                return trial;
            }
            return base.GetNextTrialInternal();
        }

        /// <summary>
        /// A wrong try that leaves tries over is not counted: the word comes back with its try
        /// count raised. Example: with tries 2 a word answered wrong twice counts once, as wrong.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult != TrialResult.CorrectOnFirst && trialResult != TrialResult.Canceled
                && !dontReplayWrongTrials && activeTrial != null && activeTrial.tryCount + 1 < tries)
            {
                retryTrial = activeTrial.Clone();
                retryTrial.tryCount = activeTrial.tryCount + 1;
                return;
            }
            base.TrialFinished(trialResult, answerClickedTimes);
        }
    }
}
