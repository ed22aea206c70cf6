/*
 * Serves trials from grouped item sets and decides when a level stops and whether it is passed.
 * SetContent parses the groups, gives each one a target, repeats them itemOccurs times and
 * shuffles them unless fixedOrder is set. GetNextTrialInternal first replays a forced trial;
 * otherwise it returns null when groups run out, too many wrong answers came in a row, or the
 * correct-answer rule fails, and only then takes the next group. TrialFinished records the
 * non-practice results these checks read, and IsLevelPassed reports whether neither stopping rule
 * tripped.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
	public class GroupedSetsAdaptation : AdaptationBase
	{
		public enum AdaptationParams
		{
			[Template(typeof(bool))]
			fixedOrder,
			[Template(typeof(bool))]
			fixedOrderItems,
			[Template(typeof(bool))]
			repeatFailedPracticeTrials,
			[Template(typeof(bool))]
			repeatFailedTrials,
			[Template(typeof(int))]
			itemOccurs,
			[Template(typeof(string))]
			requireCorrectAnswerGroupSize,
			[Template(typeof(string))]
			randomSeed,
			/**
			 * If true, correct answers are checked continuously from certain number of attempts backwards.
			 * 
			 * If false, correct answers are checked interval by interval, for example second it is. 
			 * In this case, if correct answer count is not sufficient, user can accidentially enter level 7/8 for example.
			 */
			[Template(typeof(bool))]
			useContinuousCorrectAnswerGroupCheck,
			[Template(typeof(bool))]
			noItemSounds,
			[Template(typeof(int))]
			maxWrongAnswersInRow
		}

		/// <summary>
		/// Remaining groups, each holding the items of one trial; each new trial takes and removes
		/// the first.
		/// </summary>
		private List<List<TrialItem>> groupedSets;
		/// <summary>
		/// A negative value means the count is worked out from groupedSets and the forced trial
		/// instead.
		/// </summary>
		private int trialsLeft;

		private bool fixedOrderItems;

		private bool requireCorrectAnswerGroup;
		private int requireCorrectAnswerGroupSize;
		/// <summary>
		/// Required count and window size come from a "required/size" value, such as "4/5" for four
		/// correct out of five.
		/// </summary>
		private int requireCorrectAnswerGroupRequired;
		private int requireCorrectAnswerGroupCounter;
		private bool useContinuousCorrectAnswerGroupCheck;
		private int correctAnswersGiven;

		/// <summary>
		/// One entry per non-practice trial, true when answered correct on first try; the
		/// continuous check reads its last window.
		/// </summary>
		private List<bool> lastAnswerResults;
		
		/// <summary>
		/// Set by the correct-answer check and read by IsLevelPassed, so stopping for too few
		/// correct answers also fails the level.
		/// </summary>
		private bool notEnoughCorrectAnswers;

		private bool repeatFailedPracticeTrials;
		private bool repeatFailedTrials;

		private Trial previousTrial;
		/// <summary>
		/// Holds a clone of previousTrial that is replayed before any new group is taken.
		/// </summary>
		private Trial forcedNextTrial;

		private int maxWrongAnswersInRow;
		private int wrongAnswersGivenInRow;

		/// <summary>
		/// Created only for a nonzero randomSeed, so a seeded level orders groups and picks missing
		/// targets the same way each run.
		/// </summary>
		private System.Random random;

		private bool noItemSounds;

		public override void SetupAdaptation()
		{
			lastAnswerResults = new List<bool>();
			requireCorrectAnswerGroupCounter = 0;
			correctAnswersGiven = 0;

			trialsLeft = -1;

			fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrderItems,
				false);

			repeatFailedPracticeTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.repeatFailedPracticeTrials,
				false);
			repeatFailedTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.repeatFailedTrials,
				false);

			noItemSounds = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.noItemSounds, noItemSounds);

			maxWrongAnswersInRow = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.maxWrongAnswersInRow,
				maxWrongAnswersInRow);

			wrongAnswersGivenInRow = 0;


			string requireCorrectAnswerGroup = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.requireCorrectAnswerGroupSize,
				string.Empty).Trim();

			// A value written as two quote marks counts as empty and turns the rule off.
			if (!string.IsNullOrEmpty(requireCorrectAnswerGroup) && !requireCorrectAnswerGroup.Equals("\"\""))
			{ 
                try
				{
					// "4/5" gives required 4 and size 5. A value without '/' or with non-numbers
					// throws, which logs a warning and leaves the rule off.
					string[] values = requireCorrectAnswerGroup.Split('/');
					this.requireCorrectAnswerGroupRequired = Int32.Parse(values[0]);
					this.requireCorrectAnswerGroupSize = Int32.Parse(values[1]);


					this.useContinuousCorrectAnswerGroupCheck = levelSettings.adaptationSettings.GetAdaptationParam(
						AdaptationParams.useContinuousCorrectAnswerGroupCheck, 
						this.useContinuousCorrectAnswerGroupCheck);



					this.requireCorrectAnswerGroup = true;
				}
				catch (Exception)
				{
					Debug.LogWarning("Invalid correct answer group size parameter: '" + requireCorrectAnswerGroup + "'");
				}
			}
			else
			{
				this.requireCorrectAnswerGroup = false;
			}



            int seed = levelSettings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 0);

            if (seed != 0)
            {
                random = new System.Random(seed);
            }
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			if (trialResult == TrialResult.Canceled)
			{
				// A canceled trial is replayed as a clone and adds to no counters.
				forcedNextTrial = previousTrial.Clone();
				return;
			}

			if (trialResult != TrialResult.CorrectOnFirst)
			{
				// A failed trial is replayed when repeatFailedTrials is on, or when
				// repeatFailedPracticeTrials is on and the trial was practice.
				if (repeatFailedTrials || (repeatFailedPracticeTrials && activeTrial.practiceTrial))
				{
					forcedNextTrial = previousTrial.Clone();
					if (trialsLeft >= 0)
					{
						trialsLeft++;
					}
				}
			}

			// Practice trials never touch the counters, so they cannot trip the pass rules.
			if (!activeTrial.practiceTrial)
			{
				lastAnswerResults.Add(trialResult == TrialResult.CorrectOnFirst);
				if (trialResult == TrialResult.CorrectOnFirst)
				{
					correctAnswersGiven++;
					wrongAnswersGivenInRow = 0;
				}
				else
				{
					wrongAnswersGivenInRow++;
				}

				// Counts non-practice trials in the current interval for the interval check.
				requireCorrectAnswerGroupCounter++;
			}

            if (trialsLeft > 0)
			{
				trialsLeft--;
			}

		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			if (trialsLeft >= 0)
			{
				return trialsLeft;
			}

			int trialsLeftCount = groupedSets.Count;

			if (forcedNextTrial != null)
			{
				// A pending forced trial counts as one more, since it is served before the
				// remaining groups.
				trialsLeftCount += 1;
			}


			if (includePracticeTrials)
			{
				return trialsLeftCount;
			}

			// Without practice trials, the configured number of opening practice trials is
			// subtracted, never below zero; 5 left with 2 practice gives 3.
			int pratciceTrialCount = levelSettings.adaptationSettings.practiceTrialsInBeginning;
			int trialCount = Mathf.Max(0, trialsLeftCount - pratciceTrialCount);

			return trialCount;
		}

		public override Trial GetNextTrialInternal()
		{
			// A forced replay skips every stop check below, so a canceled or repeated trial is
			// always shown again.
			if (forcedNextTrial != null)
			{
				if (forcedNextTrial.practiceTrial)
				{
					trialsShown--;
				}

				Trial result = forcedNextTrial;
				forcedNextTrial = null;
				return result;
			}

			if (groupedSets.Count <= 0)
			{
				return null;
			}

			if (trialsLeft == 0)
			{
				return null;
			}

			if (TooManyWrongAnswersInRow())
			{
				Debug.Log("Too many wrong answers in a row: " + this.wrongAnswersGivenInRow + " >= " + this.maxWrongAnswersInRow);
				return null;
			}

			if (requireCorrectAnswerGroup)
			{
				this.notEnoughCorrectAnswers = false;
                
                if (this.useContinuousCorrectAnswerGroupCheck && this.lastAnswerResults.Count > 0)
				{
					// With 4/5 one wrong answer is allowed. If the last five results hold two
					// wrong ones, wrongAnswers reaches 2, which is above 1, and the level stops.
					// Early on the window holds fewer results.
					int wrongAnswersAllowed = requireCorrectAnswerGroupSize - requireCorrectAnswerGroupRequired;
					int wrongAnswers = 0;
					
					for (int i = Mathf.Max(0, this.lastAnswerResults.Count - this.requireCorrectAnswerGroupSize); 
						 i < this.lastAnswerResults.Count; i++)
					{
						if (!this.lastAnswerResults[i])
						{
							wrongAnswers++;
							if (wrongAnswers > wrongAnswersAllowed)
							{
								this.notEnoughCorrectAnswers = true;
								break;
							} 
						}
					}
				}
				else if (requireCorrectAnswerGroupCounter >= requireCorrectAnswerGroupSize)
				{
					notEnoughCorrectAnswers = correctAnswersGiven < requireCorrectAnswerGroupRequired;
					requireCorrectAnswerGroupCounter = 0;
					correctAnswersGiven = 0;
				}

				if (notEnoughCorrectAnswers)
				{
					return null;
				}

				// Continuous mode keeps the interval counters at zero, since only the result list
				// is read.
				if (this.useContinuousCorrectAnswerGroupCheck)
				{
					requireCorrectAnswerGroupCounter = 0;
					correctAnswersGiven = 0;
				}

			}
			

			Trial trial = new Trial();
			IList<TrialItem> items = groupedSets[0];
			groupedSets.RemoveAt(0);

			if (!fixedOrderItems)
			{
				// Items are shuffled in place within their group unless fixedOrderItems is set.
				items.Shuffle(random);
			}

			trial.AddItems(items);
            trial.ItemCase = this.GetItemCase();
			
			var targets = trial.GetTargets();
			// More than one target makes the trial multiple choice; the first target's sounds,
			// when it has any, become the sound instruction.
			if (targets.Count > 0)
			{
				trial.IsMultipleChoice = targets.Count > 1;

				if (targets[0].HasItemSound)
				{
					trial.AddSoundInstruction(targets[0].ItemSounds);

				}
			}



			previousTrial = trial;
			return trial;
		}

		public override void SetContent(IList<string> content)
		{
			groupedSets = this.ParseGroupedSets(content);

			// Make sure every group of items has an correct answer
			for (int i = 0; i < groupedSets.Count; i++)
			{
				var group = groupedSets[i];

				// An empty group is logged and left in place.
				if (group.Count == 0)
				{
					Debug.LogError("no items in group for level " + level.FullName);
					continue;
				}

				bool hasTarget = false;

				for (int j = 0; j < group.Count; j++)
				{
					var item = group[j];

					if (item.isTarget)
					{
						hasTarget = true;


						// Only target items get their sounds prepared, and none do when
						// noItemSounds is set.
						if (!noItemSounds)
						{
							item.InitItemSound(true);
						}
					}
				}

				// A group with no marked target gets one item chosen at random, using the seeded
				// generator when there is one.
				if (!hasTarget)
				{
					if (random != null)
					{
						group[random.Next(group.Count)].isTarget = true;
					}
					else
					{
						group[RandRange.RandInt(0, group.Count)].isTarget = true;
					}
				}


			}

			int itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, 1);

			// Repeats the whole list, so with itemOccurs 3 and groups A, B the list becomes A, B,
			// A, B, A, B, with the same group objects added again.
			if (itemOccurs > 1)
			{
				List<List<TrialItem>> originalSet = new List<List<TrialItem>>(groupedSets);
				for (int i = 1; i < itemOccurs; i++)
				{
					groupedSets.AddRange(originalSet);
				}
			}


			// Check fixed order -param and shuffle
			if (!levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder,
				false))
			{
                groupedSets.Shuffle(random);
			}
		}

		private bool TooManyWrongAnswersInRow()
		{
			// A limit of zero or less turns the check off; with 3, three wrong non-practice
			// answers with no correct one between them stop the level.
			return this.maxWrongAnswersInRow > 0 && this.wrongAnswersGivenInRow >= this.maxWrongAnswersInRow;
		}

		public override bool IsLevelPassed()
		{
			if (TooManyWrongAnswersInRow())
			{
				return false;
			}

			// check that required correct answers count is full
			return !notEnoughCorrectAnswers;
		}
	}
}
