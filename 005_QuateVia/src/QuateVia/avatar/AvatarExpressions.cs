/*
 * Shows an avatar's mood through one Happiness value clamped to -1..1. Positive values drive blend
 * shape 2 and negative values drive shape 3, at 100 times the magnitude. A named expression sets
 * Happiness to 1, -1 or 0 and holds it for a time, after which Update eases it back to 0.
 */
using UnityEngine;
using TMPro;
using System;

namespace QuateVia.avatar
{
	public class AvatarExpressions : BaseAvatarExpressions
	{

        [SerializeField]
		private SkinnedMeshRenderer skin;

		private float holdExpressionFor = 0f;

		public override float Happiness
		{
			get
			{
				return _happiness;
			}
			set
			{
				_happiness = Mathf.Clamp(value, -1f, 1f);
				UpdateSkin();
			}
		}

        public void Start()
        {
			if (skin == null)
			{
				// fetch skin mesh
				GameObject head = transform.FindTransformInChildren("HeadModel").gameObject;
				skin = head.GetComponent<SkinnedMeshRenderer>();
			}
			UpdateSkin();
        }

        private void UpdateSkin()
        {
			if (skin != null)
			{
				// Example: Happiness -0.5 sets shape 3 to 50 and shape 2 to 0.
				skin.SetBlendShapeWeight(3, _happiness < 0 ? -_happiness * 100 : 0);
				skin.SetBlendShapeWeight(2, _happiness > 0 ? _happiness * 100 : 0);
			}
		}
		
		public void Update()
		{
			if (holdExpression)
				return;

			if (holdExpressionFor > 0)
			{
				holdExpressionFor -= Time.deltaTime;
				return;
			}

			// Positive moods fade at 0.15 per second and negative ones recover at 0.4, so from 1
			// it takes about 6.7 s and from -1 about 2.5 s. Both checks stop at 0 instead of
			// overshooting.
			if (Happiness > 0)
			{
				Happiness = (Happiness - Time.deltaTime * 0.15f);
				if (Happiness < 0)
					Happiness = 0;
			}

			if (Happiness < 0)
			{
				Happiness = (Happiness + Time.deltaTime * 0.4f);
				if (Happiness > 0)
					Happiness = 0;
			}
		}

		public override void SetCurrentExpression(string expressionName, float holdForSeconds)
		{
			MapExpressionToHappiness(expressionName);
			holdExpressionFor = holdForSeconds;
		}

		public override void SetCurrentExpression(string expressionName)
		{
			MapExpressionToHappiness(expressionName);
			holdExpressionFor = DEFAULT_EXPRESSION_DURATION;
		}

		private void MapExpressionToHappiness(string expressionName)
		{
			// Names are compared without regard to case, and any name not listed gives a neutral
			// 0.
			switch (expressionName.ToLowerInvariant())
			{
				case "smile":
				case "laugh":
					Happiness = 1; break;
				case "sad":
				case "disappointed":
				case "angry":
					Happiness = -1; break;
				default:
					Happiness = 0; break;
			};
		}
	}
}
