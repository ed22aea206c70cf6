/*
 * Shows a trial item as a coloured sprite that is darkened when disabled and goes back to its
 * starting colour when activated.
 */
using UnityEngine;

using QuateVia.levels;
using QuateVia.adaptation;

using TMPro;

namespace QuateVia.ingame.memorytaskcolours
{
	public class TrialColorObject : SpriteTrialObject
	{
		private const float colorValueDecrement = 0.5f;

		private Color colorOnAwake;

		public override TrialItem Item
		{
			get { return base.Item; }
			set
			{
				base.Item = value;
				if (value != null && !string.IsNullOrEmpty(value.Image))
				{
					BackSprite = null;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Stored once so Activate can undo any darkening from Disable.
			colorOnAwake = FrontSpriteColor;
		}

		protected override void Activate() {
			base.Activate();
			FrontSpriteColor = colorOnAwake;
		}

		protected override void Disable(){
			base.Disable();
			// Each RGB channel drops by 0.5, clamped at zero, alpha unchanged: (0.9, 0.3, 0.6)
			// becomes (0.4, 0, 0.1).
			FrontSpriteColor = new Color(
                Mathf.Clamp(FrontSpriteColor.r - colorValueDecrement, 0.0f, 1.0f),
                Mathf.Clamp(FrontSpriteColor.g - colorValueDecrement, 0.0f, 1.0f),
                Mathf.Clamp(FrontSpriteColor.b - colorValueDecrement, 0.0f, 1.0f),
                FrontSpriteColor.a);
		}
	}
}
