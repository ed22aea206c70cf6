/*
 * Relays pointer-down and pointer-click events received by this UI element to two UnityEvents set
 * in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ShopScrollPanel : UIBehaviour, IPointerClickHandler, IPointerDownHandler
{
    public UnityEvent pointerClickEvent;
    public UnityEvent pointerDownEvent;

    public void OnPointerClick(PointerEventData eventData)
    {
        pointerClickEvent.Invoke();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDownEvent.Invoke();
    }
}
