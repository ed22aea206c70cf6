/*
 * Holds one content dimension parsed from text and drives adaptive trial selection over it.
 * GetNextTrial turns the share of correct answers in recent trials into a wish for easy or hard
 * content, picks a content entry and then a target instance, and asks the distractor generator for
 * wrong choices. It also remembers the chosen content, which TrialFinished later needs to adjust
 * that content's distractor count. Each item's knowledge lives in PlayerKnowledge, and an item
 * counts as known once it reaches ItemKnowledgeLimit. Parsed content lists are cached in a static
 * dictionary by content name, so dimensions built from the same name share one list.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace QuateVia.adaptation.generaldimension
{
	/// <summary>
	/// Describes the contents of a dimension.
	/// </summary>
	public abstract class Contents
	{
		/// <summary>
		/// Get the next level environment for the player.
		/// </summary>
		public abstract Trial GetNextTrial();

		/// <summary>
		/// Gets the player's knowledge percentage in this dimension
		/// </summary>
		public abstract float GetPercentageKnown();

		/// <summary>
		/// Gets the type of this dimension (letters, syllables, words)
		/// </summary>
		public abstract ContentType GetContentType();

		/// <summary>
		/// Getter for correct percentage
		/// </summary>
		public abstract float GetCorrectPercentage();

		public abstract float GetCorrectPercentageWeighed();

		/// <summary>
		/// Tells if the current dimensions contain the given item
		/// </summary>
		public abstract bool ContainsItem(string item);

		/// <summary>
		/// Trial has been finished
		/// </summary>
		/// <param name="trialResult">Trial result</param>
		/// <param name="itemCount">How many items were in the trial</param>
		/// <param name="repeatCount">How many times the game has completed this same trial (doesn't count the current)</param>
		public abstract void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount);

		/// <summary>
		/// Player selected something in the ingame
		/// </summary>
		public abstract void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible);

		/// <summary>
		/// Gets a string dump of current state of this dimension
		/// </summary>
		public abstract string PrintState();

		/// <summary>
		/// Get the name of the dimension
		/// </summary>
		public abstract string GetName();

		public abstract int GetReachedDimensionIndex();
	}

	/// <summary>
	/// One dimension of the game. Such as "letter" "syllable" "word" etc.
	/// 
	/// One dimension contains the content list and the current player knowledge
	/// about the items in the list.
	/// </summary>
	public class GeneralDimension
	{
		public const float DEFAULT_ITEM_KNOWLEDGE_LIMIT = 3f;
		/// <summary>
		/// Static and shared by all dimensions: when the recent correct share is below it,
		/// getTarget prefers instances the player already knows.
		/// </summary>
		public static float target_correct_percentage_items = 0.75f;

		private static float _itemKnowledgeLimit = DEFAULT_ITEM_KNOWLEDGE_LIMIT;

		/// <summary>
		/// From how far back the correct percentages is calculated
		/// </summary>
		private const int correctPercentageTrialsCount = 10;
		/// <summary>
		/// When the recent correct share is below this, content selection asks for easy content.
		/// </summary>
		protected float targetCorrectPercentageContents = 0.75f;

		private readonly RequirementType requirementType;
		private readonly DistractorGenerator distractorGenerator;
		/// <summary>
		/// A content entry counts as easy when at least this share of its instances is known; for
		/// example, 3 of 4 known gives 0.75, which is easy.
		/// </summary>
		protected float easyContentKnownPercentage = 0.75f;
		/// <summary>
		/// In hard mode, selection stops after collecting this many hard candidates, so new
		/// material comes from the earliest unknown entries.
		/// </summary>
		private readonly int targetsForHard;

		/// <summary>
		/// List position is the dimension index that GetLatestAllowedDimension limits and
		/// GetLatestKnownDimensionIndex reports.
		/// </summary>
		internal List<ContentData> difficultyAdjustedContent;
		/// <summary>
		/// One score per finished trial: 0 for a miss, and 0.5 to 1 for a first-try success; it is
		/// trimmed to the last ten when a percentage is read.
		/// </summary>
		private readonly LinkedList<float> previousTrialAnswers = new LinkedList<float>();
		/// <summary>
		/// Content of the last trial built by GetNextTrial; TrialFinished reads it, so a trial must
		/// be built before a result is recorded with recordResult set.
		/// </summary>
		private ContentData previousContent;

		private readonly bool onlyHard;
		private readonly System.Random rand = new MersenneTwister();

		/// <summary>
		/// Static cache shared by every dimension and keyed by content name; the lists inside are
		/// shared too, so a change to one list reaches every dimension using that name.
		/// </summary>
		internal static Dictionary<string, List<ContentData>> difficultyAdjustedContents = new Dictionary<string, List<ContentData>>();

		public readonly string dimensionName;
		private readonly ContentType contentType;

		/// <summary>
		/// Letter dimension consulted by KnowsCharacter; when null, no letter dependency applies.
		/// </summary>
		private Contents letterContents;

		private readonly TargetSelector targetSelector;

		public static float ItemKnowledgeLimit
		{
			get
			{
				return _itemKnowledgeLimit;
			}
			set
			{
				// Zero or negative values reset the limit to the default of 3, so they cannot make
				// every item count as known.
				if (value <= 0)
				{
					_itemKnowledgeLimit = DEFAULT_ITEM_KNOWLEDGE_LIMIT;
				}
				else
				{
					_itemKnowledgeLimit = value;
				}
			}
		}

		/// <summary>
		/// general dimension constructor
		/// </summary>
		public GeneralDimension(ContentType type, string dimensionName, RequirementType requirementType, Contents letterContents, DistractorGenerator distractorGenerator, int numTargetsForHard, bool onlyHard, TargetSelector targetSelector)
		{
			this.contentType = type;
			this.dimensionName = dimensionName;

			this.requirementType = requirementType;
			this.distractorGenerator = distractorGenerator;
			targetsForHard = numTargetsForHard;
			this.onlyHard = onlyHard;
			this.targetSelector = targetSelector;

			if (letterContents != null)
			{
				this.letterContents = letterContents;
			}
		}

		/// <summary>
		/// general dimension constructor
		/// </summary>
		public GeneralDimension(ContentType type, string contentData, string contentName, string dimensionName, RequirementType requirementType, Contents letterContents, DistractorGenerator distractorGenerator, int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector) :
						this(type, dimensionName, requirementType, letterContents, distractorGenerator, howManyTargetsForHard, onlyHard, targetSelector)
		{
			// Null or empty content data is rejected before any parsing.
			if (String.IsNullOrEmpty(contentData))
			{
				throw new ArgumentException("Invalid dimension contents");
			}
			ReadContents(contentData, contentName);
		}

		private void ReadContents(string contentData, string contentName)
		{
			using (StringReader sr = new StringReader(contentData))
			{
				// A cached non-empty list for this name is reused and parsing is skipped; a cached
				// empty list is also reused, and the loop below fills it.
				if (contentName != null && difficultyAdjustedContents.ContainsKey(contentName))
				{
					difficultyAdjustedContent = difficultyAdjustedContents[contentName];
				}
				else
				{
					difficultyAdjustedContent = new List<ContentData>();
				}
				if (difficultyAdjustedContent.Count > 0)
				{
					return;
				}

				string line = null;
				// Counts only the lines that are kept, so content ids run from 1 with no gaps for
				// comments or blank lines; with Letters, the third real line becomes Letters_3.
				int counter = 1;
				while ((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					// Skip empty lines and lines starting with #
					if (line.Length == 0 || line.StartsWith("#"))
					{
						continue;
					}
					ContentData cd = new ContentData();
					cd.content = contentType + "_" + counter;
					// Text before the bar lists the instances and text after it the extra
					// distractors, separated by whitespace; "ka ko | ku" gives instances ka and ko
					// and the distractor ku. Text after a second bar is not read.
					if (line.Contains("|"))
					{
						string[] parts = line.Split('|');
						line = parts[0];
						string[] distractors = Regex.Replace(parts[1], "\\s+", " ").Trim().Split(' ');
						cd.distractors = new List<string>(distractors.Length);
						foreach (string distractor in distractors)
						{
							cd.distractors.Add(distractor);
						}
					}

					
					// Runs of whitespace collapse to one space so that splitting does not produce
					// empty instances.
					line = Regex.Replace(line, "\\s+", " ").Trim();
					string[] instances = line.Split(' ');
					counter++;
					foreach (string instance in instances)
					{
						cd.instances.Add(instance);
					}
					difficultyAdjustedContent.Add(cd);
				}
			}
			// Sound checks run only in debug builds and only write to the log.
			if (Game.IsDebugBuild)
			{
				CheckForMissingSounds(difficultyAdjustedContent);
			}
			// Without a name, the parsed list stays private to this dimension.
			if (contentName != null)
			{
				difficultyAdjustedContents[contentName] = difficultyAdjustedContent;
			}
		}

		/// <summary>
		/// For each content with missing instance sounds, logs each missing instance and then a
		/// line with the content id followed by only the instances that have sounds; content
		/// without instances is checked by its id.
		/// </summary>
		internal static void CheckForMissingSounds(List<ContentData> difficultyAdjustedContent)
		{
			foreach (ContentData cd in difficultyAdjustedContent)
			{
				// Check that all the sounds exist
				List<string> processedInstances = new List<string>();
				StringBuilder sb = new StringBuilder();
				bool hadErrors = false;
				if (cd.instances.Count > 0)
				{
					for (int i = 0; i < cd.instances.Count; ++i)
					{
						string instance = cd.instances[i];
						if (TrialItem.FindItemSound(instance) == null)
						{
							Debug.Log(instance + " is missing sound.");
							hadErrors = true;
						}
						else
						{
							processedInstances.Add(instance);
						}
					}
				}
				else if (TrialItem.FindItemSound(cd.content) == null)
				{
					Debug.Log(cd.content + " is missing sound.");
				}

				if (hadErrors)
				{
					sb.Append("Here's a replacement for you:");
					sb.Append(cd.content);
					for (int i = 0; i < processedInstances.Count; ++i)
					{
						sb.Append(" ");
						sb.Append(processedInstances[i]);
					}
					Debug.Log(sb);
				}
			}
		}

		/// <summary>
		/// Get the next level environment for the player.
		/// </summary>
		public Trial GetNextTrial()
		{
			ContentData targetContent = null;
			string target = null;
			// An empty history gives 0, which asks for easy content and known targets, although
			// getContentNew overrides the easy wish when onlyHard is set.
			float percentage = GetCorrectPercentage();

			targetContent = getContent(percentage);
			if (targetContent == null)
			{
				return null;
			}

			target = getTarget(targetContent, percentage);
			if (target == null)
			{
				return null;
			}

			// The count rises when the trial is built, not when it is answered; getLetterContent
			// uses these counts to favour rarely shown letters.
			PlayerKnowledge.IncreaseShownCount(target, 1);

			Trial result = new Trial();
			TrialItem targetItem = new TrialItem(target, target, "");
			targetItem.isTarget = true;
			// The target goes into the trial first, followed by the distractors.
			result.AddItem(targetItem);
			result.AddItems(distractorGenerator.GetDistractors(difficultyAdjustedContent, targetItem, targetContent, percentage));

			previousContent = targetContent;

			return result;
		}

		/// <summary>
		/// get the target letter/word/etc for the trial. Check the more difficult ones first.
		/// </summary>
		private string getTarget(ContentData targetContent, float percentage)
		{
			if (targetContent == null)
			{
				return null;
			}

			// Content without instances is itself the target, by its id.
			if (targetContent.instances.Count == 0)
			{
				return targetContent.content;
			}

			List<string> allTargets = new List<string>();
			List<string> validTargets = new List<string>();
			// Below the target share the player is struggling, so known instances are preferred;
			// at or above it, unknown ones are.
			bool wantKnownItem = percentage < target_correct_percentage_items;

			// Prefer the ones we know or the ones we don't know
			for (int j = 0; j < targetContent.instances.Count; ++j)
			{
				string instance = targetContent.instances[j];
				// With the letter dimension on, instances that contain an unknown letter are left
				// out of both lists.
				if (requirementType == RequirementType.knowsCharacters &&
						PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Letters) &&
						!KnowsCharacter(instance))
				{
					continue;
				}
				if (wantKnownItem == isKnown(instance))
				{
					validTargets.Add(instance);
				}
				allTargets.Add(instance);
			}

			if (allTargets.Count <= 0)
			{
				return null;
			}

			// If no instance has the wanted known state, any remaining instance may be chosen; if
			// every instance was left out for letters, null was already returned and no trial is
			// built.
			if (validTargets.Count <= 0)
			{
				// Didn't get known items, use anything instead
				validTargets = allTargets;
			}

			return targetSelector.GetTarget(validTargets, rand);
		}

		/// <summary>
		/// get the letter/word/etc for the triaL. Giving easy ones in the beginning and the difficult ones otherwise
		/// </summary>
		private ContentData getContent(float recentCorrectPercentage)
		{
			// Letters use their own selection, which judges whole entries with IsKnown; every
			// other type uses getContentNew.
			if (contentType == ContentType.Letters)
			{
				return getLetterContent(recentCorrectPercentage);
			}

			return getContentNew(recentCorrectPercentage);
		}

		/// <summary>
		/// Scores every entry by its known share. Wanting easy accepts easy entries, and wanting
		/// hard accepts askable entries that are not easy. With nothing accepted, it returns the
		/// best-known entry when easy is wanted and the least-known entry otherwise.
		/// </summary>
		private ContentData getContentOld(float recentCorrectPercentage)
		{
			// Do we return easy or hard content?
			bool wantEasyContent = recentCorrectPercentage < targetCorrectPercentageContents;

			// If we want hard content, don't allow easy content
			if (onlyHard)
			{
				wantEasyContent = false;
			}

			// These are the indexes of the contents that are in the given percentage range
			List<int> acceptedIndexes = new List<int>();
			float gotBestPercentage = float.MinValue;
			ContentData gotBestContent = null;
			float gotWorst = float.MaxValue;
			ContentData gotWorstContent = null;

			for (int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				ContentData cd = difficultyAdjustedContent[i];
				float knownPercentage = getContentPercentageKnown(cd);
				bool isEasyContent = knownPercentage >= easyContentKnownPercentage;

				if (knownPercentage > gotBestPercentage)
				{
					gotBestPercentage = knownPercentage;
					gotBestContent = cd;
				}

				if (knownPercentage < gotWorst)
				{
					gotWorst = knownPercentage;
					gotWorstContent = cd;
				}

				if ((wantEasyContent && isEasyContent) ||
				    (!wantEasyContent && !isEasyContent && CanAsk(cd)))
				{
					acceptedIndexes.Add(i);
				}
			}

			if (acceptedIndexes.Count <= 0)
			{
				if (wantEasyContent)
				{
					return gotBestContent;
				}
				return gotWorstContent;
			}
			else
			{
				int selectedChar = targetSelector.GetTarget(acceptedIndexes, rand);
				return difficultyAdjustedContent[selectedChar];
			}
		}


		private ContentData getContentNew(float recentCorrectPercentage)
		{
			// Do we return easy or hard content?
			bool wantEasyContent = recentCorrectPercentage < targetCorrectPercentageContents;

			// If we want hard content, don't allow easy content
			if (onlyHard)
			{
				wantEasyContent = false;
			}

			// These are the indexes of the contents that are in the given percentage range
			List<int> acceptedIndexes = new List<int>();
			bool gotDependencyBlock = false;
			int lastAcceptedEasyIndex = 0;
			// Entries at or beyond this index are out of reach; a negative value means there is no
			// limit.
			int latestValidDimension = GameSettings.dimensionSettings.GetLatestAllowedDimension(contentType);

			for (int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				if (latestValidDimension >= 0 && i >= latestValidDimension)
				{
					break;
				}
				ContentData cd = difficultyAdjustedContent[i];
				float knownPercentage = getContentPercentageKnown(cd);
				bool isEasyContent = knownPercentage >= easyContentKnownPercentage;

				// We want easy content, so let's get all items that are easy
				if (wantEasyContent)
				{
					if (isEasyContent)
					{
						acceptedIndexes.Add(i);
					}
				}
				else if (!CanAsk(cd))
				{ // we don't want easy content, so get content that is hard or unknown...
					// An entry whose dependencies fail is skipped but noted, so the fallback below
					// can return an easy entry instead of one the player cannot read yet.
					gotDependencyBlock = true;
				}
				else if (isEasyContent)
				{
					// Tracks the furthest askable easy entry to use as that fallback.
					if (i > lastAcceptedEasyIndex)
					{
						lastAcceptedEasyIndex = i;
					}
				}
				else
				{
					acceptedIndexes.Add(i);
					// Stops at the first targetsForHard askable hard entries; with a value of 2,
					// if entries 3 and 5 qualify, then entry 7 is never examined.
					if (acceptedIndexes.Count >= targetsForHard)
					{
						// Add only these
						break;
					}
				}
			}

			// Fallbacks: wanting easy with nothing easy returns the first entry; hard content
			// blocked by dependencies returns the furthest askable easy entry, or index 0 if there
			// was none; otherwise an entry is drawn at random from the allowed entries.
			if (acceptedIndexes.Count <= 0)
			{
				if (wantEasyContent)
				{
					// Return first content
					return difficultyAdjustedContent[0];
				}
				if (gotDependencyBlock)
				{
					return difficultyAdjustedContent[lastAcceptedEasyIndex];
				}
				// We want a hard content, but weren't blocked
				return difficultyAdjustedContent[rand.Next(latestValidDimension >= 0 ? Math.Max(1, Math.Min(latestValidDimension, difficultyAdjustedContent.Count)) : difficultyAdjustedContent.Count)];
			}
			else
			{
				int selectedCharIndex = targetSelector.GetTarget(acceptedIndexes, rand);
				return difficultyAdjustedContent[selectedCharIndex];
			}
		}

		private ContentData getLetterContent(float percentage)
		{
			// Letters ignore onlyHard and dependencies, and judge each entry as a whole with
			// IsKnown.
			bool wantEasyContent = percentage < targetCorrectPercentageContents;
			// These are the contents that are within the given percentage range
			List<ContentData> acceptedContents = new List<ContentData>();
			List<int> acceptedIndexes = new List<int>();
			int latestValidDimension = GameSettings.dimensionSettings.GetLatestAllowedDimension(contentType);

			for (int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				if (latestValidDimension >= 0 && i >= latestValidDimension)
				{
					break;
				}
				ContentData cd = difficultyAdjustedContent[i];
				if (wantEasyContent)
				{
					if (IsKnown(cd))
					{ // We want easy content, so let's get all items that are known
						acceptedContents.Add(cd);
						acceptedIndexes.Add(i);
					}
				}
				else if (!IsKnown(cd))
				{ // we want hard content, so let's add them
					acceptedContents.Add(cd);
					acceptedIndexes.Add(i);
					// Collects at most targetsForHard unknown letters, in list order.
					if (acceptedContents.Count >= targetsForHard)
					{
						break;
					}
				}
			}

			if (acceptedContents.Count <= 0)
			{
				if (wantEasyContent)
				{
					// return first content
					return difficultyAdjustedContent[0];
				}
				// we don't want easy content, but there's nothing unknown
				return difficultyAdjustedContent[rand.Next(latestValidDimension >= 0 ? Math.Max(1, Math.Min(latestValidDimension, difficultyAdjustedContent.Count)) : difficultyAdjustedContent.Count)];
			}

			// Easy case: the least-shown known letter gets two extra copies; with known indexes 0,
			// 1 and 2, where 1 is least shown, the selector receives [0,1,2,1,1].
			int chosenIndex = 0;
			if (wantEasyContent)
			{
				// find the least shown letter
				ContentData cd = acceptedContents[0];
				int shownCount = getShownCount(cd);
				for (int j = 0; j < acceptedContents.Count; j++)
				{
					int theShownCount = getShownCount(acceptedContents[j]);
					if (theShownCount < shownCount)
					{
						shownCount = theShownCount;
						cd = acceptedContents[j];
					}
				}

				// Prefer this the easiest item
				for (int i = 0; i < 2; ++i)
				{
					acceptedIndexes.Add(difficultyAdjustedContent.IndexOf(cd));
				}
				chosenIndex = targetSelector.GetTarget(acceptedIndexes, rand);
			}
			else
			{
				// Hard case: the first unknown letter ends up with three entries and the second
				// with two; unknown indexes [4,6,9] become [4,6,9,6,4,4].
				if (acceptedContents.Count > 1)
				{
					acceptedIndexes.Add(acceptedIndexes[1]);
				}
				if (acceptedContents.Count > 0)
				{
					acceptedIndexes.Add(acceptedIndexes[0]);
					acceptedIndexes.Add(acceptedIndexes[0]);
				}
				// We want more unknown items, prefer to earliest ones

				chosenIndex = targetSelector.GetTarget(acceptedIndexes, rand);
			}

			return difficultyAdjustedContent[chosenIndex];
		}

		/// <summary>
		/// Averages the graded scores, so first-try successes with few choices count for less.
		/// Below ten trials the mean is scaled by 0.75 plus 0.025 per trial; four scores summing to
		/// 3 give 0.75 × 0.85, about 0.64.
		/// </summary>
		public float GetCorrectPercentageWeighed()
		{
			if (previousTrialAnswers.Count <= 0)
			{
				return 0f;
			}
			// The history is shortened only here and in GetCorrectPercentage, or emptied by
			// clearPreviousTrialKnowledge.
			while (previousTrialAnswers.Count > correctPercentageTrialsCount)
			{
				previousTrialAnswers.RemoveFirst();
			}

			float sum = 0f;
			foreach (float answer in previousTrialAnswers)
			{
				sum += answer;
			}
			float percentage = sum / previousTrialAnswers.Count;
			if (previousTrialAnswers.Count < 10)
			{
				float factor = 0.75f + 0.25f * previousTrialAnswers.Count / 10f;
				percentage *= factor;
			}
			return percentage;
		}
		/// <summary>
		/// Counts any positive score as correct, whatever its grade.
		/// </summary>
		public float GetCorrectPercentage()
		{
			if (previousTrialAnswers.Count <= 0)
			{
				return 0f;
			}
			while (previousTrialAnswers.Count > correctPercentageTrialsCount)
			{
				previousTrialAnswers.RemoveFirst();
			}

			float correctCount = 0;
			foreach (float value in previousTrialAnswers)
			{
				if (value > 0f)
				{
					correctCount++;
				}
			}
			float perc = (float)correctCount / previousTrialAnswers.Count;
			// With the default 0.75 targets, 3 of 3 correct gives 1.0, which is capped to 0.75;
			// that is not below the target, so hard content is asked for. 2 of 3 correct gives
			// 0.67 and easy content.
			if (previousTrialAnswers.Count < 5)
			{
				// Always assume that the player will get 75% correct initially... normal assumption for quicker adaptation
				perc = Math.Min(perc, 0.75f);
			}
			return perc;
		}

		/// <summary>
		/// Get the amount of times the given content has been shown
		/// </summary>
		private int getShownCount(ContentData contentData)
		{
			int shown = 0;
			foreach (string instance in contentData.instances)
			{
				shown += PlayerKnowledge.GetShownCount(instance);
			}
			return shown;
		}

		/// <summary>
		/// Records the result of a finished trial.
		/// </summary>
		public void TrialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount)
		{
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				// The most choices a trial can hold: the distractor cap plus the target.
				int maxDist = distractorGenerator.GetMaxDistractors() + 1;
				float basePercentage = 0.5f;

				float result = basePercentage;
				// A first-try success scores from 0.5 with two choices up to 1 with the maximum.
				// With a cap of 4 (five choices) and three items shown, the score is 0.5 + 0.5 ×
				// 1/3 ≈ 0.67. When at most two choices are possible, every success scores 0.5.
				if (maxDist > 2)
				{
					result = basePercentage + (1f - basePercentage) * ((itemsCount - 2) / (float)(maxDist - 2));
				}
				previousTrialAnswers.AddLast(result);
			}
			else
			{
				previousTrialAnswers.AddLast(0f);
			}

			// Record the count for distractors, only for the first count
			if (recordResult && repeatCount == 0)
			{
				// Only the first attempt at a trial adjusts the distractor count, which is keyed
				// by the content id of the last trial built.
				distractorGenerator.TrialFinished(previousContent.content, trialResult);
			}
		}

		/// <summary>
		/// Registers selection and commits the change
		/// </summary>
		public void PlayerSelectedSomething(string answer, float knowledgeChange)
		{
			PlayerKnowledge.ChangeKnowledge(answer, knowledgeChange);
		}

		/// <summary>
		/// Check if the letter has correct dependant letter should it be required
		/// </summary>
		protected bool KnowsCharacter(string item)
		{
			// Checks each letter character on its own; characters not in the letter dimension are
			// ignored, as are all characters when letterContents is null. "ka" fails if k is
			// listed as a letter but not yet known.
			for (int i = 0; i < item.Length; i++)
			{
				if (Char.IsLetter(item[i]))
				{
					string ch = item[i].ToString();
					if (letterContents != null && letterContents.ContainsItem(ch))
					{
						if (!isKnown(ch))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Check if this content can be asked based on the dependencies
		/// </summary>
		protected bool CanAsk(ContentData contentData)
		{
			// With knowsCharacters, one instance whose letters are all known is enough; content
			// without instances, and any other requirement type, cannot be asked.
			if (requirementType == RequirementType.none)
			{
				return true;
			}
			if (requirementType == RequirementType.knowsCharacters)
			{
				if (!PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Letters))
				{
					return true;
				}
				foreach (string instance in contentData.instances)
				{
					if (KnowsCharacter(instance))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Check if the content is considered known
		/// </summary>
		public static bool IsKnown(ContentData data)
		{
			// Every instance must reach the limit; entries without instances use the knowledge
			// stored under their content id.
			if (data.instances.Count > 0)
			{
				for (int i = 0; i < data.instances.Count; i++)
				{
					if (!isKnown(data.instances[i]))
					{
						return false;
					}
				}
				return true;
			}
			else
			{
				return PlayerKnowledge.GetItemKnowledge(data.content) >= ItemKnowledgeLimit;
			}
		}

		public static bool isKnown(string item)
		{
			return PlayerKnowledge.GetItemKnowledge(item) >= ItemKnowledgeLimit;
		}

		public int getKnownCount(ContentData data)
		{
			int knownCount = 0;
			foreach (string instance in data.instances)
			{
				if (isKnown(instance))
				{
					knownCount++;
				}
			}
			return knownCount;
		}


		/// <summary>
		/// gets the percentage for how well the instances in this content are known
		/// </summary>
		public float getContentPercentageKnown(ContentData data)
		{
			// Entries without instances log an error and count as 0 known, which makes them hard
			// in selection.
			if (data.instances.Count <= 0)
			{
				Debug.LogError("No instances for content " + data.content);
				return 0;
			}

			int knowCount = 0;
			for (int i = 0; i < data.instances.Count; i++)
			{
				if (isKnown(data.instances[i]))
				{
					knowCount++;
				}
			}
			// Example: 2 of 4 instances known gives 0.5, below the 0.75 easy threshold.
			return knowCount / (float)data.instances.Count;
		}

		/// <summary>
		/// Get the percent that player knows items in this dimension
		/// </summary>
		public float GetPercentageKnown()
		{
			// Weighted by instance: a content with four instances counts four times, and one
			// without instances counts once. An empty content list divides 0 by 0 and gives NaN.
			int allyCount = 0;
			int knownCount = 0;
			foreach (ContentData cd in difficultyAdjustedContent)
			{
				if (cd.instances.Count <= 0)
				{
					if (IsKnown(cd))
					{
						knownCount++;
					}
					allyCount++;
				}
				else
				{
					knownCount += getKnownCount(cd);
					allyCount += cd.instances.Count;
				}
			}
			return knownCount / (float)allyCount;
		}

		/// <summary>
		/// clear the know letters percentage
		/// </summary>
		public void clearPreviousTrialKnowledge()
		{
			// Resets the recent-accuracy history, so both percentage getters return 0 and
			// selection starts again from easy content.
			previousTrialAnswers.Clear();
		}

		/// <summary>
		/// Gets the name of this dimension
		/// </summary>
		public string GetName()
		{
			return dimensionName;
		}

		/// <summary>
		/// Get the next hard items to appear
		/// </summary>
		public string previewNextHardItem(int count)
		{
			// Builds up to 50 real trials and keeps the first three distinct targets. Each build
			// raises shown counts and replaces previousContent, so a later TrialFinished refers to
			// the last previewed content.
			List<string> hardItems = new List<string>();
			// Only get targets... this is new difficulty screen
			for (int i = 0; hardItems.Count < 3 && i < 50; ++i)
			{
				Trial trial = this.GetNextTrial();
				if (trial == null)
				{
					// Any failed build ends the preview with null.
					return null;
				}
				string target = trial.firstTarget.RichText;
				bool found = false;
				foreach (string hItem in hardItems)
				{
					if (hItem.Equals(target))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					hardItems.Add(target);
				}
			}

			if (hardItems.Count == 0)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (string item in hardItems)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}
				sb.Append(item);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Gets debug information
		/// </summary>
		public string PrintState()
		{
			// Output is the share of known entries as a percentage, then the known ids, a bar and
			// the unknown ids; dimensions other than letters add lists of known and unknown
			// instances.
			StringBuilder result = new StringBuilder();
			List<ContentData> easyContent = new List<ContentData>();
			List<ContentData> hardContent = new List<ContentData>();

			List<string> easyInstances = new List<string>();
			List<string> hardInstances = new List<string>();
			for (int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				ContentData cd = difficultyAdjustedContent[i];
				if (IsKnown(cd))
				{
					easyContent.Add(cd);
				}
				else
				{
					hardContent.Add(cd);
				}

				// Get instances as well
				if (getType() != ContentType.Letters && cd.instances.Count > 0)
				{
					for (int j = 0; j < cd.instances.Count; ++j)
					{
						string instance = cd.instances[j];
						if (isKnown(instance))
						{
							easyInstances.Add(instance);
						}
						else
						{
							hardInstances.Add(instance);
						}
					}
				}
			}
			try
			{
				result.Append((int)((float)easyContent.Count / (easyContent.Count + hardContent.Count) * 100d) + "% ");
			}
			catch // ignored
			{
			}

			for (int i = 0; i < easyContent.Count; i++)
			{
				if (i >= 1)
				{
					result.Append(",");
				}
				result.Append(easyContent[i].content);
			}
			result.Append("|");
			for (int i = 0; i < hardContent.Count; i++)
			{
				if (i >= 1)
				{
					result.Append(",");
				}
				result.Append(hardContent[i].content);
			}

			if (getType() != ContentType.Letters)
			{
				result.Append("\nKnown items:");
				for (int i = 0; i < easyInstances.Count; ++i)
				{
					result.Append(easyInstances[i]);
					result.Append(", ");
				}
				result.Append("\nUnknown items:");
				for (int i = 0; i < hardInstances.Count; ++i)
				{
					result.Append(hardInstances[i]);
					result.Append(", ");
				}
			}
			return result.ToString();
		}

		public ContentType getType()
		{
			return contentType;
		}

		/// <summary>
		/// Check if this dimension contains item
		/// </summary>
		public bool ContainsItem(string item)
		{
			// Matches content ids and instances case-insensitively.
			foreach (ContentData cd in difficultyAdjustedContent)
			{
				if (cd.content.EqualsIgnoreCase(item))
				{
					return true;
				}
				if (cd.instances != null)
				{
					foreach (string instance in cd.instances)
					{
						if (item.EqualsIgnoreCase(instance))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public static List<ContentData> getContent(string contentName)
		{
			// Throws KeyNotFoundException for a name that no dimension has parsed.
			return difficultyAdjustedContents[contentName];
		}

		public int GetLatestKnownDimensionIndex()
		{
			// Returns the highest index whose entry is known, or -1 if none is; the scan does not
			// stop at unknown entries, so earlier entries need not be known.
			int latest = -1;
			for (int i = 0; i < difficultyAdjustedContent.Count; i++)
			{
				if (IsKnown(difficultyAdjustedContent[i]))
				{
					latest = i;
				}
			}
			return latest;
		}
	}
}
