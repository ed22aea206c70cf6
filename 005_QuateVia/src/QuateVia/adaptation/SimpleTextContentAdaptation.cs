/*
 * Joins all content lines into one text item and serves it as a single trial. Lines are appended
 * with no separator, so "Hello " and "world" become "Hello world", while "a" and "b" become "ab".
 */
using System.Collections.Generic;
using System.Text;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Dummy adaptation that joins the content lines into a single text item.
    /// </summary>
    public class SimpleTextContentAdaptation : AdaptationBase
    {
        private string textContent;
        public override Trial GetNextTrialInternal()
        {
            // textContent is null only before SetContent. After that, every call builds a new
            // trial with the same text, and empty content yields an item with empty text.
            if (textContent == null)
            {
                return null;
            }
            var trial = new Trial();
            TrialItem item = new TrialItem("content", textContent, null);
            trial.AddItem(item);
            return trial;
        }

        public override void SetContent(IList<string> content)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string line in content) {
                builder.Append(line);
            }
            this.textContent = builder.ToString();
        }

        public override void SetupAdaptation() {
        }

        /// <summary>
        /// Always 0, and TrialFinished keeps no state, so this class does not drive when the level
        /// ends.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return 0;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
        }
    }
}
