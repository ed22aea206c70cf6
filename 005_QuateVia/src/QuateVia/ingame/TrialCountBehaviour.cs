/*
 * Estimates how many trials a level should contain when the adaptation gives no trial count of its
 * own, and tracks how many remain. Initialize turns the level's time budget and a predicted answer
 * rate into guessedTrialCount. The rate comes from CalculateAnswersPerSecond, which fits a line
 * through the player's recent trial times on comparable levels. That method also stores the
 * wrong-answer share and the mean wrong-answer time that Initialize reads right after calling it.
 * EndTrial and GiveExtraTrial then move trialsPlayed and extraTrials, and GetTrialsLeft combines
 * them with the estimate, so Initialize must run first.
 */
using static CurveFunctions;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.ingame
{
    public class TrialCountBehaviour : BaseBehaviour
    {
        /// <summary>
        /// When above zero, the adaptation's own trial count is used and the time-based estimate is
        /// skipped entirely.
        /// </summary>
        int initialTrialCount;
        int trialsPlayed;

        /// <summary>
        /// At least how many trials should player play during a level.
        /// </summary>
        int guessedTrialCount = 0;

        /// <summary>
        /// How long one trial should last in average.
        /// </summary>
        float expectedAverageTrialActiveTime = 0;

        /// <summary>
        /// Collection stops once the list holds more than this many trials, so at most 41 recent
        /// trials feed the fit.
        /// </summary>
        const int trialsNeededForCalculation = 40;

        /// <summary>
        /// Trials at or under this many seconds are left out of the history.
        /// </summary>
        const float minimumPossibleTrialTime = 0.4f;

        /// <summary>
        /// Lower bound on time per trial, used to cap the guessed count: a 60 s level allows at
        /// most floor(60/2) = 30 trials.
        /// </summary>
        const float minimumGuessedTrialTime = 2;

        bool TrialCountDebug = false;

        /// <summary>
        /// A straight-line fit; the history is padded to at least polynomialDegree + 2 = 3 points
        /// before fitting.
        /// </summary>
        const int polynomialDegree = 1;

        int extraTrials = 0;

        /// <summary>
        /// Both are set as a side effect of CalculateAnswersPerSecond and read by Initialize right
        /// after that call.
        /// </summary>
        float averageWrongAnswerPercentage = 0;
        float averageWrongAnswerTime = 0;

        public void Initialize()
        {
            initialTrialCount = baseModule.adaptation.GetTrialsLeft();

            // Zero or negative means the adaptation gives no count, so the count is estimated from
            // time instead.
            if (initialTrialCount <= 0)
            {
                // The time budget falls back from desired content time to the level timeout, and
                // then to 60 seconds.
                float levelTime = baseModule.currentLevel.settings.passSettings.desiredContentTime;
                if (levelTime <= 0)
                {
                    levelTime = baseModule.currentLevel.settings.passSettings.levelTimeOut;
                }

                if (levelTime <= 0)
                {
                    levelTime = 60;
                }

                // Must run before the wrong-answer check below, because this call sets
                // averageWrongAnswerPercentage and averageWrongAnswerTime.
                float answersPerSecond = CalculateAnswersPerSecond(baseModule.currentLevel.FullName, 3);

                if (answersPerSecond > 0)
                {
                    expectedAverageTrialActiveTime = 1f / answersPerSecond;
                }

                if (baseModule.currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding && averageWrongAnswerPercentage > 0)
                {
                    // Example: 60 s at 0.25 answers/s gives 15 trials. With 25% wrong at 4 s each,
                    // the divisor is 15*4 + 15*0.25*4 = 75, the ratio is 60/75 = 0.8, and the
                    // guess is 12, so time spent on wrong answers lowers the count.
                    int totalTrials = (int)(levelTime * answersPerSecond);
                    float extraTimePerCorrectTrial = totalTrials * expectedAverageTrialActiveTime + totalTrials * averageWrongAnswerPercentage * averageWrongAnswerTime;
                    float totalRatio = levelTime / extraTimePerCorrectTrial;
                    guessedTrialCount = (int)(totalTrials * totalRatio);
                }
                else
                {
                    guessedTrialCount = (int)(levelTime * answersPerSecond);
                }

                // Example without wrong answers: 60 s at 0.25/s gives 15, plus one is 16. The
                // bounds below keep it, since ceil(60/10) = 6 is lower and floor(60/2) = 30 is
                // higher.
                guessedTrialCount += 1;

                // Floor: at least one trial per maximum trial time. Ceiling: at most one trial per
                // minimumGuessedTrialTime.
                guessedTrialCount = Math.Max(Mathf.CeilToInt(levelTime / maximumGuessedTrialTime(baseModule.currentLevel)), guessedTrialCount);
                guessedTrialCount = Math.Min(Mathf.FloorToInt(levelTime / minimumGuessedTrialTime), guessedTrialCount);

                // If desired trial count has been maxed out, cap the trial amount
                if (baseModule.currentLevel.settings.adaptationSettings.maximumTrialCount > 0)
                {
                    guessedTrialCount = Math.Min(guessedTrialCount, baseModule.currentLevel.settings.adaptationSettings.maximumTrialCount);
                }

                if (TrialCountDebug)
                {
                    Debug.Log("Expecting " + answersPerSecond + " answers per second. In " + levelTime + " seconds that means " + guessedTrialCount + " trials.");
                }
            }
        }

        /// <summary>
        /// Walks the player's mini logs from newest to oldest, keeping trials from levels with the
        /// same game module and content type whose time lies strictly between
        /// minimumPossibleTrialTime and the level's maximum trial time; wrong answers are counted
        /// and their times summed along the way.
        /// </summary>
        float CalculateAnswersPerSecond(string levelName, int numberOfLevelsToUse)
        {
            var gameLevels = GameLevels.Instance;
            var currentLevel = gameLevels.GetLevel(levelName, false);

            // An unknown level, or one without settings, gets a fixed rate of one answer per six
            // seconds.
            if (currentLevel == null || currentLevel.settings == null)
            {
                return 1f / 6;
            }

            var miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            var miniTrials = new List<ProtoMiniLogTrial>(trialsNeededForCalculation);

            int wrongCount = 0;
            float wrongTime = 0;

            float maxTime = maximumGuessedTrialTime(baseModule.currentLevel);

            for (int i = miniLogs.Count - 1; i >= 0; i--)
            {
                var miniLog = miniLogs[i];

                var miniLevel = gameLevels.GetLevel(miniLog.levelName, false);

                if (miniLevel != null && miniLevel.settings != null && miniLevel.settings.moduleSettings.gameModule == currentLevel.settings.moduleSettings.gameModule &&
                    miniLevel.settings.analysisSettings.contentType == currentLevel.settings.analysisSettings.contentType)
                {
                    for (int j = miniLog.trials.Count - 1; j >= 0; j--)
                    {
                        var miniLogTrial = miniLog.trials[j];

                        if (miniLogTrial.trialTime > minimumPossibleTrialTime && miniLogTrial.trialTime < maxTime)
                        {
                            if (!miniLogTrial.answerWasCorrect)
                            {
                                wrongCount++;
                                wrongTime += miniLogTrial.trialTime;
                            }

                            miniTrials.Add(miniLogTrial);

                            // This break ends the current log; the matching check after the inner
                            // loop ends the walk over older logs.
                            if (miniTrials.Count > trialsNeededForCalculation)
                            {
                                break;
                            }
                        }
                    }

                    if (miniTrials.Count > trialsNeededForCalculation)
                    {
                        break;
                    }
                }
            }

            // With no usable history, one trial timed at the level's default exposure time is
            // used. After padding all points are equal, so the clamp below returns exactly that
            // time: 12 s for a word level gives 1/12 answers per second.
            if (miniTrials.Count == 0)
            {
                var trial = new ProtoMiniLogTrial();
                trial.trialTime = FindDefaultExposureTime(currentLevel);
                miniTrials.Add(trial);
            }

            // Repeat to meet the minimum
            int lastIndex = miniTrials.Count - 1;

            // Repeats the last collected, and therefore oldest, trial until three points exist.
            while (miniTrials.Count < polynomialDegree + 2)
            {
                miniTrials.Add(miniTrials[lastIndex]);
            }

            // Collection ran newest first; reversing puts the oldest trial at x = 0 and the newest
            // at the highest index.
            miniTrials.Reverse();

            var recordedPoints = new List<PointF>();

            float fastest = miniTrials[0].trialTime;
            float slowest = miniTrials[0].trialTime;

            for (int i = 0; i < miniTrials.Count; i++)
            {
                var trial = miniTrials[i];
                
                recordedPoints.Add(new PointF(i, trial.trialTime));

                if (trial.trialTime < fastest)
                {
                    fastest = trial.trialTime;
                }

                if (trial.trialTime > slowest)
                {
                    slowest = trial.trialTime;
                }
            }

            // x is each trial's position, so passing miniTrials.Count asks for the point one step
            // past the newest trial.
            float polynomialGuess = (float)F(FindPolynomialLeastSquaresFit(recordedPoints, polynomialDegree), miniTrials.Count);

            if (TrialCountDebug)
            {
                float averageTrial = 0;

                for (int i = 0; i < miniTrials.Count; i++)
                {
                    var trial = miniTrials[i];

                    averageTrial += trial.trialTime;

                    Debug.Log("Trial " + i + " time " + trial.trialTime);
                }

                Debug.Log("Average trial time = " + averageTrial / miniTrials.Count);

                Debug.Log("Polynomial guess = " + polynomialGuess);
                Debug.Log("Best recorded answer so far = " + fastest + " from " + miniTrials.Count + " trials");
            }

            // Holds the guess between 90% of the fastest and the slowest recorded time: with times
            // from 3 to 8 s, a fitted 2 s becomes 2.7 s and a fitted 9 s becomes 8 s.
            polynomialGuess = Math.Min(slowest, Math.Max((fastest * 0.9f), polynomialGuess));

            if (TrialCountDebug)
            {
                Debug.Log("Fixed guess = " + polynomialGuess);
            }

            float prediction = 1f / polynomialGuess;

            if (TrialCountDebug)
            {
                Debug.Log("Guessed exposure time: " + polynomialGuess + " Answers per second: " + prediction);
            }

            // The share is taken over the padded list, so duplicated points count in the
            // denominator.
            averageWrongAnswerPercentage = wrongCount / (float)miniTrials.Count;
            averageWrongAnswerTime = wrongTime / wrongCount;

            return prediction;
        }

        /// <summary>
        /// Default time per trial when there is no history: 20 s for writing, 12 s for words or
        /// sentences, 6 s otherwise.
        /// </summary>
        float FindDefaultExposureTime(GameLevel currentLevel)
        {
            if (currentLevel.moduleSettings.gameModule == IngameModule.BaseWritingGame)
            {
                return 20;
            }
            else if (currentLevel.analysisSettings.contentType == ContentType.Words || currentLevel.analysisSettings.contentType == ContentType.Sentences)
            {
                return 12;
            }
            else
            {
                return 6;
            }
        }

        /// <summary>
        /// Upper limit for a recorded trial to be used and for the floor on the trial count; it
        /// uses the same module and content split as the defaults.
        /// </summary>
        float maximumGuessedTrialTime(GameLevel currentLevel)
        {
            if (currentLevel.moduleSettings.gameModule == IngameModule.BaseWritingGame)
            {
                return 30; //Very long because time is measured from beginning of item instead of first touch for writing
            }
            if (currentLevel.analysisSettings.contentType == ContentType.Words || currentLevel.analysisSettings.contentType == ContentType.Sentences)
            {
                return 20;
            }
            else
            {
                return 10;
            }
        }

        /// <summary>
        /// With an adaptation count this defers to the adaptation, which is the only use of
        /// includePracticeTrials. Otherwise it returns guessedTrialCount + extraTrials −
        /// trialsPlayed, which is not clamped and can fall below zero.
        /// </summary>
        internal int GetTrialsLeft(bool includePracticeTrials = true)
        {
            int trialsLeft = 0;

            if (initialTrialCount > 0)
            {
                trialsLeft = baseModule.adaptation.GetTrialsLeft(includePracticeTrials);
            }
            else
            {
                trialsLeft = guessedTrialCount + extraTrials - trialsPlayed;
            }

            return trialsLeft;
        }

        internal void EndTrial(TrialResult result)
        {
            // When only correct trials end the level, any result other than correct on the first
            // try adds one extra trial. Together with the increment below, the trials left then
            // stay the same.
            if (baseModule.currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding && result != TrialResult.CorrectOnFirst)
            {
                GiveExtraTrial();
            }

            trialsPlayed++;

            if (TrialCountDebug)
            {
                Debug.Log("Trials left: " + GetTrialsLeft());
            }
        }

        internal float GetExpectedAverageTrialSelectableTime()
        {
            // Computes the rate on demand when Initialize did not, for example when the adaptation
            // supplied the count. The call also refreshes the wrong-answer fields, and a
            // non-positive rate leaves 0, so the next call tries again.
            if (expectedAverageTrialActiveTime == 0)
            {
                var answersPerSecond = CalculateAnswersPerSecond(baseModule.currentLevel.FullName, 3);

                if (answersPerSecond > 0)
                {
                    expectedAverageTrialActiveTime = 1f / answersPerSecond;
                }
            }

            return expectedAverageTrialActiveTime;
        }

        internal void GiveExtraTrial(int count = 1)
        {
            extraTrials += count;
        }
    }
}
