/*
 * Holds two selection events, one carrying the selected trial object and one an item's logging
 * name, each with whether the choice was correct. Subscriptions go through
 * DelegateHelper.RegisterEvent, while removal uses plain delegate removal.
 */

namespace QuateVia.ingame
{
    public class ItemEvents
    {
        public delegate void TrialSelectedDelegate(string itemLoggingName, bool correct);
        private TrialSelectedDelegate _trialSelectedEvent;
        public event TrialSelectedDelegate TrialSelectedEvent
        {
            add => _trialSelectedEvent = DelegateHelper.RegisterEvent(_trialSelectedEvent, value);
            remove => _trialSelectedEvent -= value;
        }

        public delegate void ItemSelectedDelegate(BaseTrialObject trialObject, bool correct);
        private ItemSelectedDelegate _itemSelectedEvent;
        public event ItemSelectedDelegate ItemSelectedEvent
        {
            add => _itemSelectedEvent = DelegateHelper.RegisterEvent(_itemSelectedEvent, value);
            remove => _itemSelectedEvent -= value;
        }

        internal void InvokeItemSelectedEvent(BaseTrialObject trialObject, bool correct)
        {
            // With no subscribers, invoking does nothing.
            if (_itemSelectedEvent != null)
            {
                _itemSelectedEvent(trialObject, correct);
            }
        }

        internal void InvokeTrialSelectedEvent(string itemLoggingName, bool correct)
        {
            if (_trialSelectedEvent != null)
            {
                _trialSelectedEvent(itemLoggingName, correct);
            }
        }
    }
}
