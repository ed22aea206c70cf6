/*
 * Fires longPressEvent once a pointer has been held down on this object for longer than
 * longPressTime seconds, measured in unscaled time. Lifting the pointer or leaving the object
 * cancels the press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Adds support for long pressing UI buttons.
/// </summary>
public class ButtonLongPress : MonoBehaviour,
	IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	[SerializeField]
	private float longPressTime = 1.5f;

	private float pressedTime = 0f;
	private bool pressed = false;

	[System.Serializable] public class LongPressEvent : UnityEvent {}

	public LongPressEvent longPressEvent;

	public void OnPointerDown(PointerEventData eventData) {
		// Every new press restarts the timer from zero.
		pressedTime = 0;
		pressed = true;
	}

	public void OnPointerUp(PointerEventData eventData) {
		pressed = false;
	}

	public void OnPointerExit(PointerEventData eventData) {
		pressed = false;
	}

	void Update()
	{
		if (pressed)
		{
			pressedTime += Time.unscaledDeltaTime;

			// When it fires, the Button on this object is made non-interactable and the press
			// ends. Nothing in this class makes the Button interactable again, so the event can
			// fire only once until other code does.
			if (pressedTime > longPressTime)
			{
				//Get the button component and set it to be non-interactable so no other events fire
				this.GetComponent<Button>().interactable = false;
				//disable this behaviour
				pressed = false;

				//call long press
				longPressEvent.Invoke();
			}
		}
	}

	public void ClearListeners()
	{
		longPressEvent.RemoveAllListeners();
	}
}
