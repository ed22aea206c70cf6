/*
 * Turns MouseClickedEvent into an OnClick message for every script on the clicked object, and
 * exposes a Disabled flag that is mirrored onto any EventDispatcher so clicks can be switched off.
 */
using UnityEngine;

using QuateVia.game;
/// <summary>
/// Clickable object which sends click events to all scripts in the same object 
/// with method signature
/// </summary>
[DisallowMultipleComponent]
public class ClickableObject : MonoBehaviour
{
	private bool disabled;
	public bool Disabled
	{
		get
		{
			// When a dispatcher exists, its enabled state is the answer; the field is used only
			// when there is none.
			var eventDispatcher = gameObject.GetComponent<EventDispatcher>();
			if (eventDispatcher != null)
				return !eventDispatcher.enabled;

			return disabled;
		}
		set
		{
			var eventDispatcher = gameObject.GetComponent<EventDispatcher>();
			if (eventDispatcher != null)
				eventDispatcher.enabled = !value;

			this.disabled = value;
		}
	}
	
	void Start()
	{
		gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClick);
		var eventDispatcher = gameObject.GetComponent<EventDispatcher>();
		if (eventDispatcher != null)
			eventDispatcher.enabled = !disabled;
	}

	private static void HandleMouseClick(MouseEvent e)
	{
		e.sender.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}
