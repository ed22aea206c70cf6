/*
 * Plays the particle system on its own GameObject. Instead of polling the system, it schedules a
 * callback on the EventScheduler after the particles' start lifetime; the callback turns IsPlaying
 * false and passes this monitor to AnimationFinishedObservers. The pending event is kept so that
 * OnDestroy can remove it.
 */
using UnityEngine;

namespace QuateVia.ingame.stargame
{
    /// <summary>
    /// A component that plays the ParticleSystem of its GameObject, keeps track
    /// on its state and fires events on changes (finished).
    /// </summary>
    public class ParticleAnimationMonitor : MonoBehaviour
    {
        /// <summary>
        /// Delegate for observers interested in when the particle animation has finished.
        /// </summary>
        public delegate void AnimationFinishedHandler(ParticleAnimationMonitor star);

        /// <summary>
        /// Observers interested in when the particle animation has finished.
        /// </summary>
        public event AnimationFinishedHandler AnimationFinishedObservers;
        
        /// <summary>
        /// Is this particle system currently playing
        /// </summary>
        public bool IsPlaying { get { return playing; } }

        /// <summary>
        /// Backing field for IsPlaying
        /// </summary>
        private bool playing;

        /// <summary>
        /// The particle system component
        /// </summary>
        private ParticleSystem particles;

        private EventScheduler.ScheduledEvent finishEvent;

        private void Awake()
        {
            particles = GetComponent<ParticleSystem>();
        }

        private void OnDestroy()
        {
            // Removing the pending event keeps the callback from running on a destroyed monitor;
            // the scheduler is used only while it still has an instance.
            if (EventScheduler.HasInstance) EventScheduler.Instance.RemoveScheduledEvent(finishEvent);
        }

        /// <summary>
        /// Play the particle effect and fires OnAnimationFinished when it stops
        /// </summary>
        public void MonitoredPlay()
        {
            // Without a ParticleSystem nothing plays, playing stays false and no finish event is
            // raised.
            if (particles != null)
            {
                playing = true;
                particles.Play();

                // The finish time is the constant start lifetime: with a lifetime of 2, observers
                // run 2 seconds after Play.
                var time = particles.main.startLifetime.constant;
                EventScheduler.Instance.RemoveScheduledEvent(finishEvent);
                finishEvent = EventScheduler.Instance.ScheduleEvent(HandleAnimationFinishing, time);
            }
        }

        private void HandleAnimationFinishing()
        {
            playing = false;
            if (AnimationFinishedObservers != null) AnimationFinishedObservers(this);
        }
    }
}
