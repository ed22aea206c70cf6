/*
 * Holds fixed colour ID lists for hair, clothes, eyes and skin, and looks colours up in the shared
 * ColorsMap. Both lookups fall back to defaultPrefabID when the requested ID is not in the map.
 */
using UnityEngine;
using QuateVia.game;

namespace QuateVia.avatar
{
	public static class AvatarColors
	{
		public static readonly int[] DEFAULT_HAIR_COLOR_IDS = new int[] { -1502751873, 416910926, 386249759 };
		public static readonly int[] EXTRA_HAIR_COLOR_IDS = new int[] { 420116372, 2041712546 };

		public static readonly int[] DEFAULT_CLOTHES_COLOR_IDS = new int[] { -1140426064, -1449440961, 574837557 };
		public static readonly int[] EXTRA_CLOTHES_COLOR_IDS = new int[] { 302701606, 526079897 };

		public static readonly int[] DEFAULT_EYE_COLOR_IDS = new int[] { -269896875, 674202734, 180050117, 401315609, -2035273148 };

		public static readonly int[] DEFAULT_SKIN_COLOR_IDS = new int[] { -1817663108, 1123825490, 1787511630, -550459546, -69968414 };

		public static Color GetColor(int prefabID, int defaultPrefabID = 0)
		{
			if (QuateVia.game.ColorsMap.Instance.ColorExists(prefabID))
				return QuateVia.game.ColorsMap.Instance.GetColor(prefabID);
			else
				return QuateVia.game.ColorsMap.Instance.GetColor(defaultPrefabID);
		}

		public static Color GetHairColor(int prefabID, int defaultPrefabID = 0)
		{
			if (QuateVia.game.ColorsMap.Instance.ColorExists(prefabID))
			{
				ColorCardInfo color = QuateVia.game.ColorsMap.Instance.GetColorCardInfo(prefabID);
				// Combo colours carry two ARGB values, and hair uses the second one. The fallback
				// below goes through GetColor instead of the card info.
				if (color.colorType == ColorType.ComboColor)
					return color.color2ARGB.ARGBUIntToColor();
				else
					return color.colorARGB.ARGBUIntToColor();
			}
			else
			{
				return QuateVia.game.ColorsMap.Instance.GetColor(defaultPrefabID);
			}
		}

		/// <summary>
		/// Only the default hair, clothes and eye lists are searched, so skin IDs and IDs only in
		/// the extra lists give false.
		/// </summary>
		internal static bool IsDefaultColor(int colorID)
		{
			foreach (int defaultID in DEFAULT_HAIR_COLOR_IDS)
			{
				if (defaultID == colorID)
					return true;
			}

			foreach (int defaultID in DEFAULT_CLOTHES_COLOR_IDS)
			{
				if (defaultID == colorID)
					return true;
			}

			foreach (int defaultID in DEFAULT_EYE_COLOR_IDS)
			{
				if (defaultID == colorID)
					return true;
			}
			return false;
		}
	}
}
