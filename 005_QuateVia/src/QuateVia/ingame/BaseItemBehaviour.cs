/*
 * Turns a tap on a trial item into a scored answer. ItemClicked reads the tapped object's target
 * flag, records the result, refreshes the lists of visible right and wrong answers, raises
 * selection events and reports the choice to the adaptation engine before branching to the correct
 * or wrong path. The correct path fades or marks the item and ends the trial once no clickable
 * target remains. The wrong path locks every item and then follows the configured wrong-answer
 * feedback mode. Several modes run as coroutines or scheduled events that set trialAnimPlaying and
 * later call AfterWrongAnswersFaded or EnableItemsAfterDelay, which make items clickable again.
 */
using System;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using QuateVia.adaptation;
using TMPro;

namespace QuateVia.ingame
{
    /// <summary>
    /// Only one of these components is allowed per GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class BaseItemBehaviour : BaseBehaviour
    {
        [Header("BaseItemBehaviour")]
        public bool pulse = true;
        /// <summary>
        /// When false, the DisableAnswer mode does not start EnableItemsAfterDelay and
        /// MakePlayerClickCorrect does not schedule AfterWrongAnswersFaded, so nothing in this
        /// class makes the items clickable again on those paths.
        /// </summary>
        protected bool scheduleEvents = true;
        /// <summary>
        /// The public field and the itemEvents property expose the same instance.
        /// </summary>
        public ItemEvents _itemEvents = new ItemEvents();

        /// <summary>
        /// Both lists stay null until the first click, then are cleared and refilled by
        /// SetVisibleAnswers on every click and passed to the adaptation engine.
        /// </summary>
        protected List<string> correctAnswers;
        protected List<string> wrongAnswers;

        [Tooltip("Persistent items are not faded out after clicking.")]
        public bool persistentItems;

        public ItemEvents itemEvents
        {
            get
            {
                return this._itemEvents;
            }
        }

        /// <summary>
        /// The two checks only log an error; the click is still scored and handled. The sender is
        /// expected to carry a BaseTrialObject whose Item says whether it is a target.
        /// </summary>
        internal virtual void ItemClicked(QuateVia.game.BaseEvent e)
        {
            if (baseModule.activeTrial == null)
                Debug.LogError("Clicked item but trial is null!");

            if (baseModule.levelEnded)
                Debug.LogError("Clicked item after level end!");

            GameObject clickedObject = e.sender;

            BaseTrialObject trialObject = clickedObject.GetComponent<BaseTrialObject>();
            bool answerWasCorrect = trialObject.Item.isTarget;

            // Restores the label's full opacity before any feedback runs.
            if (trialObject.text != null)
                trialObject.text.alpha = 1f;

            baseModule.UpdateTrialResult(answerWasCorrect);

            // Runs before the correct or wrong handler, so the lists describe the items on screen
            // at the moment of the choice, before this click fades or disables anything.
            SetVisibleAnswers();
            NotifySelection(trialObject, answerWasCorrect);

            // Reaction time is read from the trial clock now, after scoring; the weight argument
            // is always 1f here.
            baseModule.adaptation.PlayerSelectedAnswer(trialObject.Item.loggingName, answerWasCorrect, 1f, correctAnswers, wrongAnswers, GetReactionTime());

            if (answerWasCorrect)
            {
                CorrectItemClicked(clickedObject);
            }
            else
            {
                WrongItemClicked(clickedObject);
            }
        }

        /// <summary>
        /// Raises two events: the first carries only the logging name, the second carries the trial
        /// object itself.
        /// </summary>
        protected virtual void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
        {
            this.itemEvents.InvokeTrialSelectedEvent(trialObject.Item.loggingName, answerWasCorrect);
            this.itemEvents.InvokeItemSelectedEvent(trialObject, answerWasCorrect);
        }

        /// <summary>
        /// Guard: if no target is still clickable, the trial ends without feedback. Otherwise every
        /// item is locked first, so each feedback mode below must later make items clickable again
        /// or end the trial. A mode not listed here leaves the items locked.
        /// </summary>
        protected virtual void HandleWrongAnswer(GameObject clickedObject)
        {
            if (!this.HasMoreCorrectAnswers())
            {
                Debug.LogError("How did we click a wrong answer without any correct ones left?");
                baseModule.trialBehaviour.EndTrial();
                return;
            }

            baseModule.trialBehaviour.SetTrialItemsClickable(false);

            BaseTrialObject trialObject = clickedObject.GetComponent<BaseTrialObject>();
            switch (baseModule.trialBehaviour.feedback.wrong)
            {
                // Fades the wrong item and ends the trial at once.
                case TrialWrongFeedback.EndNoFeedback:
                    this.DisableTrialItem(trialObject, 0.6f, 0f);
                    baseModule.trialBehaviour.EndTrial();
                    break;

                // Fades the wrong item; the forced-correct step runs only when the wrong-click
                // limit is met, as MakePlayerClickCorrectWhenLimitReached checks.
                case TrialWrongFeedback.ForceCorrect:
                    this.DisableTrialItem(trialObject, 0.6f, 0f);
                    this.MakePlayerClickCorrectWhenLimitReached();
                    break;

                // The coroutine marks and disables the wrong item itself, plays its sound, and
                // only then fades it.
                case TrialWrongFeedback.RepeatWrongForceCorrect:
                    StartCoroutine(this.RepeatWrongSelectionAndForceCorrectAnswer(trialObject));
                    break;

                // The wrong item is marked with the wrong sprite and tint while it fades, then the
                // targets are revealed and the trial ends.
                case TrialWrongFeedback.EndShowCorrect:
                    this.DisableTrialItem(trialObject, 0.6f, 0f);
                    this.MarkSelectedItem(trialObject);
                    StartCoroutine(this.ShowCorrectAnswersAndEndTrial());
                    break;

                // Only the chosen item is removed; after defaultWaitAfterWrong seconds the
                // remaining items become clickable again.
                case TrialWrongFeedback.DisableAnswer:
                    this.MarkSelectedItem(trialObject);
                    this.DisableTrialItem(trialObject, 0.6f, 0f);
                    if (scheduleEvents)
                        StartCoroutine(this.EnableItemsAfterDelay(GameSettings.generalSettings.defaultWaitAfterWrong));
                    break;
            }
        }

        /// <summary>
        /// A delay of zero or less skips the wait, so clicking is restored in the same frame. The
        /// instruction is replayed only after the items are clickable again.
        /// </summary>
        protected virtual IEnumerator EnableItemsAfterDelay(float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            baseModule.trialBehaviour.SetTrialItemsClickable(true);
            if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
            {
                baseModule.PlayTrialInstruction(0f, null, false);
            }
        }

        /// <summary>
        /// Returns true as soon as one active trial object is a target whose canClick is still set.
        /// canClick is cleared on correct clicks and by DisableTrialItem, so this counts unanswered
        /// targets: with three targets, after two correct clicks it is true, after the third it is
        /// false. Scenes without a trial item factory must override this, or it throws.
        /// </summary>
        public virtual bool HasMoreCorrectAnswers()
        {
            if (baseModule.trialItemFactory != null)
            {
                List<BaseTrialObject> trialObjects = baseModule.trialItemFactory.activeTrialObjects;
                foreach (BaseTrialObject trialObject in trialObjects)
                {
                    if (trialObject.Item != null && trialObject.Item.isTarget && trialObject.Item.canClick)
                        return true;
                }
                return false;
            }
            else
            {
                throw new InvalidOperationException(SceneManager.GetActiveScene().name + " does not have ItemFactory and doesn't override BaseItemBehaviour.HasMoreCorrectAnswers");
            }
        }

        /// <summary>
        /// canClick is cleared before HandleCorrectAnswer runs, so HasMoreCorrectAnswers no longer
        /// counts this item. With the order reversed, the last correct click would not end the
        /// trial.
        /// </summary>
        protected internal virtual void CorrectItemClicked(GameObject gameItem)
        {
            this.SetCanClickItem(gameItem.GetComponent<BaseTrialObject>(), false);
            gameItem.SetClickable(false);
            baseModule.CorrectClicked(gameItem, 1, true, default(Vector3), true);
            this.HandleCorrectAnswer(gameItem.GetComponent<BaseTrialObject>());
        }

        /// <summary>
        /// NoFeedback fades the item, ShowCorrect leaves it visible and marks it, and any other
        /// value does neither. The end-of-trial check runs in every case.
        /// </summary>
        protected void HandleCorrectAnswer(BaseTrialObject itemObject)
        {
            switch (baseModule.trialBehaviour.feedback.correct)
            {
                case TrialCorrectFeedback.NoFeedback:
                    this.DisableTrialItem(itemObject, 0.6f, 0f);
                    break;

                case TrialCorrectFeedback.ShowCorrect:
                    this.MarkSelectedItem(itemObject);
                    break;
            }

            // The trial ends after the last target is answered; the correct sound is queued only
            // after EndTrial and only if one is set and the setting asks for it.
            if (!this.HasMoreCorrectAnswers())
            {
                baseModule.trialBehaviour.EndTrial();
                if (baseModule.trialBehaviour.feedback.repeatSoundAfterCorrect && baseModule.OnCorrectSound != null)
                    baseModule.trialSoundEngine.LoadAndQueueSound(baseModule.OnCorrectSound, null, null, 0.3f, 2);
            }
        }

        /// <summary>
        /// Only a SpriteItemFactory gets the visual change: targets get correctSprite and a
        /// greenish back colour (0.9, 1, 0.9), distractors get wrongSprite and a reddish one (1,
        /// 0.9, 0.9). Both set IgnoreDisabledGreyout. Other factories get only the pulse on
        /// targets.
        /// </summary>
        protected virtual void MarkSelectedItem(BaseTrialObject trialObject)
        {
            if (trialObject != null && trialObject.Item != null)
            {
                if (trialObject.Item.isTarget)
                {
                    if (baseModule.trialItemFactory != null && baseModule.trialItemFactory is SpriteItemFactory)
                    {
                        SpriteItemFactory spriteItemFactory = baseModule.trialItemFactory as SpriteItemFactory;
                        if (spriteItemFactory != null)
                        {
                            SpriteRenderer sp = trialObject.GetComponent<SpriteRenderer>();
                            if (sp != null)
                            {
                                sp.sprite = spriteItemFactory.correctSprite;
                            }
                        }
                        if (trialObject is SpriteTrialObject)
                        {
                            ((SpriteTrialObject)trialObject).IgnoreDisabledGreyout = true;
                            ((SpriteTrialObject)trialObject).BackSpriteColor = new Color(0.9f, 1f, 0.9f);
                        }
                    }

                    if (pulse)
                        trialObject.gameObject.StartPulseAnimation();
                }
                else
                {
                    if (baseModule.trialItemFactory != null && baseModule.trialItemFactory is SpriteItemFactory)
                    {
                        SpriteItemFactory spriteItemFactory = baseModule.trialItemFactory as SpriteItemFactory;
                        if (spriteItemFactory != null)
                        {
                            SpriteRenderer sp = trialObject.GetComponent<SpriteRenderer>();
                            if (sp != null)
                            {
                                sp.sprite = spriteItemFactory.wrongSprite;

                            }
                        }
                        if (trialObject is SpriteTrialObject)
                        {
                            ((SpriteTrialObject)trialObject).IgnoreDisabledGreyout = true;
                            ((SpriteTrialObject)trialObject).BackSpriteColor = new Color(1f, 0.9f, 0.9f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The module is told about the wrong click before any feedback mode runs, so the
        /// wrong-click count read in MakePlayerClickCorrectWhenLimitReached comes after this call.
        /// </summary>
        protected internal virtual void WrongItemClicked(GameObject gameItem)
        {
            baseModule.WrongClicked(gameItem, true, default(Vector3), true);
            HandleWrongAnswer(gameItem);
        }

        /// <summary>
        /// Clears canClick, reparents the item through the factory and sets it DISABLED. It then
        /// fades it after delay seconds over fadeTime seconds unless persistentItems is set. It
        /// needs baseModule.trialItemFactory to be non-null.
        /// </summary>
        protected internal virtual void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0.0f)
        {
            this.SetCanClickItem(itemObject, false);
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
            itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            if (!persistentItems)
                baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, fadeTime, delay);
        }

        /// <summary>
        /// Does nothing when the object or its Item is null.
        /// </summary>
        protected void SetCanClickItem(BaseTrialObject itemObject, bool value)
        {
            if (itemObject != null && itemObject.Item != null)
                itemObject.Item.canClick = value;
        }

        /// <summary>
        /// Ends the trial first and holds trialAnimPlaying true until DisableTrialItemsRoutine
        /// clears it. Active targets are collected and distractors are faded unless
        /// CanAutoDisableDistractor refuses. After one second the targets fade either once the
        /// instruction callback runs plus one more second, or after 1.5 seconds.
        /// </summary>
        protected virtual IEnumerator ShowCorrectAnswersAndEndTrial()
        {
            baseModule.trialBehaviour.trialAnimPlaying = true;
            baseModule.trialBehaviour.EndTrial();

            if (baseModule.trialItemFactory != null && baseModule.trialItemFactory.activeTrialObjects.Count > 0)
            {
                List<BaseTrialObject> correctTrialObjects = new List<BaseTrialObject>();
                for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
                {
                    BaseTrialObject trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
                    if (trialObject != null && trialObject.gameObject.activeSelf)
                    {
                        if (trialObject.Item != null && trialObject.Item.isTarget)
                        {
                            correctTrialObjects.Add(trialObject);
                        }
                        else if (this.CanAutoDisableDistractor(trialObject))
                        {
                            this.DisableTrialItem(trialObject, 0.6f, 0f);
                        }
                    }
                }

                // An empty list only logs a warning; the routine still waits and then clears
                // trialAnimPlaying with nothing to fade.
                if (correctTrialObjects.Count <= 0)
                    Debug.LogWarning("No correct items!");

                yield return new WaitForSeconds(1f);

                if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
                {
                    // The callback passed to PlayTrialInstruction starts the fade of the collected
                    // targets.
                    baseModule.PlayTrialInstruction(0f, (QueuedSound sound) =>
                    {
                        StartCoroutine(this.DisableTrialItemsRoutine(correctTrialObjects, 1f));
                    }, false);
                }
                else
                {
                    StartCoroutine(this.DisableTrialItemsRoutine(correctTrialObjects, 1.5f));
                }

            }
        }

        /// <summary>
        /// Fades every listed item over 0.6 seconds with no extra delay, then clears
        /// trialAnimPlaying for the routine that set it.
        /// </summary>
        protected virtual IEnumerator DisableTrialItemsRoutine(List<BaseTrialObject> trialObjects, float wait)
        {
            if (wait > 0f)
            {
                yield return new WaitForSeconds(wait);
            }
            float defaultFade = 0.6f;
            for (int i = 0; i < trialObjects.Count; i++)
            {
                BaseTrialObject trialObject = trialObjects[i];
                this.DisableTrialItem(trialObject, defaultFade, 0f);
            }
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }

        /// <summary>
        /// The wrong item is marked, made unclickable and set DISABLED, but it stays on screen
        /// until its sound ends. The scan skips MODEL items and the wrong item itself. It fades
        /// distractors and only records whether a target remains.
        /// </summary>
        protected virtual IEnumerator RepeatWrongSelectionAndForceCorrectAnswer(BaseTrialObject wrongItem)
        {
            this.MarkSelectedItem(wrongItem);
            this.SetCanClickItem(wrongItem, false);
            wrongItem.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            bool gotTarget = false;

            if ((baseModule.trialItemFactory != null) && (baseModule.GetActiveIngameObjectsCount() > 0))
            {
                for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
                {
                    BaseTrialObject trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
                    if ((trialObject.gameObject.activeSelf) && (trialObject.Item != null) && (trialObject.Item.itemType != ItemType.MODEL) && (trialObject != wrongItem))
                    {
                        if (trialObject.Item.isTarget)
                        {
                            gotTarget = true;
                        }
                        else if(this.CanAutoDisableDistractor(trialObject))
                        {
                            this.DisableTrialItem(trialObject, 0.6f, 0f);
                        }
                    }
                }
            }
            // The item sound is set up on demand; if it still has none, a fixed one-second pause
            // is used instead.
            if (!wrongItem.Item.HasItemSound)
                wrongItem.Item.InitItemSound(false);

            if (wrongItem.Item.HasItemSound)
            {
                baseModule.trialSoundEngine.QueueSound(wrongItem.SoundClip, null, null, 0f, 2, 128);
                // Polls every frame until the sound engine is idle, so any other queued sound also
                // extends the wait.
                while (baseModule.trialSoundEngine.IsPlaying())
                {
                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }
            // The wrong item then fades over 0.6 seconds after a further one-second delay.
            // Clicking comes back two seconds later through AfterWrongAnswersFaded, and only if a
            // target is left.
            baseModule.FadeAndResetTrialItem(wrongItem.gameObject, false, 0.6f, 1f);
            if (gotTarget)
            {
                baseModule.trialBehaviour.trialAnimPlaying = true;
                EventScheduler.Instance.ScheduleEvent(new ScheduledEventMethod(AfterWrongAnswersFaded), 2f);
            }
            else
            {
                Debug.LogError("No correct answers left!");
                baseModule.trialBehaviour.EndTrial();
            }
        }

        /// <summary>
        /// Fades every active non-MODEL distractor that CanAutoDisableDistractor allows and leaves
        /// the targets. If the factory is missing or no in-game object is active, nothing happens
        /// and the items stay locked.
        /// </summary>
        protected internal virtual void MakePlayerClickCorrect()
        {
            bool gotTarget = false;
            if ((baseModule.trialItemFactory != null) && (baseModule.GetActiveIngameObjectsCount() > 0))
            {
                for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
                {
                    BaseTrialObject trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
                    if ((trialObject.gameObject.activeSelf) && (trialObject.Item != null) && (trialObject.Item.itemType != ItemType.MODEL))
                    {
                        if (trialObject.Item.isTarget)
                        {
                            gotTarget = true;
                        }
                        else if (this.CanAutoDisableDistractor(trialObject))
                        {
                            this.DisableTrialItem(trialObject, 0.6f, 0f);
                        }
                    }
                }

                if (gotTarget)
                {
                    if (scheduleEvents)
                        this.ScheduleForceCorrectAfterWrong();
                }
                else
                {
                    Debug.LogError("No correct answers left!");
                    baseModule.trialBehaviour.EndTrial();
                }
            }
        }

        /// <summary>
        /// trialAnimPlaying stays true until AfterWrongAnswersFaded runs defaultWaitAfterWrong
        /// seconds later.
        /// </summary>
        protected virtual void ScheduleForceCorrectAfterWrong()
        {
            baseModule.trialBehaviour.trialAnimPlaying = true;
            EventScheduler.Instance.ScheduleEvent(new ScheduledEventMethod(AfterWrongAnswersFaded), GameSettings.generalSettings.defaultWaitAfterWrong);

        }

        /// <summary>
        /// Override point for keeping some distractors on screen during the reveal or
        /// forced-correct steps; the base version lets all of them be faded.
        /// </summary>
        protected virtual bool CanAutoDisableDistractor(BaseTrialObject trialObject)
        {
            return true;
        }

        /// <summary>
        /// Shared end point of both forced-correct paths: it unlocks the items, clears
        /// trialAnimPlaying and replays the stimuli if the settings ask for it.
        /// </summary>
        public void AfterWrongAnswersFaded()
        {
            baseModule.trialBehaviour.SetTrialItemsClickable(true);
            baseModule.trialBehaviour.trialAnimPlaying = false;

            if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
                baseModule.ReplayStimuliInternal();
        }

        /// <summary>
        /// A limit of zero or less forces the correct answer on the first wrong click. With a limit
        /// of 3, wrong counts 1 and 2 do nothing and count 3 starts MakePlayerClickCorrect.
        /// </summary>
        protected virtual void MakePlayerClickCorrectWhenLimitReached()
        {
            if (baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect <= 0 || 
                (baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect > 0 && 
                baseModule.wrongAnswerClickedTimesOnTrial >= baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect))
            {
                this.MakePlayerClickCorrect();
            }
        }

        /// <summary>
        /// The same list instances are kept across clicks and cleared rather than replaced, so
        /// correctAnswers and wrongAnswers always hold only the current click's snapshot.
        /// </summary>
        public virtual void SetVisibleAnswers()
        {
            if (this.correctAnswers == null)
            {
                this.correctAnswers = new List<string>();
            }
            else
            {
                this.correctAnswers.Clear();
            }

            if (this.wrongAnswers == null)
            {
                this.wrongAnswers = new List<string>();
            }
            else
            {
                this.wrongAnswers.Clear();
            }
            this.GetVisibleAnswers(this.correctAnswers, this.wrongAnswers);
        }

        /// <summary>
        /// Splits the RichText of each active item by its target flag. An item counts while its
        /// GameObject is active, whatever its ItemState. Without a factory it only logs an error
        /// and leaves the lists empty.
        /// </summary>
        public virtual void GetVisibleAnswers(List<string> correctItems, List<string> wrongItems)
        {
            if (baseModule.trialItemFactory != null)
            {
                for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
                {
                    BaseTrialObject trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
                    if (trialObject.gameObject.activeSelf && trialObject.Item != null) {
                        if (trialObject.Item.isTarget)
                            correctItems.Add(trialObject.Item.RichText);
                        else
                            wrongItems.Add(trialObject.Item.RichText);
                    }
                }
            }
            else
            {
                Debug.LogError(SceneManager.GetActiveScene().name + " does not use trialItemFactory but doesn't override BaseItemBehaviour.GetVisibleAnswers");
            }
        }

        /// <summary>
        /// Returns the current trial time at the moment of the call; ItemClicked calls it after
        /// scoring the answer.
        /// </summary>
        internal float GetReactionTime()
        {
            return baseModule.trialBehaviour.GetCurrentTrialTime();
        }
    }
}
