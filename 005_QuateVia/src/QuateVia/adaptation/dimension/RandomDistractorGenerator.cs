/*
 * Chooses the wrong-answer choices for one trial and adapts how many are shown for each content.
 * GetDistractors pools the content's instances and its listed distractors, leaving out the target
 * and repeats, then draws a random subset. The subset's size is the count PlayerKnowledge stores
 * under the content id. TrialFinished raises that stored count by one after a first-try correct
 * answer and lowers it by one otherwise, keeping it between 1 and the maximum.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
	public class RandomDistractorGenerator : DistractorGenerator
	{
		/// <summary>
		/// When true, a candidate that starts with the target's first character is added two more
		/// times, so it fills three pool entries and is drawn more often; while false, each
		/// candidate fills one entry.
		/// </summary>
		private static readonly bool PREFER_SIMILAR_DISTRACTORS = false;

		/// <summary>
		/// Static, so every instance shares it, and the most recently constructed generator sets
		/// the cap used by all of them.
		/// </summary>
		private static int maxDistractors = 4;
		private readonly int forceDistractors;

		public RandomDistractorGenerator(int forceDistractors)
		{
			maxDistractors = 4;
			this.forceDistractors = forceDistractors;
			if (forceDistractors > 0)
			{
				maxDistractors = forceDistractors;
			}
		}

		public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
		{
			int amount = PlayerKnowledge.GetDistractorsCount(content.content);
			// The stored count is capped by the maximum, and a positive forceDistractors replaces
			// it outright.
			amount = Mathf.Min(maxDistractors, amount);
			if (forceDistractors > 0)
			{
				amount = forceDistractors;
			}
			// A stored count below one is raised to one and written back, so a trial asks for at
			// least one distractor.
			if (amount < 1)
			{
				amount = 1;
				PlayerKnowledge.SetDistractorsCount(content.content, 1);
			}
			List<string> distractors = new List<string>();
			for (int i = 0; i < content.instances.Count; ++i)
			{
				string instance = content.instances[i];
				if (!instance.EqualsIgnoreCase(target.RichText) && !distractors.Contains(instance))
				{
					distractors.Add(instance);
					if (PREFER_SIMILAR_DISTRACTORS && target.RichText.StartsWith(instance.Substring(0, 1)))
					{
						for (int j = 0; j < 2; ++j)
						{
							distractors.Add(instance);
						}
					}
				}
			}

			// Include content distractors
			if (content.distractors != null)
			{
				for (int i = 0; i < content.distractors.Count; ++i)
				{
					string instance = content.distractors[i];
					if (!instance.EqualsIgnoreCase(target.RichText) && !distractors.Contains(instance))
					{
						distractors.Add(instance);
						if (PREFER_SIMILAR_DISTRACTORS && target.RichText.StartsWith(instance.Substring(0, 1)))
						{
							for (int j = 0; j < 2; ++j)
							{
								distractors.Add(instance);
							}
						}
					}
				}
			}

			List<TrialItem> result = new List<TrialItem>();
			// Draws without replacement; if the pool runs out first the trial gets fewer than
			// amount distractors, and an empty pool gives an empty list.
			for (int i = 0; i < amount && distractors.Count > 0; ++i)
			{
				int randIndex = RandRange.RandInt(0, distractors.Count);
				string dstr = distractors[randIndex];
				distractors.RemoveAt(randIndex);

				// Remove all similar items (including original)
				for (int j = distractors.Count - 1; j >= 0; --j)
				{
					// Removing every case-insensitive match of the drawn string keeps copies and
					// case variants from being offered twice.
					if (distractors[j].EqualsIgnoreCase(dstr))
					{
						distractors.RemoveAt(j);
					}
				}

				TrialItem distractorItem = new TrialItem(dstr, dstr, "");

				result.Add(distractorItem);
			}
			return result;
		}

		/// <summary>
		/// Random choice knows no easier or harder distractors, so the percentage known is not used.
		/// </summary>
		public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
		{
			return GetDistractors(adjustedContentDimension, target, content);
		}

		/// <summary>
		/// Get the max amount of distractors this provider can generate
		/// </summary>
		public int GetMaxDistractors()
		{
			return maxDistractors;
		}

		/// <summary>
		/// Trial has been finished
		/// </summary>
		public void TrialFinished(string target, TrialResult trialResult)
		{
			int currentNbrDistractors = PlayerKnowledge.GetDistractorsCount(target);
			// Example with a maximum of 4: a stored 3 becomes 4 after a first-try success, and a
			// later miss brings it back to 3; a count of 1 never drops lower.
			if (currentNbrDistractors < 1)
			{
				currentNbrDistractors = 1;
			}
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				if (currentNbrDistractors < maxDistractors)
				{
					PlayerKnowledge.IncreaseDistractorsCount(target, 1);
				}
			}
			else if (currentNbrDistractors > 1)
			{
				PlayerKnowledge.IncreaseDistractorsCount(target, -1);
			}
		}
	}
}
