/*
 * Generates memory card trials that grow by one pair per trial. SetupAdaptation reads and clamps
 * the first and last pair counts and derives how many trials there are. GetNextTrialInternal draws
 * that many distinct items from the pool, turns each into a picture card and a word card, and
 * shuffles them. TrialFinished adds a pair for the next trial. SetupAdaptation must run before any
 * trial is requested, because it sets currentPairs and trialsLeft.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    public class MemoryGameAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(int))]
            firstTrialPairs,
            [Template(typeof(int))]
            lastTrialPairs,
            [Template(typeof(bool))]
            textCardHasSound,
            [Template(typeof(bool))]
            imageCardHasSound
        }

        /// <summary>
        /// How many pairs of memory cards are shown on the first trial.
        /// </summary>
        int firstTrialPairs = 2;

        /// <summary>
        /// How many pairs of memory cards are shown on the last possible trial.
        /// </summary>
        int lastTrialPairs = 5;

        /// <summary>
        /// Whether the word card plays the item's sound. imageCardHasSound does the same for the
        /// picture card and defaults to false.
        /// </summary>
        bool textCardHasSound = true;

        /// <summary>
        /// How many pairs of cards are displayed on the current trial.
        /// </summary>
        int currentPairs;

        /// <summary>
        /// Used to determine whether to generate another trial.
        /// </summary>
        int trialsLeft;

        /// <summary>
        /// The given items.
        /// </summary>
        List<TrialItem> itemPool;

        bool imageCardHasSound;

        public override Trial GetNextTrialInternal()
        {
            // Any more trials left?
            if (itemPool == null || itemPool.Count <= 0 || trialsLeft <= 0)
                return null;

            Trial trial = new Trial();
            trial.IsMultipleChoice = true;
            //as this trial does not need to know the correct answer,
            //use another list that we can progressively remove

            List<TrialItem> temporaryPool = new List<TrialItem>(itemPool);
            // Items are drawn without replacement from a copy of the pool, so no item appears
            // twice in one trial while itemPool stays whole.
            for (int i = 0; i < currentPairs && temporaryPool.Count > 0; i++)
            {

                int itemIndex = UnityEngine.Random.Range(0, temporaryPool.Count);
                TrialItem item = temporaryPool[itemIndex];
                temporaryPool.RemoveAt(itemIndex);

                //added this so that we don't get clickID equal
                TrialItem cardZeroVersion = new TrialItem(item.name, null, item.Image);
                // The picture card carries only the name and image, and the word card only the
                // prefixed name and rich text.
                TrialItem cardOneVersion = new TrialItem("txt_" + item.name, item.RichText, null);
                //the card one (word rich text card) plays the sound of the item
                string soundName = !string.IsNullOrEmpty(item.presetSoundName) ? item.presetSoundName : item.name;
                
                // Both cards use the preset sound name when one is set, otherwise the item name.
                if (textCardHasSound)
                {
                    cardOneVersion.presetSoundName = soundName;
                    cardOneVersion.InitItemSound(true);
                }

                if(imageCardHasSound)
                {
                    cardZeroVersion.presetSoundName = soundName;
                    cardZeroVersion.InitItemSound(true);
                }

                // Only the picture card looks up an image, in the level's image folder.
                cardZeroVersion.FindImage(this.level.settings.trialSettings.imageFolder);
                trial.AddItem(cardZeroVersion);
                trial.AddItem(cardOneVersion);
            }

            // Shuffling mixes picture and word cards so the two halves of a pair are not placed
            // side by side.
            trial.Items.Shuffle();

            // Decrease the count of trial left, which may influence if there will be more trials or not.
            --trialsLeft;
            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetContent(IList<string> content)
        {
            itemPool = (List<TrialItem>)ParseItemList(content);
        }

        public override void SetupAdaptation()
        {
            firstTrialPairs = level.adaptationSettings.GetAdaptationParam(AdaptationParams.firstTrialPairs, firstTrialPairs);
            lastTrialPairs = level.adaptationSettings.GetAdaptationParam(AdaptationParams.lastTrialPairs, lastTrialPairs);
            textCardHasSound = level.adaptationSettings.GetAdaptationParam(AdaptationParams.textCardHasSound, textCardHasSound);
            imageCardHasSound = level.adaptationSettings.GetAdaptationParam(AdaptationParams.imageCardHasSound, imageCardHasSound);
            // Both counts are clamped to 2..5 and swapped if reversed. For example, first 6 and
            // last 3 become 5 and 3, then swap to 3 and 5, giving three trials of 3, 4 and 5
            // pairs.
            firstTrialPairs = Mathf.Clamp(firstTrialPairs, 2, 5);
            lastTrialPairs = Mathf.Clamp(lastTrialPairs, 2, 5);
            if (firstTrialPairs > lastTrialPairs)
            {
                int temp = firstTrialPairs;
                firstTrialPairs = lastTrialPairs;
                lastTrialPairs = temp;
            }
            currentPairs = firstTrialPairs;
            // The defaults of 2 and 5 give 4 trials.
            trialsLeft = lastTrialPairs - firstTrialPairs + 1;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Every finished trial adds one pair to the next, whatever its result.
            currentPairs++;
        }
    }
}
