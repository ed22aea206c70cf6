/*
 * Supplies single-letter distractors and tunes how many each target gets. The per-target count is
 * stored in PlayerKnowledge: getDistractors reads and clamps it, and trialFinished raises it after
 * a first-try success and lowers it otherwise. Distractors come first from the target's own
 * instances. The rest come from other plain entries, weighted by how near they sit to the target
 * in the dimension's current content order.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

/**
 * A class that generates distractors for the Dortalix dimensions
 */
public class DortaLixLetterDistractorGenerator : DortaLixDistractorGenerator {

    private int maxDistractors;
    /// <summary>
    /// The count an entry must reach before DortaLixDimension.isKnown can treat it as known.
    /// </summary>
    private int maxDistractorToKnow;
    private int minDistractors;
    private int forceDistractors;

    /// <summary>
    /// A non-negative forceDistractors fixes the minimum, maximum and known threshold to that
    /// value. If the minimum exceeds the maximum, the two are swapped after logging, e.g. min 4 and
    /// max 2 become min 2 and max 4.
    /// </summary>
    public DortaLixLetterDistractorGenerator(int maxNumberOfDistractors, int maxDistractorToKnow, int minDistractors,
            int forceDistractors) {
        this.forceDistractors = forceDistractors;
        if (forceDistractors >= 0) {
            minDistractors = forceDistractors;
            maxNumberOfDistractors = forceDistractors;
            maxDistractorToKnow = forceDistractors;
        }
        this.minDistractors = minDistractors;
        this.maxDistractors = maxNumberOfDistractors;
        if (this.minDistractors > maxDistractors) {
            Debug.LogError("WARNING: Min distractors (" + this.minDistractors + ") is larger than max (" + maxDistractors + ")!");
            int temp = this.minDistractors;
            this.minDistractors = maxDistractors;
            maxDistractors = temp;
        }

        this.maxDistractorToKnow = maxDistractorToKnow;
    }

    public int getMaxDistractorsToKnow() {
        return maxDistractorToKnow;
    }

    public int getMaxDistractors() {
        return maxDistractors;
    }

    public int getMinDistractors() {
        return minDistractors;
    }

    // Requirements:
    // 1. Start from letters known, to letters unknown
    // 2. If the player has entered a correct answer on first attempt, next trial has one more distractor.
    // 3. If the players correct answer was incorrect, next trial has one less distractor.
    // 4. Ideally, next trial distractors should be made of letters not previously seen.
    
    /*
     * Provide distractors to be displayed along with target in next trial, based on letters already seen and successfully
     * read.
     */
    public List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content) {
        List<TrialItem> distractors = new List<TrialItem>();

        int distractorsCount = PlayerKnowledge.GetDistractorsCount(content.content);

        // Clamps the stored count into [min, max]; e.g. stored 5 with min 1 and max 3 gives 3.
        distractorsCount = Mathf.Min(getMaxDistractors(), Mathf.Max(getMinDistractors(), distractorsCount));
        // A forced count skips the clamp, and a forced 0 shows the target alone.
        if (forceDistractors >= 0) {
            distractorsCount = forceDistractors;
            if (forceDistractors == 0) return distractors;
        }

        // End of rule 1.

        if (distractorsCount < 1) {  // distractorsCount can actually be negative if the above rule is applied
            // At least one distractor is always shown and stored. A count raised by the clamp is
            // also saved, so trialFinished steps from the value actually shown.
            distractorsCount = 1;
            PlayerKnowledge.SetDistractorsCount(content.content, 1);
        } else if (distractorsCount > PlayerKnowledge.GetDistractorsCount(content.content)) {
            PlayerKnowledge.SetDistractorsCount(content.content, distractorsCount);
        }

        // Instances other than the displayed text (ignoring case) are used first, returning early
        // once they fill the count.
        if (content.instances.Count > 0) {
            int instancesAdded = 0;
            foreach (string instance in content.instances) {
                if (instance.EqualsIgnoreCase(target.RichText)) continue;
                TrialItem trialItem = new TrialItem(instance, instance);
                distractors.Add(trialItem);
                instancesAdded++;
                if (distractors.Count >= distractorsCount) {
                    return distractors;
                }
            }
            distractorsCount -= instancesAdded;
            if (distractorsCount < 0) distractorsCount = 0;
        }

        if (distractorsCount > 0) {
            // Falls back to the target's own content entry when the displayed text is not itself an
            // entry, as with a #M instance, and stays -1 if neither is found.
            int indexOfTarget = -1;
            for (int i = 0; i < adjustedContentDimension.Count; i++) {
                if (adjustedContentDimension[i].content.EqualsIgnoreCase(target.RichText)
                        || adjustedContentDimension[i].content.EqualsIgnoreCase(content.content)) {
                    indexOfTarget = i;
                    break;
                }
            }

            List<int> dataCandidates = new List<int>();
            // Check that content does not exists already
            for (int j = 0; j < adjustedContentDimension.Count; j++) {
                if (adjustedContentDimension[j].instances.Count > 0) continue;
                bool alreadyAdded = false;
                foreach (TrialItem trialItem in distractors) {
                    if (trialItem.RichText.EqualsIgnoreCase(adjustedContentDimension[j].content)) {
                        alreadyAdded = true;
                        break;
                    }
                }
                if (alreadyAdded) continue;
                // Weights by distance in list order: neighbors get 4 slots, entries two away get
                // 2, and farther ones get 1. The target, #M entries and already-added texts get
                // none. Example: a target at index 5 gives indexes 4 and 6 four slots each.
                int distFromTarget = Mathf.Abs(j - indexOfTarget);
                int numTimes = 0;
                if (distFromTarget == 0) {
                    continue;
                } else if (distFromTarget == 1) {
                    numTimes += 4;
                } else if (distFromTarget == 2) {
                    numTimes += 2;
                } else {
                    numTimes += 1;
                }
                for (int i = 0; i < numTimes; i++) {
                    dataCandidates.Add(j);
                }
            }
            for (int distCount = 0; distCount < distractorsCount; distCount++) {
                if (dataCandidates.Count == 0) break;
                int index = dataCandidates[RandRange.RandInt(0, dataCandidates.Count)];

                string randomDistractorContent = adjustedContentDimension[index].content;
                TrialItem distItem = new TrialItem(randomDistractorContent, randomDistractorContent);
                distractors.Add(distItem);

                // Every copy of the chosen index is removed so it cannot be drawn twice; i--
                // compensates for the shift after RemoveAt.
                for (int i = 0; i < dataCandidates.Count; i++) {
                    if (dataCandidates[i].Equals(index)) {
                        dataCandidates.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        return distractors;
    }

    public void trialFinished(string target, TrialResult trialResult) {
        // Arrange distractors, as per rules #2 and #3.
        int distractorsCount = PlayerKnowledge.GetDistractorsCount(target);
        distractorsCount = Mathf.Max(getMinDistractors(), distractorsCount);
        if (distractorsCount < 1) distractorsCount = 1;

        if (trialResult == TrialResult.CorrectOnFirst) {
            // #2
            if (distractorsCount < getMaxDistractors()) {
                PlayerKnowledge.IncreaseDistractorsCount(target, 1);
            }
        } else {
            if (distractorsCount > 1) {
                PlayerKnowledge.IncreaseDistractorsCount(target, -1);
            }
        }
    }
}
