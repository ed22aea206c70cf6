/*
 * Enforces a per-trial time limit measured in real time with a stopwatch. Start hooks the
 * component to the trial active and ending events and to the game's pause event. Init reads the
 * trial settings and, for an adaptive timeout, also hooks the finished event so an adjuster can
 * change the limit. Each active trial waits out an optional delay before starting the stopwatch
 * and hourglass. Update then fades item text and raises timeoutEvent once the limit passes, while
 * pausing stops the stopwatch and resuming restarts it only if it was running.
 */
using QuateVia.adaptation;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.ingame
{
    public class TrialTimeoutBehaviour : BaseBehaviour
    {
        #region Events
        public event DefaultDelegate timeoutEvent;
        #endregion Events

        #region Private fields
        private System.Diagnostics.Stopwatch timer;
        /// <summary>
        /// Remembers across a pause whether to restart the stopwatch. It is cleared on trial ending
        /// and on timeout, so resuming never restarts a finished timer.
        /// </summary>
        private bool timerWasRunning;
        private ReadingSpeedAjuster timeoutAdjuster;
        private float timeoutValue;
        private float timeoutDelay;
        /// <summary>
        /// Seconds left before the timer starts; zero or below means no delay is pending.
        /// </summary>
        private float remainingDelay;
        /// <summary>
        /// Set by TrialEnding so that a delay expiring after the trial has ended cannot start the
        /// timer.
        /// </summary>
        private bool trialEnded;
        #endregion Private fields

        #region Public fields
        public bool fadingText { get; set; }

        #endregion Public fields

        #region Methods
        // Use this for initialization
        void Start()
        {
            timer = new System.Diagnostics.Stopwatch();

            baseModule.trialBehaviour.trialEvents.TrialActiveEvent += TrialActive;
            baseModule.trialBehaviour.trialEvents.TrialEndingEvent += TrialEnding;
            Game.Instance.PauseEvent += PauseListener;
        }

        /// <summary>
        /// fadeTexts only ever switches fading on; a false setting leaves an earlier true in place.
        /// </summary>
        public void Init(QuateVia.levels.LevelSettings.TrialSettings trialSettings)
        {
            timeoutValue = trialSettings.trialTimeout;
            timeoutDelay = trialSettings.trialTimeoutDelay;

            if (trialSettings.fadeTexts)
            {
                fadingText = true;
            }

            if (trialSettings.adaptiveTimeout)
            {
                timeoutAdjuster = new ReadingSpeedAjuster();
                baseModule.trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
            }
        }

        private void OnDestroy()
        {
            if(!Game.Exited)
                Game.Instance.PauseEvent -= PauseListener;
        }

        void Update()
        {
            // The delay does not count down while the game is paused. It uses unscaled time, so
            // changes to the time scale do not stretch it.
            if (remainingDelay > 0 && !Game.Paused)
            {
                remainingDelay -= Time.unscaledDeltaTime;

                if (remainingDelay <= 0)
                {
                    StartTimer();
                }
            }

            if (timer.IsRunning)
            {
                var dt = timer.Elapsed.TotalSeconds;

                if (baseModule.hourGlass != null && baseModule.hourGlass.Type == HourGlass.HourGlassType.TrialTimeout)
                {
                    baseModule.hourGlass.CurrentTime = (float)dt;
                }

                // On timeout, text returns to full opacity and the timer stops. remainingDelay is
                // set below zero so the delay countdown cannot start the timer again before the
                // next TrialActive.
                if (dt > timeoutValue)
                {
                    Debug.Log("Trial TIMEOUT " + timer.Elapsed.TotalSeconds);
                    SetTextAlpha(1);
                    timer.Stop();
                    timerWasRunning = false;
                    remainingDelay = -1;

                    if (timeoutEvent != null)
                        timeoutEvent();
                }
                else if (fadingText)
                {
                    // Example: with a 5 s limit, after 2 s alpha is 1 − 2/5 = 0.6, and it reaches
                    // 0 at the limit.
                    var alpha = (float)(1 - timer.Elapsed.TotalSeconds / timeoutValue);
                    SetTextAlpha(alpha);
                }
            }
        }

        private void SetTextAlpha(float alpha)
        {
            for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
            {
                var trialObj = baseModule.trialItemFactory.activeTrialObjects[i];
                // Items without a text component are skipped.
                if (trialObj.text != null)
                    trialObj.text.alpha = alpha;
            }
        }

        void TrialActive()
        {
            trialEnded = false;

            if (this.fadingText)
                SetTextAlpha(1);

            // A zero or negative delay starts the timer at once. Otherwise the stopwatch is zeroed
            // and the hourglass hidden until Update finishes the countdown.
            remainingDelay = timeoutDelay;
            if (remainingDelay <= 0)
            {
                StartTimer();
            }
            else
            {
                timer.Reset();
                timer.Stop();

                if (baseModule.hourGlass != null)
                    baseModule.hourGlass.visible = false;
            }

            if (timeoutAdjuster != null)
            {
                // With an adaptive timeout, the limit is recomputed from the items on screen at
                // every active trial.
                timeoutValue = timeoutAdjuster.GetValue(baseModule.trialItemFactory.activeTrialObjects);
            }
        }

        private void StartTimer()
        {
            if (trialEnded) return;

            timer.Reset();
            timer.Start();

            timerWasRunning = true;

            if (baseModule.hourGlass != null)
            {
                baseModule.hourGlass.StartHourglass(timeoutValue);
                baseModule.hourGlass.visible = true;
            }
        }

        void TrialEnding()
        {
            timerWasRunning = false;
            timer.Stop();
            trialEnded = true;

            if (baseModule.hourGlass != null)
                baseModule.hourGlass.visible = false;
        }

        void TrialFinished()
        {
            timeoutAdjuster.UpdateValue(baseModule.trialResult);
        }

        private void PauseListener(bool value, PauseCause cause)
        {
            // The stopwatch keeps counting real time on its own, so it has to be stopped here, or
            // the pause would use up the limit.
            if (value)
            {
                if (timer.IsRunning)
                {
                    timerWasRunning = true;
                    timer.Stop();
                }
            }
            else if (timerWasRunning)
            {
                timer.Start();
            }
        }


        #endregion Methods
    }
}
