/*
 * Converts trimmed text to numbers or booleans. Null, empty or whitespace input, and text that
 * fails with FormatException, return the caller's default; other exceptions pass through.
 */
using System;
using System.Globalization;

namespace QuateVia{
	namespace stringutils{
		/// <summary>
		/// StringParser contains helper methods to convert string variables to different formats.
		/// Accepts null values and in that case it returns the default value.
		/// Accepts empty strings and in that case it returns the default value.
		/// </summary>
		public class StringParser
		{
			public static byte GetByte(string text, byte defaultValue = 0) {
				if (text == null || text.Trim().Length == 0) {
					return defaultValue;
				}

				try {
					// Out-of-range text such as "300" throws OverflowException, which is not
					// caught.
					return byte.Parse(text.Trim());
				} catch (FormatException) {
					return defaultValue;
				}
			}

			public static int GetInt(string text, int defaultValue = 0) {
				if (text == null || text.Trim().Length == 0) {
					return defaultValue;
				}

				try {
					// Uses the current culture's number format, unlike the floating-point methods
					// below.
					return Convert.ToInt32(text.Trim());
				} catch (FormatException) {
					return defaultValue;
				}
			}

			public static long GetLong(string text, long defaultValue = 0L) {
				if (text == null || text.Trim().Length == 0) {
					return defaultValue;
				}

				try {
					return long.Parse(text.Trim());
				} catch (FormatException) {
					return defaultValue;
				}
			}

			public static double GetDouble(string text, double defaultValue = 0.0) {
				if (text == null || text.Trim().Length == 0) {
					return defaultValue;
				}

				try {
					// NumberStyles.Any with the invariant culture accepts ',' as a group
					// separator, so "1,5" parses as 15, not 1.5.
					return double.Parse(text.Trim(), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat);
				} catch (FormatException) {
					return defaultValue;
				}
			}

			public static float GetFloat(string text, float defaultValue = 0.0f) {
				if (text == null || text.Trim().Length == 0) {
					return defaultValue;
				}

				try {
					return float.Parse(text.Trim(), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat);
				} catch (FormatException) {
					return defaultValue;
				}
			}

			public static bool GetBoolean(string text, bool defaultValue = false) {
				if (text == null || text.Trim().Length == 0) {
					return defaultValue;
				}

				// Accepts only true or false in any letter case; other text returns the
				// default value.
				try {
					return Boolean.Parse(text.Trim());
				} catch (FormatException) {
					return defaultValue;
				}
			}

			public static string[] SplitString(string arrStr) {
				string[] arr;
				// Commas split only when one appears after the first character, otherwise spaces
				// split; repeated spaces leave empty entries, so "a  b" gives three items.
				if (arrStr.IndexOf(',') > 0) { arr = arrStr.Split(',');
				} else { arr = arrStr.Split(' ');  }

				for (int i = 0; i < arr.Length; i++)
				{
					if (!String.IsNullOrEmpty(arr[i])) {
						arr[i] = arr[i].Trim();
					}
				}

				return arr;
			}
		}
	}
}
