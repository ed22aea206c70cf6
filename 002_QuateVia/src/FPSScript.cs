/*
 * Measures the average frame rate over repeating intervals of updateInterval seconds and publishes
 * it as a number and a one-decimal string.
 */
using UnityEngine;

/// <summary>
/// Attach this script to an object to measure the fps over an interval.
/// </summary>
public class FPSScript : MonoBehaviour
{
	public float updateInterval = 0.5f;
	private float accum = 0f; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	public float Fps { get; private set; }
	public string FpsStr { get; private set; }

	/// <summary>
	/// Set to true on each new reading and on enable; this class never sets it back to false.
	/// </summary>
	public bool Updated { get; set; }

	void OnEnable()
	{
		timeleft = updateInterval;
		Updated = true;//this should make script updated after re-enable
	}

	void Update()
	{
		timeleft -= Time.deltaTime;
		// Adds each frame's instantaneous rate, scaled by timeScale. For example, 25 frames of
		// 0.02 s at timeScale 1 give accum 1250, and 1250/25 = 50 FPS; at timeScale 0.5 the result
		// is 25.
		accum += Time.timeScale / Time.deltaTime;
		++frames;

		// Interval ended - update values and start new interval
		if (timeleft <= 0.0)
		{
			Updated = true;
			Fps = accum / frames;
			FpsStr = Fps.ToString("0.0");
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}
}
