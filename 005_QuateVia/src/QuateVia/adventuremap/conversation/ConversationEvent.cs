/*
 * Lets a scene object respond to named triggers from conversation text. Each inspector entry pairs
 * a trigger name with a UnityEvent, and HandleTrigger runs the matching one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap.conversation
{
    [DisallowMultipleComponent]
    public class ConversationEvent : MonoBehaviour
    {
        [Serializable]
        public class ConversationEventTrigger
        {
            [Tooltip("Trigger name given in conversation text ([L:trigger]) that calls this event.")]
            public string trigger;
            public UnityEvent conversationEvent;
        }

        [SerializeField]
        private ConversationEventTrigger[] eventTriggers;

        public void AddEventTrigger(ConversationEventTrigger trigger)
        {
            if (eventTriggers == null) eventTriggers = new ConversationEventTrigger[0];
            // Copies into a list and back, so each call allocates a new array one element longer.
            List<ConversationEventTrigger> tmp = new List<ConversationEventTrigger>(eventTriggers);
            tmp.Add(trigger);
            eventTriggers = tmp.ToArray();
        }

        public bool HandleTrigger(string trigger)
        {
            if (eventTriggers == null || eventTriggers.Length == 0)
                return false;

            // Only the first entry whose name matches through EqualsIgnoreCase is invoked, and the
            // return value tells the caller whether any entry handled the trigger.
            foreach (var et in eventTriggers)
            {
                if (et.trigger.EqualsIgnoreCase(trigger))
                {
                    et.conversationEvent.Invoke();
                    return true;
                }
            }

            return false;
        }
    }
}
