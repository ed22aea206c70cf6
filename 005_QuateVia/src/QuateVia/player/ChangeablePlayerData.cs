/*
 * Base class for player data that reports its own changes. Subclasses call Changed after changing
 * their data. Changed first raises ProgressChangeEvent with the given importance, then submits the
 * object to PlayerDataSaver.Instance for saving. A missing listener or saver is only logged as a
 * warning, and only while the application is playing. Serialize and SaveToDisk are left to
 * subclasses, and PlayerID links the data back to its Player through the current user.
 */
using QuateVia.user;
using UnityEngine;

namespace QuateVia.player
{
    public abstract class ChangeablePlayerData : ISaveablePlayerData {
        
        public delegate void ProgressChangeEventType(DataChangeImportance importance);
        
        private ProgressChangeEventType _progressChangeEvent;
        public event ProgressChangeEventType ProgressChangeEvent {
            // Subscribing goes through DelegateHelper.RegisterEvent, while unsubscribing is plain
            // delegate removal.
            add { _progressChangeEvent = DelegateHelper.RegisterEvent(_progressChangeEvent, value); }
            remove { _progressChangeEvent -= value; }
        }

        public virtual long PlayerID { get; set; }
        
        public abstract void SaveToDisk(byte[] data);

        public abstract byte[] Serialize();

        /// <summary>
        /// Listeners are notified before the save request, so they react to the change before
        /// saving is triggered.
        /// </summary>
        protected virtual void Changed(DataChangeImportance importance = DataChangeImportance.Normal)
        {
            if (_progressChangeEvent != null)
            {
                _progressChangeEvent(importance);
            }
            else
            {
                if (Application.isPlaying)
                {
                    Debug.LogWarning("No listeners for data change event - should be at least Player");
                }
            }

            if (PlayerDataSaver.Instance != null)
            {
                PlayerDataSaver.Instance.SubmitChangedData(this, importance); // trigger save
            }
            else
            {
                if (Application.isPlaying)
                {
                    Debug.LogWarning("No PlayerDataSaver instance!");
                }
            }
        }

        /**
     * Get player of this data instance. Providing "global" data such as Player or PlayedLevels with information of own object is sub-optimal.
     * Usually we have references to Player when PlayedLevels are needed, but not the other way around. Thus, this method.
     */
        public Player GetPlayer()
        {
            return UserHandler.Instance.CurrentUser.GetPlayer(PlayerID);
        }
    }

    public enum DataChangeImportance
    {
        Low, // data changed, but tolerable lag in saving/sending -> pack data sending with next higher importance event
        /// <summary>
        /// Default importance used by Changed.
        /// </summary>
        Normal,
        High, // data changed, send immediately. This is most like case for quit, background (mobile app) situation.
        DoesNotTriggerSaveToServer = Low,
        Important = High,
        Critical = High,
    }
}
