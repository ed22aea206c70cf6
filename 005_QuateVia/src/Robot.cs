/*
 * Automated test player that is active only while the game's test-robot flag is on; otherwise it
 * disables itself in Awake. When active it adds or reuses a Watchdog with a 600-second idle
 * timeout, and during a batch run a timeout exits the batch runner. ClickObject simulates a click
 * through the target's EventDispatcher, or failing that through a UI Selectable.
 * ClickRandomClickable makes a weighted random pick among the TestRobotClickable objects that can
 * be clicked now.
 */
using System.Collections.Generic;
using QuateVia.RobotRunner;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Robot : MonoBehaviour
{
	private const float robotIdleTimeout = 600f;
	private List<TestRobotClickable> clickTargets = new List<TestRobotClickable>(20);

	public virtual void Awake()
	{
		enabled = QuateVia.Ekapeli.EkapeliInstance.testRobotActive;
		if (enabled)
		{
			var watchdog = gameObject.AddOrGetComponent<Watchdog>();
			watchdog.timeoutValue = robotIdleTimeout;
            // The exit listener is added only when a batch run is going, so outside a batch a
            // timeout just logs and resets.
            if (RobotBatchRunner.isRunning)
			{
				watchdog.WatchdogTimeoutListeners += w =>
				{
					RobotBatchRunner.Exit(false);
				};
			}
		}
	}

	public void ClickObject(GameObject targetObject)
	{
		EventDispatcher dispatcher = targetObject.GetComponentInChildrenRecursive<EventDispatcher>();
		if (dispatcher != null)
		{
			if (dispatcher.enabled && dispatcher.gameObject.activeInHierarchy)
			{
				dispatcher.NotifyMouseClicked();
			}
			// An EventDispatcher takes priority: when one exists, the Selectable path is never
			// tried, even if the dispatcher is disabled or inactive.
			return;
		}
		Selectable uiSelectable = targetObject.GetComponentInChildrenRecursive<Selectable>();
		if (uiSelectable != null)
		{
			if(uiSelectable.enabled && uiSelectable.gameObject.activeInHierarchy && uiSelectable.IsInteractable()){
				PointerEventData pointer = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(uiSelectable.gameObject, pointer, ExecuteEvents.pointerClickHandler);
			}
			return;
		}
		Debug.LogWarning("Wisp/Robot didn't find a way to click an item!");
	}

	public bool ClickRandomClickable()
	{
		float sum = 0;
		clickTargets.Clear();
		foreach (TestRobotClickable clickable in FindObjectsOfType<TestRobotClickable>())
		{
			if (clickable.gameObject.activeInHierarchy && clickable.enabled && clickable.ClickProbability > 0f && clickable.gameObject.IsVisibleToPlayer() && clickable.IsClickable)
			{
				clickTargets.Add(clickable);
				sum += clickable.ClickProbability;
			}
		}
		// With no candidates, sum is 0, randVal is 0 and the loop below finds nothing, so the
		// method returns false.
		float randVal = Random.Range(0f, sum);

		float tempSum = 0;

		for (int i = 0; i < clickTargets.Count; i++)
		{
			tempSum += clickTargets[i].ClickProbability;
			// Walks the running total of weights. For weights 1 and 3 (sum 4) and randVal 2.5, the
			// totals are 1 and then 4, so the second target is chosen.
			if (randVal < tempSum)
			{
				// If Click fails, tempSum only grows, so randVal stays below it and the next
				// target in the list is tried.
				if (clickTargets[i].Click())
				{
					return true;
				}
			}
		}
		return false;
	}
}
