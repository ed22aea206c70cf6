/*
 * Supplies item colours. GetRandomColor and GetNiceRandomColor pick uniformly from a fixed
 * palette, while GetNextNiceColor walks the pastel palette in order using a counter shared by all
 * callers.
 */
using System;
using UnityEngine;

namespace QuateVia.ingame
{
	public class RandomItemColors
	{
		private static Color[] colors = new Color[] { Color.blue, Color.cyan, Color.magenta, Color.yellow };

		private static Color[] niceColors = new Color[]{
			new Color(1f, 246f/255f, 99f/255f, 1f),
			new Color(1f, 191f/255f, 108f/255f, 1f),
			new Color(99f/255f, 1f, 178f/255f, 1f),
			new Color(140f/255f, 250f/255f, 243f/255f, 1f),
			new Color(99f/255f, 194f/255f, 1f, 1f),
			new Color(190f/255f, 144f/255f, 1f, 1f),
			new Color(1f, 153f/255f, 157f/255f, 1f),
		};

		/// <summary>
		/// Incremented on every GetNextNiceColor call and never reset here; the modulo wraps it, so
		/// index 9 picks niceColors[2].
		/// </summary>
		internal static int niceColorIndex = 0;

		internal static Color GetRandomColor()
		{
			return colors[UnityEngine.Random.Range(0, colors.Length)];
		}

		/// <summary>
		/// Gets a random nicer color. Increasingly looks more pastelish and supposedly more pleasing to the eye.
		/// </summary>
		/// <returns>The random color.</returns>
		internal static Color GetNiceRandomColor()
		{
			return niceColors[UnityEngine.Random.Range(0, niceColors.Length)];
		}

		/// <summary>
		/// Gets a nicer random color increasing noticeably compared to older 
		/// presets. Colors getting increasingly pastelish and more pleasing 
		/// the viewers eyes. This color is taken ordered from a list.
		/// </summary>
		/// <returns>The next nice color.</returns>
		internal static Color GetNextNiceColor()
		{
			return niceColors[niceColorIndex++ % niceColors.Length];
		}
	}
}
