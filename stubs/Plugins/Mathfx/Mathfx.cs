/*
 * Stand-in for the Mathfx interpolation helpers (global Mathfx): Sinerp eases out along a quarter
 * sine wave between start and end.
 */
using UnityEngine;

public static class Mathfx
{
	public static float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
}
