/*
 * Picks the wrong-answer options for a general content trial and adjusts how many each content
 * item gets. The count is kept per item in PlayerKnowledge: TrialFinished raises it by one after a
 * first-try success and lowers it by one after anything else, within 1 and the generator's cap.
 * GetDistractors fills a weighted pool of candidate strings and draws distinct strings from it,
 * favouring candidates whose known state matches the learner's and, for less known targets, ones
 * sharing the target's first character.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation.generaldimension
{
    public class GeneralDistractorGenerator : DistractorGenerator
    {
        private readonly int forceDistractors = 0;
        private int maxDistractorsCount = 4;
        private const bool preferSimilarDistractors = true;


        /// <summary>
        /// A positive forceDistractors replaces the default cap of 4; zero or below keeps it.
        /// </summary>
        public GeneralDistractorGenerator (int forceDistractors)
        {
            this.forceDistractors = forceDistractors;
            if (forceDistractors > 0) {
                maxDistractorsCount = forceDistractors;
            }
        }

        /// <summary>
        /// Not supported by this generator; use the overload that takes a percentage.
        /// </summary>
        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
        {
            throw new NotSupportedException("Method not implemented");
        }

        /// <summary>
        /// Gets note from trial done result
        /// </summary>
        /// <param name="structure"></param>
        /// <param name="trialResult"></param>
        public void TrialFinished(string structure, TrialResult trialResult)
        {
            // A stored count below 1 is treated as 1, so a failure never pushes the stored value
            // lower than 1.
            int newMaxDistractorCount = PlayerKnowledge.GetDistractorsCount(structure);
            if (newMaxDistractorCount < 1) {
                newMaxDistractorCount = 1;
            }
            // With cap 4, a stored 3 becomes 4 after a first-try success, while a stored 4 stays;
            // any other result lowers 3 to 2.
            if (trialResult == TrialResult.CorrectOnFirst) {
                if (newMaxDistractorCount < maxDistractorsCount) {
                    PlayerKnowledge.IncreaseDistractorsCount(structure, 1);
                }
            } else {
                if (newMaxDistractorCount > 1) {
                    PlayerKnowledge.IncreaseDistractorsCount(structure, -1);
                }
            }
        }

        /// <summary>
        /// Returns up to the chosen number of distinct distractors, and fewer when the pool runs
        /// out first.
        /// </summary>
        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
        {
            
            // The per-item stored count is limited by the cap, and a positive forced count
            // overrides both.
            int maxDistractors = PlayerKnowledge.GetDistractorsCount(content.content);
            
            maxDistractors = Math.Min(maxDistractorsCount, maxDistractors);
            
            if (forceDistractors > 0) {
                maxDistractors = forceDistractors;
            }

            // A stored count below 1 is also written back as 1, so the next lookup starts from a
            // valid value.
            if (maxDistractors < 1) {
                maxDistractors = 1;
                PlayerKnowledge.SetDistractorsCount(content.content, 1);
            }
            
            // The comparison with GeneralDimension.target_correct_percentage_items sets which
            // known state a candidate must match to get extra weight.
            bool isKnown = percentage < GeneralDimension.target_correct_percentage_items;
            List<string> availableDistracors = new List<string>();

            // Each distinct instance other than the target (compared case-insensitively) goes in
            // once as its base weight.
            for (int i = 0; i < content.instances.Count; i++) {
                string item = content.instances[i];
                if (!item.EqualsIgnoreCase(target.RichText) && !availableDistracors.Contains(item)) {
                    availableDistracors.Add(item);
                    if (isKnown == GeneralDimension.isKnown(item)) {
                        // A matching known state adds three more copies, giving weight 4. When
                        // isKnown is false, the separate first-character check below can add three
                        // more.
                        for (int j = 0; j < 3; j++) {
                            availableDistracors.Add(item);
                        }
                        // Let's prefer items that are similar to target, meaning similar by pronounciation and visually.
                    } if (!isKnown && target.RichText.StartsWith(item.Substring(0, 1))) {
                        // A candidate that starts with the target's first character gets three
                        // extra copies; one that also matched above ends with weight 7.
                        for (int j = 0; j < 3; j++) {
                            availableDistracors.Add(item);
                        }
                    }
                }
            }

            // Listed distractors not already in the pool go in once, plus two copies when isKnown
            // is false and they share the target's first character.
            if (content.distractors != null) { // Predefined forced distractors
                for (int i = 0; i < content.distractors.Count; i++) {
                    string item = content.distractors[i];
                    if (!item.EqualsIgnoreCase(target.RichText) && !availableDistracors.Contains(item)) {
                        availableDistracors.Add(item);
                        
                        if (!isKnown && target.RichText.StartsWith(item.Substring(0, 1))) {
                            for (int j = 0; j < 2; j++) {
                                availableDistracors.Add(item);
                            }
                        }
                    }
                }
            }

            List<TrialItem> distractors = new List<TrialItem>();
            // Copies act as weights: a candidate with weight 4 beside one with weight 1 is four
            // times as likely on the first draw.
            for (int i = 0; i < maxDistractors && availableDistracors.Count > 0; i++) {// pick some of choices
                int index = RandRange.RandInt(0, availableDistracors.Count);
                string choice = availableDistracors[index];
                availableDistracors.RemoveAt(index);
                // Removing every case-insensitive copy of the choice keeps it from being drawn
                // twice.
                for (int j = availableDistracors.Count - 1; j >= 0; j--) { // Don't include in choices anymore
                    if (availableDistracors[j].EqualsIgnoreCase(choice)) {
                        availableDistracors.RemoveAt(j);
                    }
                }

                distractors.Add(new TrialItem(choice, choice, ""));
            }

            return distractors;
        }

        public int GetMaxDistractors() {
            return maxDistractorsCount;
        }
    }
}
