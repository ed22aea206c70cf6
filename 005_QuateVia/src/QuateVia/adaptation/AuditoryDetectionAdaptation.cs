/*
 * Finds the faintest stimulus the player still hears. The content lists one sound a line, by
 * stimulus level: the first line is the sound without the stimulus, line k the sound carrying it
 * at level k. Each trial pairs the level's sound (the target) with the plain one in random order.
 * A PsiModel picks the most informative level for the next trial and takes in every first answer,
 * so correct answers lower the threshold estimate and the levels asked, wrong answers raise them.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game.Logging;
using QuateVia.ingame;
using UnityEngine;

public class AuditoryDetectionAdaptation : AdaptationBase
{
    public enum AdaptationParams
    {
        [Template(typeof(bool))] useTestSounds
    }

    /// <summary>
    /// The psychometric function of a two-choice trial starts at guessing (0.5) and tops out just
    /// below 1, allowing for a lapse now and then.
    /// </summary>
    private const double GuessRate = 0.5;
    private const double LapseRate = 0.02;

    private List<string> sounds = new List<string>();
    private PsiModel model;
    private int trialsLeft;

    /// <summary>
    /// Level of the trial now in play; 0 until the first trial is built.
    /// </summary>
    public int stimulusLevel { get; private set; }

    public bool UseTestSounds { get; private set; }

    public override void SetupAdaptation()
    {
        trialsLeft = levelSettings.adaptationSettings.trialCount;
        UseTestSounds = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.useTestSounds, false);
    }

    public override void SetContent(IList<string> content)
    {
        sounds.Clear();
        if (content != null)
        {
            foreach (string line in content)
            {
                string sound = line.Trim();
                if (sound.Length > 0 && !sound.StartsWith(";") && !sound.StartsWith("//"))
                {
                    sounds.Add(sound);
                }
            }
        }
        if (sounds.Count < 2)
        {
            Debug.LogError("Auditory detection needs a plain sound and at least one stimulus level, got " + sounds.Count + " sounds.");
            model = null;
            return;
        }

        int levels = sounds.Count - 1;
        double[] xvals = new double[levels];
        for (int i = 0; i < levels; i++)
        {
            xvals[i] = i + 1;
        }
        // Thresholds over the whole level range, slopes from shallow to steep.
        model = new PsiModel(xvals, 1, Mathf.Max(2, levels), 20, 0.5, 10, 10, GuessRate, LapseRate);
    }

    public override int GetTrialsLeft(bool includePracticeTrials = true)
    {
        return model == null ? 0 : trialsLeft;
    }

    public override Trial GetNextTrialInternal()
    {
        if (model == null || trialsLeft <= 0)
        {
            return null;
        }

        stimulusLevel = Mathf.Max(1, (int)model.getBestX());

        Trial trial = new Trial();
        trial.AddItem(CreateItem(sounds[stimulusLevel], true));
        trial.AddItem(CreateItem(sounds[0], false));
        trial.Items.Shuffle();
        return trial;
    }

    private TrialItem CreateItem(string sound, bool target)
    {
        TrialItem item = new TrialItem(sound, string.Empty);
        item.presetSoundName = sound;
        item.SoundFolder = levelSettings.trialSettings.soundFolder;
        item.isTarget = target;
        return item;
    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
    {
        if (model == null || trialResult == TrialResult.Canceled || stimulusLevel < 1)
        {
            return;
        }
        model.update(stimulusLevel, trialResult == TrialResult.CorrectOnFirst ? 1 : 0);
        if (trialsLeft > 0)
        {
            trialsLeft--;
        }
    }

    /// <summary>
    /// The level asked and where the model puts the player's threshold and slope now.
    /// </summary>
    public List<LogEventParameter> GetTrialAdaptationParams(TrialResult trialResult)
    {
        if (model == null)
        {
            return null;
        }
        return new List<LogEventParameter>
        {
            new LogEventParameter("stimulusLevel", stimulusLevel.ToString()),
            new LogEventParameter("trialResult", trialResult.ToString()),
            new LogEventParameter("threshold", model.mean(0).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)),
            new LogEventParameter("slope", model.mean(1).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)),
        };
    }
}
