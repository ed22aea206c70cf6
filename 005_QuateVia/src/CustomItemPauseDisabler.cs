/*
 * Forwards pause visibility to inspector-wired UnityEvents: one receives the item list and the
 * flag, the other only the flag. The holder argument is ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomItemPauseDisabler : BaseItemPauseDisabler
{
    /// <summary>
    /// The generic UnityEvent is subclassed with Serializable so it can be serialized and edited in
    /// the inspector.
    /// </summary>
    [Serializable]
    public class CustomPauseDisablerEvent : UnityEngine.Events.UnityEvent<List<BaseTrialObject>, bool> {}

    [Serializable]
    public class CustomPauseDisablerEvent2 : UnityEngine.Events.UnityEvent<bool> {}

    public CustomPauseDisablerEvent onSetTrialItemsVisible;
    public CustomPauseDisablerEvent2 onSetVisible;

    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if (onSetTrialItemsVisible != null)
        {
            onSetTrialItemsVisible.Invoke(itemObjects, visible);
        }

        if (onSetVisible != null)
        {
            onSetVisible.Invoke(visible);
        }
    }
}
