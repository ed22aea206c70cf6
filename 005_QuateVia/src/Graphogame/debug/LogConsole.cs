/*
 * Shows the newest lines of the Debug log on screen while it exists (DebugCommands switches it
 * with Ctrl+F4).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Graphogame.debug
{
	public class LogConsole : MonoBehaviour
	{
		private const int MAX_LINES = 40;

		private readonly Queue<string> lines = new Queue<string>();

		private void OnEnable()
		{
			Application.logMessageReceived += OnLog;
		}

		private void OnDisable()
		{
			Application.logMessageReceived -= OnLog;
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			lines.Enqueue(type == LogType.Log ? condition : type + ": " + condition);
			while (lines.Count > MAX_LINES)
			{
				lines.Dequeue();
			}
		}

		private void OnGUI()
		{
			GUI.Label(new Rect(10, 10, Screen.width - 20, Screen.height - 20), string.Join("\n", lines));
		}
	}
}
