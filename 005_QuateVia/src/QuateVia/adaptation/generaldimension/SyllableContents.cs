/*
 * Adapts a GeneralDimension to the Contents interface for syllable trials. Every Contents member
 * forwards to the wrapped syllableDimension, which holds all trial and progress state. One
 * constructor builds the dimension from content text, the letter contents and a target selector,
 * and the other wraps an existing dimension.
 */
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.generaldimension
{
    public class SyllableContents : Contents
    {
        #region Variables

        private const ContentType contentType = ContentType.Syllables;
        public GeneralDimension syllableDimension { get; private set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Builds the dimension as syllable content that requires known characters. It passes on
        /// the letter contents, a GeneralDistractorGenerator and the target selector, and forwards
        /// the numeric and boolean arguments unchanged.
        /// </summary>
        public SyllableContents(string contentsText, string contentName, Contents letterContents, TargetSelector targetSelector) {
            syllableDimension = new GeneralDimension(
                //Content
                contentType,
                contentsText,
                contentName,
                "Syllables",
                RequirementType.knowsCharacters,

                //Target Selector
                letterContents,

                //Distractor Generator
                new GeneralDistractorGenerator(0),
                4,
                false,

                //target selector
                targetSelector
                );
        }

        /// <summary>
        /// Uses the given dimension as is, by reference, so any other holder of it sees the same
        /// state.
        /// </summary>
        public SyllableContents(GeneralDimension syllableDimension) {
            this.syllableDimension = syllableDimension;
        }

        #endregion
        
        #region Contents implementation
        
        public override Trial GetNextTrial() {
            return syllableDimension.GetNextTrial();
        }

        public override float GetPercentageKnown() {
            return syllableDimension.GetPercentageKnown();
        }

        public override float GetCorrectPercentage() {
            return syllableDimension.GetCorrectPercentage();
        }

        public override ContentType GetContentType() {
            // Returns the constant directly, matching the contentType used when the dimension was
            // built.
            return ContentType.Syllables;
        }

        public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount) {
            // Always passes true as the extra flag that GeneralDimension.TrialFinished expects.
            syllableDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }

        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible) {
            // Only the selected item and the knowledge change reach the dimension. The lists of
            // visible correct and wrong answers are not used.
            syllableDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
        }

        public override string PrintState() {
            return syllableDimension.PrintState();
        }

        public override bool ContainsItem(string item) {
            return syllableDimension.ContainsItem(item);
        }

        public override float GetCorrectPercentageWeighed() {
            return syllableDimension.GetCorrectPercentageWeighed();
        }

        public override string GetName() {
            return syllableDimension.GetName();
        }

        public override int GetReachedDimensionIndex()
        {
            return syllableDimension.GetLatestKnownDimensionIndex();
        }

        #endregion
    }
}
