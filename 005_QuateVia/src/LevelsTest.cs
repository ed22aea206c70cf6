/*
 * Simulates a hundred level rounds for a fresh player and logs which first targets the adaptation
 * serves. Each round takes the first of four chosen levels and answers up to twenty trials at
 * random with the given correct rate. It ends the level as passed and logs the targets new in that
 * round, and finally logs every distinct target seen.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;

public class LevelsTest : MonoBehaviour
{
    public void StartTest(float correctPercentage)
    {
        int count = 100;

        QuateVia.player.PlayerHandler.CurrentPlayer = new Player(1);

        List<string> start = new List<string>();

        for (int t = 0; t < count; ++t)
        {
            // The chooser is queried anew each round for the same player.
            List<GameLevel> gameLevels = QuateVia.game.GameSettings.levelSelection.levelChooser.FindNextPlayLevels(4, new DefaultGenericModuleChooser());
            List<string> shown = new List<string>();
            GameLevel gameLevel = gameLevels[0];
            Trial trial;

            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(gameLevel);
            adaptation.SetupAdaptation();
            int trialCount = 0;
            while ((trial = adaptation.GetNextTrial()) != null && trialCount < 20)
            {
                // start collects distinct first targets across all rounds; shown keeps only those
                // first seen in this round.
                if (!start.Contains(trial.firstTarget.RichText))
                {
                    start.Add(trial.firstTarget.RichText);
                    shown.Add(trial.firstTarget.RichText);
                }

                List<string> targets = new List<string>();
                targets.Add(trial.firstTarget.RichText);
                List<string> distractors = new List<string>();
                foreach (var distractor in trial.GetDistractors()) { distractors.Add(distractor.RichText); }

                // With correctPercentage 0.8, about four in five trials are answered correctly on
                // the first try. Wrong answers always pick the first distractor, so every trial
                // needs at least one.
                if (Random.Range(0f, 1f) < correctPercentage)
                {
                    adaptation.PlayerSelectedAnswer(trial.firstTarget.RichText, true, 1, targets, distractors, 1);
                    adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
                }
                else
                {
                    adaptation.PlayerSelectedAnswer(distractors[0], false, 1, targets, distractors, 1);
                    adaptation.TrialFinished(TrialResult.Wrong, 1);
                }

                ++trialCount;
            }

            adaptation.EndAdaptation(null, LevelResult.Passed);

            Debug.Log(t + " " + gameLevel.FullName + " " + (shown).ListToString());
        }

        Debug.Log((start).ListToString());
    }
}
