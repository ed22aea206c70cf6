/*
 * Relays each Unity UI pointer click on this object to the serialized onPointerClick event,
 * passing the click count so listeners can tell single clicks from double clicks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PointerClickEvent : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable] public class ClickEvent : UnityEvent<int>
    {
    }

    public ClickEvent onPointerClick = new ClickEvent();
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onPointerClick != null)
        {
            onPointerClick.Invoke(eventData.clickCount);
        }
	}
}
