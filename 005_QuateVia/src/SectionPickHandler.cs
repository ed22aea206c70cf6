/*
 * Passes each pointer click on this object to clickEvent listeners as its screen position.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SectionPickHandler : MonoBehaviour, IPointerClickHandler {

	/// <summary>
	/// A Serializable subclass, so the Vector2 event can be wired in the Inspector.
	/// </summary>
	[System.Serializable]
	public class SectionPickEvent : UnityEvent<Vector2> { }
	public SectionPickEvent clickEvent = new SectionPickEvent();
	public void OnPointerClick(PointerEventData eventData)
	{
		clickEvent.Invoke(eventData.position);
	}
}
