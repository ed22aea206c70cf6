/*
 * Turns a level into a running lesson: CreateAdaptationInstance picks the subclass for the level's
 * adaptation type, and SetLevel resets the trial count, runs the subclass setup and then loads the
 * level's raw content. GetNextTrial wraps the subclass's trial choice, marking early trials as
 * practice and applying the level font. On each answer, RecordLetterKnowledge weighs reliability
 * by how far the reaction time lies from the player's recent correct answers in the same game
 * module, then turns the answer into knowledge changes on the letters shown. Static parsers build
 * TrialItem lists from item lines, tag attributes and grouped-set lines or text resources. Reward,
 * score meter, instruction and item case lookups fall back from level settings to global settings.
 */
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.game;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using PlayerHandler = QuateVia.player.PlayerHandler;
using QuateVia.Analysis;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;

namespace QuateVia.adaptation
{
	/// <summary>
	/// Subclasses supply setup, content loading, trial choice and result handling. SetLevel always
	/// calls SetupAdaptation before SetContent, so content parsing can rely on setup having run.
	/// </summary>
	public abstract class AdaptationBase
	{
		/// <summary>
		/// Levels use either sound names or text or "sound{soundName}" in the instructions.
		/// Sometimes the sound used can vary based on the adaptation so we can override the
		/// instructions (with no text in the instructions field).
		/// </summary>
		protected internal string overrideInstructionSound = null;

		/// <summary>
		/// When adaptation is used in level this reference is set
		/// </summary>
		internal BaseTrialGame baseTrialGame = null;

		/// <summary>
		/// Set only through SetLevel. The levelSettings getter throws while this is null, so most
		/// members need SetLevel to have run first.
		/// </summary>
		protected internal GameLevel level = null;

		/// <summary>
		/// Counts every GetNextTrial call, including calls where the subclass returned no trial. It
		/// is compared against practiceTrialsInBeginning to flag practice trials.
		/// </summary>
		protected internal int trialsShown = 0;
		/// <summary>
		/// The trial last returned by GetNextTrial; null if the subclass had none.
		/// </summary>
		protected internal Trial activeTrial;

		/// <summary>
		/// Determines if reaction time can be used for adapting.
		/// If false, should not use reaction time in decision making
		/// </summary>
		protected internal bool selectionLogicIsWorking = false;

		/// <summary>
		/// Mean and population standard deviation of recent correct-answer reaction times, plus the
		/// number of samples they came from.
		/// </summary>
		public class GuessedAnswerSpeed
		{
			internal float mean;
			internal float deviation;
			internal int resultCount;
		}
		/// <summary>
		/// Built lazily on the first AdjustReliability call and then kept for the life of this
		/// instance, so answers given later in the level never change it.
		/// </summary>
		private GuessedAnswerSpeed guessedAnswerSpeedLimits;
		/// <summary>
		/// Default limit exposed through MaxDistractors; the base class only stores it.
		/// </summary>
		protected int maxDistractors = 4;

		/// <summary>
		/// Reaction time only affects reliability once at least this many correct answers were
		/// collected. GuessAnswerSpeed stops collecting at one more than this.
		/// </summary>
		private int trialsNeededForSpeedDeviationCalculation = 50;

		/// <summary>
		/// Subclasses that change the itemset for each trial (such as GroupedSetsAdaptation)
		/// may use this value to multiply the itemset and ensure that items are presented
		/// multiple times (one copy of the itemSet per each multiplier unit)
		/// </summary>
		protected int itemMultiplier = 1;

		public abstract void SetupAdaptation();
		public abstract void SetContent(IList<string> content);
		public abstract int GetTrialsLeft(bool includePracticeTrials = true);
		public abstract Trial GetNextTrialInternal();
		public abstract void TrialFinished(TrialResult trialResult, int answerClickedTimes);

		/// <summary>
		/// trialsShown is reset before setup, so practice-trial marking starts again for every
		/// level this instance is given.
		/// </summary>
		public virtual void SetLevel( GameLevel level )
		{
			this.level = level;
			this.trialsShown = 0;
			SetupAdaptation();
			SetContent(level.contentRawData);
		}

		/// <summary>
		/// Used by the adaptive level selection to simulate where the player should continue
		/// </summary>
		public int predictedTrialCount { get; set; }

		public int MaxDistractors
		{
			get
			{
				return maxDistractors;
			}
			set
			{
				maxDistractors = value;
			}
		}

		public TrialDifficulty PreferredTrialDifficulty { get; set; }

		public virtual bool IsTrialDifficultySupported()
		{
			return false;
		}

		/// <summary>
		/// Returns null for a null level, or when the created object is not an AdaptationBase.
		/// Unknown or UNDEFINED types make GetAdaptationClass throw instead. Activator needs a
		/// public parameterless constructor on the subclass.
		/// </summary>
		public static AdaptationBase CreateAdaptationInstance(GameLevel level)
		{
			if (level == null)
			{
				return null;
			}

			AdaptationBase adaptation = Activator.CreateInstance(level.settings.adaptationSettings.adaptation.GetAdaptationClass()) as AdaptationBase;
			if (adaptation == null)
			{
				UnityEngine.Debug.LogWarning("Adaptation not found.");
				return null;
			}

			adaptation.SetLevel(level);
			return adaptation;
		}

		/// <summary>
		/// Throws when no level is set, so calls made before SetLevel fail here with a clear
		/// message rather than with a null reference.
		/// </summary>
		public LevelSettings levelSettings
		{
			get
			{
				if ( level == null )
				{
					throw new Exception( "No level!");
				}

				return level.settings;
			}
		}

		/// <summary>
		/// The subclass picks the trial, and the base then adds practice marking and the font.
		/// Example: with practiceTrialsInBeginning = 2, the calls made while trialsShown is 0 and 1
		/// are marked practice and the third is not.
		/// </summary>
		public Trial GetNextTrial()
		{
			activeTrial = GetNextTrialInternal();
			if (activeTrial != null) {
				if ( levelSettings != null )
				{
					if ( levelSettings.adaptationSettings.practiceTrialsInBeginning > trialsShown )
					{
						activeTrial.practiceTrial = true;
					}
					activeTrial.OverrideFont = levelSettings.itemSettings.font;
				}
			}

			// Incremented even when no trial came back, so an empty call still uses up a practice
			// slot.
			trialsShown++;

			return activeTrial;
		}
		/// <summary>
		/// Called when player selects an answer
		/// </summary>
		public virtual void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime )
		{

		}

		/// <summary>
		/// Changes the reliabilityMultiplier based on reaction time
		/// </summary>
		/// <param name="reliabilityMultiplier"></param>
		/// <param name="reactionTime"></param>
		protected void AdjustReliability(ref float reliabilityMultiplier, float reactionTime)
		{
			// Only applies once enough correct answers were gathered. Example: mean 2 s, deviation
			// 1 s and reaction 4 s give a multiplier of 2, so reliability is halved. Reactions
			// within one deviation of the mean leave reliability unchanged.
			if (guessedAnswerSpeedLimits == null)
				guessedAnswerSpeedLimits = GuessAnswerSpeed();

			if (guessedAnswerSpeedLimits.resultCount >= trialsNeededForSpeedDeviationCalculation)
			{
				float deviationMultiplier = Mathf.Abs(reactionTime - guessedAnswerSpeedLimits.mean) / guessedAnswerSpeedLimits.deviation;

				if (deviationMultiplier > 1)
				{
					//Very slow or fast response, weight more towards failure
					float devitationFix = 1f / deviationMultiplier;
					reliabilityMultiplier = reliabilityMultiplier * devitationFix;
				}
			}

			// If any Wisp object exists in the loaded scenes, reliability is capped at 0.05
			// whatever the reaction time was.
			if (UnityEngine.Object.FindObjectOfType<Wisp>())
			{
				reliabilityMultiplier = Mathf.Min(0.05f, reliabilityMultiplier);
			}
		}

		/// <summary>
		/// Helper function that handles knowledge change and returns the reliabilityMultiplier
		/// </summary>
		/// <returns>The reliability multiplier.</returns>
		public float RecordLetterKnowledge(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
		{
			// Reliability is adjusted first, so both the knowledge change and the returned value
			// include the reaction-time weighting.
			AdjustReliability(ref reliabilityMultiplier, reactionTime);

			float knowledgeChange;

			// Special case to boost the learning when the player learns a piece of info previously unseen
			if (wrongAnswersVisible.Count == 0 && PlayerKnowledge.GetItemKnowledge(selectedItem) < 1f)
			{
				// With no wrong options shown and the selected item below knowledge 1, the change
				// is a flat +1 whether the answer was right or wrong. CalculateKnowledgeChange
				// would return 0 in this case.
				knowledgeChange = 1f;
			}
			else
			{
				knowledgeChange = AdaptationBase.CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);
			}

			if (correct)
			{
				// Per-item target counters come from LetterKnowledge, which is kept apart from the
				// PlayerKnowledge value that this method changes.
				ProtoItemDistractorKnowledge kd = QuateVia.Analysis.LetterKnowledge.GetItemKnowledge(selectedItem);

				//Was only target at the time == doesn't have a distractor pair yet
				bool isNewItem = (kd.timesAppearedAsTarget == kd.timesCorrectAsTarget && kd.timesAppearedAsTarget >= 1);

				// An item that has been correct every time it was a target gets one extra point,
				// so a change of 0.3 becomes 1.3.
				if (isNewItem) knowledgeChange += 1;
			}


			// The change goes to every correct item shown, not just the selected one. On a wrong
			// answer these correct items take the negative change.
			for (int i = 0; i < correctAnswersVisible.Count; i++)
			{
				ChangeKnowledge(correctAnswersVisible[i], knowledgeChange);
			}

			if (!correct)
			{
				// The wrongly chosen item also takes half of the negative change. Example: -3 on
				// the correct items and -1.5 on the chosen one.
				ChangeKnowledge(selectedItem, knowledgeChange * 0.5f);
			}

			// Returned so that callers can reuse the reliability after the reaction-time weighting
			// and the cap.
			return reliabilityMultiplier;
		}

		/// <summary>
		/// Used for clamping knowledge change so that we won't go UNDER 1
		/// </summary>
		/// <param name="letter"></param>
		/// <param name="knowledgeChange"></param>
		void ChangeKnowledge(string letter, float knowledgeChange)
		{
			//Clamp negative knowledge changes so that we cannot go below 1
			if (knowledgeChange < 0)
			{
				// Example: knowledge 1.4 with a change of -3 is clamped to -0.4 and ends at
				// exactly 1. Items already at or below 1 are not clamped and can fall further.
				// Positive changes always pass through unchanged.
				float currentKnowledge = PlayerKnowledge.GetItemKnowledge(letter);

				if (currentKnowledge > 1 && currentKnowledge + knowledgeChange < 1)
				{
					knowledgeChange = -(currentKnowledge - 1);
				}
			}

			PlayerKnowledge.ChangeKnowledge(letter, knowledgeChange);
		}

		GuessedAnswerSpeed GuessAnswerSpeed()
		{
			// The deviation floor of 1 stops AdjustReliability from treating almost every reaction
			// as an outlier when past answer times were nearly identical.
			float minimumDeviation = 1;
			GuessedAnswerSpeed gas = new GuessedAnswerSpeed();

			// Goes through the current player's mini logs in stored order and, inside each log,
			// through trials from last to first. It keeps only correct answers from levels in the
			// same game module as this level.
			List<ProtoMiniLog> recentLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
			List<float> correctAnswerSpeeds = new List<float>();

			GameLevels levels = GameLevels.Instance;
			foreach (var item in recentLogs)
			{
				// Logs whose level name no longer resolves to a level are skipped.
				GameLevel level = levels.GetLevel(item.levelName, false);

				if(level != null && level.settings.moduleSettings.gameModule == levelSettings.moduleSettings.gameModule)
				{
					for (int i = item.trials.Count - 1; i >= 0 ; i--)
					{
						ProtoMiniLogTrial trial = item.trials[i];
						if (trial.answerWasCorrect)
						{
							correctAnswerSpeeds.Add(trial.trialSelectableTime);

							// Stops once 51 samples are held, one more than the threshold. The
							// matching check after the trial loop then ends the log loop as well.
							if (correctAnswerSpeeds.Count > trialsNeededForSpeedDeviationCalculation)
							{
								break;
							}
						}
					}
					if (correctAnswerSpeeds.Count > trialsNeededForSpeedDeviationCalculation)
					{
						break;
					}
				}
			}

			// With no samples, resultCount stays 0, so AdjustReliability never divides by the zero
			// deviation.
			if (correctAnswerSpeeds.Count == 0)
			{
				return gas;
			}

			gas.resultCount = correctAnswerSpeeds.Count;

			float sum = 0;
			for (int i = 0; i < correctAnswerSpeeds.Count; i++)
			{
				sum += correctAnswerSpeeds[i];
			}
			gas.mean = sum / correctAnswerSpeeds.Count;

			sum = 0;
			for (int i = 0; i < correctAnswerSpeeds.Count; i++)
			{
				sum += (gas.mean - correctAnswerSpeeds[i]) * (gas.mean - correctAnswerSpeeds[i]);
			}
			// Population standard deviation. Example: speeds 2 and 4 give mean 3 and deviation 1.
			// Equal speeds give 0, which is then raised to the floor of 1.
			gas.deviation = Mathf.Sqrt(sum / correctAnswerSpeeds.Count);
			gas.deviation = Mathf.Max(minimumDeviation, gas.deviation);

			return gas;
		}

		#region GameSettings
		/// <summary>
		/// Determines which meter to show on the player badge.
		/// </summary>
		public ScoreMeterType ScoreMeterType
		{
			get
			{
				// ADAPTATION_DEFAULT in the level's reward settings means the global UI setting is
				// used.
				ScoreMeterType meterType = levelSettings.rewardSettings.scoreMeterType;
				if (meterType == ScoreMeterType.ADAPTATION_DEFAULT)
					return GameSettings.uiSettings.ScoreMeterType;
				return meterType;
			}
		}
		/// <summary>
		/// Determines how the player progress is shown on the player badge.
		/// </summary>
		public ScoreMeterProgressType ScoreMeterProgressType
		{
			get
			{
				ScoreMeterProgressType progressType = levelSettings.rewardSettings.scoreMeterProgressType;
				if (progressType == ScoreMeterProgressType.ADAPTATION_DEFAULT)
					return GameSettings.uiSettings.ScoreMeterProgressType;
				return progressType;
			}
		}
		public virtual Reward.RewardType RewardType
		{
			get
			{
				Reward.RewardType rewardType = levelSettings.rewardSettings.rewardType;
				if (rewardType == Reward.RewardType.ADAPTATION_DEFAULT)
					return GameSettings.rewardSettings.defaultReward;
				return rewardType;
			}
		}
		public virtual Reward.RewardType FailedLevelRewardType
		{
			get
			{
				Reward.RewardType rewardType = levelSettings.rewardSettings.failedRewardType;
				// An undefined failure reward falls back to RewardType, which can itself fall back
				// to the global default reward.
				if (rewardType == Reward.RewardType.ADAPTATION_DEFAULT)
					return RewardType;
				return rewardType;
			}
		}

		#endregion

		public virtual IngameModule GetLevelModule()
		{
			return levelSettings.moduleSettings.gameModule;
		}

		/// <summary>
		/// Determines if the player passed the level given criteria
		/// </summary>
		/// <returns><c>true</c>, if the level was passed, <c>false</c> otherwise.</returns>
		public virtual bool IsLevelPassed()
		{
			// The base class never reports a pass; only overrides can.
			return false;
		}

		/// <summary>
		/// Is there a level that needs to be completed before this level can be unlocked
		/// (Inter-level curricular dependencies)
		/// </summary>
		/// <returns></returns>
		public virtual string GetScheduleTrainingLevel()
		{
			return null;
		}

		public virtual Dictionary<string, string> PrintState()
		{
			return null;
		}

		public virtual void EndAdaptation(ProtoMiniLog log, LevelResult result)
		{
		}

		/// <summary>
		/// Returns an override instruction sound, if one is to be supplied for the use of this adaptation.
		/// </summary>
		/// <returns></returns>
		internal virtual string GetInstructionSound()
		{
			// The override wins even when it is an empty string, because only null falls through
			// to the level's instruction sounds.
			if (overrideInstructionSound != null)
			{
				return overrideInstructionSound;
			}
			return levelSettings.instructionSettings.instructionSounds;
		}

		/// <summary>
		/// Returns an instruction for the user in form of a string. 
		/// This could the name of an image file for a some type of image instruction.
		/// IMPORTANT: adding a separator "|" in the instructions string forces the game to select one of many randomly. 
		/// </summary>
		public virtual string GetInstructionsText()
		{
			string instructions = levelSettings.instructionSettings.instructionsText;

			if (string.IsNullOrEmpty(instructions)) return null;

			if (instructions.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
			{
				throw new NotImplementedException();
			}

			// Text without '|' gives one option, which is returned as it is. With "a|b|c" each
			// option has an equal chance, because the integer Random.Range excludes its upper
			// bound.
			string[] split = instructions.Split('|');
			string result = split[UnityEngine.Random.Range(0, split.Length)];

			return result;
		}

		/// <summary>
		/// Gets the item case from the game settings. 
		/// This member is in the Adaptation object because we want to change the settings based on different 
		/// adaptations at some point.
		/// </summary>
		/// <returns></returns>
		protected internal virtual ItemCase GetItemCase()
		{
			// The result is decided in this order: ANY by default, then the level override unless
			// it is UNDEFINED, then the player's saved setting. The saved setting wins when the
			// level allows changing case and a player is loaded.
			bool allowChangeItemCase = levelSettings.itemSettings.allowChangeItemCase;

			ItemCase itemCase = ItemCase.ANY;
			if ( levelSettings.itemSettings.overrideItemCase != ItemCase.UNDEFINED )
			{
				itemCase = levelSettings.itemSettings.overrideItemCase;
			}
			if (allowChangeItemCase && PlayerHandler.CurrentPlayer != null)
			{
				itemCase = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.itemCase, ItemCase.ANY);
			}

			return itemCase;
		}

		protected internal virtual IList<TrialItem> ParseItemList(IList<string> content)
		{
			if (content == null)
			{
				return null;
			}
			// Lines that ParseItem rejects, such as comments and blank lines, are dropped, so the
			// result can be shorter than content.
			var targetItems = new List<TrialItem>(content.Count);

			var itemCase = GetItemCase();

			foreach (string item in content)
			{
				TrialItem trialItem = ParseItem(item, itemCase, levelSettings.trialSettings.soundFolder);
				if (trialItem != null)
				{
					targetItems.Add(trialItem);
				}
			}

			return targetItems;
		}

		protected internal virtual List<List<TrialItem>> ParseGroupedSets(IList<string> content)
		{
			return ParseGroupedSets(content, GetItemCase(), levelSettings);
		}

		/// <summary>
		/// Reads two input forms. If the first entry names a .txt resource, each line of that text
		/// that is not blank and not a # comment becomes one simple grouped set. Otherwise each
		/// entry is either a simple set line or, after a line starting with "group:", a single item
		/// added to the current group.
		/// </summary>
		public static List<List<TrialItem>> ParseGroupedSets(IList<string> content, ItemCase itemCase, LevelSettings levelSettings)
		{
			if (content == null)
			{
				return null;
			}

			List<List<TrialItem>> targets = new List<List<TrialItem>>();
			List<TrialItem> currentSet = null;
			
			// Only the first entry is checked and read; the other entries are ignored in this
			// branch.
			if (content[0].EndsWith(".txt"))
			{
				using (TextReader sr = new StringReader(ResourceList.Instance.GetText(content[0])))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						// Every whitespace run, tabs included, is collapsed to one space before
						// the line is parsed.
						line = Regex.Replace(line, @"\s+", " ");
						if (line.Length != 0 && !line.StartsWith("#"))
						{
							currentSet = ParseSimpleGroupedSet(line, itemCase, levelSettings);
							if (currentSet != null)
							{
								targets.Add(currentSet);
								currentSet = null;
							}
						}
					}
				}
			}
			else
			{
				//Multiline string is for settings element
				bool isMultiline = false;
				foreach (string line in content)
				{
					// Collapses whitespace except line breaks, then turns the literal two
					// characters backslash and n into a real newline, so item text can hold line
					// breaks.
					string trimmedLine = Regex.Replace(line, @"[^\S\r\n]+", " ");
					trimmedLine = trimmedLine.Replace("\\n", "\n");

					// Each "group:" line closes the previous group and starts a new empty one.
					// After the first "group:" line, every other line is read as a single item, so
					// simple set lines only work before it.
					if (trimmedLine.StartsWith("group:"))
					{
						isMultiline = true;
						if (currentSet != null) 
						{
							targets.Add(currentSet);
						}
						currentSet = new List<TrialItem>();
					}
					else if (isMultiline)
					{
						TrialItem trialItem = ParseItem(trimmedLine, itemCase, levelSettings.trialSettings.soundFolder);

						if (trialItem != null)
						{
							if (currentSet == null)
							{
								currentSet = new List<TrialItem>();
							}
							currentSet.Add(trialItem);
						}						
					}
					else
					{
						// A simple line forms a complete group by itself and is stored at once.
						currentSet = ParseSimpleGroupedSet(trimmedLine, itemCase, levelSettings);

						if (currentSet != null)
						{
							targets.Add(currentSet);
							currentSet = null;
						}

					}
				}
				// Stores the last open group, which no later "group:" line closed.
				if (currentSet != null)
				{
					targets.Add(currentSet);
				}
			}

			return targets;
		}

		/// <summary>
		/// Parses the simple grouped set.
		/// Example of a whole set simple grouped set line is:
		/// <item1 item2 item3, distractor1 distractor2 | [text="This is the text instruction." sound="sound_name"]
		/// </summary>
		/// <returns>The simple grouped set.</returns>
		/// <param name="line">Line.</param>
		private static List<TrialItem> ParseSimpleGroupedSet(string line, ItemCase itemCase, LevelSettings levelSettings)
		{
			// Tags are cut out of the line first, so their quoted text is not split into items.
			// Text and sound become INSTRUCTION items at the front of the group, and onCorrect is
			// added last.
			var group = new List<TrialItem>();

			string text = GetTag("text", ref line);
			if (text != null)
			{
				var trialItem = new TrialItem("text", text, null);
				trialItem.itemType = ItemType.INSTRUCTION;
				group.Add(trialItem);
			}

			string sound = GetTag("sound", ref line);
			if (sound != null)
			{
				var trialItem = new TrialItem("sound", sound, null);
				trialItem.itemType = ItemType.INSTRUCTION;
				group.Add(trialItem);
			}

			string correctLine = GetTag("onCorrect", ref line);
			TrialItem onCorrectItem = null;
			if (correctLine != null)
			{
				onCorrectItem = new TrialItem("onCorrect", correctLine, null);
				onCorrectItem.itemType = ItemType.ON_CORRECT;
			}

			// The part before the first '|' holds the targets and the part after it holds the
			// distractors. Any further parts are ignored.
			string[] setAndDistractorLines = line.Split('|');

			string targetLineStr = setAndDistractorLines[0].Trim();

			string replaceComma = "%COMMA%";
			// Escaped commas are swapped for a placeholder so they survive the split; each item
			// turns the placeholder back into a comma.
			targetLineStr = targetLineStr.Replace("\\,", replaceComma);
			string[] stringTargets;
			// Any comma makes the comma the separator, so "a b, c" gives the targets "a b" and
			// "c". Without commas, spaces separate, so "a b c" gives three targets.
			if (targetLineStr.Contains(","))
			{
				stringTargets = targetLineStr.Split(',');
			} else {
				stringTargets = targetLineStr.Split(' ');
			}

			bool isFormingGame = levelSettings.moduleSettings.gameModule == IngameModule.BaseWritingGame;
			bool isSentenceForming = levelSettings.moduleSettings.gameModule == IngameModule.SentenceForming;

			int cuttentIndex = 0;

			// Declared outside the loop, so a sound set on one target carries over to the targets
			// after it, and to the model item, unless a later target sets its own.
			string soundName = null;
			foreach (string targetItem in stringTargets)
			{
				string textForKnowledge = targetItem.Replace(replaceComma, ",").Trim();
				string localizationKey = null;

				bool isPreview = false;

				// A target written as word sound="name" uses the text before "sound=" as the item
				// and the quoted part as the sound name.
				if (textForKnowledge.Contains("sound="))
				{
					string[] words = textForKnowledge.Split(new string[] { "sound=" }, StringSplitOptions.RemoveEmptyEntries);

					textForKnowledge = words[0].Trim();
					soundName = words[1];

					int startIndex = soundName.IndexOf('"') + 1;
					int lastIndex = soundName.LastIndexOf('"');
					soundName = soundName.Substring(startIndex, lastIndex - startIndex).Trim();
				}

				int i_1 = textForKnowledge.IndexOf('[');
				int i_2 = textForKnowledge.IndexOf(']');

				// Bracket form: "cat[kitten]" gives the text "cat" and the sound "kitten". A
				// bracket at index 0 is not read as a sound.
				if (i_1 > 0 && i_2 > 0)
				{
					soundName = textForKnowledge.Substring(i_1 + 1, i_2 - i_1 - 1);
					textForKnowledge = textForKnowledge.Substring(0, i_1);
				}

				int pIndex1 = textForKnowledge.IndexOf('(');
				int pIndex2 = textForKnowledge.IndexOf(')');

				// Parentheses give a localization key: "dog(key1)" gives the text "dog" and the
				// key "key1".
				if (pIndex1 > 0 && pIndex2 > pIndex1)
				{
					localizationKey = textForKnowledge.Substring(pIndex1 + 1, pIndex2 - pIndex1 - 1);
					textForKnowledge = textForKnowledge.Substring(0, pIndex1);
				}
				
				// In forming games a trailing '*' makes the item a PREVIEW item, which is shown
				// but cannot be clicked.
				if(isFormingGame || isSentenceForming) 
				{
					if (textForKnowledge.EndsWith("*"))
					{ 
						textForKnowledge = textForKnowledge.Substring(0, textForKnowledge.Length - 1);
						isPreview = true;
					}
				}

				var item = new TrialItem(textForKnowledge, textForKnowledge, localizationKey);
				item.ItemCase = itemCase;
				if (isPreview)
				{
					item.itemType = ItemType.PREVIEW;
					item.canClick = false;
				}
				if (soundName != null)
				{
					item.presetSoundName = soundName;
				}
				item.ParseHighlight();
				item.SoundFolder = levelSettings.trialSettings.soundFolder;
				//check images in files
				item.FindImage(levelSettings.trialSettings.imageFolder);

				item.isTarget = true;
				// Records the order in which targets were written, starting at 0 on each line.
				item.originalIndex = cuttentIndex++;
				group.Add(item);
			}

			// In the writing game every item added so far stops being a target, and their plain
			// texts, joined in order with no separator, form one MODEL target. Example: the parts
			// "ca" and "t" give "cat".
			if (isFormingGame)
			{
				//Create a model item for forming learning games. 
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < group.Count; i++)
				{
					TrialItem trialItem = group[i];
					trialItem.isTarget = false;
					sb.Append(trialItem.PlainText);
				}

				string modelItem = sb.ToString();
				TrialItem item = new TrialItem(modelItem, modelItem, null);
				item.itemType = ItemType.MODEL;
				item.SoundFolder = levelSettings.trialSettings.soundFolder;
				item.isTarget = true;
				// Uses the sound of the last target that set one, or null if none did.
				item.presetSoundName = soundName;
				group.Add(item);
			}

			//Parse distractors if they are explicitly defined
			if (setAndDistractorLines.Length >= 2)
			{
				// Distractors get the case and sound folder but no image lookup, highlight parsing
				// or sound parsing. They follow the same comma-or-space rule as the targets.
				string trimmedLine = setAndDistractorLines[1].Trim();
				if (trimmedLine.Length > 0)
				{
					if (trimmedLine.Contains(","))
					{
						stringTargets = trimmedLine.Split(',');
					} else {
						stringTargets = trimmedLine.Split(' ');
					}

					foreach (string item in stringTargets)
					{
						string distractorItem = item.Trim();

						var trialItem = new TrialItem(distractorItem, distractorItem, null);
						trialItem.ItemCase = itemCase;

						trialItem.SoundFolder = levelSettings.trialSettings.soundFolder;
						trialItem.itemType = ItemType.DISTRACTOR;
						
						group.Add(trialItem);
					}
				}
			}

			if(onCorrectItem != null)
			{
				group.Add(onCorrectItem);
			}

			return group;
		}

		protected static string GetTag(string tagName, ref string text, int startIndex = 0)
		{
			// Finds name="value", returns the value and removes the whole tag from text. Example:
			// 'a b text="hi"' returns "hi" and leaves "a b". An occurrence not followed by '=' is
			// skipped and the search goes on after it.
			int tag = text.IndexOf(tagName, startIndex);
			if (tag < 0)
			{
				return null;
			}

			int tagNameLength = tagName.Length;
			// A name at the very end of the text leaves no room for '=', so there is no tag.
			if (tag + tagNameLength >= text.Length)
			{
				return null;
			}
			if (text[tag+tagName.Length] != '=')
			{
				return GetTag(tagName, ref text, tag+tagNameLength+1); // Searches the next occurence
			}

			int tagStart = text.IndexOf('"', tag + tagNameLength);
			int tagEnd = text.IndexOf('"', tagStart + 1);
			// A name followed by '=' but lacking a pair of quotes throws instead of returning
			// null.
			if (tagStart < 0 || tagEnd < 0)
			{
				throw new ArgumentException(string.Format("Error on line {0}, looking for \"{1}\"", text, tagName));
			}

			string value = text.Substring(tagStart+1, tagEnd-tagStart-1);
			
			text = text.Remove(tag, tagEnd-tag+1).Trim();

			return value;
		}

		/// <summary>
		/// Attribute names that item definitions write as name="value".
		/// </summary>
		protected static class ItemTags
		{
			public const string image = "image";
			public const string text = "text";
			public const string itemType = "itemType";
			public const string sound = "sound";
			public const string hideItemBackground = "hideItemBackground";
			public const string target = "target";
			public const string onCorrect = "onCorrect";
		}

		public static TrialItem ParseItem(string itemDefinition, ItemCase itemCase, string soundFolder)
		{
			itemDefinition = itemDefinition.Trim();
			// Lines starting with ';' or '//', and blank lines, count as comments and yield null.
			if (itemDefinition.StartsWith(";")
				|| itemDefinition.StartsWith("//")
				|| itemDefinition.Length == 0)
			{
				return null;
			}

			Dictionary<string, string> itemTags = new Dictionary<string, string>();
			// Tags are cut out of the definition. Whatever remains is the item text, unless a text
			// tag supplies it.
			string restOfTheItemDefinition = ParseItemTags(itemTags, itemDefinition, ItemTags.image, ItemTags.text, ItemTags.hideItemBackground, ItemTags.itemType, ItemTags.target, ItemTags.sound);
			string itemText = GetItemField(itemTags, ItemTags.text);
			if (itemText == null)
			{
				// Surrounding double quotes are stripped from the remaining text.
				itemText = restOfTheItemDefinition.Trim(new char[]{'"'});
			}

			// ToLower and ToUpper here use the current culture, unlike HandleCase, which uses
			// invariant casing.
			switch (itemCase) {
				case ItemCase.LOWERCASE:
					itemText = itemText.ToLower();
					break;
				case ItemCase.UPPERCASE:
					itemText = itemText.ToUpper();
					break;
				case ItemCase.ANY:
					break;
			}

			string imageName = GetItemField(itemTags, ItemTags.image);
			string itemTypeString = GetItemField(itemTags, ItemTags.itemType);
			string soundName = GetItemField(itemTags, ItemTags.sound);
			string hideItemBackground = GetItemField(itemTags, ItemTags.hideItemBackground);
			string isTargetStr = GetItemField(itemTags, ItemTags.target);

			// When the case-adjusted text is empty, the raw remaining definition is used instead.
			string text = string.IsNullOrEmpty(itemText) ? restOfTheItemDefinition : itemText;

			// Braces mark the text as its own sound: "{cat}" gives the text "cat" and, when there
			// is no sound tag, the sound name "cat".
			bool isSoundTargetsHere = text.Contains("{") && text.Contains("}");

			//Parse sound from {sound1, sound2}
			if (isSoundTargetsHere)
			{
				text = itemText.Replace("{", string.Empty).Replace("}", string.Empty);
				//If a sound name is not explicitly defined we use the text.
				if (soundName == null)
					soundName = text;
			}

			TrialItem item = new TrialItem(text, itemText, imageName);
			item.SoundFolder = soundFolder;

			if (itemTypeString != null)
				item.itemType = (ItemType)Enum.Parse(typeof(ItemType), itemTypeString);
			if (soundName != null)
				item.presetSoundName = soundName;
			if (hideItemBackground != null)
				item.SetShowItemBackground(bool.Parse(hideItemBackground));
			// target="false" leaves isTarget as it was rather than clearing it.
			if (isTargetStr != null && bool.Parse(isTargetStr))
				item.isTarget = true;

			return item;

		}

		private static string ParseItemTags(Dictionary<string,string> itemTags, string itemDefinition, params string[] tags)
		{
			try
			{
				// Each tag is read once, at its first occurrence and in the given order; its
				// trimmed value is stored and the tag is cut from the definition. A tag with no
				// closing quote makes Substring throw. The error is logged, the tags found before
				// it are kept, and the rest of the definition is returned as it stands.
				for (int i = 0; i < tags.Length; ++i)
				{
					string tag = tags[i] + "=\"";
					int ti = itemDefinition.IndexOf(tag);
					if (ti >= 0)
					{
						int tstart = ti + tag.Length;
						int tend = itemDefinition.IndexOf("\"", tstart);
						string tagValue = itemDefinition.Substring(tstart, tend - tstart).Trim();
						itemTags[tags[i]] = tagValue;
						itemDefinition = itemDefinition.Remove(ti, tend - ti + 1);
					}
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("Error while parsing items tags for '"+itemDefinition+"'!");
				UnityEngine.Debug.LogException(e);
			}

			return itemDefinition.Trim();
		}

		/// <summary>
		/// Gets the value for a specific item tag
		/// </summary>
		/// <returns>The item field value, if there is no value for the field returns <c>null</c>.</returns>
		/// <param name="itemTags">Item tags.</param>
		/// <param name="fieldName">Field name.</param>
		protected internal static string GetItemField(Dictionary <string, string> itemTags, string fieldName)
		{
			// Returns null when the tag was not present.
			string value = null;
			itemTags.TryGetValue(fieldName, out value);
			return value;
		}


		/// <summary>
		/// Calculates the knowledge change for an answer
		/// </summary>
		/// <returns>The knowledge change.</returns>
		/// <param name="correct">If set to <c>true</c> correct.</param>
		/// <param name="reliabilityMultiplier">Reliability multiplier.</param>
		/// <param name="correctAnswersVisible">Number of correct answers visible.</param>
		/// <param name="wrongAnswersVisible">Number of wrong answers visible.</param>
		public static float CalculateKnowledgeChange(bool correct, float reliabilityMultiplier, int correctAnswersVisible, int wrongAnswersVisible)
		{
			// Returns 0 when either count is zero, so trials with no wrong or no correct option
			// shown never change knowledge through this path.
			if(wrongAnswersVisible == 0 || correctAnswersVisible == 0 || correctAnswersVisible + wrongAnswersVisible == 0)
			{
				return 0;
			}

			float adjustedKnowledge = 0;

			if (correct)
			{
				//The lower the chance of guessing right, the bigger the gain
				//At 0.99 chance or above, knowledge gain is 0
				float chance = correctAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);

				if (chance < 0.99)
				{
					adjustedKnowledge = reliabilityMultiplier * (0.1f / (chance + 0.04f)) * 3;
				}
			}
			else
			{
				float chance = wrongAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);

				//The more wrong answers there were, the less is the punish
				//Especially when passing the letter gate then originally the wrong knowledge loss is high for all those failed
				//logograms so we will prevent having a high wrong answer growth with the chance multiplier
				adjustedKnowledge = -reliabilityMultiplier * (1f / chance) * 3;
			}

			return adjustedKnowledge;
		}

		/// <summary>
		/// Modifies an item based on the letter case
		/// </summary>
		/// <returns>The item case.</returns>
		/// <param name="itemText">Item text.</param>
		/// <param name="letterCaseSetting">Letter case setting.</param>
		internal static string HandleCase(string itemText, ItemCase letterCaseSetting)
		{
			// Invariant casing makes the result independent of the device locale. UNDEFINED and
			// any other value return the text unchanged.
			switch (letterCaseSetting)
			{
				case ItemCase.ANY: return itemText;
				case ItemCase.LOWERCASE: return itemText.ToLowerInvariant();
				case ItemCase.UPPERCASE: return itemText.ToUpperInvariant();
			}

			return itemText;
		}
	}

	/// <summary>
	/// Maps each AdaptationType to the class that CreateAdaptationInstance instantiates. A new type
	/// needs a case here, otherwise creation throws NotImplementedException.
	/// </summary>
	public static class AdaptationFinder
	{
		public static Type GetAdaptationClass( this AdaptationType type )
		{
			switch (type)
			{
				case AdaptationType.VariableLengthLevelAdaptation: return typeof( VariableLengthLevelAdaptation );
				case AdaptationType.PseudoRandomAdaptation: return typeof( PseudoRandomAdaptation );
				case AdaptationType.LetterSoundTestAdaptation: return typeof( LetterSoundTestAdaptation );
				case AdaptationType.WordFormingAdaptation: return typeof( WordFormingAdaptation );
				case AdaptationType.StoryAdaptation: return typeof( StoryAdaptation );
				case AdaptationType.LetterAdaptation: return typeof( LetterAdaptation );
				case AdaptationType.GroupedSetsAdaptation: return typeof( GroupedSetsAdaptation );

				case AdaptationType.GeneralDimensionAdaptation: return typeof( GeneralDimensionAdaptation );
				case AdaptationType.DimensionAdaptation: return typeof(QuateVia.adaptation.dimension.DimensionAdaptation);
				
				case AdaptationType.JoinDemoAdaptation: return typeof(JoinDemoAdaptation);
				case AdaptationType.StoryDemoAdaptation: return typeof(StoryDemoAdaptation);
				case AdaptationType.AuditoryDetection: return typeof(global::AuditoryDetectionAdaptation);
				case AdaptationType.MemorySpanTaskAdaptation: return typeof(MemorySpanTaskAdaptation);
				case AdaptationType.SentenceFormingAdaptation: return typeof(SentenceFormingAdaptation);
				case AdaptationType.CategoryAdaptation: return typeof(CategoryAdaptation);
				case AdaptationType.EkapeliAlkuWordAdaptation: return typeof(EkapeliAlkuWordAdaptation);
				case AdaptationType.EkapeliAlkuFluencyAdaptation: return typeof(EkapeliAlkuFluencyAdaptation);
				case AdaptationType.RandomTestAdaptation: return typeof(RandomTestAdaptation);
				case AdaptationType.SentenceAdaptation: return typeof(SentenceAdaptation);
				case AdaptationType.PictureMatchingAdaptation: return typeof(PictureMatchingAdaptation);
				case AdaptationType.AuditoryDurationAdaptation: return typeof(AuditoryDurationAdaptation);
				case AdaptationType.FreestyleFormingAdaptation: return typeof(FreestyleFormingAdaptation);
				case AdaptationType.AuditoryDurationWritingAdaptation: return typeof(AuditoryDurationWritingAdaptation);
				case AdaptationType.PictureLocationGame: return typeof(PictureLocationGameAdaptation);
				case AdaptationType.TempleGameAdaptation: return typeof(TempleGameAdaptation);
				case AdaptationType.WritingMissingPartAdaptation: return typeof(WritingMissingPartAdaptation);
				case AdaptationType.FlashingWordsAdaptation: return typeof(FlashingWordsAdaptation);
				case AdaptationType.DortaLixDimensionAdaptation: return typeof(global::DortaLixAdaptation);
				case AdaptationType.SoundAssemblyAdaptation : return typeof(SoundAssemblyAdaptation);
				case AdaptationType.MemoryGameAdaptation : return typeof(MemoryGameAdaptation);
				case AdaptationType.EkapeliAlkuSynonymAdaptation : return typeof(EkapeliAlkuSynonymAdaptation);
				case AdaptationType.CookingGameAdaptation: return typeof(CookingGameAdaptation);
				case AdaptationType.BlendingDemoAdaptation: return typeof(BlendingDemoAdaptation);
				case AdaptationType.SimpleTextContentAdaptation: return typeof(SimpleTextContentAdaptation);

				// UNDEFINED is rejected with its own exception, separate from the one for unknown
				// values.
				case AdaptationType.UNDEFINED: throw new InvalidOperationException( "Cannot instantiate UNDEFINED adaptation" );
				 default: throw new NotImplementedException( "Unknown adaptation " + type );
			}
		}
	}
}
