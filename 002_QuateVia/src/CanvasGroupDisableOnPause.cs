/*
 * Makes the CanvasGroup on this GameObject non-interactive and non-blocking while the game is
 * paused, and restores both on unpause.
 */
using QuateVia;
using UnityEngine;

[System.Obsolete("Should probably use DisableUI instead")]
public class CanvasGroupDisableOnPause : MonoBehaviour
{
	public bool toggleInteractable = true;

	public bool toggleBlocksRaycasts = true;

	private CanvasGroup canvasGroup;

	private void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		Game.Instance.PauseEvent += PauseListener;
	}

	private void OnDestroy()
	{
		// Unsubscribing is skipped when Game.Exited is true.
		if (!Game.Exited)
		{
			Game.Instance.PauseEvent -= PauseListener;
		}
	}

	private void PauseListener(bool value, PauseCause cause)
	{
		if (toggleInteractable)
		{
			canvasGroup.interactable = !value;
		}
		if (toggleBlocksRaycasts)
		{
			canvasGroup.blocksRaycasts = !value;
		}
	}
}
