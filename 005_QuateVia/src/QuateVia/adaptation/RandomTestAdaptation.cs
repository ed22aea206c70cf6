/*
 * Builds multiple-choice rounds with one randomly picked target and randomly drawn distractors.
 * SetContent parses content into items: every item joins the distractor pool, and non-distractor
 * items also join the target pool. GetNextTrialInternal then draws a target, fills the trial with
 * up to trialItemCount - 1 other items and shuffles them. TrialFinished only advances the counter
 * that GetTrialsLeft reads, so the number of rounds comes from the trialCount setting rather than
 * from the content.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{

/// <summary>
/// Randomizes wanted options to emitters. Only one emitter is chosen as target.
/// </summary>
public class RandomTestAdaptation : AdaptationBase
{
    /// <summary>
    /// Targets also sit in distractors, so trials filter by name to keep the chosen target out of
    /// its own distractor set.
    /// </summary>
    private IList<TrialItem> targets = new List<TrialItem>();
    private IList<TrialItem> distractors = new List<TrialItem>();
    private int currentTrial;
    private int totalTrialCount;
    private int practiceTrialCount;
    /// <summary>
    /// Items per trial before itemMultiplier copies: the content size capped at maxItems, so 6
    /// lines with maxItems 4 give 4.
    /// </summary>
    private int trialItemCount;

    public override void SetupAdaptation() {
        totalTrialCount = levelSettings.adaptationSettings.trialCount;
        practiceTrialCount = levelSettings.adaptationSettings.practiceTrialsInBeginning;
    }

    public override void SetContent(IList<string> content)
    {
        distractors.Clear();
        targets.Clear();
        this.trialItemCount = 0;
        // Null or empty content leaves both pools empty, and GetNextTrialInternal then returns
        // null.
        if (content != null && content.Count > 0)
        {
            // Fewer lines than minItems throws, with the comma-joined content in the message.
            if (levelSettings.adaptationSettings.minItems > content.Count)
            {
                string contentStr = "";
                for (int i = 0; i < content.Count; i++) {
                    contentStr += content[i];
                    if (i < content.Count - 1) contentStr += ",";
                }
                throw new InvalidOperationException(String.Format("Unable to create a trial with ({0} to {1} items) with content: {2}", levelSettings.adaptationSettings.minItems, levelSettings.adaptationSettings.maxItems, contentStr));
            }
            trialItemCount = Mathf.Min(content.Count, levelSettings.adaptationSettings.maxItems);
            foreach (TrialItem item in ParseItemList(content))
            {
                item.InitItemSound(true);
                distractors.Add(item);
                if (item.itemType != ItemType.DISTRACTOR)
                {
                    targets.Add(item);
                }
            }
        }
    }

    public override int GetTrialsLeft(bool includePracticeTrials = true) {
        if (!includePracticeTrials) {
            int pureTrialCount = totalTrialCount - practiceTrialCount;
            return pureTrialCount - (pureTrialCount - Mathf.Max(0, (currentTrial + 1) - practiceTrialCount));
        }
        // Counts every trial including practice: trialCount 10 after 3 finished trials gives 7.
        return totalTrialCount - currentTrial;
    }

    public override Trial GetNextTrialInternal()
    {
        if (targets.Count == 0)
        {
            return null;
        }
        Trial trial = new Trial();
        // An itemMultiplier greater than 1 places that many copies of each chosen item, so the
        // round is marked multiple choice.
        trial.IsMultipleChoice = itemMultiplier > 1;
        var randomTarget = targets[RandRange.RandInt(0, targets.Count)];
        randomTarget.isTarget = true;
        randomTarget.canClick = true;
        trial.AddItem(randomTarget);
        trial.AddSoundInstruction(randomTarget.ItemSounds);
        for (int i = 1; i < itemMultiplier; i++)
        {
            trial.AddItem(randomTarget.Clone());
        }

        IList<TrialItem> shuffledDistractors =
            new List<TrialItem>(distractors.Count);

        foreach (var instance in distractors)
        {
            // Names, not references, decide exclusion, so any item sharing the target's name is
            // skipped too.
            if (!instance.name.Equals(randomTarget.name))
            {
                shuffledDistractors.Add(instance.Clone());
            }
        }

        // Stops early when the pool runs out, so a trial can hold fewer than trialItemCount items.
        for (int distractorSlot = 0; distractorSlot < trialItemCount - 1; distractorSlot++)
        {
            if (shuffledDistractors.Count == 0)
            {
                break;
            }
            // UnityEngine.Random.Range with ints excludes the upper bound, so the index is always
            // valid. Removing the picked entry afterwards means no distractor is drawn twice.
            int thisIndex = UnityEngine.Random.Range(0, shuffledDistractors.Count);
            var vocalItemInstance = shuffledDistractors[thisIndex];

            vocalItemInstance.isTarget = false;
            vocalItemInstance.canClick = true;
            trial.AddItem(vocalItemInstance.Clone());
            if (itemMultiplier > 1)
            {
                for (int i = 1; i < itemMultiplier; i++)
                {
                    trial.AddItem(vocalItemInstance.Clone());
                }
            }

            shuffledDistractors.RemoveAt(thisIndex);
        }

        // Shuffling places the target at a random position among its copies and the distractors.
        trial.Items.Shuffle();
        return trial;
    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
    {
        currentTrial++;
    }
}

}
