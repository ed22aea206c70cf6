/*
 * Searches on a StringBuilder without turning it into a string: whether it starts with a text
 * (the word-forming tool) and whether it holds a character (the demo parser).
 */
using System.Text;

namespace QuateVia.ingame
{
	public static class StringBuilderExtensions
	{
		public static bool StartsWith(this StringBuilder builder, string value)
		{
			if (builder.Length < value.Length) return false;
			for (int i = 0; i < value.Length; i++)
				if (builder[i] != value[i]) return false;
			return true;
		}

		public static bool Contains(this StringBuilder builder, char value)
		{
			for (int i = 0; i < builder.Length; i++)
				if (builder[i] == value) return true;
			return false;
		}
	}
}
