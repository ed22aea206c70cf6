/*
 * Finds pairs of letters a learner confuses, separately for upper and lower case, and stores the
 * worst pairs as one LetterMistakesAlert per case. Begin gives each configured letter a fresh
 * performance record. That record is shared between a permanent map used for reporting and a
 * working map; a letter is dropped from the working map after 50 trials, so later trials stop
 * counting it. Each trial updates the record for its target. At the end, every pair of letters is
 * scored by how often one was answered for the other, and pairs above 6% become the alert.
 */
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player.alerts
{
    public class LetterMistakeAlertProcessor : IProcessPlayerData
    {
        public const string ALERT_LETTER_MISTAKES_UPPERCASE = "letterMistakes";
        public const string ALERT_LETTER_MISTAKES_LOWERCASE = "letterMistakesLower";
        /// <summary>
        /// The minimum share of a letter's answers that must be one other letter before the pair is
        /// reported. The screen's severity tint also starts from this value.
        /// </summary>
        public const float MISTAKE_PERFORMANCE_THRESHOLD = 0.06f;

        /// <summary>
        /// One reported confusion. letter holds the ordinally smaller letter of the pair and
        /// mistake holds the other. wrongPercentage is the larger of the two directional shares, in
        /// 0..1.
        /// </summary>
        public class LetterMistake
        {
            public string letter;
            public string mistake;
            public float wrongPercentage;

            public LetterMistake(string letter, string mistake, float wrongPercentage)
            {
                this.letter = letter;
                this.mistake = mistake;
                this.wrongPercentage = wrongPercentage;
            }
        }

        /// <summary>
        /// Both case maps get one key per entry of letters, so the constructor decides which
        /// targets are tracked. Letters that differ only by case end up on the same key.
        /// </summary>
        public LetterMistakeAlertProcessor(string[] letters)
        {
            letterPerfUpperCase = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
            letterPerfLowerCase = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
            letterPerfUpperCaseTemp = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
            letterPerfLowerCaseTemp = new Dictionary<string, LearnedLettersScreen.LetterPerformance>();
            lettersUpper = new string[letters.Length];
            lettersLower = new string[letters.Length];

            for (int i = 0; i < letters.Length; ++i)
            {
                lettersUpper[i] = letters[i].ToUpperInvariant();
                lettersLower[i] = letters[i].ToLowerInvariant();
            }
        }

        public void OnPlayerDataProcessBegin(Player player)
        {
            letterPerfUpperCase.Clear();
            letterPerfLowerCase.Clear();
            letterPerfUpperCaseTemp.Clear();
            letterPerfLowerCaseTemp.Clear();

            // The same record object goes into both maps, so removing a letter from the working
            // map keeps its counts in the permanent one.
            foreach (var letter in lettersUpper)
            {
                LearnedLettersScreen.LetterPerformance performance = new LearnedLettersScreen.LetterPerformance();
                letterPerfUpperCase[letter] = performance;
                letterPerfUpperCaseTemp[letter] = performance;
            }

            foreach (var letter in lettersLower)
            {
                LearnedLettersScreen.LetterPerformance performance = new LearnedLettersScreen.LetterPerformance();
                letterPerfLowerCase[letter] = performance;
                letterPerfLowerCaseTemp[letter] = performance;
            }
        }

        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            // A trial without an answer changes nothing and returns true.
            if (trial.answer == null)
            {
                return true;
            }

            if (letterPerfUpperCaseTemp.Count > 0)
            {
                ProcessTrial(QuateVia.adaptation.ItemCase.Upper, letterPerfUpperCaseTemp, trial);
            }

            if (letterPerfLowerCaseTemp.Count > 0)
            {
                ProcessTrial(QuateVia.adaptation.ItemCase.Lower, letterPerfLowerCaseTemp, trial);
            }

            // Returns true while at least one letter of either case is still open for counting,
            // and false once every tracked letter has passed 50 trials.
            return letterPerfUpperCaseTemp.Count > 0 || letterPerfLowerCaseTemp.Count > 0;
        }

        public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return false;
        }

        /// <summary>
        /// A trial counts only when its target is a key of the given map, so a lowercase target
        /// never touches the uppercase records and vice versa.
        /// </summary>
        private void ProcessTrial(QuateVia.adaptation.ItemCase upperCase, Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerf, ProtoMiniLogTrial trial)
        {
            string target = trial.target;
            LearnedLettersScreen.LetterPerformance value;
            if (letterPerf.TryGetValue(target, out value))
            {
                // A letter is closed on the first trial after its 51st counted one, and that trial
                // itself is not recorded. So at most 51 trials per letter are counted.
                if (value.trialCount > 50)
                {
                    letterPerf.Remove(target);
                    return;
                }

                if (trial.answerWasCorrect)
                {
                    value.AddCorrect();
                }
                else if (target != trial.answer)
                {
                    value.AddInCorrect(trial.answer);
                }

                value.trialCount++;
            }
        }

        public virtual void OnPlayerDataProcessEnd(Player player)
        {
            HandleAlerts(player, QuateVia.adaptation.ItemCase.Lower, ALERT_LETTER_MISTAKES_LOWERCASE);
            HandleAlerts(player, QuateVia.adaptation.ItemCase.Upper, ALERT_LETTER_MISTAKES_UPPERCASE);
        }

        /// <summary>
        /// Scores every ordered pair of distinct records. The Exists check stops a pair that is
        /// already reported from being added again when the loops reach it in the other order.
        /// Example: for b, 20 counted answers with 3 given as d; if d's share as b is lower, the
        /// result is 3/20 = 0.15, reported as (b, d, 0.15).
        /// </summary>
        private List<LetterMistake> GetLetterMistakes(QuateVia.adaptation.ItemCase letterCase)
        {
            List<LetterMistake> letterMistakes = new List<LetterMistake>();
            Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerf = letterCase == QuateVia.adaptation.ItemCase.Lower
                ? letterPerfLowerCase
                : letterPerfUpperCase;

            foreach (var letterEntryA in letterPerf)
            {
                foreach (var letterEntryB in letterPerf)
                {
                    // Records are compared by reference. Each key has its own record, so this only
                    // excludes pairing a letter with itself.
                    if (letterEntryA.Value != letterEntryB.Value)
                    {
                        string letterA = letterEntryA.Key;
                        string letterB = letterEntryB.Key;

                        bool letterMistakeExists = letterMistakes.Exists(m =>
                        {
                            return (m.letter.Equals(letterA) && m.mistake.Equals(letterB)) ||
                            (m.letter.Equals(letterB) && m.mistake.Equals(letterA));
                        });

                        if (!letterMistakeExists)
                        {
                            float errorValueA = GetPerformance(letterPerf, letterEntryA.Key, letterEntryB.Key);
                            float errorValueB = GetPerformance(letterPerf, letterEntryB.Key, letterEntryA.Key);

                            // The worse direction decides whether the pair is reported and how
                            // strongly.
                            float errorValue = Mathf.Max(errorValueA, errorValueB);
                            if (errorValue > MISTAKE_PERFORMANCE_THRESHOLD)
                            {
                                LetterMistake mistake;
                                // Ordinal ordering makes the stored pair independent of which
                                // direction was worse, so (d, b) is always stored as (b, d).
                                if (string.CompareOrdinal(letterA, letterB) <= 0)
                                {
                                    mistake = new LetterMistake(letterA, letterB, errorValue);
                                }
                                else
                                {
                                    mistake = new LetterMistake(letterB, letterA, errorValue);
                                }

                                letterMistakes.Add(mistake);
                            }
                        }
                    }
                }
            }

            // Sort from highest to lowest
            letterMistakes.Sort((a, b) => { return -a.wrongPercentage.CompareTo(b.wrongPercentage); });

            return letterMistakes;
        }

        /// <summary>
        /// Removes the previous alert first, so a case with no confusion above the threshold ends
        /// with no alert.
        /// </summary>
        private void HandleAlerts(Player player, QuateVia.adaptation.ItemCase letterCase, string alertID)
        {
            player.Alerts.RemoveAlert(alertID);
            List<LetterMistake> mistakes = GetLetterMistakes(letterCase);

            if (mistakes.Count > 0)
            {
                LetterMistakesAlert alert = new LetterMistakesAlert();

                // Keeps at most the five worst pairs; the list is already sorted worst first.
                for (int i = 0; i < Mathf.Min(5, mistakes.Count); ++i)
                {
                    alert.Mistakes.Add(mistakes[i]);
                }

                // The level follows the worst pair: 0.25 or more is high, above 0.1 is medium, and
                // anything else is low. So 0.15 gives medium.
                float worstMistakePercentage = mistakes[0].wrongPercentage;

                alert.AlertLevel = PlayerAlertLevel.LowAlert;
                if (worstMistakePercentage >= 0.25f)
                {
                    alert.AlertLevel = PlayerAlertLevel.HighAlert;
                }
                else if (worstMistakePercentage > 0.1f)
                {
                    alert.AlertLevel = PlayerAlertLevel.MediumAlert;
                }

                player.Alerts.SetAlert(alertID, alert);
            }
        }

        /// <summary>
        /// Returns the share of target's counted answers that were distractor. It returns 0 when
        /// the target has no record, has ten or fewer correct plus wrong answers, or was never
        /// answered as distractor. Example: 17 correct and 3 wrong, 2 of them answered x, gives
        /// 2/20 = 0.1.
        /// </summary>
        private float GetPerformance(Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerformance, string target, string distractor)
        {
            LearnedLettersScreen.LetterPerformance perf = null;

            letterPerformance.TryGetValue(target, out perf);
            if (perf != null)
            {
                if (perf.correctCount + perf.wrongCount <= 10)
                {
                    return 0f;
                }

                int wrongCount = 0;
                if (perf.wrongAnswers.TryGetValue(distractor, out wrongCount))
                {
                    var percentage = wrongCount / (float)(perf.wrongCount + perf.correctCount);
                    return percentage;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Permanent per-case records keyed by letter, read when building alerts and readable by
        /// subclasses.
        /// </summary>
        protected Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfUpperCase;
        protected Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfLowerCase;
        /// <summary>
        /// Working maps that hold the same records. Letters leave them after 50 trials, and once
        /// both maps are empty the trial callback returns false.
        /// </summary>
        private Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfUpperCaseTemp;
        private Dictionary<string, LearnedLettersScreen.LetterPerformance> letterPerfLowerCaseTemp;
        /// <summary>
        /// The tracked letters in each case form, fixed at construction.
        /// </summary>
        private string[] lettersUpper;
        private string[] lettersLower;
    }
}
