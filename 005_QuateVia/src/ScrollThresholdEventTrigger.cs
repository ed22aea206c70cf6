using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

[RequireComponent(typeof(ScrollRect))]

public class ScrollThresholdEventTrigger : MonoBehaviour
{
    [Tooltip("How much we need to scroll before invoking the event")]
    public float scrollThreshold;
    public bool horizontal;
    public bool mobileOnly;

    public UnityEngine.Events.UnityEvent onScrollOverThreshold = new UnityEngine.Events.UnityEvent();
    private float prevScroll = 0.0f;

    private ScrollRect rect;

    private void OnEnable()
    {
        rect = GetComponent<ScrollRect>();
        if (rect != null)
        {
            if (QuateVia.Game.IsMobile || !mobileOnly)
            {
                rect.onValueChanged.AddListener(OnScroll);
            }
        }
    }

    private void OnDisable()
    {
        if (rect != null)
        {
            if (QuateVia.Game.IsMobile || !mobileOnly)
            {
                rect.onValueChanged.RemoveListener(OnScroll);
                rect = null;
            }
        }
    }

    private void OnScroll(Vector2 scrollPos)
    {
        if (rect == null) return;
        float newScroll = horizontal ? rect.horizontalNormalizedPosition : rect.verticalNormalizedPosition;
        if (Mathf.Abs(newScroll - prevScroll ) > scrollThreshold) {
            onScrollOverThreshold.Invoke();
            prevScroll = newScroll;
        }
    }
}
