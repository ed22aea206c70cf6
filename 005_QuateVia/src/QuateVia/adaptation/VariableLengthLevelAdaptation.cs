/*
 * A level whose length the game sets rather than the content. GetTrialsLeft gives 0, which makes
 * the game's trial counter guess the count from the level's desired content time and the
 * player's answer speed; the targets of PseudoRandomAdaptation are dealt again whenever they run
 * out, so the level never stops for want of content.
 */
using System.Collections.Generic;

namespace QuateVia.adaptation
{
    public class VariableLengthLevelAdaptation : PseudoRandomAdaptation
    {
        private readonly List<TrialItem> allTargets = new List<TrialItem>();

        public override void SetContent(IList<string> content)
        {
            base.SetContent(content);
            allTargets.Clear();
            allTargets.AddRange(trialItems);
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return 0;
        }

        public override Trial GetNextTrialInternal()
        {
            if (trialItems.Count == 0)
            {
                foreach (TrialItem target in allTargets)
                {
                    trialItems.Add(target.Clone());
                }
            }
            return base.GetNextTrialInternal();
        }
    }
}
