/*
 * Holds the trial lifecycle callbacks that game code subscribes to and the trial flow fires:
 * starting, active, ending, finished, post-finished, timeout, and the clickability toggle. Each
 * event keeps its own backing delegate. Additions go through DelegateHelper.RegisterEvent, whose
 * result replaces the field, while removals use plain delegate subtraction. The Invoke methods are
 * how internal code raises each event, and each does nothing when no handler is attached.
 */
using QuateVia.adaptation;
using System.Collections.Generic;

namespace QuateVia.ingame
{

    public class TrialEvents
    {
        /// <summary>
        /// Backing field; it is null until the first handler is added and again after the last one
        /// is removed.
        /// </summary>
        private DefaultDelegate _trialStartingEvent;

        /// <summary>
        /// Called once at the very start of the trial
        /// during the timeframe when the camera cover is an image.
        /// </summary>
        public event DefaultDelegate TrialStartingEvent
        {
            add
            {
                // The helper receives the current delegate and the new handler. Its return value,
                // cast back to the delegate type, becomes the new field value, so every
                // subscription passes through that helper's rules.
                _trialStartingEvent = DelegateHelper.RegisterEvent(_trialStartingEvent, value);
            }
            remove
            {
                // Plain removal: removing a handler that was never added leaves the field
                // unchanged.
                this._trialStartingEvent -= value;
            }
        }

        internal void InvokeTrialStartingEvent()
        {
            // The null check lets the trial flow raise the event even when nothing has subscribed.
            if (_trialStartingEvent != null) _trialStartingEvent();
        }

        private DefaultDelegate _trialActiveEvent;

        /// <summary>
        /// Called repeatedly as long as the trials are active.
        /// Requires a GameModuleBase.TrialActive() -call to run.
        /// </summary>
        internal event DefaultDelegate TrialActiveEvent
        {
            add
            {
                _trialActiveEvent = DelegateHelper.RegisterEvent(_trialActiveEvent, value);
            }
            remove
            {
                this._trialActiveEvent -= value;
            }
        }

        internal void InvokeTrialActiveEvent(Trial activeTrial, List<TrialItem> trialItems)
        {
            if (_trialActiveEvent != null) _trialActiveEvent();
        }

        private DefaultDelegate _trialEndingEvent;

        /// <summary>
        /// Called when a trial is ending but items have not fade out yet.
        /// Requires a GameModuleBase.EndTrial() -call to run.
        /// </summary>
        internal event DefaultDelegate TrialEndingEvent
        {
            add
            {
                _trialEndingEvent = DelegateHelper.RegisterEvent(_trialEndingEvent, value);
            }
            remove
            {
                this._trialEndingEvent -= value;
            }
        }

        internal void InvokeTrialEndingEvent()
        {
            if (_trialEndingEvent != null) _trialEndingEvent();
        }

        private DefaultDelegate _trialFinishedEvent;

        /// <summary>
        /// Called when a trial starts to fade out items and shows the trial result.
        /// Requires a GameModuleBase.FinishTrial() -call to run.
        /// </summary>
        internal event DefaultDelegate TrialFinishedEvent
        {
            add
            {
                _trialFinishedEvent = DelegateHelper.RegisterEvent(_trialFinishedEvent, value);
            }
            remove
            {
                this._trialFinishedEvent -= value;
            }
        }

        internal void InvokeTrialFinishedEvent()
        {
            if (_trialFinishedEvent != null) _trialFinishedEvent();
        }

        private DefaultDelegate _postTrialFinishedEvent;

        /// <summary>
        /// Called when the trial result visuals and items have faded out void of camera cover.
        /// Requires a GameModuleBase.FinishTrial() -call to run.
        /// </summary>
        internal event DefaultDelegate PostTrialFinishedEvent
        {
            add
            {
                _postTrialFinishedEvent = DelegateHelper.RegisterEvent(_postTrialFinishedEvent, value);
            }
            remove
            {
                this._postTrialFinishedEvent -= value;
            }
        }

        internal void InvokePostTrialFinishedEvent()
        {
            if (_postTrialFinishedEvent != null) _postTrialFinishedEvent();
        }

        private DefaultDelegate _trialTimeOutEvent;
        /// <summary>
        /// Called when a trial expires because of /timeout behaviour and did not result in a pass.
        /// </summary>
        internal event DefaultDelegate TrialTimeOutEvent
        {
            add
            {
                _trialTimeOutEvent = DelegateHelper.RegisterEvent(_trialTimeOutEvent, value);
            }
            remove
            {
                this._trialTimeOutEvent -= value;
            }
        }

        internal void InvokeTrialTimeOutEvent()
        {
            if (_trialTimeOutEvent != null) _trialTimeOutEvent();
        }

        /// <summary>
        /// Called when Trial starts to allow and finish to disallow user input.
        /// </summary>
        private BoolDelegate _itemsClickableEvent;

        /// <summary>
        /// Public like TrialStartingEvent, so code outside this assembly can subscribe; the other
        /// events here are internal.
        /// </summary>
        public event BoolDelegate ItemsClickableEvent
        {
            add
            {
                _itemsClickableEvent = DelegateHelper.RegisterEvent(_itemsClickableEvent, value);
            }
            remove
            {
                this._itemsClickableEvent -= value;
            }
        }

        /// <summary>
        /// Passes the flag unchanged to every handler: true to allow input, false to block it.
        /// </summary>
        internal void InvokeItemsClickableEvent(bool value)
        {
            if (_itemsClickableEvent != null) _itemsClickableEvent(value);
        }

    }
}
