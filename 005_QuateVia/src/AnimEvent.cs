/*
 * Forwards an AnimationFinished call to every listener wired to animFinishedListener.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimEvent : MonoBehaviour
{
    public UnityEvent animFinishedListener = new UnityEvent();

    public void AnimationFinished()
    {
        animFinishedListener.Invoke();
    }
}
