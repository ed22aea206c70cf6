/*
 * Keeps an object's horizontal local position proportional to the camera aspect. Start records the
 * current aspect and registers ResolutionChanged with ResolutionChange; OnDestroy unregisters it
 * unless Game.Exited is set. On each change the component first raises EventHandler with the old
 * and new aspect. It then sets local x to realX times the new aspect.
 */
using UnityEngine;
using QuateVia;

public delegate void GameObjectResolutionChangeHandler(GameObject gameObject, float lastAspect, float newAspect);

public class GameObjectResolutionChangeListener : MonoBehaviour {

    private float lastAspect;
    /// <summary>
    /// Aspect-free x that SetLogicalPosition stores here; at aspect 1.6 a realX of 0.5 places the
    /// object at local x 0.8.
    /// </summary>
    public float realX = 0f;

    public event GameObjectResolutionChangeHandler EventHandler;

    private DefaultDelegate resolutionChangeDelegate;

    // Use this for initialization
    void Start () {
        lastAspect = Camera.main.aspect;
        if( resolutionChangeDelegate == null ) {
            resolutionChangeDelegate = ResolutionChanged;
          }
        ResolutionChange.Instance.AttachListener(resolutionChangeDelegate, true);  
    }

    void OnDestroy() {
        if (!Game.Exited) {
            ResolutionChange.DetachListener(resolutionChangeDelegate);
            resolutionChangeDelegate = null;
        }
    }

    private void ResolutionChanged() {
        if (!this.enabled) {
            return;
        }
        float newAspect = Camera.main.aspect;
        if (EventHandler != null) {
            EventHandler(this.gameObject, lastAspect, newAspect);
        }
        this.gameObject.transform.localPosition = new Vector3(realX * newAspect, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
        lastAspect = newAspect;
    }

}
