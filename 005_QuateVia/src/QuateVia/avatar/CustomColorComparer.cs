/*
 * Orders colours for display. Unsaturated greys come first, light to dark. Coloured entries follow
 * by ascending hue; near-equal hues are ordered light to dark, and finally by saturation from high
 * to low.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
	public class CustomColorComparer : IComparer<Color>
	{
		public int Compare(Color x, Color y)
		{
			return CompareMethod(x, y);
		}

		public static int CompareMethod(Color x, Color y)
		{
			x.ToHSL(out var xHue, out var xSat, out var xLight);
			y.ToHSL(out var yHue, out var ySat, out var yLight);
			// Handle black white
			if (xSat <= 0 && ySat <= 0)
			{
				return yLight.CompareTo(xLight);
			}

			if (xSat <= 0 && ySat > 0)
			{
				return -1;
			}
			if (xSat > 0 && ySat <= 0)
			{
				return 1;
			}

			if (Mathf.Abs(xHue - yHue) > 0.001f)
			{
				return xHue.CompareTo(yHue);
			}

			if (Mathf.Abs(xLight - yLight) > 0.0001f)
			{
				return yLight.CompareTo(xLight);
			}

			return ySat.CompareTo(xSat);
		}
	}
}
