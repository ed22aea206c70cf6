/*
 * Runs callbacks after a delay measured on its own clock, which Update advances by Time.deltaTime
 * each frame, so delays follow Unity's time scale. Strong events keep their delegate until they
 * fire or are removed. Weak events hold the delegate's target through a WeakReference and are
 * dropped without a call once that target is collected. Each frame, weak entries are processed
 * before strong ones.
 * ScheduleNextFrame uses a coroutine to defer by one frame. A single instance is found or created
 * lazily through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void ScheduledEventMethod();

public class EventScheduler : MonoBehaviour
{
    /// <summary>
    /// A pending call whose target is held only weakly, beside the method to call on it (eventRef
    /// is null for a static method); TimeToCall is on the scheduler's timer, not Time.time.
    /// </summary>
    public struct ScheduledWeakEvent
    {
        public System.WeakReference eventRef;
        public System.Reflection.MethodInfo eventMethod;
        public float TimeToCall;
    }

    /// <summary>
    /// Returned by ScheduleEvent so the caller can cancel it; being a struct, the caller holds a
    /// copy that RemoveScheduledEvent matches by value.
    /// </summary>
    public struct ScheduledEvent
    {
        public ScheduledEventMethod eventMethod;
        public float TimeToCall;
    }


    private static EventScheduler instance;
    public static EventScheduler Instance {
        get {
            if (instance == null)
            {
                // Prefers the object tagged GameController, so the scheduler lives beside that
                // controller; only when none exists is a dedicated EventScheduler object created.
                GameObject go = GameObject.FindGameObjectWithTag("GameController");
                if (go == null)
                {
                    go = new GameObject("EventScheduler");
                }
                instance = go.AddOrGetComponent<EventScheduler>();
            }
            return instance;
        }
    }
    /// <summary>
    /// Reads the static field without creating anything, unlike Instance.
    /// </summary>
    public static bool HasInstance { get { return instance != null; } }
    private LinkedList<ScheduledWeakEvent> scheduledWeakEvents = new LinkedList<ScheduledWeakEvent>();
    private List<ScheduledEvent> scheduledEvents = new List<ScheduledEvent>();

    /// <summary>
    /// Seconds accumulated from scaled frame deltas while this component updates; every TimeToCall
    /// is on this clock. Example: with timer at 10.0, a delay of 1.5 gives TimeToCall 11.5, which
    /// fires on the first Update where timer reaches 11.5.
    /// </summary>
    private float timer = 0;

    private void OnDestroy()
    {
        // Clearing the static lets the next Instance access find or build a fresh scheduler.
        instance = null;
    }

    internal void ScheduleWeakEvent(ScheduledEventMethod eventMethod, float delay)
    {
        ScheduledWeakEvent scheduledWeakEvent = new ScheduledWeakEvent();
        // The target, not the delegate, is held weakly: a delegate made just for this call has no
        // other reference and would be collected while its target still lives.
        scheduledWeakEvent.eventRef = eventMethod.Target == null ? null : new WeakReference(eventMethod.Target);
        scheduledWeakEvent.eventMethod = eventMethod.Method;
        scheduledWeakEvent.TimeToCall = timer + delay;
        scheduledWeakEvents.AddLast(scheduledWeakEvent);
    }

    internal ScheduledEvent ScheduleEvent(ScheduledEventMethod eventMethod, float delay)
    {
        ScheduledEvent scheduledEvent = new ScheduledEvent();
        scheduledEvent.eventMethod = eventMethod;
        scheduledEvent.TimeToCall = timer + delay;
        scheduledEvents.Add(scheduledEvent);

        return scheduledEvent;
    }

    /// <summary>
    /// List.Remove compares the struct field by field, so it removes the first entry with the same
    /// delegate and TimeToCall; nothing happens if that entry has already fired.
    /// </summary>
    internal void RemoveScheduledEvent(ScheduledEvent s)
    {
        scheduledEvents.Remove(s);
    }

    internal void Clear()
    {
        scheduledEvents.Clear();
        scheduledWeakEvents.Clear();
    }

    private void Update()
    {
        // The clock is advanced before both queues are checked, so a zero delay fires on the
        // scheduler's next Update.
        timer += Time.deltaTime;
        HandleWeakEvents();
        HandleEvents();
    }

    private void HandleEvents()
    {
        // Walking backwards keeps RemoveAt from shifting entries not yet visited; events a
        // callback appends land beyond the current index and are first checked next frame.
        for (int i = scheduledEvents.Count - 1; i >= 0; i--)
        {
            if (i >= scheduledEvents.Count) continue;
            ScheduledEvent ev = scheduledEvents[i];
            if (timer >= ev.TimeToCall)
            {
                // The entry is removed before its callback runs, so changes the callback makes to
                // the list cannot shift index i before RemoveAt.
                scheduledEvents.RemoveAt(i);
                ev.eventMethod();
            }
        }
    }

    private void HandleWeakEvents()
    {
        // The next node is read before the current one may be removed, because a removed node no
        // longer links to its neighbours.
        for (LinkedListNode<ScheduledWeakEvent> current = scheduledWeakEvents.First; current != null; )
        {
            var next = current.Next;

            ScheduledWeakEvent ev = current.Value;
            WeakReference eventRef = current.Value.eventRef;
            object target = eventRef == null ? null : eventRef.Target;

            //Clean up events whose target has been collected the natural way (e.g. without calling RemoveScheduledEvent)
            if (eventRef != null && target == null)
            {
                scheduledWeakEvents.Remove(current);
            }
            // It's time to perform event
            else if (timer >= ev.TimeToCall)
            {
                ((ScheduledEventMethod)Delegate.CreateDelegate(typeof(ScheduledEventMethod), target, ev.eventMethod))();
                // Each weak event fires at most once and is removed right after its call.
                scheduledWeakEvents.Remove(current);
            }

            current = next;
        }
    }

    public void ScheduleNextFrame(System.Action action)
    {
        // The coroutine runs on this component, so it only resumes while the scheduler's
        // GameObject is active.
        StartCoroutine(NextFrameRoutine(action));
    }

    IEnumerator NextFrameRoutine(System.Action action)
    {
        // Yielding null suspends until the next frame's coroutine update, after which the action
        // runs once.
        yield return null;
        action();
    }
}
