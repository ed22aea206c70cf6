/*
 * Runs a fixed letter-sound test. SetContent parses the level content into a pool of items and a
 * list of target names, then orders the targets either with a fixed seed or randomly. Each call to
 * GetNextTrialInternal builds a trial that shows every item, marks the one matching the front
 * target and plays its sound. TrialFinished removes that target and, when storeKnowledge is on,
 * records in PlayerKnowledge whether it was answered correctly on the first try. SetupAdaptation
 * has to run before SetContent, because the shuffle flag it reads decides the target order.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Non-adaptive rendition of the AssessMe levels.
    /// </summary>
    public class LetterSoundTestAdaptation : AdaptationBase
    {
        /// <summary>
        /// Adaptation params.
        /// </summary>
        public enum AdaptationParams
        {
            /// <summary>
            /// Both params are read in SetupAdaptation, and each falls back to its field's default
            /// when the level does not set it.
            /// </summary>
            [Template(typeof(bool))]
            storeKnowledge,
            [Template(typeof(bool))]
            shuffle
        }


        /// <summary>
        /// All possible items for the trials
        /// </summary>
        List<TrialItem> items;
        /// <summary>
        /// Target names in presentation order: index 0 is the next one shown, and the count is the
        /// number of trials left.
        /// </summary>
        List<string> targets;
        private bool storeKnowledge = false;
        /// <summary>
        /// Kept so TrialFinished can read the target and the item count of the trial just answered.
        /// </summary>
        private Trial previousTrial;
        private int correctCount = 0;
        private bool shuffle = false;

        public override Trial GetNextTrialInternal()
        {
            // The list is empty once every target has been answered, which ends the level.
            if (targets.Count == 0)
                return null;

            string target = targets[0];

            Trial t = new Trial();
            // Each trial gets clones of all items, targets and distractors alike. Only the clone
            // whose name matches the front target is marked, and its sounds are queued as the
            // instruction.
            foreach (TrialItem item in items)
            {
                TrialItem copy = item.Clone();
                if (target.Equals(item.name))
                {
                    copy.isTarget = true;
                    t.AddSoundInstruction(item.ItemSounds);
                }
                t.AddItem(copy);
            }

            previousTrial = t;
            previousTrial.ItemCase = GetItemCase();

            return t;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return targets.Count;
        }

        public override void SetupAdaptation()
        {
            storeKnowledge = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.storeKnowledge, storeKnowledge);
            shuffle = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.shuffle, shuffle);
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A canceled trial leaves the target at the front, so the same target is shown again
            // next.
            if (trialResult == TrialResult.Canceled)
                return;

            targets.RemoveAt(0);

            string normalizedTarget = null;
            if (storeKnowledge)
            {
                try
                {
                    // Multi-character targets go through WordStructure.GetStructure before being
                    // used as the knowledge key. Any exception here leaves the key empty instead
                    // of stopping the trial flow.
                    normalizedTarget = previousTrial.firstTarget.RichText.ToLower();
                    if (normalizedTarget.Length > 1)
                    {
                        normalizedTarget = GraphoTools.Content.WordStructure.GetStructure(normalizedTarget);
                    }
                }
                catch (Exception)
                {
                    normalizedTarget = string.Empty;
                }
            }

            if (trialResult == TrialResult.CorrectOnFirst)
            {

                correctCount++;
                if (storeKnowledge)
                {
                    PlayerKnowledge.IncreaseItemKnowledge(normalizedTarget, 3f);
                    // Records how many other items were shown alongside the target; for example, a
                    // trial with 6 items gives 5.
                    PlayerKnowledge.SetDistractorsCount(normalizedTarget, previousTrial.Items.Count - 1);
                }
            }
            else if (storeKnowledge)
                PlayerKnowledge.ResetItemKnowledge(normalizedTarget);
        }

        public override void SetContent(IList<string> content)
        {
            items = new List<TrialItem>();
            targets = new List<string>();

            ItemCase ic = GetItemCase();

            foreach (string card in content)
            {
                // There are two content formats. A card with a sound attribute is parsed whole by
                // ParseItem and always becomes a target. Any other card is a comma-separated list
                // of words.
                if (card.Contains("sound=\""))
                {
                    TrialItem item = ParseItem(card, ic, levelSettings.trialSettings.soundFolder);
                    item.InitItemSound(true);
                    items.Add(item);
                    targets.Add(item.RichText);
                }
                else
                {
                    // Each word is a name, an optional "(sound)" and an optional "*" prefix that
                    // marks a distractor. For example, "a, *b(bee)" adds items a and b, makes only
                    // a a target, and looks up b's sound under "bee".
                    foreach (String word in card.Split(','))
                    {
                        RandomSound rs = null;

                        // Without a parenthesis, the whole word is the name.
                        int firstIndexOfParenthesis = word.IndexOf("(");
                        if (firstIndexOfParenthesis == -1)
                            firstIndexOfParenthesis = word.Length;


                        string name = word.Substring(0, firstIndexOfParenthesis).Trim();
                        bool isDistractor = false;

                        if (name.StartsWith("*"))
                        {
                            isDistractor = true;
                            name = name.Substring(1);
                        }

                        int endIndexOfParenthesis = word.IndexOf(")");
                        if (endIndexOfParenthesis >= 0)
                            rs = TrialItem.FindItemSound(word.Substring(firstIndexOfParenthesis + 1, endIndexOfParenthesis - firstIndexOfParenthesis - 1).Trim(), levelSettings.trialSettings.soundFolder);

                        TrialItem item = new TrialItem(name, name, null);

                        // Falls back to the sound named after the item when no parenthesised sound
                        // was given or it was not found.
                        if (rs == null)
                            rs = TrialItem.FindItemSound(name, levelSettings.trialSettings.soundFolder);

                        if (rs != null)
                            item.SetItemSound(new RandomSound[] { rs });

                        item.ItemCase = ic;
                        items.Add(item);

                        if (!isDistractor)
                            targets.Add(name);
                    }
                }
            }

            // Without shuffling, the fixed seed gives the same target order on every run; with
            // shuffling, the order varies.
            if (!shuffle)
            {
                targets.Shuffle(123456);
            }
            else
            {
                targets.Shuffle();
            }

            // Trial and item counts are pinned to the number of targets, so the level runs exactly
            // one trial per target.
            levelSettings.adaptationSettings.trialCount = targets.Count;
            levelSettings.adaptationSettings.minItems = targets.Count;
            levelSettings.adaptationSettings.maxItems = targets.Count;
        }
    }
}
