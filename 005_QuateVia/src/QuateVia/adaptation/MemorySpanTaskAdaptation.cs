/*
 * Runs a memory span task whose sequences grow by one item every two trials. GetNextTrialInternal
 * puts every content item in the trial and picks a random subset as the sequence. It gives each
 * picked item its recall position and queues their sounds between two plays of the same effect
 * sound. TrialFinished tallies non-practice results and ends the level early after too many errors
 * within a group of two trials. IsLevelPassed requires more than half of the played trials to be
 * correct.
 */
using System;
using System.Collections.Generic;
using QuateVia.sound;
using QuateVia.ingame;
using QuateVia;

namespace QuateVia.adaptation 
{
	public class MemorySpanTaskAdaptation : AdaptationBase 
    {        
        /// <summary>
        /// Adaptation params.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            backwards,
            [Template(typeof(bool))]
            fixedOrderItems,
            [Template(typeof(int))]
            maxWrongAnswers
        }

        /// <summary>
        /// Is the MTS done backwards.
        /// </summary>
        bool backwards = true;
        /// <summary>
        /// When false, the displayed item order is shuffled on each trial.
        /// </summary>
        bool fixedOrderItems = true;
        /// <summary>
        /// The number of failures within one group of two trials that ends the level.
        /// </summary>
        int maxWrongAnswersLimit = 2;
        IList<TrialItem> allItems;
        const int maxTrials = 10;
        int trialsLeft;
        /// <summary>
        /// Counts non-practice trials within the current group of two; errorCounter is reset
        /// together with it.
        /// </summary>
        int twoCounter;
        int errorCounter;
        RandomSound instructionsEndedAudioClip;

        private int passedTrialCounter;
        private int playedTrialCounter;

        //can be set so that results are shown on repeatable order
        private Random rand;


        public override void SetupAdaptation() 
		{
            passedTrialCounter = 0;
            playedTrialCounter = 0;
            errorCounter = 0;
            twoCounter = 0;
            trialsLeft = maxTrials;
			instructionsEndedAudioClip = TrialItem.FindItemSound("piip.ogg", "sound/effects/");
            backwards = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.backwards, backwards);
            fixedOrderItems = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrderItems, fixedOrderItems);
            maxWrongAnswersLimit = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.maxWrongAnswers, maxWrongAnswersLimit);
            // A fixed seed makes item picks and shuffles repeat identically each time the level is
            // set up.
            rand = new Random(100);
        }

        public override Trial GetNextTrialInternal()
        {
            if (allItems.Count == 0)
                return null;

            if (trialsLeft <= 0)
                return null;

            Trial currentTrial = new Trial();
            currentTrial.AddSoundInstruction(instructionsEndedAudioClip);
			
            List<TrialItemWithOrder> tmpPool = new List<TrialItemWithOrder>(allItems.Count);

            //Reset the correctOrder of each item to -1
            for(int i = allItems.Count - 1; i >= 0;i--)
            {
                // Every content item goes into the trial in reverse list order. Items not picked
                // below keep correctOrder -1.
                TrialItemWithOrder item = new TrialItemWithOrder(allItems[i]);
                if (!string.IsNullOrEmpty(item.Image))
                {
                    item.itemType = ItemType.TEXT;
                }
                item.correctOrder = -1;
                tmpPool.Add(item);
                currentTrial.AddItem(item);
            }

            // Integer division lengthens the sequence every second trial: trialsLeft 10 and 9 give
            // 2 items, 8 and 7 give 3, up to 6 items at trialsLeft 1. The loop also stops early if
            // the pool runs out.
            int numberOfItems = 2 + (maxTrials - trialsLeft)/2;
            for (int i = 0; tmpPool.Count > 0 && i < numberOfItems; i++)
            {
				int index = rand.Next(tmpPool.Count);
				TrialItemWithOrder item = tmpPool[index];
                tmpPool.RemoveAt(index);
				// Backwards recall reverses the positions: with 3 items, the first one played gets
				// 2 and the last gets 0.
				item.correctOrder = backwards ? numberOfItems - i - 1 : i;
                currentTrial.AddSoundInstruction(item.ItemSounds);
            }
			
			if(!fixedOrderItems)
			{
				currentTrial.Items.Shuffle(rand);
			}
			
			currentTrial.AddSoundInstruction(instructionsEndedAudioClip);
			
            trialsLeft--;
            return currentTrial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
                return;

            // Practice trials change none of the counters.
            if (!activeTrial.practiceTrial)
            {
                playedTrialCounter++;
                if (trialResult != TrialResult.CorrectOnFirst)
                {
                    errorCounter++;

                    //Automatically fail if max wrong answers reached
                    if (errorCounter == maxWrongAnswersLimit)
                        trialsLeft = 0;
                }
                else
                {
                    passedTrialCounter++;
                }

                // For example, with a limit of 2, failing both trials of a group sets trialsLeft
                // to 0, while one failure per group never does.
                twoCounter++;
                if (twoCounter == 2)
                {
                    twoCounter = 0;
                    errorCounter = 0;
                }
            }
        }

        public override void SetContent(IList<string> content)
        {
            allItems = ParseItemList(content);
            foreach(TrialItem item in allItems)
            {
                item.InitItemSound(true);
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override bool IsLevelPassed() {
            // For example, 3 correct out of 6 is not enough, while 4 out of 6 passes. With no
            // played trials, the level is not passed.
            return passedTrialCounter > (playedTrialCounter * 0.5f);
        }
    }
}
