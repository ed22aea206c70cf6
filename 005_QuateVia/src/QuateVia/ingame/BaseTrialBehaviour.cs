/*
 * Drives the trial loop of a level module: StartTrial takes the next trial from the module's
 * adaptation, builds its items and makes them clickable, and EndTrial records the result and moves
 * the state to Ending. The trialState setter checks each transition and raises the matching
 * TrialEvents event. Initialize subscribes TrialEnding to the ending event, which runs end
 * animations, waits for or fades out trial sound and then sets Finished, which starts the next
 * trial after a short delay unless the level has ended. Initialize must run before Start and
 * before any trial, since Start, the state setter and the timeout hookup all use trialEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using static QuateVia.Ekapeli;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace QuateVia.ingame
{
    [DisallowMultipleComponent]
    public class BaseTrialBehaviour : BaseBehaviour
    {
        public static bool DebugTrialTimes;

        [Header("BaseTrialBehaviour")]
        public bool getTargetAnswerRequiresClickable = true;

        /// <summary>
        /// Base pause in seconds between one trial finishing and the next one starting; a wrong
        /// answer under wrong feedback adds 0.3 s.
        /// </summary>
        public float defaultTrialDelay = 0.1f;

        /// <summary>
        /// Real time at which the current trial became active. It stays zero until the first trial
        /// does, which GetCurrentTrialTime treats as no running trial.
        /// </summary>
        private float currentTrialStartedTime;

        public class Feedback
        {

            public TrialWrongFeedback wrong;
            public TrialCorrectFeedback correct;
            public bool repeatSoundAfterWrong;
            public bool repeatSoundAfterCorrect;
            public int wrongAnswerCountLimitDuringForceCorrect;

            /// <summary>
            /// Only these three wrong-feedback modes leave the trial open for more clicks after a
            /// wrong answer.
            /// </summary>
            public bool AllowClickingAfterWrong => wrong == TrialWrongFeedback.ForceCorrect
                                                   || wrong == TrialWrongFeedback.DisableAnswer
                                                   || wrong == TrialWrongFeedback.RepeatWrongForceCorrect;

            public bool HasWrongTrialFeedback => wrong != TrialWrongFeedback.None;
            public bool HasCorrectTrialFeedback => correct != TrialCorrectFeedback.None;

        }

        public TrialEvents trialEvents { get; private set; }

        /// <summary>
        /// Mirrors the last value applied through SetTrialItemsClickable or forced off in
        /// StartTrialRoutine, so the code can tell whether items still need disabling.
        /// </summary>
        protected bool ItemsClickableStatus { get; private set; }

        protected bool ItemsVisibleStatus { get; private set; }
      
        /// <summary>
        /// Items generated for the current trial; a null list ends the trial at once in
        /// StartTrialRoutine.
        /// </summary>
        public List<TrialItem> activeTrialItems { get; private set; }

        private TrialState _trialState = TrialState.Ready;

        public enum TrialState
        {
            Ready,
            Starting,
            Active,
            Ending,
            Finished
        }

        private bool _trialAnimPlaying = false;

        public Feedback feedback { get; private set; }

        /// <summary>
        /// Virtual so subclasses can report their own animation state; both trial start and trial
        /// end wait while it is true.
        /// </summary>
        public virtual bool trialAnimPlaying
        {
            get => _trialAnimPlaying;
            set => _trialAnimPlaying = value;
        }

        public TrialState trialState
        {
            get => _trialState;
            protected set
            {
                // Setting the current state again is refused: it only logs, and no event fires.
                if (value == _trialState)
                {
                    Debug.LogError("Trial state is already " + value);
                    return;
                }

                TrialState oldState = _trialState;

                _trialState = value;
                // Out-of-order transitions are only logged; the new state is still stored and its
                // event still raised.
                switch (value)
                {
                    case TrialState.Ready:
                        break;
                    case TrialState.Starting:
                        if (oldState != TrialState.Ready)
                        {
                            Debug.LogError("TrialState.Starting must follow TrialState.None - was " + oldState);
                        }
                        trialEvents.InvokeTrialStartingEvent();

                        break;
                    case TrialState.Active:
                        if (oldState != TrialState.Starting)
                        {
                            Debug.LogError("TrialState.Active must follow TrialState.Starting - was " + oldState);
                        }
                        trialEvents.InvokeTrialActiveEvent(baseModule.activeTrial, activeTrialItems);

                        break;
                    case TrialState.Ending:
                        // Ending may follow a state other than Active without an error when the
                        // result is Skipped, as when EndTrial ends a trial that produced no items.
                        if (oldState != TrialState.Active && baseModule.trialResult != TrialResult.Skipped)
                        {
                            Debug.LogError("TrialState.Ending must follow TrialState.Active - was " + oldState);
                        }
                        trialEvents.InvokeTrialEndingEvent();

                        break;
                    case TrialState.Finished:
                        if (oldState != TrialState.Ending)
                        {
                            Debug.LogError("TrialState.Finished must follow TrialState.Ending - was " + oldState);
                        }
                        // Counters are updated before the finished events fire, so handlers see
                        // counts that include this trial.
                        baseModule.UpdateTrialCounters();
                        trialEvents.InvokeTrialFinishedEvent();
                        trialEvents.InvokePostTrialFinishedEvent();
                        // Finished is transient: the backing field goes straight back to Ready,
                        // bypassing the setter so no Ready event fires and the next StartTrial
                        // passes its Ready check.
                        _trialState = TrialState.Ready;
                        baseModule.CheckToEndLevel();
                        break;
                }
            }
        }

        public void Initialize(LevelSettings.ModuleSettings moduleSettings)
        {
            trialEvents = new TrialEvents();
            // This subscription closes the loop: entering Ending runs TrialEnding, which finishes
            // the trial and starts the next.
            trialEvents.TrialEndingEvent += this.TrialEnding;
            feedback = new Feedback();

            // Missing module parameters fall back to ForceCorrect, ShowCorrect, repeating sound
            // only after wrong answers, and a wrong-answer limit of 0.
            TrialWrongFeedback wrongFeedback = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
            TrialCorrectFeedback correctFeedback = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
            bool repeatSoundAfterWrong = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
            bool repeatSoundAfterCorrect = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterCorrect, false);
            int wrongAnswerCountLimitDuringForceCorrect = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 0);
            feedback.wrong = wrongFeedback;
            feedback.correct = correctFeedback;
            feedback.repeatSoundAfterWrong = repeatSoundAfterWrong;
            feedback.repeatSoundAfterCorrect = repeatSoundAfterCorrect;
            // The wrong-answer limit only applies under ForceCorrect; any other wrong-feedback
            // mode stores 0.
            feedback.wrongAnswerCountLimitDuringForceCorrect = wrongFeedback == TrialWrongFeedback.ForceCorrect ? wrongAnswerCountLimitDuringForceCorrect : 0;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected virtual void Start()
        {
            SetupTrialTimeout();
        }

        protected void SetupTrialTimeout()
        {
            // A timeout component is added only when the level sets a positive trial timeout. When
            // it fires, it raises the timeout event and calls EndTrial, so a result still at
            // NoResult becomes Skipped.
            if (baseModule.currentLevel.settings.trialSettings.trialTimeout > 0)
            {
                TrialTimeoutBehaviour timeoutBehaviour = gameObject.AddComponent<TrialTimeoutBehaviour>();
                timeoutBehaviour.Init(baseModule.currentLevel.settings.trialSettings);
                timeoutBehaviour.timeoutEvent += trialEvents.InvokeTrialTimeOutEvent;
                timeoutBehaviour.timeoutEvent += EndTrial;
            }
        }


        #region IngameLogic

        private void BeginNextTrialSequence(float delay)
        {
            if (!baseModule.levelEnded)
            {
                StartTrial(delay);
            }
        }

        internal void StartTrial(float startDelay = 0f)
        {
            // Both checks throw rather than log, so callers may only start a trial from Ready. A
            // missing adaptation, in contrast, just logs and starts nothing.
            if (trialState == TrialState.Active)
            {
                throw new InvalidOperationException("Trial already started");
            }

            if (trialState != TrialState.Ready)
            {
                throw new InvalidOperationException("Trial not ready to be started");
            }

            if (baseModule.adaptation == null)
            {
                Debug.LogWarning("Adaptation is null while starting new trial");
                return;
            }

            StartCoroutine(StartTrialRoutine(startDelay));
        }

        protected internal virtual IEnumerator StartTrialRoutine(float startDelay = 0f)
        {
            // Ensure the level isn't animating e.g. ending (probably due to no targets left)
            while (baseModule.levelAnimPlaying)
            {
                yield return null;
            }

            // The level time limit is checked before each trial, so an expired level ends here
            // instead of starting another trial.
            baseModule.CheckLevelTimeOut();
            if (baseModule.levelEnded)
            {
                yield break;
            }

            // Running out of counted trials at this point is logged as an error, and the level is
            // ended after 0.5 s instead.
            if (baseModule.trialCountBehaviour.GetTrialsLeft() <= 0)
            {
                Debug.LogError("No trials left when starting a new trial.");
                baseModule.EndLevel(0.5f);
                yield break;
            }

            if (baseModule.activeTrial != null)
            {
                throw new InvalidOperationException("Active trial already exists");
            }

            // The adaptation picks the trial. A null result means it has no more, which ends the
            // level without being treated as an error.
            baseModule.activeTrial = baseModule.adaptation.GetNextTrial();
            if (baseModule.activeTrial == null)
            {
                Debug.Log($"Adaptation ran out of trials while starting a new trial {Time.time}");
                baseModule.EndLevel(0.5f);
                yield break;
            }

            // The font override is set or cleared on every trial, so a font from an earlier trial
            // never carries over to a module without custom fonts.
            if (baseModule.SupportsCustomFonts())
            {
                ItemFactory.OverrideFont = baseModule.activeTrial.OverrideFont;
            }
            else
            {
                ItemFactory.OverrideFont = null;
            }

            // Starting is entered before the start delay, so trial-starting handlers run before
            // the wait.
            trialState = TrialState.Starting;

            // Ensure a trial has actually been generated (e.g. not game over...)
            if (baseModule.activeTrial == null)
            {
                throw new InvalidOperationException("No active trial!");
            }

            if (startDelay > 0)
            {
                yield return new WaitForSeconds(startDelay);
            }

            // Volume is set back to full instantly unless the test robot runs faster than real
            // time, the same condition that skips fades in WaitForTrialSound.
            if (!EkapeliInstance.testRobotActive || EkapeliInstance.robotTimeScale <= 1f)
            {
                baseModule.trialSoundEngine.TransitionAudioMixerVolume(1f, 0f);
            }

            Trial trial = baseModule.activeTrial;
            baseModule.ResetTrialValues();

            if (trial.demo != null)
            {
                // A trial demo runs to completion before the trial's own items are generated.
                yield return StartCoroutine(RunTrialDemo(trial.demo));
            }

            activeTrialItems = baseModule.GenerateTrial();

            if (ItemsClickableStatus)
            {
                Debug.LogWarning("Items clickable status true in StartTrialRoutine");
            }
            
            // Items always start disabled and become clickable only after the state reaches
            // Active.
            ItemsClickableStatus = false;
            
            if (baseModule.trialItemFactory != null)
            {
                baseModule.trialItemFactory.SetTrialItemsClickable(false);
            }
            else if (baseModule.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO)
            {
                Debug.LogWarning(baseModule.name + " does not have a ItemFactory!");
            }

            // With no items the trial ends at once. EndTrial turns NoResult into Skipped, which
            // lets Ending follow Starting without an error.
            if (activeTrialItems == null)
            {
                Debug.LogWarning("No trial objects!");
                EndTrial();
                yield break;
            }

            // Ensure trial or level isn't animating
            while (trialAnimPlaying || baseModule.levelAnimPlaying)
            {
                yield return null;
            }

            // The start time is taken after all animations finish, so GetCurrentTrialTime counts
            // only the time since the trial became answerable.
            this.currentTrialStartedTime = Time.realtimeSinceStartup;

            // Practice trials never show the hourglass.
            if (baseModule.hourGlass != null && trial.practiceTrial == false)
            {
                baseModule.hourGlass.visible = true;
            }

            // Active must be set before clicks are enabled, because SetTrialItemsClickable raises
            // ItemsClickableEvent only in the Active state and otherwise logs a warning.
            trialState = TrialState.Active;
            SetTrialItemsClickableAfterTrialActive();

            baseModule.UpdateTrialInfo();
        }

        /// <summary>
        /// Default lookup: the first clickable item whose isTarget equals target, so passing false
        /// returns a distractor.
        /// </summary>
        public virtual BaseTrialObject GetTargetAnswerObject(bool target = true)
        {
            return GetTargetAnswerObject(target, true);
        }

        protected virtual void SetTrialItemsClickableAfterTrialActive()
        {
            SetTrialItemsClickable(true);
        }

        public virtual BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
        {
            if (baseModule.trialItemFactory != null)
            {
                List<BaseTrialObject> activeTrialObjects = baseModule.trialItemFactory.activeTrialObjects;

                // Objects are scanned in the factory's list order and the first match wins, so
                // when several targets exist only the earliest is returned.
                for (int i = 0; i < activeTrialObjects.Count; i++)
                {
                    BaseTrialObject trialObject = activeTrialObjects[i];
                    if (trialObject.Item != null && trialObject.Item.isTarget == target)
                    {
                        // The clickability test is skipped when the caller passes false or
                        // getTargetAnswerRequiresClickable is off. Example: target true with both
                        // on returns null once the target has been disabled.
                        if (testClickability == false ||
                            getTargetAnswerRequiresClickable == false ||
                            trialObject.gameObject.IsClickable())
                        {
                            return trialObject;
                        }
                    }
                }
            }
            else
            {
                // Modules without an item factory must override this method; the base version
                // throws for them.
                throw new InvalidOperationException(SceneManager.GetActiveScene().name +
                                                    " does not use trialItemFactory but doesn't override BaseTrialBehaviour.GetTargetAnswerObject");
            }

            return null;
        }

        public virtual WispTarget GetWispTarget()
        {
            // Uses the default lookup, so it returns null while the target is not clickable.
            BaseTrialObject item = GetTargetAnswerObject();
            if (item != null)
            {
                return item.GetComponentInChildren<WispTarget>();
            }

            return null;
        }

        protected internal virtual void EndTrial()
        {
            // Ending without an active trial only logs and changes nothing.
            if (baseModule.activeTrial == null)
            {
                Debug.LogError("No trial to end");
                return;
            }

            if (ItemsClickableStatus)
            {
                baseModule.trialBehaviour.SetTrialItemsClickable(false);
            }

            // The trial counter receives the result before a NoResult is turned into Skipped
            // below, so an unanswered trial reaches it as NoResult.
            baseModule.trialCountBehaviour.EndTrial(baseModule.trialResult);

            if (baseModule.hourGlass != null)
            {
                baseModule.hourGlass.EndTrial();
            }

            if (baseModule.replayButton != null)
            {
                baseModule.replayButton.SetActive(false);
            }

            // A trial that ends without an answer is recorded as Skipped, which also allows the
            // Ending transition from a state other than Active.
            if (baseModule.trialResult == TrialResult.NoResult)
            {
                baseModule.trialResult = TrialResult.Skipped;
            }

            // Setting Ending raises TrialEndingEvent, which runs TrialEnding and the rest of the
            // end sequence.
            trialState = TrialState.Ending;
        }

        protected void TrialEnding()
        {
            // Ensure trial items can't be clicked anymore
            if (ItemsClickableStatus)
            {
                // EndTrial normally disables items already; this only catches the cases where they
                // are still enabled.
                Debug.LogWarning("Trial items still clickable in TrialEnding");
                SetTrialItemsClickable(false);
            }
            
            // The finish work runs as a coroutine, so the event handler returns at once.
            StartCoroutine(TrialFinishedRoutine());
        }

        private IEnumerator TrialFinishedRoutine()
        {
            // Wait one frame to allow other callbacks to be handled
            yield return null;

            // The steps run strictly in order: end animations, then the sound wait or fade, then
            // the pause before the next trial.
            yield return StartCoroutine(PlayTrialEndAnimationRoutine());

            if (baseModule.trialSoundEngine.IsPlaying())
            {
                // Sound still playing gets up to 1 s to finish, then at most a 1 s fade-out.
                yield return StartCoroutine(WaitForTrialSound(1f, 1f));
            }

            float timeBetweenTrials = defaultTrialDelay;
            // Give extra reaction delay when trial result is wrong
            if (feedback.HasWrongTrialFeedback && baseModule.trialResult == TrialResult.Wrong)
            {
                // Example: with defaultTrialDelay at 0.1, a wrong answer under any wrong feedback
                // waits 0.4 s before the next trial, and a correct one waits 0.1 s.
                timeBetweenTrials += 0.3f;
            }

            TrialFinished(timeBetweenTrials);
        }

        private IEnumerator WaitForTrialSound(float waitTime, float audioFadeoutTime)
        {
            float soundWaitTime = 0f;

            // Queued sounds are dropped first, so only the sound already playing is waited on.
            baseModule.trialSoundEngine.ClearQueue();

            while (baseModule.trialSoundEngine.IsPlaying() && soundWaitTime < waitTime)
            {
                // The wait adds Time.deltaTime, so the limit is in scaled game time and stretches
                // when the time scale is below 1.
                soundWaitTime += Time.deltaTime;
                yield return null;
            }

            if (baseModule.trialSoundEngine.IsPlaying())
            {
                // When the test robot runs faster than real time no fade is applied, and the sound
                // is simply cut after the wait.
                if (!EkapeliInstance.testRobotActive || EkapeliInstance.robotTimeScale <= 1f)
                {
                    baseModule.trialSoundEngine.TransitionAudioMixerVolume(0f, audioFadeoutTime);
                }

                soundWaitTime = 0f;

                // Wait for end sound to fade out
                while (baseModule.trialSoundEngine.IsPlaying() && soundWaitTime < audioFadeoutTime)
                {
                    soundWaitTime += Time.deltaTime;
                    yield return null;
                }

                // Anything still playing after the fade window is stopped, and volume goes back to
                // full at once so the next trial's sounds are audible.
                baseModule.trialSoundEngine.StopAllSounds();

                if (!EkapeliInstance.testRobotActive || EkapeliInstance.robotTimeScale <= 1f)
                {
                    baseModule.trialSoundEngine.TransitionAudioMixerVolume(1f, 0f);
                }
            }
        }

        /// <summary>
        /// Plays trial end animations for non-target answers (and others if target was correct)
        /// and waits for them to finish.
        /// </summary>
        protected virtual IEnumerator PlayTrialEndAnimationRoutine()
        {
            while (trialAnimPlaying)
            {
                yield return null;
            }

            // A correct-on-first result uses the correct-feedback flag. Every other result,
            // including Skipped, uses the wrong-feedback flag.
            bool hasEndFeedBackAnim = baseModule.trialResult == TrialResult.CorrectOnFirst
                ? feedback.HasCorrectTrialFeedback
                : feedback.HasWrongTrialFeedback;
            yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(hasEndFeedBackAnim, 0.66f));

            // Items get at most 10 s to disappear, polled every 0.1 s (about 100 polls), before
            // they are removed by force.
            float maxWait = 10f;
            float waitInterval = 0.1f;
            WaitForSeconds waitFor = new WaitForSeconds(waitInterval);

            while (baseModule.HasIngameItems())
            {
                yield return waitFor;

                maxWait -= waitInterval;
                if (maxWait <= 0f)
                {
                    // The diagnostics sit in a try/catch so an exception while logging, such as
                    // from a null active trial, cannot stop the forced removal below.
                    try
                    {
                        Debug.LogError("Waited too long for items to disappear");

                        Debug.Log("Trial target: " + baseModule.activeTrial.firstTarget);
                        Debug.Log("Trial state: " + this.trialState);
                        Debug.Log("Trial result: " + baseModule.trialResult);
                        if (baseModule.trialItemFactory != null)
                        {
                            foreach (var item in baseModule.trialItemFactory.activeTrialObjects)
                            {
                                Debug.Log("Item left: " + item.name);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    RemoveTrialItems();
                    break;
                }
            }
        }

        protected virtual void TrialFinished(float timeBetweenTrials = 0f)
        {
            // Finished updates counters, raises the finished events, resets to Ready and may end
            // the level, so levelEnded is read only afterwards.
            trialState = TrialState.Finished;

            // Start next if level has not ended
            if (!baseModule.levelEnded)
            {
                BeginNextTrialSequence(timeBetweenTrials);
            }
            // Level has ended
            else
            {
                if (baseModule.trialItemFactory != null && baseModule.GetActiveIngameObjectsCount() > 0)
                {
                    Debug.LogWarning(string.Format("Found active trial objects after level ending - count: {0} (module {1})", baseModule.trialItemFactory.activeTrialObjects.Count, baseModule.GetType()));
                }
            }
        }

        #endregion

        internal float GetCurrentTrialTime()
        {
            // Returns 0 before any trial has become active or when no trial is active. Real time
            // is used, so Time.timeScale does not affect the measurement.
            if (currentTrialStartedTime <= 0 || baseModule.activeTrial == null) return 0;

            return Time.realtimeSinceStartup - currentTrialStartedTime;
        }

        protected void RemoveTrialItems()
        {
            if (baseModule.trialItemFactory != null)
                baseModule.trialItemFactory.ResetTrialItems();
        }

        internal virtual void SetTrialItemsClickable(bool clickable)
        {
            if (baseModule.trialItemFactory != null)
            {
                // A repeated value only causes a warning; the factory is still updated.
                if(ItemsClickableStatus == clickable)
                {
                    Debug.LogWarning("Items clickable status is already " + clickable);
                }
                baseModule.trialItemFactory.SetTrialItemsClickable(clickable);

                // ItemsClickableEvent is raised only while the trial is Active. In any other state
                // the change is still applied, with a warning.
                if(trialState == TrialState.Active)
                {
                    trialEvents.InvokeItemsClickableEvent(clickable);
                }
                else
                {
                    Debug.LogWarning($"Trying to set trial items clickable status to {clickable} in state {trialState}");
                }
                
                // The status changes only when a factory exists; without one it keeps its old
                // value.
                ItemsClickableStatus = clickable;
            }
            else
            {
                if (baseModule.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO)
                {
                    Debug.LogWarning(baseModule.name + " does not have a ItemFactory!");
                }
            }
        }

        protected internal virtual IEnumerator RunTrialDemo(Trial trialDemo)
        {
            // The demo prefab is loaded from Resources for every demo, and its instance is
            // destroyed once the demo coroutine completes.
            var demoShowerPrefab = Resources.Load<GameObject>("TrialDemoShower");
            var demoShowerGO = UnityEngine.Object.Instantiate(demoShowerPrefab);
            TrialDemoShower demoShower = demoShowerGO.GetComponent<TrialDemoShower>();
            yield return demoShower.StartCoroutine(demoShower.RunDemo(trialDemo));
            UnityEngine.Object.Destroy(demoShowerGO);
        }

        public virtual void AbortLevel()
        {
            // Stops every running coroutine on this behaviour, including a pending trial start or
            // end sequence. Clicks are disabled directly on the factory, so ItemsClickableStatus
            // and the clickable event are left unchanged.
            StopAllCoroutines();
            if (baseModule != null && baseModule.trialItemFactory != null)
                baseModule.trialItemFactory.SetTrialItemsClickable(false);
        }
    }
}
