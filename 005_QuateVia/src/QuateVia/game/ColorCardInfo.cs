/*
 * Holds one avatar colour unlock as read from the colours map and writes it back in the same
 * bar-separated format. A comparer orders entries by their main colour only.
 */
namespace QuateVia.game
{
	using System.Collections.Generic;
	using QuateVia.avatar;

	using UnityEngine;

	public struct ColorCardInfo
	{
		public static ColorCardInfo defaultCard;

		public int prefabID;
		public uint colorARGB;
		public ColorType colorType;
        public int price;
        public uint color2ARGB;
        public uint color3ARGB;

        public override string ToString()
        {
            // Field count depends on type: skin writes three colours, combo two and others one,
            // matching what ColorsMap.ParseInfo reads back. Colours are written as unpadded hex,
            // e.g. 0xFF00FF00 becomes "FF00FF00".
            if (colorType == ColorType.Skin)
            {
                return string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
                    prefabID, (int)colorType, colorARGB.ToString("X"), price, color2ARGB.ToString("X"), color3ARGB.ToString("X"));
            }
            else if (colorType == ColorType.ComboColor)
            {
                return string.Format("{0}|{1}|{2}|{3}|{4}",
                    prefabID, (int)colorType, colorARGB.ToString("X"), price, color2ARGB.ToString("X"));
            }
            else
            {
                return string.Format("{0}|{1}|{2}|{3}",
                    prefabID, (int)colorType, colorARGB.ToString("X"), price);
            }
        }
    }

    public class ColorCardInfoComparer : IComparer<ColorCardInfo>
    {
        public int Compare(ColorCardInfo c1, ColorCardInfo c2)
        {
			return CustomColorComparer.CompareMethod(c1.colorARGB.ARGBUIntToColor(), c2.colorARGB.ARGBUIntToColor());
        }    
    }
}
