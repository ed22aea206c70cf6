/*
 * Runs one true/false questionnaire trial whose two answer buttons come from the module. When the
 * module asks for it, the module's time-out timer is paused between trials by switching
 * pauseTimeOutTimer on the trial's active and ending events. A wrong answer with EndShowCorrect
 * feedback makes EndTrial leave the correct button where it is and raise levelAnimPlaying for one
 * second. PlayTrialEndAnimationRoutine waits for that flag to drop, then fades both buttons and
 * clears the question text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.ui;
using TMPro;
using UnityEngine.UI;
using QuateVia.game.Logging;
using QuateVia.player;
using QuateVia.sound;

public class QuestionnaireTrialBehaviour : BaseTrialBehaviour
{
	/// <summary>
	/// True only when every button is clickable; the setter gives both buttons the same value.
	/// </summary>
	public bool AreItemsClickable
	{
		get {
			foreach (TrialQuestionnaireObject button in buttons) 
				if (!button.gameObject.IsClickable()) return false;
			return true;
		}
		private set
		{
			foreach (TrialQuestionnaireObject button in buttons) 
				button.gameObject.SetClickable(value);
		}
	}
	private QuestionnaireGame _module;
	private TrialQuestionnaireObject[] buttons;
	public QuestionnaireGame Module
	{
		get
		{
			// Casts baseModule once and caches it; the cast throws InvalidCastException if the
			// module is not a QuestionnaireGame.
			if (_module == null)
			{
				_module = (QuestionnaireGame)baseModule;
			}
			return _module;
		}
	}
    protected override void Awake()
    {
        base.Awake();
		trialEvents.TrialEndingEvent += HandleTrialEndingEvent;
		trialEvents.TrialActiveEvent += HandleTrialStartedEvent;
		// Reads Module here, so baseModule has to be available once base.Awake has run.
		buttons = new TrialQuestionnaireObject[]{	Module.trueButton.GetComponent<TrialQuestionnaireObject>(),
												Module.falseButton.GetComponent<TrialQuestionnaireObject>()};
	}
	private void HandleTrialStartedEvent()
	{
		if (Module.PauseTimeOutTimerWhenTrialIsNotActive)
		{
			baseModule.pauseTimeOutTimer = false;
		}
	}
	private void HandleTrialEndingEvent () {
		if (Module.PauseTimeOutTimerWhenTrialIsNotActive)
		{
			baseModule.pauseTimeOutTimer = true;
		}
	}
    protected internal override void EndTrial()
    {
        List<BaseTrialObject> toEnd = new List<BaseTrialObject>(buttons);
        if (feedback.wrong == TrialWrongFeedback.EndShowCorrect && Module.trialResult == TrialResult.Wrong)
        {
            // Walks backwards so RemoveAt does not shift entries still to be checked; the correct
            // button is left out of toEnd and keeps its place on screen.
            for (int i = toEnd.Count - 1; i >= 0; i--)
            {
                if (toEnd[i].Item != null && toEnd[i].Item.isTarget)
                {
                    toEnd.RemoveAt(i);
                }
            }
            Module.levelAnimPlaying = true;
            // Clears the flag after one second, which ends the wait in
            // PlayTrialEndAnimationRoutine.
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                Module.levelAnimPlaying = false;
            }, 1f);
        }
        foreach (BaseTrialObject trialObject in toEnd)
        {
            baseModule.trialItemFactory.SetTrialItemParent(trialObject.transform, false, true);
        }

        base.EndTrial();
    }
    protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
        while (Module.levelAnimPlaying)
        {
            yield return null;
        }
        List<BaseTrialObject> toEnd = new List<BaseTrialObject>(buttons);
        foreach (BaseTrialObject trialObject in toEnd) {
            float delay = 0;
            // The correct answer starts fading one second after the other button, so it stays
            // visible after a wrong answer.
            if (trialObject.Item != null && trialObject.Item.isTarget && (feedback.wrong == TrialWrongFeedback.EndShowCorrect))
            {
                delay = 1;
            }
            baseModule.trialItemFactory.SetTrialItemParent(trialObject.transform, false, true);
            baseModule.FadeAndResetTrialItem(trialObject.gameObject, false, 0, delay);
        }

        Module.QuestionText = null;
        yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
    }
}
