/*
 * While this component is enabled the listed CanvasGroups stop blocking raycasts. Disabling it
 * sets them all back to true.
 */
using UnityEngine;

public class CanvasGroupDisabler : MonoBehaviour
{
	public CanvasGroup[] canvasGroups;

	private void OnEnable()
	{
		SetGroupsEnabled(false);
	}

	private void OnDisable()
	{
		SetGroupsEnabled(true);
	}

	private void SetGroupsEnabled(bool value)
	{
		CanvasGroup[] array = canvasGroups;
		foreach (CanvasGroup canvasGroup in array)
		{
			canvasGroup.blocksRaycasts = value;
		}
	}
}
