/*
 * Presents sentences one at a time from a queue whose head is the current trial, with optional
 * shuffling and a limited number of retries. TrialFinished removes the head when it is answered
 * correctly on the first try or when a practice replay ends. It also removes the head after any
 * other result when retries are off; otherwise it counts down triesLeft. When retries run out,
 * GetNextTrialInternal shows the sentence again as a practice trial with the correct answer
 * highlighted.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;
using Random = System.Random;

namespace QuateVia.adaptation
{
public class SentenceAdaptation : AdaptationBase
{
    private List<TrialItem> sentences = new List<TrialItem>();

    private bool fixedOrder;

    /// <summary>
    /// Never reassigned in this class, so exhausted retries always lead to the highlighted practice
    /// trial.
    /// </summary>
    private bool showCorrect = true;

    private int maxTries;
    private int triesLeft;
    /// <summary>
    /// tries counts attempts starting at 1 and is reported as tryCount, while triesLeft counts down
    /// from maxTries.
    /// </summary>
    private int tries;

    private int correctAnswersGiven;

    private bool replayWrongTrials;

    public override Trial GetNextTrialInternal() {
        if (sentences.Count == 0)
        {
            return null;
        }

        Trial trial = new Trial();
        trial.IsMultipleChoice = true;
        TrialItem sentence = null;
        sentence = sentences[0];

        // With maxTries 3, three wrong answers bring triesLeft to 0 and tries to 4. The fourth
        // showing is then a practice trial with tryCount 4, which TrialFinished removes.
        if (triesLeft <= 0 && replayWrongTrials) {
            if (showCorrect) {
                trial.SetHighlightCorrect(true);
                trial.practiceTrial = true;
            } else {
                if (sentences.Count == 0)
                {
                    return null;
                }
                triesLeft = maxTries;
                tries = 1;
            }
        }

        trial.AddItem(sentence);
        trial.tryCount = replayWrongTrials ? tries : 1;
        return trial;
    }

    public override int GetTrialsLeft(bool includePracticeTrials = true) {
        return sentences.Count;
    }

    public override void SetContent(IList<string> content)
    {
        sentences = new List<TrialItem>(content.Count);
        foreach (string sentenceText in content)
        {
            TrialItem sentence = new TrialItem(sentenceText, sentenceText, null);
            sentences.Add(sentence);
        }
        // Shuffling depends on fixedOrder, which SetupAdaptation sets, so SetupAdaptation must run
        // first for a fixed order to hold.
        if (!fixedOrder)
        {
            sentences.Shuffle();
        }
    }

    public override void SetupAdaptation()
    {
        // These defaults are passed as fallbacks to GetAdaptationParam; replayWrongTrials falls
        // back to its field default, false.
        fixedOrder = false;
        maxTries = 3;

        fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);
        maxTries = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, maxTries);
        replayWrongTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.repeatWrongTrials, replayWrongTrials);

        triesLeft = maxTries;
        tries = 1;
    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
    {
        // A canceled trial keeps the sentence at the head and restarts its retry count.
        if (trialResult == TrialResult.Canceled) {
            triesLeft = maxTries;
            tries = 1;
            return;
        }
        if (this.activeTrial.practiceTrial) {
            triesLeft = maxTries;
            tries = 1;
            sentences.RemoveAt(0);
            return;
        }
        if (trialResult == TrialResult.CorrectOnFirst) {
            correctAnswersGiven++;
            triesLeft = maxTries;
            tries = 1;
            sentences.RemoveAt(0);
            return;
        }

        // Any result other than CorrectOnFirst, including a correct answer on a later try, spends
        // a try.
        this.triesLeft--;
        tries++;

        if (!replayWrongTrials) {
            sentences.RemoveAt(0);
            tries = 1;
            triesLeft = maxTries;
        }
    }

    public enum AdaptationParams
    {
        [TemplateAttribute(typeof(bool))] fixedOrder,
        [TemplateAttribute(typeof(bool))] playItemSounds,
        [TemplateAttribute(typeof(int))] tries,
        [TemplateAttribute(typeof(bool))] repeatWrongTrials,
    }
}

}
