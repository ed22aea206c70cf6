/*
 * Turns a word trial from the base adaptation into a fill-the-gap exercise. It hides either the
 * first or last letter, or everything before the first or after the last separator, of the target
 * word. The hidden characters become answer tiles, the remaining characters become preview tiles
 * placed by their position in the word, and case-matched distractor letters bring the answer tiles
 * up to five. SetupAdaptation must run first, because it reads the mode that GetNextTrialInternal
 * branches on.
 */
using QuateVia.adaptation;
using QuateVia.game;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.adaptation
{
    class WritingMissingPartAdaptation : EkapeliAlkuWordAdaptation
    {
        /// <summary>
        /// Set in SetupAdaptation. "letter" hides a single character; any other value takes the
        /// separator-based branch.
        /// </summary>
        private string missingPartType;

        /// <summary>
        /// Keys for the level's adaptation settings; each Template attribute gives the type the
        /// value is read as.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(string))]
            missingPartType,
            [Template(typeof(string))]
            indexName,
            [Template(typeof(bool))]
            ContinueOnWrong,
            [Template(typeof(bool))]
            DemosEnabled,
            [Template(typeof(int))]
            maxDistractors
        }

        public override Trial GetNextTrialInternal()
        {

            // Set before the base call runs. The separator branch below finds the parts by the
            // separator in the target's RichText, so it needs that text to keep its separators.
            removeDash = false;
            Trial trial = base.GetNextTrialInternal();
            var target = trial.firstTarget;

            // The separator is the middle dot when the word contains one, otherwise the hyphen.
            string dashType = target.RichText.Contains("·") ? "·" : "-";

            string missingPart = null;
            string textPart = null;

            // As the loops below use them, textPartIndex is the word position where the hidden
            // characters start, and missingPartIndex is where the shown characters start.
            int missingPartIndex = 0;
            int textPartIndex = 0;

            if (missingPartType == "letter")
            {
                // Separators are dropped first so the hidden letter is a real character. For
                // example, "ka-la" becomes "kala"; hiding the end gives the missing "a" at
                // position 3, with "kal" shown from position 0.
                target.RichText = target.RichText.Replace(dashType, "");

                if (Random.Range(0, 2) == 0)
                {
                    missingPart = target.RichText.Substring(0, 1);
                    textPart = target.RichText.Substring(1);
                    missingPartIndex = 1;
                    textPartIndex = 0;
                }
                else
                {
                    missingPart = target.RichText.Substring(target.RichText.Length - 1, 1);
                    textPart = target.RichText.Substring(0, target.RichText.Length - 1);
                    missingPartIndex = 0;
                    textPartIndex = target.RichText.Length - 1;
                }
            }
            else
            {
                if (Random.Range(0, 2) == 0)
                {
                    // Hides everything before the first separator: "ka-la" gives index 2, so the
                    // hidden "ka" sits at 0 and the shown "la" starts at 2.
                    int index = target.RichText.IndexOf(dashType);
                    if (index < 0)
                    {
                        index = target.RichText.Length;
                    }
                    target.RichText = target.RichText.Replace(dashType, "");
                    missingPart = target.RichText.Substring(0, index);
                    textPart = target.RichText.Substring(index);
                    missingPartIndex = index;
                    textPartIndex = 0;
                }
                else
                {
                    // Hides everything after the last separator: "ta-lo-ssa" gives index 5 and
                    // hidden "ssa". The shown "ta-lo-" loses its separators to become "talo", and
                    // the hidden part's position is then found in "talossa" as 4.
                    int index = target.RichText.LastIndexOf(dashType);

                    missingPart = target.RichText.Substring(index + 1);
                    textPart = target.RichText.Substring(0, target.RichText.Length - missingPart.Length);
                    target.RichText = target.RichText.Replace(dashType, "");
                    textPart = textPart.Replace(dashType, "");
                    missingPartIndex = 0;


                    textPartIndex = textPart.Length;
                }


            }
            target.name = target.RichText;
            target.itemType = ItemType.MODEL;

            // Each hidden character becomes one answer tile, tagged with its place in the word.
            for (int i = 0; i < missingPart.Length; i++)
            {

                string s = missingPart.Substring(i, 1);

                var item = new TrialItem(s, s, null);
                item.indexInWordFormingTarget = textPartIndex + i;

                trial.AddItem(item);
            }

            // Each shown character becomes a PREVIEW tile, tagged with its place in the word.
            for (int i = 0; i < textPart.Length; i++)
            {

                string s = textPart.Substring(i, 1);

                var item = new TrialItem(s, s, null);
                item.itemType = ItemType.PREVIEW;
                item.indexInWordFormingTarget = missingPartIndex + i;
                trial.AddItem(item);
            }

            List<string> distractorLetters = new List<string>();

            // Candidates are the settings' letter-screen letters in the hidden part's case. Any
            // letter contained in the hidden part is left out, so no distractor matches a right
            // answer.
            foreach (string letter in GameSettings.generalSettings.letterScreenLetters)
            {
                string correctCase = MatchCase(letter, missingPart);

                if (!missingPart.Contains(correctCase))
                {
                    distractorLetters.Add(correctCase);
                }
            }

            distractorLetters.Shuffle();

            // Tops up the answer and distractor tiles to five: a one-letter gap gets four
            // distractors, and "ssa" gets two.
            for (int i = 0; i < 5 - missingPart.Length; i++)
            {
                string s = distractorLetters[i];
                var item = new TrialItem(s, s, null);
                item.itemType = ItemType.DISTRACTOR;
                trial.AddItem(item);
            }

            // Item order is randomized; each tile's place in the word still comes from
            // indexInWordFormingTarget.
            trial.Items.Shuffle();
            return trial;
        }
        /// <summary>
        /// Case follows only the model's first character: an upper-case first letter gives upper
        /// case, and anything else gives lower case.
        /// </summary>
        private string MatchCase(string s, string model)
        {

            if (char.IsUpper(model[0]))
            {
                return s.ToUpperInvariant();
            }
            else
            {
                return s.ToLowerInvariant();
            }
        }
        public override void SetupAdaptation()
        {
            base.SetupAdaptation();

            // Defaults to "letter" when the level sets no missingPartType.
            missingPartType = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.missingPartType, "letter");

        }
    }
}
