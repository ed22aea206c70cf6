/*
 * Stand-in for the Loom threading helper (global Loom): Initialize puts one Loom component in the
 * scene (kept across scene loads), RunAsync runs an action on a worker thread, and
 * QueueOnMainThread hands an action back to the main thread, where the Loom's Update runs it on
 * the next frame, or once the given seconds of game time have passed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class Loom : MonoBehaviour
{
	private struct DelayedAction
	{
		public float delay;
		public float time;
		public Action action;
	}

	private static Loom _current;
	private static readonly List<DelayedAction> _queued = new List<DelayedAction>();
	private readonly List<DelayedAction> _delayed = new List<DelayedAction>();

	/// <summary>Creates the scene's Loom unless one exists; call it from the main thread.</summary>
	public static void Initialize()
	{
		if (_current)
			return;
		var obj = new GameObject("Loom");
		_current = obj.AddComponent<Loom>();
		DontDestroyOnLoad(obj);
	}

	public static void QueueOnMainThread(Action action)
	{
		QueueOnMainThread(action, 0f);
	}

	/// <summary>Runs the action on the main thread after the given seconds (0: on the next frame).</summary>
	public static void QueueOnMainThread(Action action, float time)
	{
		lock (_queued)
		{
			_queued.Add(new DelayedAction { delay = time, action = action });
		}
	}

	/// <summary>Runs the action on a new background thread and returns that thread.</summary>
	public static Thread RunAsync(Action action)
	{
		var thread = new Thread(() => action()) { IsBackground = true, Name = "Loom" };
		thread.Start();
		return thread;
	}

	private void OnDestroy()
	{
		if (_current == this)
			_current = null;
	}

	private void Update()
	{
		var run = new List<Action>();
		lock (_queued)
		{
			foreach (var queued in _queued)
			{
				if (queued.delay > 0f)
					_delayed.Add(new DelayedAction { time = Time.time + queued.delay, action = queued.action });
				else
					run.Add(queued.action);
			}
			_queued.Clear();
		}
		for (int i = 0; i < _delayed.Count; i++)
		{
			if (_delayed[i].time <= Time.time)
			{
				run.Add(_delayed[i].action);
				_delayed.RemoveAt(i--);
			}
		}
		foreach (var action in run)
			action();
	}
}
