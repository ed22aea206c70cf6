/*
 * Plain data holders for letter items: each wraps a TrialItem with a queue of distractor letters
 * and their probabilities, a knowledge value, an index and training flags.
 *
 * Adapts letter-recognition trials to the child: SetupAdaptation reads the level settings and the
 * player's stored letter case, and SetContent builds the letters dictionary, picks the case and
 * fills the distractor pool. SetupAdaptation must run before SetContent, because SetContent starts
 * from the case it stored. Each trial comes from GetNextTrialInternal, which repeats a failed
 * trial, serves queued trials, or asks GiveEasyTrial or GiveHardTrial. Both of those end in
 * GenerateTrial, which sizes and fills the distractor set. PlayerSelectedAnswer and TrialFinished
 * feed answers back into letter knowledge and the recent results that steer difficulty.
 * EndAdaptation turns letters newly known during the level into learned dates, a learned-letters
 * screen and summary feedback.
 */
using System.Collections.Generic;
using QuateVia;
using UnityEngine;
using QuateVia.ingame;
using System;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Analysis;
using System.Globalization;
using QuateVia.player;
using QuateVia.player.alerts;



namespace QuateVia.adaptation
{
	public class LetterAdaptationItemDistractor
	{
		public string letter;
		public float probability;
	}

	public class LetterAdaptationItem
	{
		public TrialItem item;

		public List<LetterAdaptationItemDistractor> distractorQueue = new List<LetterAdaptationItemDistractor>();

		public bool isInExtraTraining;

		public float knowledge;
		public int index;
		public bool initiallyKnown;

		public override string ToString()
		{
			return item.RichText;
		}
	}

    /// <summary>
    /// Holds the per-level state for one letter-recognition session; the only shared state beyond
    /// the instance is the static knownLimit and previousLetterCaseSetting, which persist across
    /// instances.
    /// </summary>
    public class LetterAdaptation : AdaptationBase
    {
        /// <summary>
        /// Key under which EndAdaptation stores up to three of the letters still being learned in
        /// the player's progress overview.
        /// </summary>
        public const string KEY_CURRENT_LEARNING_LETTERS = "currLetters";

        /// <summary>
        /// Knowledge score at or above which a letter counts as known, both here and in isKnown; it
        /// is static and writable, so changing it affects every instance.
        /// </summary>
        static public float knownLimit = 4;
        /// <summary>
        /// Letters of the level keyed by their case-handled text; each entry's index records
        /// insertion order, which ItemComparer uses as the last tie-breaker.
        /// </summary>
        private Dictionary<string, LetterAdaptationItem> letters = new Dictionary<string, LetterAdaptationItem>();
        /// <summary>
        /// Pool of texts that may appear as random distractors: every level letter, letters named
        /// in the distractor file, and, for mostly known levels, the extra distractor letters; Add
        /// is guarded so entries stay unique.
        /// </summary>
        private List<string> possibleDistractors = new List<string>();
        /// <summary>
        /// Outcomes of first attempts only, in order; GetCorrectPercent reads the tail of this list
        /// to choose easy or hard trials.
        /// </summary>
        private List<TrialResult> results = new List<TrialResult>();
        private bool repeatTrial = false;
        private Trial previousTrial = null;
        /// <summary>
        /// Trials built ahead of time by GiveHardTrial for weak targets; GetNextTrialInternal
        /// serves these before generating new ones.
        /// </summary>
        private Queue<Trial> waitingTrials = new Queue<Trial>();
        private TargetSelector targetSelector = new TargetSelector();
        private System.Random rand = new System.Random();
        private const int ConcurrentLearningCount = 2;
        /// <summary>
        /// Stays -1 until SetupAdaptation copies the configured trial count; TrialFinished only
        /// decrements it while it is above zero.
        /// </summary>
        private int trialsLeft = -1;
        /// <summary>
        /// Starts at -1 and is raised for every served trial, repeats included, so before the k-th
        /// trial it holds k-2.
        /// </summary>
        private int trialCount = -1;
        private WordChecker wordchecker = new WordChecker();
        /// <summary>
        /// Counts accepted answers so OnDestroy can detect a game module that finished trials
        /// without ever reporting an answer.
        /// </summary>
        private int playerSelectedAnswerCalled = 0;
        private Trial currentTrial;
        private string distractorProbabilityFile = null;
        private bool testMode = false;
        private float initiallyKnownPercent;
        private ItemCase letterCaseSetting;
        /// <summary>
        /// Static so the case chosen in one level is remembered by the next; None means no level
        /// has chosen a case yet, so no switch instruction is played.
        /// </summary>
        private static ItemCase previousLetterCaseSetting = ItemCase.None;
        /// <summary>
        /// Reset by GenerateTrial and set by the first accepted answer, so PlayerSelectedAnswer
        /// records at most one answer per generated trial.
        /// </summary>
        private bool givenAnswerToTrial = false;
        private LetterMistakesAlert extraTrainingPairs;
        private string distractorLetters;
        /// <summary>
        /// Snapshot taken in SetContent; isKnown reads performance from it, so SetContent must run
        /// before any letter at the known limit is checked.
        /// </summary>
        private QuateVia.player.stats.CurrentPlayerKnowledge.PlayerKnowledge currentLetterKnowledge;

        /// <summary>
        /// Turning test mode on swaps rand for a fixed-seed generator so target and distractor
        /// choices made with rand repeat between runs; UnityEngine.Random calls elsewhere are not
        /// affected.
        /// </summary>
        public bool TestMode { get
            {
                return testMode;
            }
            set {
                if(value) {
                    rand = new System.Random(54326234);
                } else {
                    rand = new System.Random();
                }
                testMode = value;
            }
        }

        /// <summary>
        /// Set by GiveHardTrial once no letter is left to learn.
        /// </summary>
        public bool playedThrough { get; private set; } = false;

        /// <summary>
        /// Parameter names read from the level's adaptation settings; the Template attributes
        /// declare that both are strings.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(string))]
            distractorProbabilityFile,
            [Template(typeof(string))]
            additionalDistractorLetters
        }


        /// <summary>
        /// Reads the level parameters and starts from Both case, replaced by the player's stored
        /// case when a player with progress exists; SetContent may still change it.
        /// </summary>
        public override void SetupAdaptation()
        {
            distractorProbabilityFile = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.distractorProbabilityFile, distractorProbabilityFile);
            distractorLetters = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.additionalDistractorLetters, null);
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            letterCaseSetting = ItemCase.Both;

            if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
            {
                letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
            }
        }

        /// <summary>
        /// Publishes what is still being learned and celebrates letters that became known during
        /// this level, compared against the initiallyKnown flags set in SetContent.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            base.EndAdaptation(log, result);

            if (PlayerHandler.CurrentPlayer.progressOverview != null)
            {
                // When initiallyKnownPercent is 1 every letter was already known and the stored
                // list is cleared; an empty letters dictionary gives NaN, which also fails this
                // test and clears it.
                if (initiallyKnownPercent < 1)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    var currentLearningItems = GetCurrentLearningItems();

                    // Stops after three letters, so for learning items a, b, c, d the stored text
                    // is "a, b, c".
                    for (int i = 0, k = 0; i < currentLearningItems.Count && k < 3; i++, k++)
                    {
                        if (i > 0) sb.Append(", ");
                        sb.Append(HandleCase(currentLearningItems[i].item.RichText, letterCaseSetting));
                    }

                    PlayerHandler.CurrentPlayer.progressOverview.SetString(KEY_CURRENT_LEARNING_LETTERS, sb.ToString());
                } else
                {
                    PlayerHandler.CurrentPlayer.progressOverview.SetString(KEY_CURRENT_LEARNING_LETTERS, null);
                }
            }

            bool gotNew = false;

            string newString = "";
            List<string> newLettersNames = new List<string>();
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                LetterAdaptationItem target = pair.Value;
                if (isKnown(target))
                {
                    if (target.initiallyKnown == false)
                    {
                        // Only a letter without an earlier learned date gets today's date, so a
                        // letter relearned after forgetting keeps its first date.
                        if (PlayerKnowledge.GetLearnedDate(PlayerHandler.CurrentPlayer, target.item.RichText).IsUnixZeroOrLess())
                        {
                            PlayerKnowledge.SetLearnedDate(PlayerHandler.CurrentPlayer, target.item.RichText, DateTime.Now);
                        }

                        if (newString.Length > 0)
                        {
                            newString += ", ";
                        }
                        newString += target.item.RichText;

                        newLettersNames.Add(target.item.RichText);
                        LearnedLettersScreen.newLetters.Add(target.item.RichText);
                        gotNew = true;
                    }
                }
            }

            // The learned-letters screen is queued only when at least one letter is new and the
            // game settings define letters for that screen.
            if(gotNew && QuateVia.game.GameSettings.generalSettings.letterScreenLetters != null)
            {
                GameHandler.Instance.QueueModule(SceneName.LearnedLettersScreen);
            }

            if (newString.Length > 0 && baseTrialGame != null)
            {
                ingame.levelsummary.LevelFeedback feedback = new ingame.levelsummary.LevelFeedback(ingame.levelsummary.LevelFeedback.LevelFeedbackID.LearnedLetter, 0);
                feedback.importance = ingame.levelsummary.LevelFeedback.LevelFeedbackImportance.Normal;
                feedback.AddGenericGood();
                feedback.texts.Add("\n");
                // The single-letter message is chosen only when the joined text is exactly one
                // character, so a multi-character letter or several letters use the
                // multiple-letters message.
                if (newString.Length == 1)
                {
                    feedback.AddText(String.Format(Language.Get("feedback_learnedLettersSingle"), newString), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "learned_letter_single"));
                }
                else
                {
                    feedback.AddText(String.Format(Language.Get("feedback_learnedLettersMultiple"), newString), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "learned_letter_multiple"));
                }
                // One item sound per new letter follows the text, in the same order as
                // newLettersNames.
                foreach (string s in newLettersNames)
                {
                    var f = TrialItem.FindItemSound(s, this.levelSettings.trialSettings.soundFolder);
                    feedback.sounds.Add(f);
                }

                baseTrialGame.AddLevelFeedback(feedback);
            }
        }

        /// <summary>
        /// Looks up the opposite case of a letter, taking an all-upper-case text as upper case, and
        /// reports whether that form has reached knownLimit.
        /// </summary>
        private bool KnownInOtherCase(string letter)
        {
            string otherCase;
            if(letter.ToUpperInvariant().Equals(letter))
            {
                otherCase = letter.ToLowerInvariant();
            } else
            {
                otherCase = letter.ToUpperInvariant();
            }

            return PlayerKnowledge.GetItemKnowledge(otherCase) >= LetterAdaptation.knownLimit;
        }

        /// <summary>
        /// Builds the letter set for the level, fixes the letter case, loads extra-training pairs
        /// and fills the distractor pool; every later trial depends on the state set here.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            string force = null;

            // Letters in the player's name are added first, giving them the lowest indexes and so
            // priority when knowledge ties in ItemComparer.
            if (PlayerHandler.CurrentPlayer != null)
            {
                if (!string.IsNullOrEmpty(PlayerHandler.CurrentPlayer.playerName))
                {
                    force = PlayerHandler.CurrentPlayer.playerName;
                }
            }

            currentLetterKnowledge = PlayerHandler.CurrentPlayer.GetCurrentPlayerKnowledge();

            List<TrialItem> newContent = new List<TrialItem>();
            List<TrialItem> remainingContent = new List<TrialItem>();

            if (content != null)
            {
                var items = ParseItemList(content);

                int lowerCaseKnown = 0;
                int upperCaseKnown = 0;

                // Counts how many level letters are known in upper and in lower form; for 10
                // letters with 8 upper and 4 lower known, upperCaseKnown is 8 and lowerCaseKnown
                // is 4.
                foreach (var item in items)
                {
                    if (PlayerKnowledge.GetItemKnowledge(item.RichText.ToUpperInvariant()) >= LetterAdaptation.knownLimit)
                    {
                        upperCaseKnown++;
                    }

                    if (PlayerKnowledge.GetItemKnowledge(item.RichText.ToLowerInvariant()) >= LetterAdaptation.knownLimit)
                    {
                        lowerCaseKnown++;
                    }
                }

                // A level limited to one case falls back to choosing anew once every letter is
                // known in that case.
                if (letterCaseSetting == ItemCase.Lower && lowerCaseKnown == items.Count)
                {
                    letterCaseSetting = ItemCase.Both;
                }

                if (letterCaseSetting == ItemCase.Upper && upperCaseKnown == items.Count)
                {
                    letterCaseSetting = ItemCase.Both;
                }

                if (letterCaseSetting == ItemCase.Both)
                {
                    // With 8 upper and 4 lower known the gap is 4 and more than 5 upper forms are
                    // known, so lower case is trained; with 4 upper and 0 lower the gap passes but
                    // the count does not, so upper case is trained unless all are known in upper.
                    if((upperCaseKnown - lowerCaseKnown) >= 3 && upperCaseKnown > 5)
                    {
                        letterCaseSetting = ItemCase.Lower;
                    } else if(upperCaseKnown == items.Count)
                    {
                        if(UnityEngine.Random.value < 0.5f)
                        {
                            letterCaseSetting = ItemCase.Upper;
                        } else
                        {
                            letterCaseSetting = ItemCase.Lower;
                        }
                    } else {
                        letterCaseSetting = ItemCase.Upper;
                    }

                    // The case instruction sound is played only when the case differs from the one
                    // chosen for the previous level, not on the first level.
                    if(previousLetterCaseSetting != ItemCase.None && previousLetterCaseSetting != letterCaseSetting)
                    {
                        if(letterCaseSetting == ItemCase.Lower)
                        {
                            overrideInstructionSound = "sound/lowercase_instruction";
                        } else if(letterCaseSetting == ItemCase.Upper)
                        {
                            overrideInstructionSound = "sound/uppercase_instruction";
                        }
                    }

                    LearnedLettersScreen.letterCaseSetting = letterCaseSetting;
                    previousLetterCaseSetting = letterCaseSetting;
                }
                

                // Lower-case levels read mistakes from the separate lower-case alert; only custom
                // alerts are used as extra-training pairs.
                QuateVia.player.alerts.Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert(letterCaseSetting==ItemCase.Lower ? "letterMistakesLower" : "letterMistakes");
                if (alert != null && alert.IsCustomAlert)
                { 
                    extraTrainingPairs = alert as LetterMistakesAlert;
                }

                foreach (var item in items)
                {
                    // The match ignores case and tests containment, so with name text "Anna" the
                    // letters a and n go first.
                    if (force != null && force.ToLowerInvariant().Contains(item.RichText.ToLowerInvariant()))
                    {
                        newContent.Add(item.Clone());
                        continue;
                    }

                    remainingContent.Add(item.Clone()); 
                }
            }

            // The name letters are added before the rest so their indexes come first.
            AddContent(newContent);
            AddContent(remainingContent);

            int knownCount = 0;
            int allCount = 0;
            // Records which letters were already known at the start; EndAdaptation reports only
            // letters that are known now but were not then.
            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                pair.Value.initiallyKnown = isKnown(pair.Value);

                if(pair.Value.initiallyKnown)
                {
                    knownCount++;
                }
                allCount++;
            }

            // With 3 of 4 letters known this is 0.75; with no letters it is 0/0, which is NaN and
            // fails every later comparison.
            initiallyKnownPercent = knownCount / (float)allCount;

            if (distractorProbabilityFile != null)
            {
                string distractorProbabilities = ResourceList.Instance.GetText(distractorProbabilityFile);

                if (!string.IsNullOrEmpty(distractorProbabilities))
                {
                    using (System.IO.TextReader reader = new System.IO.StringReader(distractorProbabilities))
                    {
                        string line;
                        // Each line must hold exactly three comma-separated fields, letter,
                        // distractor and probability; other lines are skipped, and a probability
                        // that is not a number makes float.Parse throw.
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            string[] split = line.Split(',');
                            if (split.Length == 3)
                            {
                                string item = HandleCase(split[0], letterCaseSetting);
                                string distractor = HandleCase(split[1], letterCaseSetting);
                                float probability = float.Parse(split[2], CultureInfo.InvariantCulture.NumberFormat);

                                LetterAdaptationItem adaptationItem;
                                // Rows whose letter is not in this level are skipped, so their
                                // distractors are not added to the pool.
                                if (letters.TryGetValue(item, out adaptationItem))
                                {
                                    LetterAdaptationItemDistractor distractorItem = new LetterAdaptationItemDistractor();
                                    distractorItem.letter = distractor;
                                    distractorItem.probability = probability;

                                    adaptationItem.distractorQueue.Add(distractorItem);
                                    RememberPossibleDistractor(distractor);
                                }
                            }
                        }
                    }

                    // Each letter's distractor queue is sorted by ascending probability so
                    // GenerateTrial tries the least probable pairing first.
                    foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
                    {
                        pair.Value.distractorQueue.Sort(new DistractorComparer());
                    }
                } else
                {
                    Debug.LogError("Letter adaptation set up to distractor file \"" + distractorProbabilityFile + "\" but it was not found.");
                }
            }

            // The configured extra distractor letters join the pool only when more than 70% of the
            // letters were known at the start.
            if(initiallyKnownPercent > 0.7 && !string.IsNullOrEmpty(distractorLetters))
            {
                string[] splitted = distractorLetters.Split(',');
                foreach(string distractor in splitted)
                {
                    string handledDistractor = HandleCase(distractor.Trim(), letterCaseSetting);
                    RememberPossibleDistractor(handledDistractor);
                }
            }
        }

        /// <summary>
        /// Wraps each item with its case-handled text, insertion index and stored knowledge, and
        /// adds the letter to the distractor pool; a repeated letter replaces the earlier entry
        /// under the same key.
        /// </summary>
        private void AddContent(List<TrialItem> newLetters)
        {
            foreach (TrialItem item in newLetters)
            {
                LetterAdaptationItem adaptationItem = new LetterAdaptationItem();

                item.RichText = HandleCase(item.RichText, letterCaseSetting);

                item.name = item.RichText;
                adaptationItem.item = item;
                // Taken before the insert, so indexes run 0, 1, 2 in the order items are added.
                adaptationItem.index = letters.Count;

                adaptationItem.knowledge = PlayerKnowledge.GetItemKnowledge(item.RichText);
                letters[HandleCase(item.RichText, letterCaseSetting)] = adaptationItem;
                RememberPossibleDistractor(item.RichText);
            }
        }

        private void RememberPossibleDistractor(string richText)
        {
            if (!possibleDistractors.Contains(richText))
            {
                possibleDistractors.Add(richText);
            }
        }

        /// <summary>
        /// Ignores includePracticeTrials and returns the raw counter, which is -1 before
        /// SetupAdaptation.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        /// <summary>
        /// Chooses the next trial: a copy of the previous one when it must be repeated, otherwise a
        /// queued trial, otherwise a new easy or hard one.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            if (repeatTrial)
            {
                // Incrementing previousTrial, not the copy, makes each further repeat carry a
                // higher tryCount, which keeps repeats out of results and answer recording.
                previousTrial.tryCount++;
                currentTrial = previousTrial.Clone();
            } else
            {
                currentTrial = null;

                if(waitingTrials.Count > 0)
                {
                    currentTrial = waitingTrials.Dequeue();
                }

                if (currentTrial == null)
                {
                    // Once the served trial count passes the predicted count, trials become super
                    // easy with one distractor; with a prediction of 10 this starts at the 12th
                    // trial because trialCount begins at -1.
                    if(trialCount >= predictedTrialCount && predictedTrialCount > 0)
                    {
                        currentTrial = GiveEasyTrial(true);
                    } else
                    {
                        switch (PreferredTrialDifficulty)
                        {
                            case adaptation.TrialDifficulty.DEFAULT:
                            default:
                                // Uses the last four first-attempt results: 3 of 4 correct gives
                                // 0.75 and a hard trial, 2 of 4 gives an easy one; with no results
                                // the division is 0/0, NaN fails the test, and the trial is hard.
                                if (GetCorrectPercent(4) < 0.75f)
                                {
                                    currentTrial = GiveEasyTrial();
                                }
                                else
                                {
                                    currentTrial = GiveHardTrial();
                                }
                                break;
                            case adaptation.TrialDifficulty.EASY:
                                currentTrial = GiveEasyTrial();
                                break;
                            case adaptation.TrialDifficulty.HARD:
                                currentTrial = GiveHardTrial();
                                break;
                        }
                    }
                }

                // Saved before shuffling, so a repeat starts from the unshuffled copy and is
                // shuffled again.
                previousTrial = currentTrial.Clone();
            }

            // Reshuffles while the word checker flags the item texts, for at most 51 shuffles in
            // total; after that the last order is used even if still flagged.
            int tries = 50;
            do
            {
                currentTrial.Items.Shuffle();
            }
            while (tries-- > 0 && wordchecker.IsInappropriate(currentTrial.getTexts()));

            trialCount++;

            return currentTrial;
        }

        /// <summary>
        /// Targets one of the letters still being learned; a target with knowledge below 1 also
        /// queues a follow-up trial built as if its knowledge were one point higher.
        /// </summary>
        private Trial GiveHardTrial(int forcedDistractorCount = 0)
        {
            List<LetterAdaptationItem> currentLearningItems = GetCurrentLearningItems();
            
            if(currentLearningItems.Count <= 0)
            {
                playedThrough = true;
            }

            LetterAdaptationItem target = targetSelector.GetTarget(currentLearningItems, rand);
            if(target == null)
            {
                return GiveEasyTrial();
            }
            if(target.knowledge < 1)
            {
                // Knowledge 0.5 gives effective 1.5 in the queued trial, so 1.5 squared 2.25
                // rounds to 2 distractors, while the trial returned now has 0.25 rounding to 0.
                waitingTrials.Enqueue(GenerateTrial(target, 1, 1));
            }
            return GenerateTrial(target, 1, 0, forcedDistractorCount);
        }

        /// <summary>
        /// Sorts all letters with ItemComparer and returns the first unknown ones, two by default
        /// plus one more slot for each extra-training letter taken.
        /// </summary>
        private List<LetterAdaptationItem> GetCurrentLearningItems()
        {
            List<LetterAdaptationItem> currentLearningItems = new List<LetterAdaptationItem>();

            foreach(var data in letters)
            {
                currentLearningItems.Add(data.Value);
            }

            currentLearningItems.Sort(new ItemComparer(extraTrainingPairs));

            List<LetterAdaptationItem> result = new List<LetterAdaptationItem>();
            int learnItemCount = ConcurrentLearningCount;

            // With unknown letters A and B in extra training followed by C, D and E, the limit
            // grows to 4 and the result is A, B, C, D.
            foreach(var item in currentLearningItems)
            {
                if(!isKnown(item))
                {
                    result.Add(item);
                    if(item.isInExtraTraining)
                    {
                        learnItemCount++;
                    }

                    if(result.Count >= learnItemCount)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A letter is known when its knowledge reaches knownLimit and, if it was ever answered
        /// wrongly, its stored performance also clears three further checks.
        /// </summary>
        private bool isKnown(LetterAdaptationItem target)
        {
            if(target.knowledge >= knownLimit)
            {
                LearnedLettersScreen.LetterPerformance performance = currentLetterKnowledge.GetPerformance(target.item.RichText);
                if(performance.wrongCount > 0)
                {
                    // Requires correct answers in proportion to mistakes: 2 wrong answers give
                    // (int)5.0 + 1 = 6 needed correct answers.
                    int correctInRowCount = (int)(performance.wrongCount * 2.5f) + 1;

                    if(performance.correctCount < correctInRowCount)
                    {
                        return false;
                    }

                    // A letter still flagged in the extra-training pairs is not known yet.
                    if(extraTrainingPairs != null && extraTrainingPairs.ContainsLetter(target.item.RichText, 0.1f))
                    {
                        return false;
                    }

                    List<string> myDistractors = new List<string>();
                    myDistractors.AddRange(possibleDistractors);
                    int count = myDistractors.Count;
                    myDistractors.Remove(target.item.RichText);

                    if (count == myDistractors.Count)
                    {
                        Debug.LogError("Error");
                    }

                    // More than two wrong picks of any one pool distractor, such as three times
                    // choosing a distractor in place of the target, keeps the letter unknown.
                    foreach (string myDistractor in myDistractors)
                    {
                        int wrongPicks;
                        if (performance.wrongAnswers.TryGetValue(myDistractor, out wrongPicks))
                        {
                            if (wrongPicks > 2)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a trial around target whose distractor count grows with the square of its
        /// knowledge plus knowledgeOffset, scaled by distractorCountMultiplier and capped at 4,
        /// unless forcedDistractorCount or maxDistractors override it.
        /// </summary>
        private Trial GenerateTrial(LetterAdaptationItem target, float distractorCountMultiplier, float knowledgeOffset = 0, int forcedDistractorCount = 0)
        {
            givenAnswerToTrial = false;
            float effectiveKnowledge = target.knowledge + knowledgeOffset;

            // Knowledge 1.5 with multiplier 1 gives 2.25, rounded to 2; knowledge 4 with the easy
            // multiplier 0.5 gives 8, capped to 4.
            int distractorCount = Math.Min(4, Mathf.RoundToInt(effectiveKnowledge * effectiveKnowledge * distractorCountMultiplier));
            if(forcedDistractorCount > 0)
            {
                distractorCount = forcedDistractorCount;
            }

            // A positive maxDistractors from the base settings caps the count after forcing, so it
            // can also lower a forced count.
            if(maxDistractors > 0)
            {
                distractorCount = Math.Min(maxDistractors, distractorCount);
            }

            Trial newTrial = new Trial();

            // A shuffled copy of the pool without the target supplies random distractors; entries
            // are removed from it as they are used or found to be duplicates.
            List<string> myDistractors = new List<string>();
            myDistractors.AddRange(possibleDistractors);
            int count = myDistractors.Count;
                myDistractors.Remove(target.item.RichText);

            if(count == myDistractors.Count)
            {
                Debug.LogError("Error");
            }
            myDistractors.Shuffle();

            ProtoItemDistractorKnowledge itemDistractorKnowledge = PlayerHandler.CurrentPlayer.analysisData.GetItemDistractorKnowledge(target.item.RichText);
            // Any trial with at least one distractor first gets a hard distractor from
            // extra-training pairs or past confusions, and the loop below counts it.
            if (distractorCount > 0)
            {
                AddHardDistractor(newTrial, itemDistractorKnowledge);
            }

            for (int newdistractorCount=newTrial.Items.Count;newdistractorCount < distractorCount;newdistractorCount++)
            {
                bool isHardDistractor = false;

                int first = 0;
                int last = target.distractorQueue.Count;
                int increase = 1;

                if (effectiveKnowledge >= 3)
                {
                    first = target.distractorQueue.Count - 1;
                    last = 0;
                    increase = -1;
                }

                // Queue distractors are tried only when the player has distractor data for this
                // target; the first queue letter not yet in the trial that has never appeared with
                // it is added.
                if (itemDistractorKnowledge.distractorData != null && target.distractorQueue.Count > 0)
                {
                    for (int i = first;i < last;i+=increase)
                    {
                        // check if trial already contains the letter
                        try
                        {
                            if (newTrial.Contains(target.distractorQueue[i].letter)) continue;
                        } catch(ArgumentOutOfRangeException e)
                        {
                            Debug.LogError("Distractor index " + i + " first " + first + " increase " + increase +" target " + target.item.name);
                            Debug.LogException(e);
                        }
                        ProtoDistractorData distractorData;

                        itemDistractorKnowledge.distractorData.TryGetValue(target.distractorQueue[i].letter, out distractorData);

                        if (distractorData == null || distractorData.timesAppearedInAllTrials == 0)
                        {
                            isHardDistractor = true;
                            TrialItem item = new TrialItem(target.distractorQueue[i].letter, target.distractorQueue[i].letter);
                            newTrial.AddItem(item);
                        }

                        if (isHardDistractor)
                        {
                            break;
                        }
                    }

                }

                // When no unseen queue distractor was added, the first pool entry that is not
                // already in the trial, compared ignoring case, is taken; entries equal to a trial
                // item are dropped as they are met.
                if (!isHardDistractor)
                {
                    // no hard distractors found, add random distractors
                    if (myDistractors.Count == 0)
                    {
                        break;
                    }

                    // Pool entries can run out before distractorCount is reached, so a trial may
                    // end up with fewer distractors than planned.
                    for (int i = 0; i < myDistractors.Count; i++)
                    {
                        bool sameFound = false;
                        for (int j = 0; j < newTrial.Items.Count; j++)
                        {
                            if (newTrial.Items[j].RichText.EqualsIgnoreCase(myDistractors[i]))
                            {
                                sameFound = true;
                                myDistractors.RemoveAt(i);
                                i--;
                                break;
                            }
                        }

                        if (!sameFound)
                        {
                            TrialItem item = new TrialItem(myDistractors[i], myDistractors[i]);
                            myDistractors.RemoveAt(i);
                            newTrial.AddItem(item);
                            break;
                        }
                    }
                }
            }

            // The target is added last as a clone; its sound is loaded only outside test mode.
            TrialItem targetItem = target.item.Clone();
            if (!testMode)
            {
                targetItem.InitItemSound(true);
            }

            targetItem.isTarget = true;
            newTrial.AddItem(targetItem);
            return newTrial;
        }
        

        /// <summary>
        /// Orders letters for learning: the highest extra-training mistake first, then higher
        /// stored knowledge, then lower insertion index.
        /// </summary>
        private class ItemComparer : IComparer<LetterAdaptationItem>
        {
            private LetterMistakesAlert extraTrainingPairs;

            public ItemComparer(LetterMistakesAlert extraTrainingPairs)
            {
                this.extraTrainingPairs = extraTrainingPairs;
            }

            /// <summary>
            /// Sorting also marks items with a mistake value above zero as in extra training, and
            /// the flag is never cleared here; GetCurrentLearningItems reads it right after the
            /// sort.
            /// </summary>
            public int Compare(LetterAdaptationItem item1, LetterAdaptationItem item2)
            {

                if (extraTrainingPairs != null)
                {
                    float extraTrainingValue = extraTrainingPairs.GetHighestMistake(item1.item.RichText, 0.1f);
                    float extraTrainingValue2 = extraTrainingPairs.GetHighestMistake(item2.item.RichText, 0.1f);

                    if(extraTrainingValue > 0)
                    {
                        item1.isInExtraTraining = true;
                    }

                    if(extraTrainingValue2 > 0)
                    {
                        item2.isInExtraTraining = true;
                    }

                    float diff = extraTrainingValue - extraTrainingValue2;
                    if (diff < 0)
                    {
                        return 1;
                    }
                    else if (diff > 0)
                    {
                        return -1;
                    }
                }

                float k1 = PlayerKnowledge.GetItemKnowledge(item1.item.RichText);
                float k2 = PlayerKnowledge.GetItemKnowledge(item2.item.RichText);

                // Higher knowledge sorts earlier, so letters nearest the known limit are learned
                // first; for knowledge 3 and 1 the comparison returns -1 and the first item leads.
                if(k1 < k2)
                {
                    return 1;
                } else if(k1 > k2)
                {
                    return -1;
                } else
                {
                    return item1.index - item2.index;
                }
            }
        }

        /// <summary>
        /// Sorts distractors by ascending probability.
        /// </summary>
        private class DistractorComparer : IComparer<LetterAdaptationItemDistractor>
        {
            public int Compare(LetterAdaptationItemDistractor item1, LetterAdaptationItemDistractor item2)
            {
                float p1 = item1.probability;
                float p2 = item2.probability;

                if(p1 > p2)
                {
                    return 1;
                } else if(p1 < p2)
                {
                    return -1;
                } else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Scores a past distractor as twice its wrong picks minus its appearances and sorts
        /// ascending, so the most confusing ones end up last.
        /// </summary>
        public class DistractorDifficultySorter : IComparer<KeyValuePair<string, ProtoDistractorData>>
        {
            public int Compare(KeyValuePair<string, ProtoDistractorData> c1, KeyValuePair<string, ProtoDistractorData> c2)
            {

                // Three wrong picks in four appearances score 2; no wrong picks in five
                // appearances score -5.
                int d1 = c1.Value.timesWronglySelected * 2 - c1.Value.timesAppearedInAllTrials;
                int d2 = c2.Value.timesWronglySelected * 2 - c2.Value.timesAppearedInAllTrials;

                return d1.CompareTo(d2);
            }
        }

        /// <summary>
        /// Adds one distractor the player tends to confuse with the target: the extra-training
        /// mistake pair when there is one, otherwise one of the three highest-scoring past
        /// distractors not already in the trial.
        /// </summary>
        private bool AddHardDistractor(Trial trial, ProtoItemDistractorKnowledge idk)
        { 
            if(extraTrainingPairs != null)
            {
                string mistakePair = extraTrainingPairs.FindMistakePair(idk.itemName);
                if(mistakePair != null)
                {
                    string caseText = HandleCase(mistakePair, letterCaseSetting);
                    TrialItem extraTrainingDistractor = new TrialItem(caseText, caseText);
                    trial.AddItem(extraTrainingDistractor);

                    return true;
                }
            }

            if (idk.distractorData != null)
            {
                List<KeyValuePair<string, ProtoDistractorData>> possibleHardDistractors = new List<KeyValuePair<string, ProtoDistractorData>>();

                foreach (KeyValuePair<string, ProtoDistractorData> pair in idk.distractorData)
                {
                    if (!trial.Contains(pair.Key))
                    {
                        possibleHardDistractors.Add(pair);
                    }
                }

                possibleHardDistractors.Sort(new DistractorDifficultySorter());

                if (possibleHardDistractors.Count == 0)
                {
                    return false;
                }
               
                // Range excludes its upper bound, so with five candidates index is 0 to 2 and
                // picks element 4, 3 or 2 of the sorted list.
                int index = UnityEngine.Random.Range(0, Math.Min(3, possibleHardDistractors.Count));
                KeyValuePair<string, ProtoDistractorData> item = possibleHardDistractors[(possibleHardDistractors.Count - index) - 1];
                string caseText = HandleCase(item.Key, letterCaseSetting);
                TrialItem distractor = new TrialItem(caseText, caseText);
                trial.AddItem(distractor);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Targets a letter that is already known with half the usual distractor scaling; superEasy
        /// forces exactly one distractor, and with no known letter it falls back to a hard trial.
        /// </summary>
        private Trial GiveEasyTrial(bool superEasy = false)
        {

            int forcedDistractorCount = 0;
            if(superEasy)
            {
                forcedDistractorCount = 1;
            }

            List<LetterAdaptationItem> knownItems = new List<LetterAdaptationItem>();

            foreach(var item in letters)
            {
                if(isKnown(item.Value))
                {
                    knownItems.Add(item.Value);
                }
            }

            if(knownItems.Count == 0)
            {
                return GiveHardTrial(forcedDistractorCount);
            }

            LetterAdaptationItem target = targetSelector.GetTarget(knownItems, rand);

            return GenerateTrial(target, 0.5f, 0, forcedDistractorCount);
        }

        /// <summary>
        /// Counts CorrectOnFirst among the last lastTrialsToAccount results; with an empty list it
        /// returns 0/0, which is NaN.
        /// </summary>
        private float GetCorrectPercent(int lastTrialsToAccount)
        {
            int all = 0;
            int correct = 0;
            for (int i = results.Count - 1; i >= Math.Max(0, results.Count - lastTrialsToAccount); i--)
            {
                if (results[i] == TrialResult.CorrectOnFirst)
                {
                    correct++;
                }
                all++;
            }
            return correct / (float)all;
        }

        /// <summary>
        /// Cancelled trials are repeated without counting; otherwise a first attempt with more than
        /// one item is recorded, and any result other than CorrectOnFirst makes the next trial a
        /// repeat.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                repeatTrial = true;
                return;
            }
            else
            {
                if (!repeatTrial && currentTrial.tryCount == 0 && currentTrial.Items.Count > 1) // first trial
                {
                    results.Add(trialResult);
                }

                repeatTrial = trialResult != TrialResult.CorrectOnFirst;

                // With CountOnlyCorrectTrialsForLevelEnding only first-attempt successes use up a
                // trial, so repeated mistakes lengthen the level.
                if (trialsLeft > 0)
                {
                    if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                    {
                        if(trialResult == TrialResult.CorrectOnFirst)
                        {
                            trialsLeft--;
                        }     
                    } else
                    {
                        trialsLeft--;
                    }
                }
            }
        }

        /// <summary>
        /// Records only the first answer of a first attempt, then refreshes stored knowledge for
        /// letters matching the answer and logs distractor confusion.
        /// </summary>
        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            if (currentTrial.tryCount > 0)
            {
                return;
            }

            if(givenAnswerToTrial)
            {
                return;
            }

            givenAnswerToTrial = true;

            reliabilityMultiplier = RecordLetterKnowledge(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

            foreach (KeyValuePair<string, LetterAdaptationItem> pair in letters)
            {
                LetterAdaptationItem target = pair.Value;
                // Only letters matching the selected answer, ignoring case, have their cached
                // knowledge refreshed from PlayerKnowledge.
                if (target.item.RichText.EqualsIgnoreCase(selectedItem))
                {
                    target.knowledge = PlayerKnowledge.GetItemKnowledge(selectedItem);
                }
            }

            // Confusion data is logged only when exactly one correct item and at least one wrong
            // item were visible.
            if(correctAnswersVisible.Count == 1 && wrongAnswersVisible.Count > 0)
            {
                QuateVia.Analysis.LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
            }

            playerSelectedAnswerCalled++;
        }

        public void OnDestroy()
        {
            // Logs an error when trials produced results but no answer was ever recorded.
            if (playerSelectedAnswerCalled == 0 && results.Count > 0)
            {
                Debug.LogError("Game module didn't call PlayerSelectedAnswer, but the adaptation expected it.");
            }
        }

        /// <summary>
        /// Fraction of letters currently known; 3 of 4 gives 0.75, and an empty letters dictionary
        /// gives NaN.
        /// </summary>
        public float getPercentKnown()
        {
            int known = 0;
            int all = 0;
            foreach(var pair in letters)
            {
                all++;
                if(isKnown(pair.Value))
                {
                    known++;
                }
            }

            return (float)known / all;
        }
    }
}
