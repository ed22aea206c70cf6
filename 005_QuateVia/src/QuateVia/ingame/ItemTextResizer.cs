/*
 * Gives a group of TextMesh Pro texts one shared font size. Every text is first measured at its
 * own minimum size, and the widest one alone is auto-sized. That size, scaled by a weight taken
 * from the longest character count, is then set on all the texts. Word wrapping is switched on for
 * the whole group or for none. NormalizeTextSize gathers the texts from item behaviours and passes
 * them on to NormalizeTextSizeTMP.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace QuateVia.ingame
{
	public class ItemTextResizer
	{
		/// <summary>
		/// Finds the TMP_Text elements from a list of MonoBehaviours (Items)
		/// and sizes them normally.
		/// </summary>
		/// <param name="textObjects">The list of elements containing TMP_Text components.</param>
		internal static void NormalizeTextSize<T>(IList<T> textObjects) where T : MonoBehaviour
		{
			var tmps = new List<TMP_Text>();
			for (int i = 0; i < textObjects.Count; ++i)
				{
					// Items with no TMP_Text under them are skipped, so the list passed on may be
					// shorter than textObjects.
					var t = textObjects[i].gameObject.GetComponentInChildrenRecursive<TMP_Text>();
					if (t != null)
						tmps.Add(t);
				}
			NormalizeTextSizeTMP(tmps);
		}


		/// <summary>
		/// Sizes all the TMP_Text elements with a common font size. 
		/// </summary>
		/// <param name="texts">The text elements to size.</param>
		/// <param name="applyWeight">Whether a weighting by the letter count should be applied.</param>
		internal static void NormalizeTextSizeTMP(IList<TMP_Text> texts, bool applyWeight = true)
		{
			if (texts == null)
				throw new ArgumentNullException("texts must not be null");

			if (texts.Count == 0)
				return;

			bool wrapEnabled = false; // Let text wrapping be resolved by contents
			foreach (var text in texts)
			{
				// Wrapping is decided once for the whole group, so every text is measured and
				// shown with the same setting.
				if (text.text.Length >= 9 && text.text.Contains(" ")) //NOTE! Hard-coding length
				{
					wrapEnabled = true; // Some lengthy text, we make the wrap
					break;
				}
			}

			float maxPreferred = 0f;
			float maxAutoSize = 0f;

			int maxLetters = 0;
			TMP_Text largestText = null;

			// First pass to size by minimum and find largest preferred width text
			for (int i = 0; i < texts.Count; i++)
			{
				var textObj = texts[i];
				textObj.renderMode = TextRenderFlags.DontRender;
				textObj.enableWordWrapping = wrapEnabled;
				textObj.enableAutoSizing = false;
				// Every text is measured at its minimum size with auto-sizing off, and the one
				// with the largest preferred width becomes largestText.
				textObj.fontSize = textObj.fontSizeMin;
				var preferred = textObj.GetPreferredValues();

				// The mesh update fills textInfo, whose characterCount is read just below.
				textObj.ForceMeshUpdate();

				if (preferred.x > maxPreferred)
				{
					maxPreferred = preferred.x;
					largestText = textObj;
				}

				if (textObj.textInfo.characterCount > maxLetters)
					maxLetters = textObj.textInfo.characterCount;
			}

			// Happens only when every preferred width is 0, such as when all texts are empty. The
			// texts then stay at their minimum size, with auto-sizing off and rendering disabled.
			if (largestText == null)
			{
				Debug.LogError("Didn't find largest text!");
				return;
			}

			// Force update largest preferred text to calculate its font size.
			largestText.enableAutoSizing = true;
			largestText.renderMode = TextRenderFlags.DontRender;
			// Auto-sizing runs on the widest text alone, and the true argument forces the update
			// even if the object is inactive. The size it settles on becomes the shared size.
			largestText.ForceMeshUpdate(true);
			maxAutoSize = largestText.fontSize;
			largestText.enableAutoSizing = false;

			// calculate the weight by letters!
			var fontWeight = applyWeight ? GetFontWeight(maxLetters) : 1.0f;

			// Finally apply normalized size for all
			for (int i = 0; i < texts.Count; i++)
			{
				var textObj = texts[i];
				textObj.renderMode = TextRenderFlags.DontRender | TextRenderFlags.Render; // Force optimization flag recalculation
				// Example: if the widest text auto-sizes to 40 and the longest text has 3
				// characters (weight 0.8), every text gets 32.
				textObj.fontSize = maxAutoSize * fontWeight;
			}
		}

		// Calculated based on a handful of tests
		private static float GetFontWeight(int maxLetters)
		{
			// Letter count / Weight
			// ------------------------
			// 1/1
			// 2/0.9f
			// 3/0.8f
			// 4/0.8f
			// 5/0.9f

			float ret = 1f;
			if (maxLetters >= 5)
			{
				ret = 0.9f;
			}
			else if (maxLetters >= 4)
			{
				ret = 0.8f;
			}
			else if (maxLetters >= 3)
			{
				ret = 0.8f;
			}
			else if (maxLetters >= 2)
			{
				ret = 0.9f;
			}

			return ret;
		}
	}
}
