/*
 * Runs the flashing-words level. It parses the content text into categories and their words, keeps
 * only words of one length, and flashes one word per trial. The player then picks the word's
 * category from one choice per category. SetupAdaptation picks the length from saved progress,
 * then either resumes the stored display time or starts by measuring answer times over the first
 * trials. PlayerSelectedAnswer feeds that measurement, TrialFinished tunes the time every two
 * counted trials, and EndAdaptation records the best time per length and saves the progress.
 * SetupAdaptation must run before any trial is requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia;
using QuateVia.ingame;
using QuateVia.ingame.flashingwords;
using QuateVia.player;
using UnityEngine;



namespace QuateVia.adaptation
{


	public class FlashingWordsAdaptation : AdaptationBase
	{

		public enum AdaptationParams
		{
			[Template(typeof(string))]
			contentFile,
			[Template(typeof(int))]
			forceWordLength,
			[Template(typeof(float))]
			fixedPresentationTime,
			[Template(typeof(float))]
			forceInitialPresentationTime,
			[Template(typeof(string))]
			progressName,
		}


		private TargetSelector targetSelector = new TargetSelector();
		private System.Random rand = new MersenneTwister();

		/// <summary>
		/// Number of trials whose answer times are measured before a first display time exists; it
		/// is also the minimum number of shown trials for a level to count in EndAdaptation.
		/// </summary>
		private const int TRIALS_VISIBLE_AT_START = 4;

		/// <summary>
		/// We favour shorter presentation speeds than this.
		/// </summary>
		private const float MAX_PRESENTATION_TIME = 5f;

		/// <summary>
		/// A hard limit.
		/// </summary>
		private const float MIN_PRESENTATION_TIME = 0.035f;

		/// <summary>
		/// Every x trials the speed will change.
		/// </summary>
		private const int TRIAL_STEPS_LIMIT = 2;

		/// <summary>
		/// Default resource path; its bare file name also serves as the default progress key, see
		/// CleanFilename.
		/// </summary>
		private string contentFile = "levels/FlashingWordsContent.txt";
		private string progressName = "progress";


		/// <summary>
		/// Categories by name for lookup; categoriesList holds the same objects in creation order,
		/// which sets the order of the choice items in every trial.
		/// </summary>
		internal Dictionary<string, Category> categories = new Dictionary<string, Category>();
		private List<Category> categoriesList = new List<Category>();

		/// <summary>
		/// Counted trials still to play, seeded from trialCount; only CorrectOnFirst and Wrong
		/// results lower it, and zero ends the level.
		/// </summary>
		private int trialsLeft;

		/// <summary>
		/// Counted trials in the current step of TRIAL_STEPS_LIMIT; reset to zero when the step is
		/// evaluated.
		/// </summary>
		private int trialCounter;

		/// <summary>
		/// How many trials have been answered correctly in the current step.
		/// </summary>
		private int recentCorrectTrials = 0;

		/// <summary>
		/// Display time in seconds; this is the value saved as the record and resumed in the next
		/// level.
		/// </summary>
		private float currentPresentationTime;

		public float WordPresentationTimeSeconds
		{
			get
			{
				if (computeAverageAnswerTime && trialsShown < TRIALS_VISIBLE_AT_START)
				{
					// Pre-computing, no value available yet
					return -1f;
				}
				return currentPresentationTime;
			}
		}
		public Word CurrentTarget
		{
			get; private set;
		}

		public bool MadeNewRecord
		{
			get; private set;
		}
		public float PreviousRecordTimeSeconds
		{
			get; private set;
		}
		public bool FixedPresentationTime
		{
			get; private set;
		}

		private FlashingWordsProgress progress = new FlashingWordsProgress();

		/// <summary>
		/// All words of the content with unique spelling, reduced in SetupAdaptation to those of
		/// length wordLengthToTrain; trials draw from it.
		/// </summary>
		private List<Word> mergedWords;
		private int wordLengthToTrain;

		/// <summary>
		/// Progress entry for the trained length; EndAdaptation updates its counters and best time
		/// in place before the whole progress is serialised.
		/// </summary>
		private FlashingWordsProgress.ContentProgress wordLengthProgress;

		/// <summary>
		/// True while the first TRIALS_VISIBLE_AT_START trials measure answer times instead of
		/// adapting; cumulativeAnswerTime holds their sum in seconds.
		/// </summary>
		private bool computeAverageAnswerTime;
		private float cumulativeAnswerTime;

		/// <summary>
		/// Set by RapidClickingDetected during a trial and cleared when the next trial is built, so
		/// it only affects the adjustment after that one trial.
		/// </summary>
		private bool rapidClicking;

		public class Category
		{
			internal const string PARAM_CAPTION = "caption";
			internal const string PARAM_ICON = "icon";

			public string Name
			{
				get; private set;
			}
			public HashSet<string> Words
			{
				get; private set;
			}
			public string Caption
			{
				get; private set;
			}
			public string Icon
			{
				get; private set;
			}

			/// <summary>
			/// Keys are lower-cased before matching, so CAPTION and Caption both set Caption;
			/// unknown keys only log a warning, and a null list leaves caption and icon null.
			/// </summary>
			public Category(string name, List<KeyValuePair<string, string>> paramsList)
			{
				this.Name = name;
				Words = new HashSet<string>();

				if (paramsList != null)
				{
					foreach (KeyValuePair<string, string> param in paramsList)
					{
						string key = param.Key.ToLowerInvariant();
						switch (key)
						{
							case PARAM_CAPTION:
								Caption = param.Value;
								break;
							case PARAM_ICON:
								Icon = param.Value;
								break;
							default:

								Debug.LogWarning("Unknown category line parameter: " + param.Key + " = " + param.Value + " for category " + Name);

								break;
						}
					}
				}
			}

			public override string ToString()
			{
				return string.Format("[{0}, caption:{1}, icon:{2}, words:{3}]", Name, Caption, Icon, Words.Count);
			}
		}

		public class Word
		{
			public string word;
			public Category category;

			public Word(string word, Category category)
			{
				this.word = word;
				this.category = category;
			}

			public override string ToString()
			{
				if (category != null)
				{
					return string.Format("{0}[{1}]", word, category.Name);
				}
				else
				{
					return string.Format("{0}[null]", word);
				}
			}
		}

		private FlashingWordsGame.TrialType trialType;


		/// <summary>
		/// Reduces a path to its bare file name: 'levels/FlashingWordsContent.txt' becomes
		/// 'FlashingWordsContent'. A dot at index 0 is not taken as an extension, so '.txt' stays
		/// whole.
		/// </summary>
		private static string CleanFilename(string contentFile)
		{
			int lastSlash = contentFile.LastIndexOf('/');
			if (lastSlash >= 0)
			{
				contentFile = contentFile.Substring(lastSlash + 1);
			}
			int lastDot = contentFile.LastIndexOf('.');
			if (lastDot > 0)
			{
				contentFile = contentFile.Substring(0, lastDot);
			}
			return contentFile;
		}

		public override void SetupAdaptation()
		{
			trialType = levelSettings.moduleSettings.GetModuleParam<FlashingWordsGame.TrialType>(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashWords);
			trialsLeft = levelSettings.adaptationSettings.trialCount;

			// This must match what is used in LevelManager for the content loading!
			contentFile = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.contentFile, contentFile);

			progressName = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.progressName, CleanFilename(contentFile));
			Debug.Log(" FLASHING WORDS progress name: " + progressName + ", trials left: " + trialsLeft + ", trial type: " + trialType);

			// The setting is in milliseconds, so 250 becomes 0.25 s; a zero or missing value
			// leaves the time adaptive.
			currentPresentationTime = levelSettings.adaptationSettings.GetAdaptationParam<float>(AdaptationParams.fixedPresentationTime, 0f) / 1000f;
			FixedPresentationTime = currentPresentationTime > 0f;

			string text = ResourceList.Instance.GetText(contentFile);
			if (string.IsNullOrEmpty(text))
			{
				Debug.LogError("Failed to load FlashingWords text content from " + contentFile + "!");
				return;
			}

			LoadContent(text);
			text = null;

			// We don't really care about categories at this time... just join them all into one list!

			HashSet<string> usedWords = new HashSet<string>();

			mergedWords = new List<Word>();
			var categories_values = categories.Values;
			// A word listed under several categories is kept only under whichever category is
			// enumerated first; later copies are logged and dropped.
			foreach (Category cat in categories_values)
			{
				foreach (string word in cat.Words)
				{
					if (usedWords.Contains(word))
					{
						Debug.LogError("Word " + word + " appears in several categories!");
						continue;
					}

					mergedWords.Add(new Word(word, cat));
					usedWords.Add(word);
				}
			}
			usedWords = null;



			mergedWords.Shuffle();

			// Sort merged words by length
			mergedWords.Sort(

				delegate(Word a, Word b)
			{
				return a.word.Length - b.word.Length;
			});

			byte[] binaryProgress = null;
			// Binary progress is stored per progressName, so each content file keeps its own
			// records; when nothing is saved yet the null default is what gets deserialised.
			binaryProgress = PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.FlashingWordsProgress, progressName, binaryProgress);
			progress.DeserializeFromBytes(binaryProgress);
			progress.progressName = progressName;

			// After the sort the list is in ascending length, so its first and last entries give
			// the length range of the content.
			int minWordLength = mergedWords[0].word.Length;
			int maxWordLength = mergedWords[mergedWords.Count - 1].word.Length;

			int savedWordLength = progress.currentProgress.wordLength;
			// A length of zero or less marks progress never used, which then starts at the
			// shortest length; savedWordLength keeps the old value so a change can be detected
			// below.
			if (savedWordLength <= 0)
			{
				progress.currentProgress.wordLength = minWordLength;
			}

			wordLengthToTrain = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceWordLength, 0);
			if (wordLengthToTrain <= 0)
			{
				wordLengthProgress = progress.currentProgress;
				wordLengthToTrain = Mathf.Max(minWordLength, wordLengthProgress.wordLength);
				if (wordLengthToTrain < maxWordLength)
				{
					bool advance = false;
					// Advancing needs either a best time within 5 ms of the 35 ms floor, or at
					// least five levels played with five in a row without a new record. For
					// example, levelsPlayed 7 and levelsWithoutNewRecord 5 move training from
					// length 4 to 5. Only one step is taken per setup, and at the longest length
					// neither check runs.
					if (wordLengthProgress.bestResult > 0f && Mathf.Abs(wordLengthProgress.bestResult - MIN_PRESENTATION_TIME) <= 5 * 1e-3f)
					{
						// Already reached the minimum 35ms implicit limit
						advance = true;
					}
					else if (wordLengthProgress.levelsPlayed >= 5 && wordLengthProgress.levelsWithoutNewRecord >= 5)
					{
						advance = true;
					}

					if (advance)
					{
						// Advance to next word length
						wordLengthToTrain++;

						progress.PrintState();
						wordLengthProgress = progress.GetContentProgress(wordLengthToTrain);

						Debug.Log("<color=lime>Advancing into longer words! New word length: " + wordLengthToTrain + "</color>");
					}

				}
				else if (wordLengthToTrain > maxWordLength)
				{
					Debug.LogWarning("Current progress word length is larger than content max length, restarting from shortest words..");
					// Gone over max length, restart from start
					wordLengthToTrain = minWordLength;
					wordLengthProgress = progress.GetContentProgress(wordLengthToTrain);
				}
			}
			else
			{
				// Forcing to use specific word length (clamped to our content)
				wordLengthToTrain = Mathf.Clamp(wordLengthToTrain, minWordLength, maxWordLength);
				// Example: forcing 9 with content lengths 3 to 7 trains length 7.
				wordLengthProgress = progress.GetContentProgress(wordLengthToTrain);
				Debug.Log("Forcing word length " + wordLengthToTrain + "..");
			}


			// From here on only words of the trained length remain for trials.
			mergedWords.RemoveAll(w => w.word.Length != wordLengthToTrain);

			Debug.Log("MERGED WORDS, word length: " + wordLengthToTrain + " (min: " + minWordLength + ", max: " + maxWordLength + ")");
			mergedWords.PrintList();

			progress.PrintState();

			// Measuring restarts when the length differs from the saved one, which includes first
			// play where the saved length was zero, or when this length has no levels played yet.
			computeAverageAnswerTime = savedWordLength != wordLengthToTrain || wordLengthProgress.levelsPlayed == 0;
			if (FixedPresentationTime)
			{
				computeAverageAnswerTime = false;
				// Use configured time
				Debug.Log("Fixed presentation time: " + currentPresentationTime * 1000f + " ms");
			}
			cumulativeAnswerTime = 0f;
			if (computeAverageAnswerTime)
			{
				Debug.Log("Word length changed (or started from scratch), need to measure response time..");
			}
			if (!computeAverageAnswerTime && !FixedPresentationTime)
			{
				// Resuming: the saved time is a single value on the progress object, not one per
				// length, and is clamped into the allowed range.
				currentPresentationTime = Mathf.Clamp(progress.currentPresentationTime, MIN_PRESENTATION_TIME, MAX_PRESENTATION_TIME);
				return;
			}

			{
				// Reached when measuring or when a fixed time is set. A positive forced initial
				// time, given in milliseconds, replaces the current time and skips measuring; it
				// also replaces a configured fixed time.
				float force = levelSettings.adaptationSettings.GetAdaptationParam<float>(AdaptationParams.forceInitialPresentationTime, 0f);
				if (force > 0f)
				{
					currentPresentationTime = Mathf.Clamp(force / 1000f, MIN_PRESENTATION_TIME, MAX_PRESENTATION_TIME);
					computeAverageAnswerTime = false;
				}
			}

		}

		public override Trial GetNextTrialInternal()
		{
			rapidClicking = false;
			if (trialsLeft <= 0)
			{
				return null;
			}

			if (mergedWords.Count <= 0)
			{
				throw new InvalidOperationException("No content words! Word length is " + wordLengthToTrain);
			}

			// TargetSelector picks the word, keyed by its spelling.
			Word target = targetSelector.GetTarget(mergedWords, rand, w => w.word);
			Category targetCategory = target.category;
			int category_index = categoriesList.IndexOf(targetCategory);

			CurrentTarget = target;

			List<TrialItem> items = new List<TrialItem>();

			Trial nextTrial = new Trial();
			nextTrial.trialName = target.word;
			nextTrial.ItemCase = GetItemCase();

			// The flashed word is the single MODEL item and comes first; the category choices
			// follow it.
			TrialItem targetItem = new TrialItem(target.word, target.word, null);
			targetItem.itemType = ItemType.MODEL;
			targetItem.ItemCase = nextTrial.ItemCase;
			items.Add(targetItem);

			// The choices, one for each category
			for (int i = 0; i < categoriesList.Count; i++)
			{
				Category category = categoriesList[i];

				TrialItem catItem = new TrialItem(category.Name, category.Caption, category.Icon);
				catItem.itemType = ItemType.SELECTION;
				catItem.ItemCase = nextTrial.ItemCase;
				// Exactly one choice is the target, matched by its position in categoriesList.
				catItem.isTarget = i == category_index;

				items.Add(catItem);
			}

			nextTrial.AddItems(items);

			return nextTrial;
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return trialsLeft;
		}

		/// <summary>
		/// Blank lines and lines starting with ';' or '#' are skipped, and 'name | caption:... |
		/// icon:...' defines a category. '[name]' selects an already defined category, and any
		/// other line is a word of the selected category. A category definition must precede its
		/// bracket line, and words that come before any bracket or after an unknown bracket name
		/// are dropped.
		/// </summary>
		void LoadContent(string contents)
		{
			using (StringReader reader = new StringReader(contents))
			{
				string line = null;

				Category curCategory = null;

				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();

					if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal) || line.StartsWith("#", StringComparison.Ordinal))
						continue;

					// A '|' at position 0 doesn't count, so such a line falls through to the
					// bracket and word handling.
					if (line.IndexOf('|') > 0)
					{
						//	  <category> | caption:<text> | icon:<icon-name>
						ParseCategoryLine(line);

					}
					else
					{
						// Could be a line denoting start of new category [<name>]
						int openBracket = line.IndexOf('[');
						int closeBracket = line.IndexOf(']');

						if (openBracket >= 0 && closeBracket > openBracket)
						{
							// Start of new category..
							string categoryName = line.Substring(openBracket + 1, closeBracket - openBracket - 1);

							// Lookup only: without parameters GetCategory never creates a
							// category.
							curCategory = GetCategory(categoryName);
							if (curCategory == null)
							{
								Debug.LogError("Didn't find category named '" + categoryName + "'!");
							}
							continue;
						}

						// Word..?
						if (curCategory != null)
						{

							if (!curCategory.Words.Contains(line))
							{
								curCategory.Words.Add(line);
							}
							else
							{
								Debug.LogWarning("Word " + line + " already added, ignoring duplicate..");
							}

						}
					}
				}

			}

			Debug.Log("Parsed " + categories.Count + " categories.");
			foreach (var kvp in categories)
			{
				Debug.Log(" - " + kvp.Value);
			}
		}

		private Category ParseCategoryLine(string line)
		{
			List<KeyValuePair<string, string>> paramsList = null;


			// Everything before the first '|' is the name; the rest goes to ParseLineParameters.
			int lineMid = line.IndexOf('|');
			string category = line.Substring(0, lineMid).Trim();

			paramsList = TempleGameAdaptation.ParseLineParameters(line.Substring(lineMid + 1).Trim(), true);

			// Get or create
			return GetCategory(category, paramsList);
		}

		/// <summary>
		/// A known name returns the existing category and ignores the new parameters, so a repeated
		/// definition line changes nothing. An unknown name creates and registers a category only
		/// when parameters are given; otherwise it returns null.
		/// </summary>
		internal Category GetCategory(string name, List<KeyValuePair<string, string>> paramsList = null)
		{
			Category category = null;
			categories.TryGetValue(name, out category);
			if (category == null && paramsList != null)
			{
				// Admissible to create new category from parameters
				category = new Category(name, paramsList);
				categories[name] = category;

				categoriesList.Add(category);
			}
			return category;
		}

		/// <summary>
		/// The click count is not used; only the flag matters, for the next TrialFinished.
		/// </summary>
		internal void RapidClickingDetected(int clickCount)
		{
			rapidClicking = true;
		}

		public override void SetContent(IList<string> content)
		{
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			// Only these two results count toward trialsLeft, and only a first-try correct answer
			// adds to the correct tally; other results change neither.
			if (trialResult == TrialResult.CorrectOnFirst || trialResult == TrialResult.Wrong)
			{
				trialsLeft--;
			}
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				recentCorrectTrials++;
			}


			if (FixedPresentationTime)
			{
				// Nothing to adjust...
				return;
			}

			if (computeAverageAnswerTime)
			{
				// Measuring ends once TRIALS_VISIBLE_AT_START trials have been shown. The time is
				// then 70% of the mean answer time plus 0.4 s per missed trial, capped at 5 s.
				// Example: answers summing to 6 s with 3 of 4 correct give 6/4*0.7 + 0.4 = 1.45 s,
				// and rapid clicking lowers that to 1.3 s.
				if (trialsShown >= TRIALS_VISIBLE_AT_START)
				{
					computeAverageAnswerTime = false; // done with this
										  // Buffer a bit... we shouldn't favour slower speeds than we are capable of at peak
					currentPresentationTime = ((cumulativeAnswerTime / TRIALS_VISIBLE_AT_START) * 0.7f);

					// Penalize for each missed trial
					int missedTrials = TRIALS_VISIBLE_AT_START - recentCorrectTrials;
					currentPresentationTime += 0.4f * missedTrials;
					currentPresentationTime = Mathf.Min(5f, currentPresentationTime);

					if (rapidClicking)
					{
						// Was guessing all the time, sped things up too much?
						currentPresentationTime = Mathf.Max(MIN_PRESENTATION_TIME, currentPresentationTime - 0.15f);
					}

					Debug.Log("<color=orange>--> Initial presentation time: " + currentPresentationTime * 1000f + " ms. Correct: " + recentCorrectTrials + "/" + TRIALS_VISIBLE_AT_START + "</color>");
					recentCorrectTrials = 0;
				}
			}
			else
			{
				if (trialResult == TrialResult.CorrectOnFirst || trialResult == TrialResult.Wrong)
				{
					float previousTime = currentPresentationTime;

					trialCounter++;

					// Each step covers two counted trials, so correctFrac is 0, 0.5 or 1. A value
					// of 0 adds 25 ms, 0.5 keeps the time, and 1 multiplies it by 0.9 for words or
					// 0.95 for letters, or by 0.85 and 0.9 when rapid clicking. Example: 400 ms
					// with both answers correct on words becomes 360 ms.
					if (trialCounter >= TRIAL_STEPS_LIMIT)
					{
						trialCounter = 0;

						float correctFrac = (float)recentCorrectTrials / TRIAL_STEPS_LIMIT;


						const float adjustment = 25 * 1e-3f;

						if (correctFrac <= 0.25f)
						{
							currentPresentationTime = Mathf.Min(MAX_PRESENTATION_TIME, currentPresentationTime + adjustment);
							Debug.Log("<color=yellow> - Increasing presentation time: " + currentPresentationTime * 1000f + ", correct %: " + correctFrac * 100f + "</color>" + ", delta: " + (currentPresentationTime - previousTime) * 1000f);
						}
						else if (correctFrac >= 0.75f)
						{
							float mul;
							if (trialType == FlashingWordsGame.TrialType.FlashLetters)
							{
								mul = 0.95f;
							}
							else
							{
								mul = 0.90f;
							}
							if (rapidClicking)
							{
								// Guessing, give a little bit more aggressive adjustment..?
								if (trialType == FlashingWordsGame.TrialType.FlashLetters)
								{
									mul = 0.90f;
								}
								else
								{
									mul = 0.85f;
								}
							}


							currentPresentationTime = Mathf.Max(MIN_PRESENTATION_TIME, currentPresentationTime * mul);

							Debug.Log("<color=yellow> - Decreasing presentation time: " + currentPresentationTime * 1000f + ", correct %: " + correctFrac * 100f + "</color>" + ", mul: " + mul + ", delta: " + (previousTime - currentPresentationTime) * 1000f);
						}
						else
						{
							// Correct % is in range [0.25, 0.75], keep the pace
							Debug.Log("<color=yellow> - Presentation time stays at " + currentPresentationTime * 1000f + ", correct %: " + correctFrac * 100f + "</color>");
						}
						// The tally resets only at the end of a step, so correct answers are
						// counted per step.
						recentCorrectTrials = 0;
					}
				}
			}
		}


		public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
		{
			base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

			if (computeAverageAnswerTime)
			{
				Debug.Log("Got player answer in " + (reactionTime * 1000f) + " ms");
				// Only answers given during the measuring phase are summed; TrialFinished divides
				// the sum by TRIALS_VISIBLE_AT_START.
				cumulativeAnswerTime += reactionTime;
			}
		}

		public override void EndAdaptation(Protobuf.Logging.ProtoMiniLog log, LevelResult result)
		{
			MadeNewRecord = false;
			// Taken before any update, so callers see the record as it stood before this level.
			PreviousRecordTimeSeconds = wordLengthProgress.bestResult;

			// A level with too few shown trials, or whose total trial time from the log is below
			// TRIALS_VISIBLE_AT_START, leaves progress untouched and MadeNewRecord false.
			if (trialsShown < TRIALS_VISIBLE_AT_START || log.GetTotalTrialTime() < TRIALS_VISIBLE_AT_START)
			{
				Debug.Log("Level skipped, ignoring adaptation progress..");
				return;
			}

			wordLengthProgress.levelsPlayed++;
			// A best result of zero or less means no record yet, so the first counted level always
			// sets one. Otherwise only a lower time wins, and it resets the no-record streak that
			// SetupAdaptation uses for advancing.
			if (wordLengthProgress.bestResult <= 0f || currentPresentationTime < wordLengthProgress.bestResult)
			{
				wordLengthProgress.bestResult = currentPresentationTime;

				wordLengthProgress.levelsWithoutNewRecord = 0;

				Debug.Log("<color=lime>NEW RECORD! : " + (currentPresentationTime * 1000f) + " ms</color>");

				MadeNewRecord = true;
			}
			else
			{
				wordLengthProgress.levelsWithoutNewRecord++;

				Debug.Log("<color=orange>NO RECORD IN " + wordLengthProgress.levelsWithoutNewRecord + " levels..</color>\nBest time is " + (PreviousRecordTimeSeconds * 1000f) + " ms");
			}
			progress.currentPresentationTime = currentPresentationTime;
			progress.PrintState();

			// The progress is stored under progressName, the same key SetupAdaptation reads.
			PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.FlashingWordsProgress, progressName, progress.SerializeToBytes(), DataChangeImportance.DoesNotTriggerSaveToServer);
		}
	}
}
