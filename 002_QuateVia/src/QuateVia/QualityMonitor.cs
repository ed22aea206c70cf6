/*
 * Measures the frame rate over the last frames (unscaled time, so pauses do not count as slow
 * frames) and, unless told not to, lowers the quality level once a full window of frames averages
 * below MIN_FPS.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia
{
	public class QualityMonitor : MonoBehaviour
	{
		private const int WINDOW = 120;
		private const float MIN_FPS = 20f;

		public static QualityMonitor Instance { get; private set; }
		public static bool HasInstance { get { return Instance != null; } }

		public bool AutomaticallyReduceQualityLevel { get; set; } = true;

		private readonly Queue<float> frameTimes = new Queue<float>(WINDOW);
		private float frameTimeSum;

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		private void Update()
		{
			float dt = Time.unscaledDeltaTime;
			if (dt <= 0f)
			{
				return;
			}
			frameTimes.Enqueue(dt);
			frameTimeSum += dt;
			if (frameTimes.Count > WINDOW)
			{
				frameTimeSum -= frameTimes.Dequeue();
			}
			if (AutomaticallyReduceQualityLevel && frameTimes.Count == WINDOW && ComputeAverageFPS() < MIN_FPS)
			{
				QualitySettings.DecreaseLevel();
				// Start a new window at the new level.
				frameTimes.Clear();
				frameTimeSum = 0f;
			}
		}

		/// <summary>
		/// Frames per second over the measured frames; 0 before the first frame.
		/// </summary>
		public float ComputeAverageFPS()
		{
			return frameTimeSum > 0f ? frameTimes.Count / frameTimeSum : 0f;
		}
	}
}
