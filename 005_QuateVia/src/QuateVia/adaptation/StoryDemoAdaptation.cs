/*
 * Serves grouped item sets from content as demo trials, one group per trial. SetContent parses the
 * groups, prepares each item's sound and turns items whose text is "--" into model items.
 * GetNextTrialInternal removes and returns the first group until none remain. GetTrialsLeft always
 * reports zero and TrialFinished keeps no result.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    public class StoryDemoAdaptation : AdaptationBase
    {
        private List<List<TrialItem>> groupedSets;


        public override Trial GetNextTrialInternal()
        {
            if (groupedSets.Count <= 0)
            {
                return null;
            }

            Trial trial = new Trial();
            // The group is removed as it is served, so each group is shown once whatever the
            // result.
            IList<TrialItem> items = groupedSets[0];
            groupedSets.RemoveAt(0);

            trial.AddItems(items);
            return trial;
        }

        public override void SetContent(IList<string> content)
        {
            groupedSets = this.ParseGroupedSets(content);
            foreach (List<TrialItem> list in this.groupedSets)
            {
                foreach (TrialItem trialItem in list)
                {
                    trialItem.InitItemSound(true);
                    if (trialItem.RichText == "--")
                    {
                        trialItem.itemType = ItemType.MODEL;
                    }
                }
            }
        }

        public override void SetupAdaptation()
        {

        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return 0;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {

        }
    }
}
