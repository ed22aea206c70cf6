/*
 * Runs a word-reading exercise that moves through the level's word list from a saved position.
 * Each target is shown with distractors, taken first from its content line and then generated. The
 * number of distractors is tracked separately for each word length: it rises after a first-try
 * correct answer and falls after a mistake, and is saved to the player's progress when the level
 * ends. The position is saved per indexName after every answer that advances it, so different
 * levels can keep separate places. When demos are enabled, some trials also carry a demo that
 * sounds out the word, or a similar word, in syllables or letters; how often this happens depends
 * on the position and on recent accuracy.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.adaptation.dimension;
using QuateVia.ingame.levelsummary;
using QuateVia.Protobuf.Logging;


namespace QuateVia.adaptation
{
    public class EkapeliAlkuWordAdaptation : AdaptationBase
    {
        private int trialsLeft = -1;

        private string indexName = "default";

        /// <summary>
        /// When set, the target's dashes are removed before casing, distractor-count lookup and
        /// distractor generation.
        /// </summary>
        protected bool removeDash = true;

        public class WordAdaptationWord
        {
            public string target;
            public string[] distractors;
            /// <summary>
            /// Set in SetContent for single letters the player already knows; such entries are
            /// skipped when choosing targets.
            /// </summary>
            internal bool dead = false;
        }

        public enum AdaptationParams
        {
            [Template(typeof(string))]
            indexName,
            [Template(typeof(bool))]
            ContinueOnWrong,
            [Template(typeof(bool))]
            DemosEnabled,
            [Template(typeof(int))]
            maxDistractors
        }

        IList<WordAdaptationWord> content;

        /// <summary>
        /// Distractor count per target length, loaded from and saved to player progress.
        /// </summary>
        private Dictionary<int, int> distractorCount = new Dictionary<int, int>();
        public int defaultDistractorCount = 2;
        const int defaultDistractorCountMin = 1;

        public ItemCase letterCaseSetting;
        /// <summary>
        /// Position in content of the next target, saved under indexName.
        /// </summary>
        int index;
        private Trial trial;
        bool continueOnWrong = false;

        bool DemosEnabled = false;

        int trialsSinceLastDemo = 0;

        /// <summary>
        /// Share of correct answers among recent multi-character targets, computed in
        /// SetupAdaptation and used for the demo chance.
        /// </summary>
        float WordCorrectAnswerPercentage;

        int shownDemosOnThisLevel = 0;
        bool givenAnswerToTrial = false;


        public override Trial GetNextTrialInternal()
        {
            int i = index;

            givenAnswerToTrial = false;

            while(true)
            {
                // Past the end of the list, a random position is used instead.
                if (i >= content.Count)
                    i = Random.Range(0, content.Count);
                // Easy steps back 10–19 entries, not below 0; hard steps forward 10–19, not past
                // the last entry. For example, index 40 on easy gives 21–30.
                switch (this.PreferredTrialDifficulty)
                {
                    case TrialDifficulty.EASY:
                        i = Mathf.Max(0, i - UnityEngine.Random.Range(10, 20));
                        break;
                    case TrialDifficulty.HARD:
                        i = Mathf.Min(content.Count-1, i + UnityEngine.Random.Range(10, 20));
                        break;
                }
                // A dead entry moves both i and index forward, and the difficulty offset is
                // applied again on the next pass.
                if (this.content[i].dead == false)
                    break;
                else ++i;
                ++index;
            }

            string word = content[i].target;
            // Remove dashes
            if (removeDash)
                word = word.Replace("-", "");
            string target = HandleCase(word, this.letterCaseSetting);

            trial = new Trial();

            int wrongCount = defaultDistractorCount;
            // A word length with no stored count falls back to the default of 2.
            if (!this.distractorCount.TryGetValue(target.Length, out wrongCount))
                wrongCount = defaultDistractorCount;




            // When maxDistractors is zero or more, it caps the count.
            if (maxDistractors >= 0)
                wrongCount = Mathf.Min(wrongCount, maxDistractors);

            int distractMethod = 0;
            if(word.Length > 1)
            {
                // The chance of generator method 1 grows with the distractor count: 1 gives 5%, 2
                // gives 45% and 3 gives 85%. Single-character words always use method 0.
                int yesChance = 5 + (wrongCount - 1) * 40;
                if (Random.Range(0, 100) < yesChance)
                    distractMethod = 1;
            }

            string[] distractors = FindDistractors(word,
                wrongCount,
                distractMethod,
                this.content[i].distractors);

            foreach (string wordOrSyllable in distractors)
            {
                string casedText = (HandleCase(wordOrSyllable, this.letterCaseSetting));
                // The shown text replaces dashes with a middle dot.
                TrialItem trialItem = new TrialItem(casedText, casedText.Replace("-", "·"));
                trial.AddItem(trialItem);
            }

            // This is only logged; the target is still added.
            if (trial.Contains(target))
            {
                Debug.LogError("Trial already contains " + target + " as distractor!");
            }

            var targetItem = new TrialItem(target, target.Replace("-", "·"));
            targetItem.isTarget = true;
            targetItem.InitItemSound(true);
            trial.AddItem(targetItem);

            trial.Items.Shuffle();

            // Incremented before GiveDemo so that its spacing check counts this trial.
            trialsSinceLastDemo++;

            // At most two demos per level, and only for multi-character targets.
            if(DemosEnabled && target.Length > 1 && shownDemosOnThisLevel < 2)
                GiveDemo(word);
                
            return trial;
        }

        /// <summary>
        /// Forced distractors from the content line come first, in random order and with dashes
        /// removed, up to dcount. The generator fills the rest and is given the ones already
        /// chosen; for example, dcount 3 with two forced distractors asks the generator for one.
        /// </summary>
        private string[] FindDistractors(string word, int dcount, int doubleLetterDistractors, string[] ForcedDistractors)
        {
            var distractors = new List<string>();

            if (ForcedDistractors != null)
            {
                ForcedDistractors.Shuffle();
                for (int i = 0; i < ForcedDistractors.Length && distractors.Count < dcount; i++)
                {
                    distractors.Add(ForcedDistractors[i].Replace("-", ""));
                }
            }

            int dcountLeft = dcount - distractors.Count;
            if (dcountLeft > 0)
            {
                string[] generatedDistractors = FinnishWordDistractorGenerator.GetRandomDistractors(word, dcountLeft, doubleLetterDistractors, distractors.ToArray());
                distractors.AddRange(generatedDistractors);
            }

            return distractors.ToArray();
        }

        private bool KnowsLetters(string p)
        {
            for(int i = 0; i < p.Length; i++)
            {
                string l = p.Substring(i, 1);
                // Each letter counts as known when its uppercase or lowercase knowledge is at
                // least 4; non-letter characters are ignored.
                if (char.IsLetter(p, i) == true && Mathf.Max(PlayerKnowledge.GetItemKnowledge(l.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(l.ToUpperInvariant())) < 4)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gives demo of the word with single letter blobs
        /// </summary>
        private void GiveDemo(string word)
        {
            bool show = false;

            // A demo is forced for the first 15 positions and for every third position below 30.
            // Otherwise it happens at random with chance 1 - accuracy - 0.1 - index*0.002; for
            // example, accuracy 0.6 at index 50 gives 0.2.
            if (index < 15)
                show = true;
            if (index < 30 && index%3==0)
                show = true;

            float showChance = 1.0f - this.WordCorrectAnswerPercentage - 0.1f - index * 0.002f;

            if (Random.Range(0f, 1f) < showChance)
                show = true;

            if (!show)
                return;

            // After the first demo, another one needs more than three trials since the last.
            if (trialsSinceLastDemo <= 3 && this.shownDemosOnThisLevel > 0)
                return;
            
            this.shownDemosOnThisLevel++;
            this.trialsSinceLastDemo = 0;
            string demoWord = null;

            // Early positions demo the target itself, and later ones demo a similar word.
            if (index < 15)
                demoWord = HandleCase(word, this.letterCaseSetting);
            else
            {
                //try to find another word of the same length that is close to this one...

                List<WordAdaptationWord> sorted = new List<WordAdaptationWord>(content);
                // Same-length words other than the target score 1000 minus their edit distance,
                // and all others score 0. Sorting by descending score puts the closest look-alikes
                // first, and one of the top six is picked.
                sorted.Sort((WordAdaptationWord a, WordAdaptationWord b) =>
                {
                    int aval = 0;
                    if (a.target.Length == word.Length && a.target != word)
                    {
                        int dist = LevenshteinDistance(a.target, word);
                        aval = 1000 - dist;
                    }

                    int bval = 0;
                    if (b.target.Length == word.Length && b.target != word)
                    {
                        int dist = LevenshteinDistance(b.target, word);
                        bval = 1000 - dist;
                    }
                    return -aval + bval;
                });

                demoWord = HandleCase(sorted[Random.Range(0, Mathf.Min(sorted.Count, 6))].target, this.letterCaseSetting);
            }
            
            Trial demoTrial = new Trial();
            // The demo is attached to the current trial.
            trial.demo = demoTrial;


            // The first demo item is the whole word, and its parts follow as separate items.
            var targetItem = new TrialItem(demoWord, demoWord.Replace("-", ""));
            targetItem.InitItemSound(true);
            targetItem.isTarget = true;
            trial.demo.AddItem(targetItem);

			// Entries that still contain dashes are split into syllables; others are split letter
			// by letter.
			if (demoWord.Contains("-"))
			{
				string[] syllables = demoWord.Split('-');

				foreach (string syllable in syllables)
				{
					TrialItem trialItem = new TrialItem(syllable, syllable);
					trialItem.InitItemSound(true);
					demoTrial.AddItem(trialItem);
				}
			}
			else
			{
				for (int i = 0; i < demoWord.Length; i++)
				{
					string letter = demoWord.Substring(i, 1);
					TrialItem trialItem = new TrialItem(letter, letter);
					trialItem.InitItemSound(true);
					demoTrial.AddItem(trialItem);
				}
			}
        }

        /// <summary>
        /// Computes edit distance by dynamic programming, where d[i,j] is the cost of turning the
        /// first i characters of s into the first j characters of t using single insertions,
        /// deletions or substitutions. For example, "kala" against "kana" gives 1.
        /// </summary>
        public static int LevenshteinDistance(string s, string t)
        {
            // A null or empty string counts as length 0, so the distance is the other string's
            // length.
            if (string.IsNullOrEmpty(s))
            {
                if (string.IsNullOrEmpty(t))
                    return 0;
                return t.Length;
            }

            if (string.IsNullOrEmpty(t))
            {
                return s.Length;
            }

            int n = s.Length;
            int m = t.Length;
            int[,] d = new int[n + 1, m + 1];

            // initialize the first column and first row of the table to 0, 1, 2, ...
            for (int i = 0; i <= n; d[i, 0] = i++) ;
            for (int j = 1; j <= m; d[0, j] = j++) ;

            for (int i = 1; i <= n; i++)
            {
                for (int j = 1; j <= m; j++)
                {
                    int cost = (t[j - 1] == s[i - 1]) ? 0 : 1;
                    int min1 = d[i - 1, j] + 1;
                    int min2 = d[i, j - 1] + 1;
                    int min3 = d[i - 1, j - 1] + cost;
                    d[i, j] = System.Math.Min(System.Math.Min(min1, min2), min3);
                }
            }
            return d[n, m];
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetupAdaptation()
        {
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            this.letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
            //load setting
            this.distractorCount = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.EkapeliAlkuWordAdaptationDistractorCount, new Dictionary<int, int>());
            // Saved positions per indexName; when none are saved, or there is no entry for this
            // name, index starts at 0.
            Dictionary<string, int> indexes = PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex, null);
            continueOnWrong = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.ContinueOnWrong, false);
            DemosEnabled = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.DemosEnabled, false);
            MaxDistractors = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.maxDistractors, 3);
            indexName = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.indexName, indexName);
            index = 0;

            if (indexes != null)
                indexes.TryGetValue(indexName, out index);

            var logs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

            int wordsseen = 0;
            int correctwords = 0;
            int maxwords = 20;

            // Counts answers to multi-character targets across the logs, newest trial first within
            // each log, and stops once more than 20 have been counted.
            foreach(var log in logs)
            {
                for(int i = log.trials.Count-1; i >= 0;i--)
                {
                    var trial = log.trials[i];
                    if (trial != null && trial.target != null && trial.target.Length > 1)
                    {
                        if (trial.answerWasCorrect)
                            correctwords++;
                        wordsseen++;

                        if (wordsseen > maxwords)
                            break;
                    }
                }
                if (wordsseen > maxwords)
                    break;
            }
            // Having seen fewer than 20 still divides by 20, so little history means low accuracy:
            // 5 correct out of 5 gives 0.25.
            if (wordsseen < maxwords)
                wordsseen = maxwords;

            this.WordCorrectAnswerPercentage = correctwords / (float)wordsseen;

        }

        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            // Saved locally without triggering a save to the server.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationDistractorCount, distractorCount, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
                return;
            int distractCount = defaultDistractorCount;


            distractorCount.TryGetValue(trial.firstTarget.PlainText.Length, out distractCount);

            // A first-try correct answer adds a distractor for this length, up to MaxDistractors;
            // any other result removes one, down to 1.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                distractCount++;
                if (distractCount > this.MaxDistractors)
                    distractCount = MaxDistractors;
            }
            else
            {
                distractCount--;
                if (distractCount < defaultDistractorCountMin)
                    distractCount = defaultDistractorCountMin;
            }

            distractorCount[trial.firstTarget.PlainText.Length] = distractCount;

            // The position advances on a first-try correct answer, or on any answer when
            // ContinueOnWrong is set. Saved positions for other names are kept.
            if (trialResult == TrialResult.CorrectOnFirst || continueOnWrong == true)
            {
                index++;
                var indexes = PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, int>>(ProgressID.EkapeliAlkuWordAdaptationIndex, null);
                if (indexes == null)
                    indexes = new Dictionary<string, int>();
                indexes[indexName] = index;
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.EkapeliAlkuWordAdaptationIndex, indexes);
            }

            //KEEP THIS IN END OF THIS FUNCTION
            if (trialsLeft > 0)
            {
                if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding == true)
                {
                    if (trialResult == TrialResult.CorrectOnFirst)
                        trialsLeft--;
                }
                else
                {
                    trialsLeft--;
                }
            }


            // ErrorInWord feedback is added at most once per level, for a wrong answer on a target
            // longer than two characters, and shows the word in capitals with its sound.
            if (trialResult == TrialResult.Wrong && !baseTrialGame.HasFeedback(LevelFeedback.LevelFeedbackID.ErrorInWord))
            {
                if(trial.firstTarget.PlainText.Length > 2)
                {
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.ErrorInWord, 3);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    feedback.AddText(Language.Get("feedback_errorInWord"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "errorinword"));
                    feedback.AddText("\n<size=150>" + trial.firstTarget.PlainText.ToUpperInvariant() + "</size>",
                        TrialItem.FindItemSound(trial.firstTarget.PlainText, this.levelSettings.trialSettings.soundFolder));
                    baseTrialGame.AddLevelFeedback(feedback);
                }
            }

        }

        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            // Only the first answer to each trial sets the flag, and GetNextTrialInternal clears
            // it.
            if (givenAnswerToTrial == true)
                return;

            
            givenAnswerToTrial = true;
        }

        public override void SetContent(IList<string> contentIn)
        {
            content = new List<WordAdaptationWord>(contentIn.Count);

            for(int i = 0; i < contentIn.Count; i++)
            {
                // Line format: the target, then optional forced distractors, all comma-separated
                // and trimmed.
                var strParts = contentIn[i].Split(',');
                var word = new WordAdaptationWord();
                word.target = strParts[0].Trim();
                // Single-letter targets with knowledge above 4 in either case are marked dead.
                if (word.target.Length == 1)
                {
                    if (PlayerKnowledge.GetItemKnowledge(word.target.ToUpperInvariant()) > 4 || PlayerKnowledge.GetItemKnowledge(word.target.ToLowerInvariant()) > 4)
                        word.dead = true;
                }

                if(strParts.Length > 1)
                {
                    word.distractors = new string[strParts.Length - 1];
                    for (int j = 0; j < word.distractors.Length; j++)
                    {
                        word.distractors[j] = strParts[j+1].Trim();
                    }
                }

                content.Add(word);
            }
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }
    }
}
