/*
 * Footstep path that lays sprite steps along a curve up to a progress fraction. Changing the
 * sprite, the coordinates or the progress calls UpdatePath. UpdatePath reuses, creates or hides
 * step objects so that exactly the steps within the progressed length are active, then reapplies
 * the alpha gradient. Alpha runs linearly from the first to the last active step and is stored
 * only in the step renderers' colors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	/// <summary>
	/// Path graphics which are generated from unity sprites.
	/// </summary>
	public class StepPath : MapPath
	{
		private const float INVALID_ALPHA_VALUE = -1f;
		
		[SerializeField]
		private float m_t = 1;
		[SerializeField]
		private Sprite m_stepSprite;
		private List<SpriteRenderer> m_steps = new List<SpriteRenderer>();

		// Public, because used by MapScreen.
		public Vector3 stepScale = Vector3.one;

		private int stepCount;

		public float relativeStepSpace;
		public Color stepColor;


		public Sprite StepSprite
		{
			get
			{
				return m_stepSprite;
			}

			set
			{
				m_stepSprite = value;
				UpdatePath();
			}
		}

		public override IList<MapScreenGrid.Coordinate> PathCoordinates
		{
			get
			{
				return base.PathCoordinates;
			}

			set
			{
				base.PathCoordinates = value;
				UpdatePath();
			}
		}

		public override float Progress
		{
			get
			{
				return m_t;
			}

			set
			{
				// Changes under 0.001 are ignored, which skips needless rebuilds during tweens.
				if (Math.Abs(m_t - value) > 0.001f)
				{
					m_t = value;
					UpdatePath();
				}
			}
		}

		/// <summary>
		/// Sets transparency for the path from first step to last one.
		/// Sprites between first and last will have a transparancy linearly interpolated between the given values.
		/// </summary>
		public float Alpha
		{
			get
			{
				return LastStepAlpha;
			}

			set
			{
				if (Alpha != value)
				{
					// Keeps the current spread between the first and last step. With first 0.2,
					// last 1 and a new value 0.5, the last step gets 0.5 and the first gets
					// clamp(0.5 - 0.8) = 0.
					float alphaRange = LastStepAlpha - FirstStepAlpha;
					SetAlpha(Mathf.Clamp(value - alphaRange, 0f, 1f), value);
				}					
			}
		}

		/// <summary>
		/// Sets the alpha for the first step within the path.
		/// This won't influence graphics of other steps.
		/// If no steps within the path then value is INVALID_ALPHA_VALUE.
		/// </summary>
		public float FirstStepAlpha
		{
			get
			{
				if (StepCount <= 0)
				{
					return INVALID_ALPHA_VALUE;
				}

				return m_steps[0].color.a;
			}

			set
			{
				if (FirstStepAlpha != value)
				{
					SetAlpha(value, LastStepAlpha);
				}
			}
		}

		/// <summary>
		/// Sets the alpha for the last step within the path.
		/// This won't influence graphics of other steps.
		/// If no steps within the path then value is INVALID_ALPHA_VALUE.
		/// </summary>
		public float LastStepAlpha
		{
			get
			{
				if (StepCount <= 0)
				{
					return INVALID_ALPHA_VALUE;
				}
						
				return m_steps[StepCount - 1].color.a;
			}

			set
			{
				if (LastStepAlpha != value)
				{
					SetAlpha(FirstStepAlpha, value);
				}
			}
		}

		/// <summary>
		/// Returns amount of steps within the path.
		/// </summary>
		public int StepCount
		{
			get
			{
				if (m_steps.Count < stepCount)
				{
					throw new System.IndexOutOfRangeException("Step count is larger than the allocated step array.");
				}
				return stepCount;
			}
		}

		public void SetAlpha(float firstStepAlpha, float lastStepAlpha)
		{
			if (StepCount > 0)
			{
				// The per-step increment is the range divided by the step count minus one, and the last step
				// is set exactly. Four steps from 0 to 1 get 0, 1/3, 2/3 and 1.
				float alphaRange = (lastStepAlpha - firstStepAlpha) / Mathf.Max(1, StepCount - 1);
				float stepAlpha = firstStepAlpha;
				for(int i=0; i<StepCount; i++)
				{
					Color c = m_steps[i].color;
					c.a = (i == (StepCount - 1)) ? lastStepAlpha : stepAlpha;
					m_steps[i].color = c;		
					stepAlpha += alphaRange;
				}
			}
		}

		public virtual void PositionStep(Transform step, int stepIndex, int stepCount, float stepLength)
		{
			// Steps sit at t = index / total steps of the full path, so lowering progress hides
			// later steps without moving earlier ones.
			float t = stepIndex / (float)stepCount;

			step.position = curve.PointAt(t);
			// Each step faces against the grid's forward axis and is turned along the curve
			// direction at its point.
			step.rotation = Quaternion.LookRotation(-grid.transform.forward, curve.DirectionAt(t));
		}

		private void UpdatePath()
		{
			float fullPathLength = curve.Length;
			if (fullPathLength > 0.001f && m_stepSprite != null)
			{
				float stepBlankSpace = m_stepSprite.bounds.size.y * relativeStepSpace;
				float emptyPlusFootStep = m_stepSprite.bounds.size.y + stepBlankSpace;

				// Path length 10, sprite height 0.5 and relativeStepSpace 1 give slots of length
				// 1, so 10 steps in all. Progress 0.35 then shows 3 of them, at t = 0, 0.1 and
				// 0.2.
				int allSteps = (int)(fullPathLength / emptyPlusFootStep);
				int currentSteps = (int)((fullPathLength * m_t) / emptyPlusFootStep);

				for (int i = 0; i < currentSteps; i++)
				{
					SpriteRenderer sr;
					// Create or get footstep object
					if (i < m_steps.Count)
					{
						sr = m_steps[i];
						sr.sprite = m_stepSprite;
						sr.gameObject.SetActive(true);
					}
					else
					{
						sr = new GameObject("Step " + i).AddComponent<SpriteRenderer>();
						sr.transform.parent = transform;
						sr.transform.localScale = stepScale;
						sr.sprite = m_stepSprite;
						
						// Because step sprites are seen above the level spots by default.
						sr.sortingLayerName = "Background";
						sr.sortingOrder = 0;
						
						var sprRenderer = sr.GetComponent<SpriteRenderer>();
						sprRenderer.color = stepColor;
						m_steps.Add(sr);
					}

					// Reused steps are placed again too, as the curve or the spacing may have
					// changed.
					PositionStep(sr.transform, i, allSteps, emptyPlusFootStep);
				}
				
				for (int i = currentSteps; i < m_steps.Count; i++)
				{
					// Hidden steps are kept for reuse when progress grows again.
					m_steps[i].gameObject.SetActive(false);
				}
				stepCount = currentSteps;
				// Reapplying the gradient moves newly made steps, which start with stepColor's
				// alpha, onto the line between the current first and last values.
				SetAlpha(FirstStepAlpha, LastStepAlpha);
			}
		}
	}
}
