/*
 * Adapts a LetterDimension to the Contents interface used by the adaptation, passing trials,
 * results, answers and state queries straight through. Its extra work is counting known letters,
 * exposing the dimension's item list, and recording which wrong letter was chosen for which target
 * in LetterKnowledge.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation.generaldimension
{
    /// <summary>
    /// Wrapper class for the letter dimension. Returns Trials and saves progress / player knowledge.
    /// </summary>
    public class LetterContents : Contents
    {
        private const ContentType contentType = ContentType.Letters;

        private LetterDimension letterDimension;

        /// <summary>
        /// Builds the dimension from resource text, with the distractor generator receiving
        /// maxItems − 1 and the forced distractor count, plus 3 and false as the remaining
        /// dimension arguments.
        /// </summary>
        public LetterContents (string contentsText, string contentName, int maxItems, int forceDistractors, TargetSelector targetSelector)
        {
            letterDimension = new LetterDimension (ContentType.Letters, "Letters", contentsText, contentName, RequirementType.knowsNothing, new LetterDistractorGenerator (maxItems - 1, forceDistractors), 3, false, targetSelector);
        }

        /// <summary>
        /// Wraps an already built dimension, as SetContent does with lists given directly.
        /// </summary>
        public LetterContents(LetterDimension letterDimension)
        {
            this.letterDimension = letterDimension;
        }

        public override Trial GetNextTrial()
        {
            return letterDimension.GetNextTrial();
        }

        public override float GetPercentageKnown()
        {
            return letterDimension.GetPercentageKnown();
        }

        public override float GetCorrectPercentage()
        {
            return letterDimension.GetCorrectPercentage();
        }

        public override float GetCorrectPercentageWeighed()
        {
            return letterDimension.GetCorrectPercentageWeighed();
        }

        /// <summary>
        /// Counts the items of the dimension's list that GeneralDimension.IsKnown accepts.
        /// </summary>
        public int GetKnownItemsCount()
        {
            int knownContents = 0;
            int asize = letterDimension.difficultyAdjustedContent.Count;
            for (int i = 0; i < asize; i++) {
                if (GeneralDimension.IsKnown(letterDimension.difficultyAdjustedContent[i])) {
                    knownContents++;
                }
            }
            return knownContents;
        }

        public override ContentType GetContentType()
        {
            return ContentType.Letters;
        }

        public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount)
        {
            letterDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }

        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible)
        {
            // The dimension gets the knowledge change first; the pairwise letter record below only
            // applies when there is a single correct answer.
            letterDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
            if (correctAnswersVisible.Count == 1) {
                // Records the correct letter, the letter picked and the visible wrong letters
                // together.
                LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
            }
        }

        public override string PrintState()
        {
            return letterDimension.PrintState();
        }

        public override bool ContainsItem(string item)
        {
            return letterDimension.ContainsItem(item);
        }

        public override string GetName()
        {
            return letterDimension.GetName();
        }

        public List<ContentData> getContentData()
        {
            // Returns the dimension's own list, so changes to it alter the dimension's content.
            return letterDimension.difficultyAdjustedContent;
        }

        public override int GetReachedDimensionIndex()
        {
            return letterDimension.GetLatestKnownDimensionIndex();
        }
    }
}
