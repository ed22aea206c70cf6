/*
 * Keeps a per-player countdown of extra activity time and decides whether extra activities may be
 * opened. When enabled, the component loads the remaining seconds from player progress. It counts
 * them down in real time while the game is not paused, and writes the value back when disabled or
 * when it hits zero. QueryRestriction reads that stored value and blocks access when it has run
 * out. In strict mode that is enough; otherwise the player must also have played over twenty
 * minutes with more than 35% of it spent outside levels. HandleRestriction then shows a prefab or
 * a localized dialog.
 */
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

/// <summary>
/// Handles limiting extra activity time
/// </summary>
public class LimitExtraActivitiesHandler : MonoBehaviour {
	private float timeRemaining;

	private void OnEnable() {
        if (GameSettings.generalSettings.limitExtraActivitySecondsPerLevel <= 0 || QuateVia.player.PlayerHandler.CurrentPlayer == null) {
			enabled = false;
			return;
		}
		
		// Starts from the saved value, or 0 if none is saved, in which case Update never counts
		// down; nothing here refills the time, it only shrinks.
		timeRemaining = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<float>(ProgressID.extraActivityTimeRemaining, 0f);
	}

	private void OnDisable() {
        // When Game.Exited is set, the remaining time is not written back.
        if (QuateVia.Game.Exited) {
            return;
        }
		
        if (QuateVia.player.PlayerHandler.CurrentPlayer != null && QuateVia.player.PlayerHandler.CurrentPlayer.progress != null){
            QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.extraActivityTimeRemaining, timeRemaining, DataChangeImportance.DoesNotTriggerSaveToServer);
        }
	}

	private void Update() {
        if (QuateVia.Game.Paused) {
            return;
        }
		
		if (timeRemaining > 0f) {
			// Unscaled delta keeps time scaling from slowing the countdown; pauses are handled by
			// the check above instead.
			timeRemaining -= Time.unscaledDeltaTime;
			
			// Runs once, since on later frames timeRemaining is no longer above zero; zero is
			// saved at once so QueryRestriction sees it without waiting for OnDisable.
			if (timeRemaining <= 0f) {
                if (QuateVia.Game.IsDebugBuild) {
					Debug.Log("<color=orange> - Extra activity time is up, time to play levels!</color>");
				}
				
                if (QuateVia.player.PlayerHandler.CurrentPlayer != null && QuateVia.player.PlayerHandler.CurrentPlayer.progress != null){
                    QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.extraActivityTimeRemaining, 0f, DataChangeImportance.DoesNotTriggerSaveToServer);
                }
			}
		}
	}

    /// <summary>
    /// Determines if extra activities should not be loaded
    /// </summary>
    internal static bool QueryRestriction() {
        if (QuateVia.player.PlayerHandler.CurrentPlayer == null || QuateVia.player.PlayerHandler.CurrentPlayer.progressOverview == null) {
            return false;
        }
        
        if (!QuateVia.player.PlayerHandler.IsPlayerSelected) {
            return false;
        }
		
        if (GameSettings.generalSettings.limitExtraActivitySecondsPerLevel > 0) {
			if (GameSettings.generalSettings.strictLimitExtraActivities) {
				if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<float>(ProgressID.extraActivityTimeRemaining, 0f) <= 0f) {
					return true;
				}
			} else {
                // Both totals are scaled by 0.001, turning milliseconds into seconds.
                float achievementTotalRime = QuateVia.player.PlayerHandler.CurrentPlayer.progressOverview.totalLevelTime * 0.001f;
                float achievementTotalPlayTime = QuateVia.player.PlayerHandler.CurrentPlayer.progressOverview.totalPlayTime * 0.001f;
				
                // Example: 1800 s played with 1080 s in levels gives 1 - 0.6 = 0.4 > 0.35, so
                // access is blocked if no time remains; with 1200 s in levels the share is 0.33
                // and access is allowed. The 1200 s minimum also keeps the division away from
                // zero.
                if (achievementTotalPlayTime > 20f*60f && 1f - achievementTotalRime/achievementTotalPlayTime > 0.35f) {
                    if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<float>(ProgressID.extraActivityTimeRemaining, 0f) <= 0f) {
                        return true;
                    }
                }
            }
        }

        return false;
		
    }

    /// <summary>
    /// Returns true when access is blocked, so the caller should not open the activity; if the
    /// Resources prefab is missing, a localized message dialog is shown instead.
    /// </summary>
    internal static bool HandleRestriction() {
        if (QueryRestriction()) {
            GameObject coup = Resources.Load<GameObject>("GUI/PlaySomeLevelsFirst");
            if (coup == null) {
                MenuManager.Instance.ShowMessageDialog(null, Language.Get("needToPlayLevelBeforeAccess","GraphoUnity"), null);
			} else {
				Instantiate(coup);
			}
			return true;
		}
		return false;
	}

}
