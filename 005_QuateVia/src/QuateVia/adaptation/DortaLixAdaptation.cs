/*
 * Runs a level on one DortaLixDimension built from the level's content, letters or words (the
 * dimension tells which). The dimension picks easy or hard targets from the recent success rate
 * and its distractor generator fills the choices; this class carries answers back to it and counts
 * the trials, a negative trial count meaning the level runs until the game ends it. Irregular
 * spellings (levels/irregular1.txt and irregular2.txt) are loaded with the content, so a target
 * that follows an irregular word avoids the letters that word confuses.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;

public class DortaLixAdaptation : AdaptationBase
{
    /// <summary>
    /// How many not-yet-known entries the dimension picks hard targets among.
    /// </summary>
    private const int TargetsForHard = 3;
    private const int MinDistractors = 1;

    private DortaLixDimension dimension;
    private TargetSelector targetSelector = new TargetSelector();
    private ContentRegularityType lastTrialType = ContentRegularityType.TYPE_REGULAR;
    private int trialsLeft;
    private bool answered;

    public override void SetupAdaptation()
    {
        trialsLeft = levelSettings.adaptationSettings.trialCount;
        if (trialsLeft < 0)
        {
            trialsLeft = int.MaxValue;
        }
    }

    public override void SetContent(IList<string> content)
    {
        DortaLixDimension.LoadIrregularMaps();
        dimension = new DortaLixDimension(0, levelSettings.adaptationSettings.maxItems, TargetsForHard, MinDistractors, -1,
            level.FullName, content == null ? string.Empty : string.Join("\n", content), targetSelector, false, false,
            ContentRegularityType.TYPE_REGULAR);
    }

    public override int GetTrialsLeft(bool includePracticeTrials = true)
    {
        return trialsLeft;
    }

    public override Trial GetNextTrialInternal()
    {
        if (trialsLeft <= 0)
        {
            return null;
        }
        Trial trial = dimension.getNextTrial(lastTrialType);
        if (trial == null)
        {
            return null;
        }
        trial.ItemCase = GetItemCase();
        trial.Items.Shuffle();
        lastTrialType = DortaLixDimension.classifyWordType(trial.firstTarget.name);
        answered = false;
        return trial;
    }

    /// <summary>
    /// Only the first answer of a trial moves the target's knowledge.
    /// </summary>
    public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
    {
        if (answered)
        {
            return;
        }
        answered = true;
        AdjustReliability(ref reliabilityMultiplier, reactionTime);
        dimension.playerSelectedSomething(selectedItem, true,
            CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count));
    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
    {
        if (trialResult == TrialResult.Canceled || activeTrial == null)
        {
            return;
        }
        dimension.trialFinished(trialResult, true, activeTrial.Items.Count, 0);
        if (trialsLeft > 0 && trialsLeft != int.MaxValue)
        {
            trialsLeft--;
        }
    }
}
