/*
 * While the object is enabled, runs the inspector-assigned handlers when escape is pressed; it
 * also offers methods that destroy a given object or this one.
 */
using UnityEngine;
using UnityEngine.Events;

public class CloseOnClick : MonoBehaviour
{
    [SerializeField]
    private UnityEvent onEscPressedEvent = new UnityEvent();

    /// <summary>
    /// The subscription follows the enabled state, so a disabled object ignores escape.
    /// </summary>
    void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    bool OnEscPressed()
    {
        // Only listeners set in the inspector count here; with none, nothing is invoked and false
        // is returned.
        if(onEscPressedEvent.GetPersistentEventCount() > 0)
        {
            onEscPressedEvent.Invoke();
            return true;
        }
        else
        {
            return false;
        }
    }

    public void DestroyOnClick(GameObject obj)
    {
        Destroy(obj);
    }

    public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
