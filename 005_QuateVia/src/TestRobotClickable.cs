/*
 * Marks an object the test robot may click, weighted by ClickProbability. IsClickable is true when
 * any child EventDispatcher, Button or ColorSlider is usable. Click acts through the first of
 * these found, in that order, and a ColorSlider gets a random colour pick.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestRobotClickable : MonoBehaviour
{
	public float ClickProbability = 1f;

	public virtual bool IsClickable
	{
		get
		{
			EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
			Button button = gameObject.GetComponentInChildrenRecursive<Button>();
			ColorSlider colorSlider = gameObject.GetComponentInChildrenRecursive<ColorSlider>();
			return (dispatcher != null && dispatcher.enabled && dispatcher.gameObject.activeInHierarchy && dispatcher.IsClickable()) ||
				   (button != null && button.enabled && button.gameObject.activeInHierarchy && button.IsInteractable()) ||
				   (colorSlider != null && colorSlider.gameObject.activeInHierarchy && colorSlider.enabled);
		}
	}

	public virtual bool Click()
	{
		EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
		if (dispatcher)
		{
			dispatcher.NotifyMouseClicked();
			return true;
		}
		Button b = gameObject.GetComponentInChildrenRecursive<Button>();
		if (b != null)
		{
			// Invoking onClick directly does not go through the Button's interactable check.
			b.onClick.Invoke();
			return true;
		}
		ColorSlider slider = gameObject.GetComponentInChildrenRecursive<ColorSlider>();
		if (slider != null)
		{
			// The slider receives a random position from 0 to 1.
			slider.PickColor(RandRange.RandFloat(0f, 1f));
			return true;
		}
		return false;
	}
}
