/*
 * Serves word-forming trials from grouped item sets. SetContent parses the sets, marks target
 * items as selections and the others as models, and names each set by its targets. It picks the
 * starting set by asking the item-known checker which sets still hold unknown items.
 * GetNextTrialInternal then serves sets in order from trialIndex with shuffled choices, and
 * TrialFinished either repeats the previous trial or advances, depending on readyForNewTrial,
 * which is set from outside. GetTrialsLeft computes the remaining count once and caches it in
 * trialsLeft.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
	public class FreestyleFormingAdaptation : AdaptationBase
	{

        public enum AdaptationParams
        {
            [Template(typeof(IFreestyleItemKnownCheck))]
            itemKnownChecker,
            [Template(typeof(bool))]
            clearKnowledge,

        }

		/// <summary>
		/// Parallel to itemSets: entry t holds the '|'-joined target texts of set t, used both as
		/// the trial name and as the key for the item-known checker.
		/// </summary>
		private List<string> trialNames; // For logs, cached to be fast
		public bool readyForNewTrial { get; set; }

		private List<List<TrialItem>> itemSets;

		/// <summary>
		/// A value of -1 means not yet computed; GetTrialsLeft fills it in, and TrialFinished then
		/// counts it down, stopping at zero.
		/// </summary>
		private int trialsLeft = -1;

        private Trial previousTrial;
        private Trial forcedNextTrial;
        private int trialIndex;

        private bool clearKnowledge;

        public override void SetupAdaptation()
		{
			trialsLeft = -1;
            itemKnownChecker = (IFreestyleItemKnownCheck)levelSettings.adaptationSettings.GetAdaptationParam<System.Object>(AdaptationParams.itemKnownChecker, null);
            clearKnowledge = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.clearKnowledge, false);
            if (clearKnowledge)
            {
                Debug.LogError("FreestyleFormingAdaptation.clearKnowledge should not be enabled for non-editable builds!");
                clearKnowledge = false;
            }
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // When readiness hasn't been marked, the same trial object is served again and
            // trialIndex stays put.
            if (!readyForNewTrial)
            {
                // Repeat last
                forcedNextTrial = previousTrial;
			}
			else

			{

			readyForNewTrial = false;

				// A canceled trial is served again as a clone; any other result moves on to the
				// next set.
				if (trialResult == TrialResult.Canceled)
				{
					// Repeat
					forcedNextTrial = previousTrial.Clone();
				}
				else
				{
                    trialIndex++;
					if (trialsLeft > 0)
					{
						trialsLeft--;
					}
				}
			}
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			if (trialsLeft >= 0)
			{
				return trialsLeft;
			}

			// Example: 5 sets with no forced trial, 1 practice trial excluded and trialIndex 2
			// give 5 - 1 - 2 = 2.
			int left = itemSets.Count;
			if (forcedNextTrial != null)
			{
				left++;
			}

			if (!includePracticeTrials)
			{
				int practiceTrialCount = levelSettings.adaptationSettings.practiceTrialsInBeginning;

				left = Mathf.Max(0, left - practiceTrialCount);
			}

			if (trialIndex > 0)
			{
				left = Mathf.Max(0, left - trialIndex);
			}

			trialsLeft = left;

			return trialsLeft;
		}

		public override Trial GetNextTrialInternal()
		{
			if (forcedNextTrial != null)
			{
				// trialsShown is lowered so a repeated practice trial is not counted twice.
				if (forcedNextTrial.practiceTrial)
				{
					// Don't count on stats these..
					trialsShown--;
				}
				Trial forcedT = forcedNextTrial;
				forcedNextTrial = null;
				return forcedT;
			}

			if (itemSets.Count <= 0 || trialsLeft == 0)
			{
				// Out of trials..
				return null;
			}

			if (trialIndex >= itemSets.Count)
			{
				Debug.LogError("Invalid trial index: " + trialIndex + " >= " + itemSets.Count);
				return null;
			}

            Trial nextTrial = new Trial();


			// The set is copied into a new list; models go first, then the choices in random
			// order.
			List<TrialItem> itemsSet = new List<TrialItem>(itemSets[trialIndex]);
			List<TrialItem> models = new List<TrialItem>();
			List<TrialItem> choices = new List<TrialItem>();
			foreach (TrialItem it in itemsSet)
			{
				if (it.itemType == ItemType.MODEL)
				{
					models.Add(it);
				}
				else
				{
					choices.Add(it);
				}
			}

			choices.Shuffle();

			nextTrial.AddItems(models);
			nextTrial.AddItems(choices);

			nextTrial.trialName = trialNames[trialIndex];

            nextTrial.ItemCase = GetItemCase();

			// Решение для мультивыбора - кол-во ответов
			List<TrialItem> multipleChoiceTargets = nextTrial.GetTargets();
			// A set with several targets is multiple choice; with no targets the flag is left
			// unchanged.
			if (multipleChoiceTargets.Count > 0)
			{
				nextTrial.IsMultipleChoice = multipleChoiceTargets.Count > 1;
			}

            previousTrial = nextTrial;

            return nextTrial;
		}

		public override void SetContent(IList<string> content)
		{
            itemSets = this.ParseGroupedSets(content);

			trialNames = new List<string>(itemSets.Count);

			// Set previous trial to be the last one in content so GetNextTrial chooses the first item from set.
			trialIndex = -1;

			int firstTrialWithUnknownItems = -1;

            HashSet<int> hasUnknownItems = new HashSet<int>();

			for (int t = 0; t < itemSets.Count; t++)
			{
				List<TrialItem> itemSet = itemSets[t];
			// An empty set is removed in place, and t steps back so the next set isn't skipped. No
			// name is added, which keeps trialNames aligned with itemSets.
			if (itemSet.Count == 0)
			{
				itemSets.RemoveAt(t);
                hasUnknownItems.Remove(t);
				t--;
				Debug.LogError("no items in group in level " + level.FullName);
				continue;
			}

				// Target input sequence consists of all [<sth>] -chars concatenated (one or many)
				bool allItemsKnown = true;
				int targetCount = 0;
				StringBuilder trialNameBuilder = new StringBuilder();

				for (int i = 0; i < itemSet.Count; i++)
				{
					TrialItem item = itemSet[i];

					if (item.isTarget)
					{
						targetCount++;
						item.itemType = ItemType.SELECTION;

						if (trialNameBuilder.Length > 0)
						{
							trialNameBuilder.Append('|');
						}
						trialNameBuilder.Append(item.PlainText);
					}
				}

				// Sets with no targets are dropped the same way.
				if (targetCount < 1)
				{
					Debug.LogError("Not enough target items in group in level " + level.FullName);
					itemSets.RemoveAt(t);
                    hasUnknownItems.Remove(t);
                    t--;
					continue;
				}

				string trialName = trialNameBuilder.ToString();
				trialNames.Add(trialName);

				StringBuilder logUnknownItems = new StringBuilder();
				logUnknownItems.Append("TRIAL NAME:");
				logUnknownItems.Append(trialName);
				logUnknownItems.AppendLine();
				for (int i = 0; i < itemSet.Count; i++)
				{
					TrialItem item =itemSet[i];
					if (item.isTarget)
					{
						continue;
					}
					item.itemType = ItemType.MODEL;

					logUnknownItems.Append(" - ");
					logUnknownItems.Append(item.PlainText.Replace("[", "").Replace("]", ""));

					// Once one item is unknown, the remaining items are not checked; without a
					// checker every set counts as fully known.
					if (itemKnownChecker != null & allItemsKnown)
					{
	                    string plainText = item.PlainText.Replace("[", "").Replace("]", "");
						logUnknownItems.Append(" known: ");
						if (!itemKnownChecker.IsKnown(trialName, plainText))
						{
							allItemsKnown = false;

							logUnknownItems.AppendLine("no");
						}
						else
						{
							logUnknownItems.AppendLine("yes");
						}
					}
					else
					{
						logUnknownItems.AppendLine();
					}
				}

				// trialIndex ends one past the last fully known set, and those sets are collected
				// in hasUnknownItems; the first set with an unknown item is kept separately.
				// Example: with sets 0 and 1 known, 2 unknown and 3 known, play starts at set 2.
				if (allItemsKnown)
				{
					trialIndex = t + 1;
					hasUnknownItems.Add(t);

					logUnknownItems.AppendLine("<color=lime>All items known in " + trialName + "</color>");
				}
				else if (firstTrialWithUnknownItems < 0)
				{
					firstTrialWithUnknownItems = t;

					logUnknownItems.AppendLine("First trial with unknown items: " + trialName + " @ " + firstTrialWithUnknownItems);

				}

				Debug.Log(logUnknownItems.ToString());
			}

			if (clearKnowledge)
			{
				Debug.Log("Freestyle forming: Clearing stored knowledge, starting from beginning.");
				if (itemKnownChecker != null)
				{
					foreach (string trialName in trialNames)
					{
						itemKnownChecker.ClearKnowledge(trialName);
					}
				}

				trialIndex = 0;
			}
			else
			{

			// With no unknown set, play starts after the last known set, clamped into range; for
			// example, four known sets give 4, clamped to 3.
			if (firstTrialWithUnknownItems >= 0)
			{
				trialIndex = firstTrialWithUnknownItems;
			}
			else
			{
				trialIndex = Mathf.Clamp(trialIndex, 0, itemSets.Count - 1);
			}

			// Edge case where you had completed all but the last set last time - the set seems "all items known" and the
			// last one is reused - get new images, etc.
			if (trialIndex >= itemSets.Count - 1 && hasUnknownItems.Contains(trialIndex))
			{
				if (itemKnownChecker != null)
				{
					itemKnownChecker.ClearKnowledge(trialNames[trialIndex]);
				}
			}
		}
	}

        /// <summary>
        /// Set from the itemKnownChecker parameter in SetupAdaptation; when it is null, knowledge
        /// is neither checked nor cleared.
        /// </summary>
        public IFreestyleItemKnownCheck itemKnownChecker;

	}
}
