/*
 * Idle timer that fires when timeoutValue seconds of Time.time pass without a Reset. It logs a
 * warning, notifies listeners and resets itself, so it fires again after each further interval
 * without activity. Other code calls Reset to signal activity.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Watchdog : MonoBehaviour
{
	public delegate void WathdogHandler(Watchdog watchdog);

	private const float DEFAULT_WATCHDOG_TIMEOUT = 1000f;
	public float timeoutValue = DEFAULT_WATCHDOG_TIMEOUT;
	private float watchdogTimer;

	public event WathdogHandler WatchdogTimeoutListeners;

	void Start()
	{
		Reset();
	}

	void Update()
	{
		CheckWatchdog();
	}

	public void Reset()
	{
		Debug.Log("Watchdog (" + gameObject + ") reset.");
		// Time.time is scaled game time, so the timer does not advance while the time scale is
		// zero.
		watchdogTimer = Time.time;
	}

	public void WatchdogTimeout()
	{
		Debug.LogWarning("Wathdog (" + gameObject + ") timed out in \"" + SceneManager.GetActiveScene().name + "\"! - Timeout: " + timeoutValue + " seconds, Playtime: " + Time.time + " seconds - " + System.DateTime.Now);
		if (WatchdogTimeoutListeners != null)
		{
			WatchdogTimeoutListeners(this);
		}
		Reset();
	}

	void CheckWatchdog()
	{
		// For example, a reset at 100 s with a 600 s timeout fires on the first frame after 700 s.
		if (Time.time > (watchdogTimer + timeoutValue))
		{
			WatchdogTimeout();
		}
	}
}
