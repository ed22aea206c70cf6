/*
 * Builds paired word-length trials from content lines holding a shorter word and a longer word
 * that contains one extra grapheme. For each line SetContent makes two trials, one showing the
 * shorter word and one the longer, each offering the word's other letters plus a single and a
 * doubled copy of the extra grapheme. A progress index stored with the player picks the next trial
 * and advances only on first-try correct answers, so the position carries over between sessions.
 * Once it passes the last trial, random trials are drawn with their instruction sound removed.
 * SetupAdaptation must run before SetContent, which needs the list and letter case it sets, and
 * answers go into the history shared with AuditoryDurationAdaptation.
 */
using QuateVia.ingame;
using QuateVia.sound;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation {
    public class AuditoryDurationWritingAdaptation : AdaptationBase {
        /// <summary>
        /// Holds, for each accepted line, the shorter-word trial followed by its longer-word trial.
        /// </summary>
        private List<Trial> contentToShow;
        private ItemCase letterCaseSetting;

        private List<bool> answerHistory;

        public override Trial GetNextTrialInternal() {
            int ind = player.PlayerHandler.CurrentPlayer.progress.GetSetting(player.ProgressID.AuditoryDurationWritingAdaptationIndex, 0);
            int i = ind;
            bool isRandomIndex = false;

            // Once the stored index passes the last trial, any trial may be picked at random.
            if (ind >= contentToShow.Count) {
                i = Random.Range(0, contentToShow.Count);
                isRandomIndex = true;
            }


            Trial t = contentToShow[i].Clone();

            // Random repeats play without the instruction item's sound.
            if (isRandomIndex) {
                RemoveInstructionSound(t);
            }

            t.firstTarget.InitItemSound(true);

            t.Items.Shuffle();

            return t;
        }

        private void RemoveInstructionSound(Trial trial) {
            foreach (var item in trial.Items) {
                if (item.itemType == ItemType.INSTRUCTION) {
                    item.SetItemSound(null);
                }
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            // Always -1, as this adaptation keeps no trial count.
            return -1;
        }

        public enum AdaptationParams {
            [Template(typeof(string))]
            endInstructionSound
        }

        public override void SetupAdaptation() {
            contentToShow = new List<Trial>();
            letterCaseSetting = player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();

            answerHistory = AuditoryDurationAdaptation.GetAnswerHistory();
        }

        public override void SetContent(IList<string> content) {
            int i = 0;
            for (int j = 0; j < content.Count; j++) {
                var line = content[j].Trim();
                // Lines starting with ';' are comments; they and blank lines are skipped and do
                // not count toward i.
                if (line.StartsWith(";") || line.Length == 0) {
                    continue;
                }


                //Split apart a long word
                string[] parts = line.Split('\t', ' ');

                //array for the parts
                //[,0] text in the chosen letter case
                //[,1] image name
                string[,] items;
                items = new string[parts.Length, 2];

                for (int k = 0; k < parts.Length; k++) {
                    // A part may carry an image name in parentheses, as in word(picture); without
                    // parentheses the raw part doubles as the image name. Only parts 0 and 1 are
                    // used below, so each line needs at least two words.
                    int imgSign = parts[k].IndexOf('(');
                    if (imgSign >= 0) {
                        int endSign = parts[k].IndexOf(')');
                        // The text is case-converted, while the image name is kept exactly as
                        // written between the parentheses.
                        items[k, 0] = AdaptationBase.HandleCase(parts[k].Substring(0, imgSign), letterCaseSetting);
                        items[k, 1] = parts[k].Substring(imgSign + 1, endSign - imgSign - 1);
                    }
                    else {
                        items[k, 0] = AdaptationBase.HandleCase(parts[k], letterCaseSetting);
                        items[k, 1] = parts[k];
                    }
                }

                // Find which word is longer
                int longerInd = 0;
                int shorterInd = 1;
                // When both words are equally long, part 0 is taken as the longer word.
                if (items[1, 0].Length > items[0, 0].Length) {
                    longerInd = 1;
                    shorterInd = 0;
                }

                // ---------Make the trial for identifying the added grapheme ----------
                string addedGraph = null;
                // Words with the added grapheme
                Trial gTrial = new Trial();
                // Each letter of the longer word is tested by deleting it; a deletion that yields
                // the shorter word marks the extra grapheme, and every other letter becomes a
                // selectable item. Example: longer tuuli and shorter tuli give extra grapheme u at
                // positions 1 and 2, and selections t, l and i.
                for (int k = 0; k < items[longerInd, 0].Length; k++) {
                    string letDistr = items[longerInd, 0][k].ToString();
                    if (items[longerInd, 0].Remove(k, 1) == items[shorterInd, 0]) {
                        addedGraph = letDistr;
                    }
                    else {
                        TrialItem trialItem = new TrialItem(letDistr, letDistr);
                        trialItem.itemType = ItemType.SELECTION;
                        gTrial.AddItem(trialItem);
                    }
                }
                // Copied before the grapheme items are added, so both trials get the same letter
                // choices.
                Trial wTrial = gTrial.Clone();

                // The two grapheme items swap roles between the trials: in the longer-word trial
                // the doubled grapheme is the SELECTION and the single one the DISTRACTOR, and in
                // the shorter-word trial the reverse.
                TrialItem corrDist1 = new TrialItem(addedGraph, addedGraph);
                TrialItem corrDist2 = new TrialItem(addedGraph + addedGraph, addedGraph + addedGraph);
                corrDist1.itemType = ItemType.DISTRACTOR;
                corrDist2.itemType = ItemType.SELECTION;
                gTrial.AddItem(corrDist1.Clone());
                gTrial.AddItem(corrDist2.Clone());
                corrDist2.itemType = ItemType.DISTRACTOR;
                corrDist1.itemType = ItemType.SELECTION;
                wTrial.AddItem(corrDist1.Clone());
                wTrial.AddItem(corrDist2.Clone());

                // The correct word SHOWN again
                TrialItem corrItem1 = new TrialItem(items[longerInd, 0], items[longerInd, 0]);
                corrItem1.itemType = ItemType.MODEL;
                corrItem1.isTarget = true;
                corrItem1.Image = items[longerInd, 1];
                corrItem1.FindImage(levelSettings.trialSettings.imageFolder);
                gTrial.AddItem(corrItem1);

                TrialItem corrItem2 = new TrialItem(items[shorterInd, 0], items[shorterInd, 0]);
                corrItem2.itemType = ItemType.MODEL;
                corrItem2.isTarget = true;
                corrItem2.Image = items[shorterInd, 1];
                corrItem2.FindImage(levelSettings.trialSettings.imageFolder);
                wTrial.AddItem(corrItem2);

                // The instruction item copies the shorter word's text and image but is not a
                // target, and it goes only into the longer-word trial.
                TrialItem itemInstruction = corrItem2.Clone();
                itemInstruction.isTarget = false;
                itemInstruction.itemType = ItemType.INSTRUCTION;
                string endInstructionSound = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.endInstructionSound, null);
                // The end sound is attached only for the first ten accepted lines, counted by i;
                // later trials carry an instruction item without it.
                if (endInstructionSound != null && i < 10) {
                    itemInstruction.SetItemSound(new RandomSound(endInstructionSound));
                }
                gTrial.AddItem(itemInstruction);

                // Shorter-word trial first, so stored index 2n is line n's shorter word and 2n+1
                // its longer word.
                contentToShow.Add(wTrial);
                contentToShow.Add(gTrial);
                ++i;
            }
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {


            if (trialResult == TrialResult.Canceled) {
                return; // Skip
            }

            // Only a first-try correct answer moves the stored index on, so after a wrong answer
            // the same trial comes next.
            if (trialResult == TrialResult.CorrectOnFirst) {
                AuditoryDurationAdaptation.UpdateAnswerHistory(true, answerHistory);

                var ind = player.PlayerHandler.CurrentPlayer.progress.GetSetting(player.ProgressID.AuditoryDurationWritingAdaptationIndex, 0);
                player.PlayerHandler.CurrentPlayer.progress.SetSetting(player.ProgressID.AuditoryDurationWritingAdaptationIndex, ind + 1);
            }
            else if (trialResult == TrialResult.Wrong) {
                AuditoryDurationAdaptation.UpdateAnswerHistory(false, answerHistory);
            }

        }
    }
}
