/*
 * Exposes a GeneralDimension of word content through the Contents interface. Each override
 * forwards to wordDimension, which keeps all progress and trial state. Either a dimension is built
 * here from text, the letter contents and a target selector, or an existing one is wrapped.
 */
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.generaldimension
{
    public class WordContents : Contents
    {

        #region Variables

        private const ContentType contentType = ContentType.Words;
        public GeneralDimension wordDimension { get; private set; } 

        #endregion

        #region Constructors
        
        /// <summary>
        /// Builds a word-type dimension that requires known characters. It hands on the letter
        /// contents, a GeneralDistractorGenerator and the target selector, and forwards the
        /// remaining number and flag unchanged.
        /// </summary>
        public WordContents(string contentsText, string contentsName, Contents letterContents, TargetSelector targetSelector) {
            wordDimension = new GeneralDimension(
                //Content
                contentType,
                contentsText,
                contentsName,
                "Words",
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
        /// Stores the given dimension reference without copying it.
        /// </summary>
        public WordContents(GeneralDimension wordDimension) {
            this.wordDimension = wordDimension;
        }
        
        #endregion
        
        #region Contents Implementation
        
        public override Trial GetNextTrial() {
            return wordDimension.GetNextTrial();
        }

        public override float GetPercentageKnown() {
            return wordDimension.GetPercentageKnown();
        }

        public override float GetCorrectPercentage() {
            return wordDimension.GetCorrectPercentage();
        }

        public override float GetCorrectPercentageWeighed() {
            return wordDimension.GetCorrectPercentageWeighed();
        }

        public override ContentType GetContentType() {
            // Returns the constant rather than asking the dimension.
            return ContentType.Words;
        }

        public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount) {
            // The extra argument to GeneralDimension.TrialFinished is always true here.
            wordDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }

        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible,
            List<string> wrongAnswersVisible) {
            // The visible correct and wrong answer lists are dropped, and only the selection and
            // the knowledge change are forwarded.
            wordDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
        }

        public override string PrintState() {
            return wordDimension.PrintState();
        }

        public override bool ContainsItem(string item) {
            return wordDimension.ContainsItem(item);
        }
        
        public override string GetName() {
            return wordDimension.GetName();
        }

        public override int GetReachedDimensionIndex()
        {
            return wordDimension.GetLatestKnownDimensionIndex(); 
        }

        #endregion
    }
}
