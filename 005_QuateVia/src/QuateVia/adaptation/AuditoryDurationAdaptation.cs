/*
 * Drills a learner on a rolling pool of up to four words whose stored knowledge is below five, and
 * each trial pairs one spoken target word with one generated distractor. FindWordsToTrain refills
 * the pool by scanning the word list forward from where it last stopped, caching each word's
 * knowledge as it goes. TrialFinished raises knowledge on first-try answers and drops mastered
 * words, so the next refill reaches further into the list. SetupAdaptation must run before
 * SetContent, because it creates the word list that SetContent appends to. The answer history
 * lives in player progress and is shared through the static helpers with the writing variant.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation {
    public class AuditoryDurationAdaptation : AdaptationBase {
        /// <summary>
        /// Stays -1 until SetupAdaptation copies the level's trial count; TrialFinished counts it
        /// down only while it is above zero, so from a positive start it stops at zero.
        /// </summary>
        private int trialsLeft = -1;
        private const float WORD_KNOWLEDGE_LIMIT = 5;
        private List<string> potentialWords = new List<string>();
        /// <summary>
        /// Knowledge per word, read from PlayerKnowledge once per word and rewritten by
        /// TrialFinished after each increase.
        /// </summary>
        private Dictionary<string, float> knowledge = new Dictionary<string, float>();

        private const int TRAIN_N_WORDS_CONCURRENTLY = 4;
        public const int ANSWER_HISTORY_SIZE = 20;
        private List<bool> answerHistory;

        private List<string> words;
        /// <summary>
        /// Where the next scan starts; earlier words were already pooled or judged mastered, so
        /// they are not reconsidered.
        /// </summary>
        private int minimumWordIndex = 0;

        private string currentWord;
        private string previousWord = null;

        private ItemCase letterCaseSetting;

        public override Trial GetNextTrialInternal() {
            FindWordsToTrain();

            currentWord = potentialWords[Random.Range(0, potentialWords.Count)];
            // De-clump
            if (previousWord != null && currentWord.Equals(previousWord)) {
                currentWord = potentialWords[Random.Range(0, potentialWords.Count)];
            }
            previousWord = currentWord;

            string w = AdaptationBase.HandleCase(currentWord, letterCaseSetting).Replace("-", "");

            var trial = new Trial();

            var targetItem = new TrialItem(w, w.Replace("-", "·"));
            targetItem.isTarget = true;
            targetItem.InitItemSound(true);

            trial.AddItem(targetItem);

            // Only the first generated distractor is used, and it gets the same letter case
            // handling as the target.
            string wDist = AdaptationBase.HandleCase(FinnishWordDistractorGenerator.GetRandomDistractors(w, 1, 1, null)[0], letterCaseSetting);
            var distractorItem = new TrialItem(wDist, wDist.Replace("-", "·"));
            trial.AddItem(distractorItem);

            // Randomises whether the target or the distractor comes first.
            trial.Items.Shuffle();

            return trial;
        }

        private void FindWordsToTrain() {
            // Fills the pool to four entries; example: with cached knowledge a 5, b 2, c 7, d 0
            // and scanning from index 0, the first pass adds b and moves the start to 2, the next
            // adds d and moves it to 4, and later passes find nothing new.
            while (potentialWords.Count < TRAIN_N_WORDS_CONCURRENTLY) {
                bool foundNewWord = false;

                for (int i = minimumWordIndex; i < words.Count; i++) {
                    string word = words[i];
                    float w;
                    if (!knowledge.TryGetValue(word, out w)) {
                        w = PlayerKnowledge.GetItemKnowledge(word);
                        knowledge[word] = w;
                    }
                    if (w < WORD_KNOWLEDGE_LIMIT && !potentialWords.Contains(word)) {
                        foundNewWord = true;
                        potentialWords.Add(word);
                        minimumWordIndex = i + 1;
                        break;
                    }
                }

                // Once the forward scan is exhausted, a random word from the whole list is added,
                // mastered or not and possibly already pooled, so the loop still ends at four
                // entries.
                if (!foundNewWord) {
                    // Prevents stalling
                    potentialWords.Add(words[Random.Range(0, words.Count)]);
                }
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return trialsLeft;
        }

        public override void SetupAdaptation() {
            trialsLeft = this.levelSettings.adaptationSettings.trialCount;
            words = new List<string>();
            letterCaseSetting = player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
            answerHistory = GetAnswerHistory();
        }

        public static List<bool> GetAnswerHistory() {
            List<bool> answerHistory = player.PlayerHandler.CurrentPlayer.progress.GetSetting(player.ProgressID.AuditoryDurationAnswerHistory, new List<bool>());

            // Drops from the front, where the oldest answers sit, until at most
            // ANSWER_HISTORY_SIZE remain.
            while (answerHistory.Count > ANSWER_HISTORY_SIZE) {
                answerHistory.RemoveAt(0);
            }

            return answerHistory;
        }

        /// <summary>
        /// Returns the share of true entries as a fraction from 0 to 1, for example 15 correct out
        /// of 20 gives 0.75; an empty history gives 0.
        /// </summary>
        public static float GetHistoricCorrectPercentage(List<bool> history) {
            int nGood = 0;
            if (history.Count <= 0) {
                return 0;   // Fail
            }

            for (int i = 0; i < history.Count; i++) {
                if (history[i]) {
                    nGood++;
                }
            }
            return nGood / (float)history.Count;
        }

        public static void UpdateAnswerHistory(bool correctAnswer, List<bool> answerHistory) {

            // Trims to ANSWER_HISTORY_SIZE before appending the new answer, then stores the list
            // in progress without triggering a server save.
            while (answerHistory.Count > ANSWER_HISTORY_SIZE) {
                answerHistory.RemoveAt(0);
            }

            answerHistory.Add(correctAnswer);

            player.PlayerHandler.CurrentPlayer.progress.SetSetting(player.ProgressID.AuditoryDurationAnswerHistory,
                answerHistory, player.DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        public override void SetContent(IList<string> content) {

            for (int i = 0; i < content.Count; i++) {
                words.Add(content[i]);
            }
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {

            // Canceled trials leave knowledge, history and the trial count untouched.
            if (trialResult == TrialResult.Canceled) {
                return; // Skip
            }

            if (trialResult == TrialResult.CorrectOnFirst) {
                UpdateAnswerHistory(true, answerHistory);

                // Each first-try answer adds 1 to the word's knowledge, so a word starting at 0
                // leaves the pool after five such answers; wrong answers only enter the history.
                PlayerKnowledge.IncreaseItemKnowledge(currentWord, 1f);
                float k = PlayerKnowledge.GetItemKnowledge(currentWord);
                knowledge[currentWord] = k;
                if (k >= WORD_KNOWLEDGE_LIMIT) {
                    potentialWords.Remove(currentWord);
                }
            }
            else if (trialResult == TrialResult.Wrong) {
                UpdateAnswerHistory(false, answerHistory);
            }

            if (trialsLeft > 0) {
                // With CountOnlyCorrectTrialsForLevelEnding set, only first-try correct answers
                // shorten the level; otherwise every non-canceled trial does.
                if (this.levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                    if (trialResult == TrialResult.CorrectOnFirst) {
                        trialsLeft--;
                    }
                }
                else {
                    trialsLeft--;
                }
            }
        }
    }
}
