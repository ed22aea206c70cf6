/*
 * Enforces a session-wide cap on extra activity time while a module is open, showing a countdown
 * before it closes. On enable it reads the seconds already used this session and starts a
 * stopwatch. The stopwatch stops and restarts with game pauses through PauseListener. Each frame
 * the stopwatch time is added to that start value. Within countDownLimit seconds of the cap, a
 * clock fill and the localized seconds left are shown. At the cap the component disables itself
 * and fires closeEvent. On disable the measured time is added to the session total.
 */
using System.Diagnostics;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game = QuateVia.Game;

public class RestrictedModule : MonoBehaviour {
	public GameObject canvasObj;
	public Image clock;
	public TextMeshProUGUI text;
    private float initialLimit = 0.5f;
    private float countDownLimit = 30f;
	private float startExtraTimeSeconds;
	private float totalExtraSeconds;
    private Stopwatch stopWatch = new Stopwatch();
	
	public UnityEvent closeEvent;
	
	private void OnEnable() {
        if (GameSettings.researchSettings.limitExtraActivitySeconds <= 0 || QuateVia.player.PlayerHandler.CurrentPlayer == null) {
            UnityEngine.Debug.Log($"No extra activity limit ({GameSettings.researchSettings.limitExtraActivitySeconds}) or current player is null ({QuateVia.player.PlayerHandler.CurrentPlayer}) - ignoring module restrictions");
            enabled = false;
            return;
        }

        if (!GameSettings.dimensionSettings.IsActive && QuateVia.player.PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance) >= 1f) {
            UnityEngine.Debug.Log("All levels passed - ignoring module restrictions");
            enabled = false;
            return;

        }
        
        if (GameSettings.researchSettings.limitExtraActivitySeconds <= countDownLimit + 30f) {
            countDownLimit = Mathf.Max(0, GameSettings.researchSettings.limitExtraActivitySeconds - 30f);
        }

        startExtraTimeSeconds = QuateVia.player.PlayerHandler.CurrentPlayerSessionTimes.extraActivityTimeSeconds;
        stopWatch.Start();
        // Unsubscribed in OnDisable, which skips that when Game.Exited is set.
        Game.Instance.PauseEvent += PauseListener;
	}

    private void PauseListener(bool value, QuateVia.PauseCause cause) {
        if (value) {
            stopWatch.Stop();
        } else {
            stopWatch.Start();
        }
    }

    private void OnDisable() {
        if (Game.Exited)
        {
            return;
        }
		
        Game.Instance.PauseEvent -= PauseListener;
        stopWatch.Stop();
        UnityEngine.Debug.Log("OnDisable elapsed MS " + stopWatch.ElapsedMilliseconds);
        // Visits of half a second or less are not added to the session total.
        if (stopWatch.Elapsed.TotalSeconds > initialLimit) {
            QuateVia.player.PlayerHandler.CurrentPlayerSessionTimes.IncreaseExtraActivityTime((long) stopWatch.Elapsed.TotalMilliseconds);
        }
        // Reset so the next enable measures from zero on top of a freshly read start value.
        stopWatch.Reset();
	}

	private void Update() {
        // No countdown is shown until the module has run longer than initialLimit.
        if (QuateVia.ModuleTime.instance.elapsedModuleTime.TotalSeconds > initialLimit) { 
            totalExtraSeconds = startExtraTimeSeconds + (float)stopWatch.Elapsed.TotalSeconds;

            
            if (totalExtraSeconds > GameSettings.researchSettings.limitExtraActivitySeconds - countDownLimit) {
                if (!canvasObj.activeSelf) {
                    canvasObj.SetActive(true);
                }

                // Example: cap 300, countDownLimit 30, total 285 gives remaining 15, fill 1 -
                // 15/30 = 0.5 and text showing 15.
                float remainingTime = Mathf.Max(0f, GameSettings.researchSettings.limitExtraActivitySeconds - totalExtraSeconds);
				float clockValue = 1f - remainingTime/countDownLimit;
				
				clock.fillAmount = clockValue;
                text.SetText(Language.Get("closing_in"), (int)remainingTime);

                // Disabling before invoking stops further Updates, so closeEvent fires once, and
                // OnDisable then records the elapsed time.
                if (totalExtraSeconds >= GameSettings.researchSettings.limitExtraActivitySeconds) {
                    enabled = false;
                    closeEvent.Invoke();
                }
            }
        }
    }
}
