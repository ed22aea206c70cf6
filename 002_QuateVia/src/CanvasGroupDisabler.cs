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
		foreach (CanvasGroup canvasGroup in canvasGroups)
		{
			canvasGroup.blocksRaycasts = value;
		}
	}
}
