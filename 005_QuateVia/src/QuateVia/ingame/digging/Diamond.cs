/*
 * The diamond found at the end of the digging game. GrowHighlights grows its highlight sparkles
 * from nothing to their full size over the given time.
 */
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.digging
{
	public class Diamond : MonoBehaviour
	{
		public Transform[] highlights;

		public void GrowHighlights(float time)
		{
			foreach (Transform highlight in highlights)
			{
				Vector3 fullScale = highlight.localScale;
				highlight.localScale = Vector3.zero;
				highlight.gameObject.SetActive(true);
				GoKitLite.instance.scaleTo(highlight, time, fullScale);
			}
		}
	}
}
