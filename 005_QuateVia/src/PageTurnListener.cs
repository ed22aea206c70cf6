/*
 * Relays page-turn calls to UnityEvents set up in the inspector. The begin and turned calls pass
 * on the page delta. The progress call takes a Unity AnimationEvent and passes on its int and
 * float parameters.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

[Serializable]
public class PageEvent : UnityEvent<int> { }

[Serializable]
public class PageProgressEvent : UnityEvent<int, float> { }

public class PageTurnListener : MonoBehaviour {
    public PageEvent onPageTurnBegin = new PageEvent();
    public PageEvent onPageTurned = new PageEvent();
    public PageProgressEvent onPageTurnProgress = new PageProgressEvent();

    public void OnPageTurnBegin(int delta) {
        if (onPageTurnBegin != null) {
            onPageTurnBegin.Invoke(delta);
        }
    }

    public void OnPageTurned(int delta) {
        if (onPageTurned != null) {
            onPageTurned.Invoke(delta);
        }
    }

    /// <summary>
    /// The animation event must set both intParameter and floatParameter, since both are forwarded.
    /// </summary>
    public void OnPageTurnProgress(AnimationEvent e) {
        if (onPageTurnProgress != null) {
            onPageTurnProgress.Invoke(e.intParameter, e.floatParameter);
        }
    }
}
