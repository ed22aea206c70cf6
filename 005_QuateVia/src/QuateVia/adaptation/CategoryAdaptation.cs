/*
 * Builds multiple-choice trials in which the player picks the items of a target category from
 * among items of other categories. SetContent parses one category per line and queues each target
 * category itemOccurs times. GetNextTrialInternal draws a random queued entry, keeps its index in
 * previousIndex, and fills the trial with shuffled target clones and shuffled distractor clones.
 * TrialFinished removes that entry for any result but Canceled, so a canceled category is offered
 * again.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.stringutils;
using UnityEngine;

namespace QuateVia.adaptation
{
	public class CategoryAdaptation : AdaptationBase
	{
		private class Category
		{
			/// <summary>
			/// Set only when the first column is exactly "1"; only such lines read instruction and
			/// distractor columns and are queued as trials.
			/// </summary>
			public bool isTargetCategory;
			public string categoryName;
			public string instructionText;
			public string instructionSoundName;
			public List<TrialItem> targets = new List<TrialItem>();
			public List<string> distractorCategories = new List<string>();
		}

		public enum AdaptationParams
		{
			[Template(typeof(int))]
			itemOccurs,
			[Template(typeof(int))]
			targetCount,
			[Template(typeof(int))]
			distractorCount
		}

		private List<Category> categories;
		/// <summary>
		/// One entry per trial still to play; with itemOccurs 2 and three target lines it starts
		/// with six entries.
		/// </summary>
		private List<Category> targetCategories;

        private int itemOccurs = 1;
		private int targetCount = 999; // Practically unlimited
		private int distractorCount = 6;

		/// <summary>
		/// Index into targetCategories of the category in play; -1 means a new one is drawn on the
		/// next request, and after a cancel the same one is reused.
		/// </summary>
		private int previousIndex = -1;

		public override void SetupAdaptation()
		{
            itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, itemOccurs);
			targetCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.targetCount, targetCount);
			distractorCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.distractorCount, distractorCount);
		}
		
		public override void SetContent(IList<string> content)
		{
			categories = new List<Category>();
			targetCategories = new List<Category>();
			foreach(string line in content)
			{
				Category category = ParseCategory(line);
				categories.Add(category);

				if (category.isTargetCategory)
				{
                    for (int k = 0; k < itemOccurs; k++)
                    {
                        targetCategories.Add(category);
                    }
				}
			}
		}

		/// <summary>
		/// Columns are '|' separated: target flag, category name, item names, then for target
		/// categories an optional instruction and an optional list of distractor category names.
		/// </summary>
		private Category ParseCategory(string line)
		{
			string[] cols = line.Split('|');

			Category category = new Category();

			int i = 0;
			string col = cols[i++].Trim();
			category.isTargetCategory = col == "1";

			category.categoryName = cols[i++].Trim();


			col = cols[i++].Trim();

			var names = StringParser.SplitString(col);
			foreach (var name in names)
			{
				TrialItem item = new TrialItem(name, name);
				category.targets.Add(item);
			}
			// Non-target categories always get an empty instruction and null distractors, so they
			// serve only as distractor sources.
			if (cols.Length > 3 && category.isTargetCategory) // potentially instruction column
			{
				category.instructionText = cols[i++].Trim();
				int ind1 = category.instructionText.IndexOf('[');
				// An instruction "Pick fruits [pick_fruit]" gives the text "Pick fruits" and the
				// sound name "pick_fruit"; a bracket at the very start is not taken as a sound.
				if (ind1 > 0)
				{
					int ind2 = category.instructionText.IndexOf(']', ind1);
					if (ind2 > ind1)
					{
						category.instructionSoundName = category.instructionText.Substring(ind1 + 1, ind2 - ind1 - 1).Trim();
						category.instructionText = category.instructionText.Substring(0, ind1).Trim();
					}
				}

			}
			else
			{
				category.instructionText = string.Empty;
			}

			if (cols.Length > 4 && category.isTargetCategory)
			{
				col = cols[i++].Trim();
				category.distractorCategories = new List<string>(StringParser.SplitString(col));
			}
			else
			{
				category.distractorCategories = null;
			}

			return category;

		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return targetCategories.Count;
		}

		public override Trial GetNextTrialInternal()
		{
			if (previousIndex < 0)
			{
				// Random.Range with int arguments excludes the upper bound, so the index falls
				// inside the queue.
				previousIndex = Random.Range(0, targetCategories.Count);
			}

			Category category = targetCategories[previousIndex];

			Trial trial = new Trial();
			trial.IsMultipleChoice = true;

			string soundFolder = levelSettings.trialSettings.soundFolder;

			if (category.instructionSoundName != null)
			{
				foreach (string instructionSound in StringParser.SplitString(category.instructionSoundName))
				{
					string instructionSoundFolder = instructionSound;
					// Bare sound names are placed under the level's sound folder, with a '/' added
					// only when the folder lacks one; names already containing '/' are used as
					// given.
					if (!string.IsNullOrEmpty(soundFolder) && !instructionSoundFolder.Contains('/'))
					{
						if (soundFolder.EndsWith("/"))
						{
							instructionSoundFolder = soundFolder + instructionSoundFolder;
						}
						else
						{
							instructionSoundFolder = soundFolder + "/" + instructionSoundFolder;
						}
					}
					RandomSound sound = ResourceList.Instance.GetRandomSound(string.Empty, instructionSoundFolder);
					trial.AddSoundInstruction(sound);
				}
			}
			trial.TextInstruction = category.instructionText;

			List<TrialItem> trialItems = new List<TrialItem>();

			List<TrialItem> targets = new List<TrialItem>(category.targets);
			targets.Shuffle();

			// At most targetCount items are taken from the shuffled copy, so a smaller count picks
			// a random subset each time. Cloning leaves the category's own items unmarked.
			for (int i = 0; i < targetCount && i < targets.Count; i++)
			{
				var item = targets[i].Clone();
				item.isTarget = true;

				trialItems.Add(item);
			}

			// Get distractors
			targets = GetDistractors(category);
			targets.Shuffle();


			// Distractors are capped at distractorCount, 6 by default, drawn at random from every
			// item of the listed distractor categories.
			for (int i = 0; i < distractorCount && i < targets.Count; i++)
			{
				trialItems.Add(targets[i]);
			}


			// The last shuffle mixes targets and distractors, so targets do not come first.
			trialItems.Shuffle();
			trial.AddItems(trialItems);

			return trial;
		}

		/// <summary>
		/// Clones every item of each named distractor category and marks it as not a target; a
		/// category without a distractor column yields an empty list.
		/// </summary>
		private List<TrialItem> GetDistractors(Category category)
		{
			List<TrialItem> retValue = new List<TrialItem>();

			if (category.distractorCategories == null)
			{
				return retValue;
			}

			foreach (string catName in category.distractorCategories)
			{
				Category distrCat = GetCategory(catName);
				if (distrCat == null)
				{
					continue;
				}
				for (int i = 0; i < distrCat.targets.Count; i++)
				{
					var item = distrCat.targets[i].Clone();
					item.isTarget = false;

					retValue.Add(item);
				}
			}

			return retValue;
		}

		/// <summary>
		/// Matches names exactly and returns the first category with that name, or null when none
		/// matches.
		/// </summary>
		private Category GetCategory(string catName)
		{
			for (int i = 0; i < categories.Count; i++)
			{
				if (categories[i].categoryName == catName)
				{
					return categories[i];
				}
			}

			return null;
		}
        

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			// Each finished trial drops one queued entry, so GetTrialsLeft falls by one per trial
			// played.
			if (trialResult != TrialResult.Canceled)
			{
				targetCategories.RemoveAt(previousIndex);
				previousIndex = -1;
			}

		}
	}
}
