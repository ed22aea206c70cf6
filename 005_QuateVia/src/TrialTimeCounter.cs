/*
 * Measures three durations per trial from trial and pause events: the whole trial, the time its
 * items were clickable, and the time the trial was paused. The constructor subscribes to these
 * events, so a trial game module must already exist. Trial start resets all watches, and finish
 * stops them. A pause stops the trial and clickable watches and runs the pause watch only during a
 * trial; resuming restarts only the watches that were active. For example, a 10-second trial with
 * a 3-second pause gives a trialTime of 7 s and a pauseTime of 3 s.
 */
using System;
using System.Diagnostics;
using System.IO;
using QuateVia.ingame;
using QuateVia;
using UnityEngine;
using QuateVia.adaptation;

public class TrialTimeCounter : IDisposable
{
	private BaseTrialBehaviour trialBehaviour;
	private bool calculatingTrialTime = false;
	private bool calculatingActiveTime = false;
	private Stopwatch trialTimeWatch = new Stopwatch();
	private Stopwatch trialSelectableTimeWatch = new Stopwatch();
	private Stopwatch pauseWatch = new Stopwatch();
	
	public TrialTimeCounter()
	{
		var baseTrialGame = GameModule.FindModule<BaseTrialGame>();
		if (baseTrialGame == null)
		{
			throw new InvalidOperationException("TrialTimeCounter could not find BaseTrialGame, make sure <b>GameController</b>-tagged module exists!");
		}
		trialBehaviour = baseTrialGame.trialBehaviour;
		trialBehaviour.trialEvents.TrialStartingEvent += TrialStarting;
		trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
		trialBehaviour.trialEvents.ItemsClickableEvent += TrialItemsClickable;
		Game.Instance.PauseEvent += PauseEvent;
	}

	public TimeSpan trialTime
	{
		get { return trialTimeWatch.Elapsed; }
	}

	public TimeSpan trialSelectableTime
	{
		get { return trialSelectableTimeWatch.Elapsed; }
	}

	public TimeSpan pauseTime
	{
		get { return pauseWatch.Elapsed; }
	}

	public void Dispose()
	{
		if (!Game.Exited)
		{
			// Only the pause subscription is removed here; the trial event handlers stay attached
			// to the trial behaviour.
			Game.Instance.PauseEvent -= PauseEvent;
		}
	}

	private void TrialStarting()
	{
		calculatingTrialTime = true;
		//Reset and Restart the stopwatches
		pauseWatch.Reset();
		trialTimeWatch.Reset();
		trialSelectableTimeWatch.Reset();
		trialTimeWatch.Start();
	}

	private void TrialFinished()
	{
		calculatingTrialTime = false;
		trialTimeWatch.Stop();
		trialSelectableTimeWatch.Stop();
		pauseWatch.Stop();
	}

	private void TrialItemsClickable(bool value)
	{
		if (value)
		{
			calculatingActiveTime = true;
			trialSelectableTimeWatch.Start();
		}
		else
		{
			calculatingActiveTime = false;
			trialSelectableTimeWatch.Stop();
		}
	}

	private void PauseEvent(bool pauseStatus, PauseCause cause)
	{
		if (pauseStatus)
		{
			if (calculatingTrialTime)
			{
				// Pauses outside a trial are not counted as pause time.
				pauseWatch.Start();
			}
			trialTimeWatch.Stop();
			trialSelectableTimeWatch.Stop();
		}
		else
		{
			pauseWatch.Stop();
			if (calculatingTrialTime)
			{
				trialTimeWatch.Start();
				if (calculatingActiveTime)
				{
					// The clickable watch resumes only if items were clickable when the pause
					// began.
					trialSelectableTimeWatch.Start();
				}
			}
		}
	}
}
