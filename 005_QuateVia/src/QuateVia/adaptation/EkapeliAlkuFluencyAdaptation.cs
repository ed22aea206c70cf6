/*
 * Runs a syllable fluency exercise in which each trial shows one target syllable from the level's
 * content plus generated look-alike distractors, and first-try correct answers raise that
 * syllable's stored knowledge. At default difficulty, targets come from a working set of eight
 * syllables. The set is refilled in content order from syllables whose knowledge is still below
 * HowManyTimesToAskSyllable. Easy and hard difficulty instead pick from the front or the back of
 * the content list. SetupAdaptation and SetContent must run before trials are requested, and
 * TrialFinished keeps the working set, the knowledge cache and the remaining trial count current.
 * EndAdaptation compares this level's average answer time with the player's previous level of the
 * same adaptation to choose speed feedback.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.Protobuf.Logging;
using System.Linq;
using QuateVia.adaptation.dimension;
using QuateVia.ingame.levelsummary;
using QuateVia.levels;
using QuateVia.player;

namespace QuateVia.adaptation
{
    public class EkapeliAlkuFluencyAdaptation : AdaptationBase
    {
        private IList<string> content;
        private ItemCase letterCaseSetting;
        private Trial trial;

        private const int defaultDistractorCount = 1;
        /// <summary>
        /// Index into content where the next scan for a new working-set syllable starts; it only
        /// moves forward, past each syllable added.
        /// </summary>
        private int minimumSyllableNumber = 0;

        /// <summary>
        /// Holds -1 until SetupAdaptation copies in the level's trial count.
        /// </summary>
        private int trialsLeft = -1;

        /// <summary>
        /// Knowledge threshold, gained one point per first-try correct answer, at which a syllable
        /// leaves the working set.
        /// </summary>
        public static int HowManyTimesToAskSyllable = 30;

        List<string> currentlyLearningSyllables = new List<string>();
        /// <summary>
        /// Cache of PlayerKnowledge values so the refill scan does not re-read them; TrialFinished
        /// refreshes an entry after each change.
        /// </summary>
        Dictionary<string, float> knowledge = new Dictionary<string, float>();

        int concurrentSyllablesCount = 8;

        public override Trial GetNextTrialInternal()
        {
            string currentTarget = null;
            int wrongCount = defaultDistractorCount;

            switch (this.PreferredTrialDifficulty)
            {
                case TrialDifficulty.DEFAULT:
                default:
                    FillCurrentSyllablesList();
                    currentTarget = HandleCase(currentlyLearningSyllables[UnityEngine.Random.Range(0, currentlyLearningSyllables.Count)], this.letterCaseSetting);
                    break;
                case TrialDifficulty.EASY:
                    // Picks from the first 10% of the content, capped by max(10,
                    // minimumSyllableNumber): with 200 syllables and minimumSyllableNumber 5 the
                    // cap is min(20, 10) = 10, so indices 0–9 are possible.
                    int maxMastered = Mathf.Min((int)(content.Count * 0.1f), Mathf.Max(10, minimumSyllableNumber));
                    currentTarget = HandleCase(content[Random.Range(0, maxMastered)], this.letterCaseSetting);
                    break;
                case TrialDifficulty.HARD:
                    // Starts the pick at the working-set scan position, but never later than 60%
                    // of the way into the list. For example, 100 syllables with
                    // minimumSyllableNumber 80 gives indices 60–99, and hard trials use two
                    // distractors instead of one.
                    int minimumToChoose = Mathf.Min(minimumSyllableNumber, (int)(content.Count * 0.6f));
                    currentTarget = HandleCase(content[Random.Range(minimumToChoose, content.Count)], this.letterCaseSetting);
                    wrongCount = 2;
                    break;
            }

            trial = new Trial();

            int distractMethod = 0;
            // One trial in four passes generator method 1 instead of 0.
            if (UnityEngine.Random.Range(0, 4) == 0)
            {
                distractMethod = 1;
            }

            string[] distractors = FinnishWordDistractorGenerator.GetRandomDistractors(
                currentTarget.Replace("-", ""),
                wrongCount,
                distractMethod);

            foreach (string syll in distractors)
            {
                string hsyll = (HandleCase(syll.Replace("-", ""), this.letterCaseSetting));
                TrialItem trialItem = new TrialItem(hsyll, hsyll);
                trial.AddItem(trialItem);
            }

            {
                var targetItem = new TrialItem(currentTarget, currentTarget);
                targetItem.isTarget = true;
                targetItem.InitItemSound(true);
                trial.AddItem(targetItem);
            }

            // Shuffling keeps the target, added last, from always sitting in the same position.
            trial.Items.Shuffle();

            return trial;
        }

        private void FillCurrentSyllablesList()
        {
            // Each pass adds exactly one syllable: the first eligible one from
            // minimumSyllableNumber onward or, when none qualifies, a random content entry. This
            // guarantees the loop ends, though the random fallback may repeat an entry already in
            // the list.
            while (currentlyLearningSyllables.Count < concurrentSyllablesCount)
            {
                bool got = false;

                for (int i = minimumSyllableNumber; i < content.Count; i++)
                {
                    string syll = content[i];
                    float knowl = 0;

                    if (knowledge.TryGetValue(syll, out knowl) == false)
                    {
                        knowl = PlayerKnowledge.GetItemKnowledge(syll);
                        knowledge[syll] = knowl;
                    }
                    // A syllable is eligible when its knowledge is below the threshold and it is
                    // not already in the working set.
                    if (knowl < HowManyTimesToAskSyllable && !currentlyLearningSyllables.Contains(syll))
                    {
                        got = true;
                        currentlyLearningSyllables.Add(syll);
                        // The next scan starts after this entry, so earlier content is not
                        // revisited.
                        minimumSyllableNumber = i + 1;
                        break;
                    }
                }
                
                if (!got)
                    currentlyLearningSyllables.Add(content[Random.Range(0, content.Count)]);
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetupAdaptation()
        {
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            this.letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();

        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Cancelled trials change neither knowledge nor the trial count.
            if (trialResult == TrialResult.Canceled)
                return;

            if (trialResult == TrialResult.CorrectOnFirst)
            {
                // Knowledge is keyed by the lowercase plain text, and the working-set removal
                // below only matches an entry equal to that lowercase text.
                string content = trial.firstTarget.PlainText.ToLowerInvariant();
                PlayerKnowledge.IncreaseItemKnowledge(content, 1.0f);

                // Re-reads the stored value and refreshes the cache so FillCurrentSyllablesList
                // sees it. Once the value reaches 30, the syllable leaves the working set and the
                // next fill brings in a new one.
                float k = (PlayerKnowledge.GetItemKnowledge(content));
                knowledge[content] = k;
                if (k >= HowManyTimesToAskSyllable)
                {
                    currentlyLearningSyllables.Remove(content);
                }
            }

            //KEEP THIS IN END OF THIS FUNCTION
            if (trialsLeft > 0)
            {
                // With CountOnlyCorrectTrialsForLevelEnding set, only first-try correct answers
                // use up a trial; trialsLeft never drops below 0.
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
        }

        public override void SetContent(IList<string> content)
        {
            this.content = new List<string>();
            for (int i = 0; i < content.Count; i++)
            {
                // Only the text before the first comma is kept, and any further columns are
                // ignored.
                string[] parts = content[i].Split(',');
                this.content.Add(parts[0]);
            }
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            base.EndAdaptation(log, result);

            // Computes the fraction of correct trials and the mean selectable time per trial for
            // this level.
            float correctness = log.GetCorrectTrialCount() / (float)log.trials.Count;
            float speed = log.GetTotalTrialSelectableTime() / log.trials.Count;
            // Baseline used when no earlier level of this adaptation is found.
            float choosetime = 1000;
            List<ProtoMiniLog> logs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

            GameLevels levels = GameLevels.Instance;

            // Walks the player's logs from the newest end, skipping the current log, and takes the
            // average time of the first log whose level uses the same adaptation type.
            for (int i = logs.Count-1; i >= 0; i--)
            {
                ProtoMiniLog log1 = logs[i];
                if (log == log1)
                    continue;

                GameLevel found = levels.GetLevel(log1.levelName, false);
                if (found != null && found.settings.adaptationSettings.adaptation == this.levelSettings.adaptationSettings.adaptation)
                {
                    choosetime = log1.GetTotalTrialSelectableTime() / log1.trials.Count;
                    break;
                }
            }

            // Faster than the baseline earns GoodSpeed. More than 25% slower (for example, 1300
            // against 1000) gives MoreSpeed when over 90% of answers were correct, and NoRush
            // otherwise. Anything in between gives no speed feedback.
            if (speed < choosetime)
            {
                LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.GoodSpeed, 0);
                feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                feedback.AddGenericGood();
                feedback.AddText(Language.Get("feedback_goodSpeed"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "goodspeed"));
                baseTrialGame.AddLevelFeedback(feedback);
            }
            else if (speed > choosetime * 1.25f)
            {
                if (correctness > 0.90f)
                {
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.MoreSpeed, 3);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    feedback.AddGenericGood();
                    feedback.AddText(Language.Get("feedback_moreSpeed"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "morespeed"));
                    baseTrialGame.AddLevelFeedback(feedback);
                }
                else
                {
                    LevelFeedback feedback = new LevelFeedback(LevelFeedback.LevelFeedbackID.NoRush, 2);
                    feedback.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    feedback.AddText(Language.Get("feedback_noRush"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "norush"));
                    baseTrialGame.AddLevelFeedback(feedback);
                }
            }


        }
    }
}
