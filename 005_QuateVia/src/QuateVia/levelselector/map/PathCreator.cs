/*
 * Container for the map's step paths that can animate how far along chosen paths the footsteps are
 * drawn. ProgressTo picks the target paths and drives the Progress property, either at once or
 * through a linear GoKitLite tween. Each Progress value is pushed to every target path. Paths
 * reports the container's contents minus those fading out for destruction, and can replace them as
 * a set.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	public class PathCreator : MapObjectContainer<StepPath>
	{
		private const int MAX_FOOTSTEPS_TO_STORE = 1;

		private List<StepPath> pathPool = new List<StepPath>(10);

		private float m_progressValue = 0;

		private int m_progressTweenId = -1;
		private IList<StepPath> m_progressTargets = new List<StepPath>();

		public PathFactory footstepPathFactory;
		public PathFactory linePathFactory;

		public new IList<StepPath> Paths
		{
			get
			{
				pathPool.Clear();
				for (int i = 0; i < containerObjects.Count; i++)
				{
					if (!destroyAlphaTargetsAfterFading || !alphaTargets.Contains(containerObjects[i]))
					{
						pathPool.Add(containerObjects[i]);
					}
				}
				// The same pooled list is cleared and refilled on every read. A caller that keeps
				// it must copy it before reading Paths again.
				return pathPool;
			}

			set
			{
				for (int i = containerObjects.Count - 1; i >= 0; i--)
				{
					if (!value.Contains(containerObjects[i]))
					{
						// Removed paths only leave the list here; their GameObjects are not
						// destroyed.
						containerObjects.RemoveAt(i);
					}
				}
				List<StepPath> currentPaths = new List<StepPath>(containerObjects);
				for (int i = 0; i < value.Count; i++)
				{
					if (!currentPaths.Contains(value[i]))
					{
						AddObject(value[i]);
					}
				}
			}
		}

		public float Progress
		{
			get { return m_progressValue; }

			set
			{
				for (int i = 0; i < m_progressTargets.Count; i++)
				{
					m_progressTargets[i].Progress = value;
				}

				m_progressValue = value;
			}
		}

		/// <summary>
		/// Returns total amount of steps of all carried paths together.
		/// </summary>
		public int StepCount
		{
			get
			{
				int stepCount = 0;
				for (int i = 0; i < Count; i++)
				{
					StepPath p = this[i];
					stepCount += p.StepCount;
				}

				return stepCount;
			}
		}

		protected override float GetAlpha(StepPath containerObject)
		{
			return containerObject.Alpha;
		}

		protected override void SetAlpha(StepPath containerObject, float alpha)
		{
			containerObject.Alpha = alpha;
		}

		public IEnumerator ProgressTo(float progress, IList<StepPath> targetPaths, float duration = 0)
		{
			GoKitLite.instance.stopTween(m_progressTweenId);

			m_progressTargets = new List<StepPath>(targetPaths);
			if (duration > 0)
			{
				// The tween finds the property by the name "Progress", so renaming that property
				// breaks the animation.
				m_progressTweenId = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "Progress", progress), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

				while (GoKitLite.instance.isTweenActive(m_progressTweenId))
				{
					yield return null;
				}
			}
			else
			{
				Progress = progress;
			}
		}

		public MapPath AddFootstepPath(IList<MapScreenGrid.Coordinate> coordinates, MapScreenGrid grid)
		{
			MapPath path = footstepPathFactory.CreatePath(coordinates, grid);
			// The new path is only parented here; it is not added to the container.
			path.transform.parent = transform;
			return path;
		}
	}
}
