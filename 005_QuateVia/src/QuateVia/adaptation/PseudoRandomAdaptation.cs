/*
 * Serves multiple-choice trials from a pool of target words, adds randomly drawn distractors to
 * each trial and adapts how many choices appear. SetContent fills the pool and the distractor
 * list. SetupAdaptation reads the limits and options. GetNextTrialInternal then takes one target
 * out of the pool on each call until the pool is empty. TrialFinished moves the choice count up or
 * down by result and can flag the last target for a repeat, and that flag changes both the next
 * draw and the reliability that PlayerSelectedAnswer gives the answer before it updates the
 * player's knowledge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace QuateVia.adaptation
{
    public class PseudoRandomAdaptation: AdaptationBase {
        /// <summary>
        /// Used by configurations
        /// </summary>
        public enum AdaptationParams {
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(bool))] redoWrongAnswers,
            /// <summary>
            /// When not configured, the start count is the current number of parsed items, and it
            /// is always clamped into the configured minimum to maximum range.
            /// </summary>
            [Template(typeof(int))] startItemCount,
            [Template(typeof(bool))] redoingDoesntReduceCount,
            [Template(typeof(int))] itemOccurs,
            [Template(typeof(int))] increaseItemsNeededCount
        };
        
        /// <summary>
        /// Remaining targets, with each non-distractor item cloned itemOccurs times; every trial
        /// removes one entry, so the count is the number of trials left.
        /// </summary>
        protected internal IList<TrialItem> trialItems = new List<TrialItem>();
        /// <summary>
        /// Every parsed item, targets included, kept for the whole level; each trial's distractors
        /// are cloned from this list, skipping any item with the target's name.
        /// </summary>
        protected internal IList<TrialItem> distractors = new List<TrialItem>();

        private int maxNumberOfItems;
        private int minNumberOfItems;
        
        /// <summary>
        /// Number of choices per trial, target included; TrialFinished moves it and CheckLimits
        /// clamps it before each draw.
        /// </summary>
        private int currentNumberOfItems;
        private int numberOfItems;
        protected internal int numberOfTrials;

        private bool fixedOrder = false;
        private bool redoWrongAnswers = false;
        private TrialItem previousTarget = null;

        protected internal int itemOccurs = 1;

        private int startItemCount;

        private bool redoingDoesntReduceCount = true;
        private int increaseItemsCounter;
        private int increaseItemsNeededCount = 2;
        /// <summary>
        /// Set after a wrong or canceled trial; the next draw then reuses the same word, and the
        /// reliability of answers to it starts at zero.
        /// </summary>
        protected bool needRedoPreviousTarget;

        public override Trial GetNextTrialInternal() {
            if (trialItems.Count == 0)
                return null;

            Trial newTrial = new Trial();
            CheckLimits();

            //set trial to use multiple choice question type
            newTrial.IsMultipleChoice = itemMultiplier > 1;

            //Pick target
            TrialItem target = null;
            if (needRedoPreviousTarget) {
                // The fresh copy offsets the removal below, so a repeated word does not use up one
                // of its occurrences.
                if (redoingDoesntReduceCount)
                    trialItems.Add(previousTarget.Clone()); //if redoing wrong trials doesnt reduce trial count, increase it back again

                // Retry from the same word
                foreach (TrialItem ti in trialItems) {
                    // The first entry with the same name is used; if none is left, target stays
                    // null and a new item is drawn below.
                    if (ti.name.Equals(previousTarget.name)) {
                        target = ti;
                        break;
                    }
                }
            }

            if (target == null) {
                // Pick a new item and remove it in case of WordListAdaptation
                int randomId = 0;
                // With fixedOrder the head of the pool is always taken, so the occurrences come in
                // content order and back to back: itemOccurs 2 gives A, A, B, B.
                if (!fixedOrder)
                    randomId = Random.Range(0, trialItems.Count);
                target = trialItems[randomId];
            }

            //Remove target from trial items
            trialItems.Remove(target);

            target.InitItemSound(true);
            // The clone, not the pool entry, is shown and remembered, so the flags set next never
            // reach the pool, and a later redo finds the word again only by name.
            previousTarget = target.Clone();

            // The target trial is special
            previousTarget.isTarget = true;
            previousTarget.canClick = true;
            newTrial.AddItem(previousTarget);

            // If we have item multiplier > 1  we should add that amount of same trialItem
            for (int i = 1; i < itemMultiplier; i++) {
                newTrial.AddItem(previousTarget.Clone());
            }

            // Pick distractors
            IList<TrialItem> possibleDistractors = new List<TrialItem>(4);

            foreach (TrialItem distractor in distractors) {
                // Names are compared, so a word listed both as a target and a distractor is never
                // offered against itself.
                if (!distractor.name.Equals(target.name)) {
                    possibleDistractors.Add(distractor.Clone());
                }
            }

            // Draws without replacement until currentNumberOfItems - 1 distractors are placed or
            // the candidates run out. Example: 3 choices with itemMultiplier 2 give 2 copies of
            // the target plus 2 distractors twice each, 6 items in all.
            for (int i = 0; i < currentNumberOfItems - 1; i++) {
                if (possibleDistractors.Count == 0)
                    break;

                int n = Random.Range(0, possibleDistractors.Count);

                TrialItem trialItem = possibleDistractors[n];
                trialItem.isTarget = false;
                trialItem.canClick = true;
                newTrial.AddItem(trialItem.Clone());

                if (itemMultiplier > 1) {
                    for (int j = 1; j < itemMultiplier; j++) {
                        newTrial.AddItem(trialItem.Clone());
                    }
                }

                possibleDistractors.RemoveAt(n);
            }

            //Shuffle!
            newTrial.Items.Shuffle<TrialItem>();

            return newTrial;
        }

        // Set trial input from content and parse it accordingly
        public override void SetContent(IList<string> content) {
            trialItems.Clear();
            distractors.Clear();

            if (content != null) {
                IList<TrialItem> temp = ParseItemList(content);

                numberOfItems = temp.Count;

                foreach (TrialItem trialItem in temp) {
                    distractors.Add(trialItem);
                    if (trialItem.itemType != ItemType.DISTRACTOR) {
                        // Example: four parsed items, one of them a DISTRACTOR, with itemOccurs 2
                        // give 4 distractors and 6 pool entries, so numberOfTrials is 6.
                        for (int i = 0; i < itemOccurs; i++) {
                            trialItems.Add(trialItem.Clone());
                        }
                    }
                }
                numberOfTrials = trialItems.Count;
            }
        }

        //Get number of trials left
        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return trialItems.Count;
        }

        // Could be modified to add some content ranges etc.
        private void CheckLimits() {
            // Update number of items
            if (trialsShown == 0) {
                // The first trial uses the start count, which SetupAdaptation has already clamped.
                currentNumberOfItems = startItemCount;
                return;
            }
            // Later trials shrink the bounds to at most the parsed item count and then pull the
            // current count into them. Example: min 2, max 5 and 3 items turn a current count of 4
            // into 3.
            if (numberOfItems < minNumberOfItems)
                minNumberOfItems = numberOfItems;
            if (maxNumberOfItems > numberOfItems)
                maxNumberOfItems = numberOfItems;
            if (currentNumberOfItems > maxNumberOfItems)
                currentNumberOfItems = maxNumberOfItems;
            if (currentNumberOfItems < minNumberOfItems)
                currentNumberOfItems = minNumberOfItems;
        }

        public override void SetupAdaptation() {
            minNumberOfItems = levelSettings.adaptationSettings.minItems;
            maxNumberOfItems = levelSettings.adaptationSettings.maxItems;
            startItemCount = minNumberOfItems;
            //Read settings from config
            itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, itemOccurs);
            fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);
            redoWrongAnswers = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.redoWrongAnswers, redoWrongAnswers);
            redoingDoesntReduceCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.redoingDoesntReduceCount, redoingDoesntReduceCount);
            // Example: with min 2, max 4, no setting and 6 parsed items, the level starts at 4
            // choices.
            startItemCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.startItemCount, numberOfItems);
            startItemCount = Math.Max(Math.Min(startItemCount, maxNumberOfItems), minNumberOfItems);
            increaseItemsNeededCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.increaseItemsNeededCount, increaseItemsNeededCount);
            
            // How much each unique item should exist in trialitems
            itemMultiplier = levelSettings.adaptationSettings.itemCountMultiplier;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            //Called after all sounds are done playing
            if (trialResult == TrialResult.Canceled) {
                // A canceled trial repeats its target and leaves the choice count and the counter
                // as they are.
                needRedoPreviousTarget = true;
                return;
            }

            // Only PlayerSelectedAnswer sets selectionLogicIsWorking, so this logs a finished
            // trial that had no recorded answer but does not stop it.
            if (trialResult != TrialResult.Skipped && trialResult != TrialResult.Canceled && !selectionLogicIsWorking) {
                Debug.LogError("PlayerSelectedAnswer must be called at least once before trialFinished.");
            }


            // The flag is cleared first, so a redo lasts one repeat unless that answer is wrong
            // too; any result other than CorrectOnFirst, skips included, counts as wrong.
            needRedoPreviousTarget = false;

            //set redoing
            if (redoWrongAnswers && trialResult != TrialResult.CorrectOnFirst)
                needRedoPreviousTarget = true;


            //Increase or decrease items

            //No increase or decrease if trial is practice run
            if (activeTrial != null && !activeTrial.practiceTrial) {
                // Example with increaseItemsNeededCount 2: two correct first tries in a row add
                // one choice, while a correct then a wrong answer resets the counter and removes
                // one. CheckLimits clamps the new count only at the next draw.
                if (trialResult == TrialResult.CorrectOnFirst) {
                    increaseItemsCounter++;
                    if (increaseItemsCounter >= increaseItemsNeededCount) {
                        increaseItemsCounter = 0;
                        currentNumberOfItems++;
                        return;
                    }
                } else { //incorrect
                    increaseItemsCounter = 0;
                    currentNumberOfItems--;
                }
            }
        }
        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime) {
            if (needRedoPreviousTarget) {
                // AdjustReliability can still change this starting zero.
                reliabilityMultiplier = 0;
            }

            AdjustReliability(ref reliabilityMultiplier, reactionTime);

            selectionLogicIsWorking = true;
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);
            // One change value, computed from how many correct and wrong choices were visible,
            // goes to every visible correct item and, after a wrong pick, to the picked item as
            // well.
            float knowledgeChange = CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);


            //correct answer logic

            for (int i = 0; i < correctAnswersVisible.Count; i++) {
                PlayerKnowledge.ChangeKnowledge(correctAnswersVisible[i], knowledgeChange);
            }

            //wrong answer logic
            if (!correct) {
                PlayerKnowledge.ChangeKnowledge(selectedItem, knowledgeChange);
            }

            // The letter analysis only runs when exactly one correct letter was visible.
            if (levelSettings.analysisSettings.contentType == ContentType.Letters && correctAnswersVisible.Count == 1 && distractors.Count > 0) {
                Analysis.LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
            }
        }
    }
}
