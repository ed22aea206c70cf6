/*
 * Raises onLongPress once when the pointer has been held down on the object for holdTime
 * (unscaled) seconds; letting go or leaving the object before then raises onCancel instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace QuateVia.levelselector
{
    public class LongPressEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public float holdTime = 1f;

        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onCancel = new UnityEvent();

        private bool held;
        private float pressedAt;

        private void Update()
        {
            if (held && Time.unscaledTime - pressedAt >= holdTime)
            {
                held = false;
                onLongPress.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            held = true;
            pressedAt = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Cancel();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Cancel();
        }

        private void Cancel()
        {
            if (held)
            {
                held = false;
                onCancel.Invoke();
            }
        }
    }
}
