/*
 * Converts a drag threshold given in centimetres into pixels using the screen DPI. It applies the
 * result to an EventSystem at Start and again whenever the property is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PhysicalDragThreshold : MonoBehaviour
{
    [Candlelight.PropertyBackingField("DragThresholdCM", typeof(RangeAttribute), 0f, 2f)]
    [SerializeField] private float _dragThresholdCM = 0.5f;
    public float DragThresholdCM
    {
        get
        {
            return _dragThresholdCM;
        }
        set
        {
            _dragThresholdCM = value;
            SetDragThreshold();
        }
    }

    [SerializeField] private EventSystem eventSystem;
    private const float inchToCm = 2.54f;

    private void SetDragThreshold()
    {
        if (eventSystem != null)
        {
            // Example: 0.5 cm at 326 DPI gives 0.5 * 326 / 2.54 = 64.17, which the cast truncates
            // to 64 pixels.
            eventSystem.pixelDragThreshold = (int)(_dragThresholdCM * ScreenDPI.DPI / inchToCm);
        }
    }

    private void Start()
    {
        if (eventSystem == null)
        {
            // Falls back to an EventSystem on this object; if none is found, nothing is applied.
            eventSystem = GetComponent<EventSystem>();
        }

        SetDragThreshold();
    }
}
