/*
 * Runs a matching exercise over comma-separated content lines such as word pairs. SetContent
 * shuffles the lines and limits the trial count to the number of lines. GetNextTrialInternal
 * builds a trial holding every part of the first initialTrialCount lines, optionally shuffling the
 * parts within each line. SetupAdaptation must run before SetContent, because SetContent reads the
 * trial count that SetupAdaptation sets. Answers are not scored here; each finished, non-cancelled
 * trial only lowers the count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using QuateVia.Protobuf.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.ui;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.player;
namespace QuateVia.adaptation
{
    public class EkapeliAlkuSynonymAdaptation : AdaptationBase
    {
        private int trialsLeft = -1;
        public ItemCase letterCaseSetting;
        private Trial trial;
        private IList<string> content;
        private bool randomLeftRight = true;

        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            RandomLeftRight
        }

        int initialTrialCount = 0;

        public override Trial GetNextTrialInternal()
        {
            trial = new Trial();
            for (int j = 0; j < initialTrialCount; j++)
            {

                    string[] firstParts = content[j].Split(',');
                    // When RandomLeftRight is on, the order of the parts within each line is
                    // shuffled; the line order stays as SetContent left it.
                    if(randomLeftRight)
                    firstParts.Shuffle<string>();


                    foreach (string tempWord in firstParts)
                    {
                        string words = tempWord.Trim();
                        // Parts are trimmed; the first argument keeps the original case, and the
                        // second gets the player's letter case.
                        TrialItem trialItem = new TrialItem(words, HandleCase(words, this.letterCaseSetting));
                        trial.AddItem(trialItem);
                    }
            }

            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetupAdaptation()
        {
            trialsLeft = levelSettings.adaptationSettings.trialCount;

            // Trial counts outside 1–10 fall back to 5.
            if (trialsLeft <= 0 || trialsLeft > 10)
            {
                trialsLeft = 5;
            }

            this.letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();

            randomLeftRight = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.RandomLeftRight, true);
        }

        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
                return;

                trialsLeft--;
        }

        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {

        }


        public override void SetContent(IList<string> contentIn)
        {
            this.content = contentIn;

            // The list passed in is kept as the same object, not copied, and is shuffled.
            this.content.Shuffle<string>();

            // For example, 5 trials with 3 lines gives 3. If SetupAdaptation has not run,
            // trialsLeft is still -1, so initialTrialCount is -1 and the trial is built with no
            // items.
            trialsLeft = Math.Min(trialsLeft, content.Count);
            initialTrialCount = trialsLeft;
        }

        public override bool IsTrialDifficultySupported()
        {
            return false;
        }
    }
}
