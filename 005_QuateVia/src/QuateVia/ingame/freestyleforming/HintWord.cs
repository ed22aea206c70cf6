/*
 * Flashes a hint word for half a second: its image tints from the given color back to its base
 * color while the word scales from 1.2 down to normal with a back ease. Running tweens are stopped
 * before each new blink and when the object is destroyed.
 */
using QuateVia.game;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.freestyleforming
{
	public class HintWord : MonoBehaviour
	{
		public Image image;
		public TMPro.TMP_Text text;

		private int blinkTweenID;
		private int animTweenID;

		/// <summary>
		/// Base color is captured at the first blink and restored before later ones, so a tint cut
		/// off mid-way never becomes the new base.
		/// </summary>
		private Color? origColor = null;

		public bool isKnown { set; get; }

		private void OnDestroy()
		{
			StopTweens();
		}

		public void AnimateBlink(Color color)
		{
			StopTweens();

			if (origColor == null)
			{
				this.origColor = this.image.color;
			}
			else
			{
				this.image.color = origColor.Value;
			}
			blinkTweenID = GoKitLite.instance.GraphicColorFrom(image, 0.5f, color, false).getId();

			transform.localScale = Vector3.one;
			animTweenID = GoKitLite.instance.scaleFrom(transform, 0.5f, new Vector3(1.2f, 1.2f, 1.2f), false)
				.setEaseFunction(GoKitLiteEasing.Back.EaseInOut)
				.getId();
		}

		private void StopTweens()
		{
			if (GoKitLite.HasInstance)
			{
				if (blinkTweenID > 0)
				{
					GoKitLite.instance.stopTween(blinkTweenID);
					blinkTweenID = 0;
				}
				if (animTweenID > 0)
				{
					GoKitLite.instance.stopTween(animTweenID);
					animTweenID = 0;
				}
			}
		}
	}
}
