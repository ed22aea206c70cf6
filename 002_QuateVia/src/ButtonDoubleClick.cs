/*
 * Fires doubleClickEvent when two pointer clicks land on this object within clickTime seconds of
 * each other, measured in real time so a paused time scale doesn't matter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Adds support for detecting a double click for UI buttons.
/// </summary>
public class ButtonDoubleClick : MonoBehaviour, IPointerClickHandler
{
	public float elapsedTime = 0f;
	public float clickTime = 0.5f;

	private int clicks = 0;

	[System.Serializable]
	public class DoubleClickEvent : UnityEvent
	{
	}
	
	public DoubleClickEvent doubleClickEvent;

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		float t = Time.realtimeSinceStartup;
		// For example, with clickTime 0.5, clicks at 10.0 and 10.3 fire the event. Clicks at 10.0
		// and 10.7 restart the count, and the second click becomes the new first click.
		if (t - elapsedTime > clickTime) {//too long time from latest click, start over
			elapsedTime = 0;
			clicks = 0;
		}

		//register start time if first click
		if (clicks <= 0) {
			elapsedTime = t;
		}
		clicks++;

		// Both counters are reset after firing, so a third quick click starts a new pair and is
		// not counted as the second click of another.
		if (clicks >= 2) {
			//double click done, do what you will
			clicks = 0;
			elapsedTime = 0;
			doubleClickEvent.Invoke();
		}
	}
}
