/*
 * Trial card that stays active for a set number of trials. Start subscribes to the trial events of
 * the game module that was found. While CardUsed is true, each trial start calls NotifyUse, and
 * each finished trial lowers durationInTrials unless a subclass declines. When the count reaches
 * zero the card is marked expired, OnExpire calls NotifyUsingEnded, and the finish handler
 * unsubscribes.
 */
using UnityEngine;

namespace QuateVia
{
    namespace ingame
    {
        public abstract class ExpiringTrialCardBehaviour : TrialCardBehaviour
        {
            /// <summary>
            /// A behaviour that lasts for a specified amount of trials. Starts after trial started and resets after trial ended.
            /// </summary>

            public int durationInTrials = 0;
            /// <summary>
            /// Once set, TrialStarted and TrialFinished return straight away for good.
            /// </summary>
            bool hasExpired = false;

            private void Start()
            {
                // If no game module or trial behaviour exists at Start, the card never receives
                // trial events.
                if (gameModule != null && gameModule.trialBehaviour != null)
                {
                    // OnTrialEnding is subscribed directly, so it runs on every ending trial
                    // regardless of CardUsed or expiry.
                    gameModule.trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
                    gameModule.trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
                    gameModule.trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
                }
            }
            private void OnDestroy()
            {
                if (gameModule != null && gameModule.trialBehaviour != null)
                {
                    gameModule.trialBehaviour.trialEvents.TrialEndingEvent -= OnTrialEnding;
                    gameModule.trialBehaviour.trialEvents.TrialFinishedEvent -= TrialFinished;
                    gameModule.trialBehaviour.trialEvents.TrialActiveEvent -= TrialStarted;
                }
            }
            /// <summary>
            /// Subclasses report whether the player has activated the card. Nothing counts down
            /// while this is false.
            /// </summary>
            protected abstract bool CardUsed { get; }

            /// <summary>
            /// Runs on trial finished when card has been used enough so that it expires.
            /// </summary>
            protected virtual void OnExpire() { Card.NotifyUsingEnded(); }

            /// <summary>
            /// Triggers when a trial starts after the card has been used.
            /// </summary>
            protected virtual void OnTrialStarted() { Card.NotifyUse(); }
            /// <summary>
            /// Runs when a trial is ending.
            /// </summary>
            protected virtual void OnTrialEnding() { }
            /// <summary>
            /// Decides whether the finished trial reduces the remaining duration.
            /// </summary>
            /// <param name="reduceDurationOnTrial"></param>
            protected virtual void OnTrialEnded(out bool reduceDurationOnTrial) { reduceDurationOnTrial = true; }

            protected void TrialStarted()
            {
                // TrialCardBehaviour returns INGAME, so the category check only blocks subclasses
                // that change it.
                if (CardUsed == false || hasExpired == true || Card.Category != CardCategory.INGAME)
                { return; }
                OnTrialStarted();
            }
            protected void TrialFinished()
            {
                if (CardUsed == false || hasExpired == true || Card.Category != CardCategory.INGAME)
                { return; }
                bool reduceDurationOnTrial = false;
                // The base implementation always sets this to true.
                OnTrialEnded(out reduceDurationOnTrial);
                if (reduceDurationOnTrial)
                { durationInTrials--; }

                if (durationInTrials <= 0)
                {
                    hasExpired = true;
                    OnExpire();
                    // Only the finish handler is removed here; the start handler stays, but the
                    // expired flag blocks it.
                    gameModule.trialBehaviour.trialEvents.TrialFinishedEvent -= TrialFinished;
                }
            }
        }
    }
}
