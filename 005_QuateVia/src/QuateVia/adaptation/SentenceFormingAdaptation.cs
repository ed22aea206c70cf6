/*
 * Presents sentence-building trials, always from the set at the head of a list of word sets, and
 * allows several tries per sentence. SetContent parses the sets, adds a model sentence item with a
 * matching sound to any set that lacks one, and shuffles the sets unless fixedOrder is set.
 * TrialFinished removes the head set after a first-try success, or after any failure when wrong
 * trials are not replayed. Otherwise it counts the failed try, and GetNextTrialInternal serves the
 * same set again, showing it as a highlighted practice trial once the tries run out if showCorrect
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace QuateVia.adaptation {
    public class SentenceFormingAdaptation : AdaptationBase {
        /// <summary>
        /// Each inner list holds one sentence's items; index 0 is always the current sentence until
        /// it is removed.
        /// </summary>
        private List<List<TrialItem>> groupedSets = new List<List<TrialItem>>();
        /// <summary>
        /// Used by configurations
        /// </summary>
        public enum AdaptationParams {
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(bool))] fixedOrderItems,
            [Template(typeof(bool))] showCorrect,
            [Template(typeof(int))] tries,
            [Template(typeof(bool))] replayWrongTrials
        };

        private bool fixedOrder = false;
        private int maxTries;
        /// <summary>
        /// Wrong tries still allowed on the current sentence; at zero, with replay on, the next
        /// trial shows the correction or starts the count again.
        /// </summary>
        private int triesLeft;
        private bool showCorrect = true;
        /// <summary>
        /// Current attempt number, starting at 1 and passed on as the trial's tryCount.
        /// </summary>
        private int tries;
        private bool fixedOrderItems;
        private int correctAnswersGiven;
        private bool replayWrongTrials;

        public override Trial GetNextTrialInternal() {
            //Create a trial
            if (groupedSets.Count == 0)
                return null;

            Trial newTrial = new Trial();

            //Only select one word to gather with the model
            newTrial.IsMultipleChoice = true;

            IList<TrialItem> items;

            // Example with maxTries 3: three failed tries leave triesLeft 0 and tries 4, so the
            // next trial is the highlighted practice run, and finishing it resets both counters
            // for a fresh attempt.
            if (triesLeft <= 0 && replayWrongTrials) {
                //Show model sentence
                items = groupedSets[0];

                if (showCorrect) {
                    //Highlight the correct answer as a practice trial
                    newTrial.SetHighlightCorrect(true);
                    newTrial.practiceTrial = true;
                } else {
                    //Hide corrections
                    if (groupedSets.Count == 0)
                        return null;

                    //Next trial
                    triesLeft = maxTries;
                    // Without showCorrect, running out of tries only restarts the count on the
                    // same sentence.
                    tries = 1;
                    items = groupedSets[0];
                }
            } else {
                //Get item (there is no randomness)
                items = groupedSets[0];
            }


            //Shuffle correct order
            if (!fixedOrderItems) {
                // The stored set is shuffled in place together with its model item, so each replay
                // can come in a new order.
                items.Shuffle();
            }

            newTrial.AddItems(items);

            // Without replay every sentence counts as a first try.
            newTrial.tryCount = replayWrongTrials ? tries : 1;

            return newTrial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return groupedSets.Count;
        }

        // Set trial input from content and parse it accordingly
        public override void SetContent(IList<string> content) {
            groupedSets = ParseGroupedSets(content);

            foreach (List<TrialItem> set in groupedSets) {
                //add model if missing
                bool hasModel = false;
                foreach (TrialItem ti in set) {
                    if (ti.itemType == ItemType.MODEL) {
                        hasModel = true;
                        break;
                    }
                }

                // The model text joins the PREVIEW and NORMAL items in content order, before any
                // shuffle: The, cat, runs gives The|cat|runs.
                if (!hasModel) {
                    StringBuilder modelStr = new StringBuilder();
                    foreach (TrialItem ti in set) {
                        if (ti.itemType == ItemType.PREVIEW || ti.itemType == ItemType.NORMAL) {
                            if (modelStr.Length > 0)
                                modelStr.Append("|");
                            modelStr.Append(ti.PlainText);
                        }
                    }
                    TrialItem modelItem = CreateModelItem(modelStr.ToString());
                    set.Add(modelItem);
                }
            }

            // fixedOrder is read in SetupAdaptation, so it only applies if that ran before this
            // call.
            if (!fixedOrder) {
                groupedSets.Shuffle();
            }
        }

        private TrialItem CreateModelItem(string modelStr) {
            
            TrialItem modelItem = new TrialItem("model", modelStr);
            modelItem.itemType = ItemType.MODEL;
            modelItem.SoundFolder = levelSettings.trialSettings.soundFolder;

            // Example: The|cat|runs. becomes the sound name The_cat_runs, and the fallback lookup
            // uses Thecatruns.
            string normModelStr = modelStr.Replace('|', ' ');
            string normSoundId = GetNormalizedSoundName(normModelStr, "_", true);
            modelItem.presetSoundName = normSoundId;

            bool hasSound = modelItem.InitItemSound(false);

            // If not found, try with removing spacing instead of underscoring
            if (!hasSound) {
                modelItem.presetSoundName = GetNormalizedSoundName(normModelStr, string.Empty, true);
                modelItem.SoundFolder = levelSettings.trialSettings.soundFolder;
                hasSound = modelItem.InitItemSound(false);
            }

            // A model without sound is still returned; the missing name is only logged in debug
            // builds.
            if (!hasSound && Game.IsDebugBuild) {
                Debug.LogWarning(string.Format("Missing sound {0} in folder {1}, level {2}", modelItem.presetSoundName, modelItem.SoundFolder, level.FullName));
            } 

            return modelItem;
        }

        public static string GetNormalizedSoundName(string soundName, string spaceReplacement, bool removePunctuation) {
            // Some normalizing of the soundname (for model items)
            string s = soundName.Replace("?", string.Empty);
            s = s.Replace("!", string.Empty);
            if (removePunctuation) {
                s = s.Replace(",", string.Empty);
                s = s.Replace(".", string.Empty);
            }
            s = TrimInnerExtraWhiteSpace(s);
            s = s.Replace(" ", spaceReplacement);
            return s;
        }

        public static string TrimInnerExtraWhiteSpace(string input) {
            input = input.Trim();

            StringBuilder output = new StringBuilder(input.Length);
            bool isLastCharacterWhiteSpace = false;
            for (int i = 0; i < input.Length; i++) {
                char currentCharacter = input[i];
                // After the ends are trimmed, any run of whitespace, tabs and line breaks
                // included, becomes one plain space.
                if (char.IsWhiteSpace(currentCharacter)) {
                    if (isLastCharacterWhiteSpace) // Current and last characters are whitespace.
                        continue;
                    isLastCharacterWhiteSpace = true;
                    output.Append(' ');
                } else {
                    isLastCharacterWhiteSpace = false;
                    output.Append(currentCharacter);
                }
            }
            return output.ToString();
        }

        public override void SetupAdaptation() {
            fixedOrder = false;
            // Defaults before the configuration: three tries and showCorrect on, with replay,
            // fixedOrder and fixedOrderItems off.
            maxTries = 3;
            showCorrect = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.showCorrect, showCorrect);
            replayWrongTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.replayWrongTrials, replayWrongTrials); ;
            fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);
            fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrderItems, fixedOrderItems);
            maxTries = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, maxTries);
            // The counters restart, so the level begins with full tries.
            triesLeft = maxTries;
            tries = 1;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            if (trialResult == TrialResult.Canceled) {
                //Needed to be handled correctly but detect that some events are possibly happened after finish
                triesLeft = maxTries;
                tries = 1;
                return;
            }

            //Decrease attempts or increase success
            if (activeTrial.practiceTrial) {
                //if first was practice trial, set the tries to max again
                triesLeft = maxTries;
                tries = 1;
                return;
            }
            if (trialResult == TrialResult.CorrectOnFirst) {
                //No need to modify triesLeft variable since it maxTries is count of wrong picks allowed
                correctAnswersGiven++;
                triesLeft = maxTries;
                tries = 1;
                groupedSets.RemoveAt(0);
                return;
            }
            // Any other result, skips included, uses up a try; without replay the sentence is
            // dropped anyway and these counters are not read.
            triesLeft--;
            tries++;

            if (!replayWrongTrials)
                groupedSets.RemoveAt(0);
        }
    }
}
