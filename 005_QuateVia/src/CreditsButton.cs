/*
 * Shows or hides a credits button each time it is enabled, based on UI settings, the current
 * player's extras access and whether a trial game is running; clicking it unpauses and switches to
 * the credits module.
 */
using QuateVia;
using QuateVia.ingame;
using TMPro;
using UnityEngine;

public class CreditsButton : MonoBehaviour
{
	public GameObject button;

	private void OnEnable()
	{
		// Hidden when credits are off, when there is no player and credits need one, or when a
		// player exists whose session times do not make extras available.
		if ((!QuateVia.game.GameSettings.uiSettings.creditsButtonEnabled)
		    || ((!QuateVia.game.GameSettings.uiSettings.allowCreditsWithoutPlayer
		         && QuateVia.player.PlayerHandler.CurrentPlayer == null) || (QuateVia.player.PlayerHandler.CurrentPlayer != null
		                                                                       && !QuateVia
			                                                                       .player.PlayerHandler
			                                                                       .CurrentPlayerSessionTimes
			                                                                       .extrasAvailable)))
		{
			button.SetActive(false);
			return;
		}

		// Any BaseTrialGame in the scene also hides the button, even when the settings allow
		// credits.
		if (FindObjectOfType<BaseTrialGame>())
		{
			button.SetActive(false);
			return;
		}

		button.SetActive(true);
	}

	public void OnClick()
	{
		Game.SetPaused(false, PauseCause.Script);
		Credits.PreviousModuleType = Game.Instance.CurrentSceneName;
		Game.Instance.ActivateModule(SceneName.Credits);
	}
}
