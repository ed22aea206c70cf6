/*
 * Every ordering of a list of word pieces, for the word-forming tool's check whether the pieces
 * can be joined into the model word.
 */
using System.Collections.Generic;

namespace QuateVia.ingame
{
	public class PermutationGenerator
	{
		public List<List<string>> Generate(List<string> items)
		{
			List<List<string>> result = new List<List<string>>();
			Permute(new List<string>(items), 0, result);
			return result;
		}

		private void Permute(List<string> items, int start, List<List<string>> result)
		{
			if (start >= items.Count - 1)
			{
				result.Add(new List<string>(items));
				return;
			}
			for (int i = start; i < items.Count; i++)
			{
				(items[start], items[i]) = (items[i], items[start]);
				Permute(items, start + 1, result);
				(items[start], items[i]) = (items[i], items[start]);
			}
		}
	}
}
