/*
 * Once a frame, fades the footprint paths across all map level batches so that only about the 30
 * newest steps show. The fade runs from full alpha on the newest step down to zero, and older
 * paths are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map {
	[RequireComponent(typeof(FootstepPath))]
	public class FootstepPathFader : MonoBehaviour {

		private const int MAX_STEPS_TO_SHOW = 30;

		/// <summary>
		/// Going from older steps to fresher ones.
		/// Popped off after they reach zero alpha.
		/// </summary>
		private List<StepPath> pathPool = new List<StepPath>(10);
		private MapLevelCreator creator;

		public MapLevelCreator LevelCreator {
			get {
				if (creator == null) {
					creator = FindObjectOfType<MapLevelCreator>();
				}
				return creator;
			}
		}

		public FootstepPath path;
		public FootstepPath Path {
			get {
				if (path == null) {
					path = GetComponent<FootstepPath>();
				}
				return path;
			}
		}

		private static int lastUpdatedFrame = 0;

		private void LateUpdate() {
			// Let's not update twice in the same frame.
			if (lastUpdatedFrame != Time.frameCount) {
				lastUpdatedFrame = Time.frameCount;

				float nextFirstStepAlpha = 1f;
				float alphaStep = 0.033333333f;
				int stepCount = 0;
				pathPool.Clear();

				// Walks batches and their paths from the last to the first, so the newest
				// footprints come first.
				for (int i = LevelCreator.levelBatches.Count - 1; i >= 0; i--) {
					var batch = LevelCreator.levelBatches[i];
					var list = batch.pathCreator.Paths;

					for (int j = list.Count - 1; j >= 0; j--) {
						var stepPathItem = list[j];

						if (!(stepPathItem is FootstepPath)) {
							continue;
						}

						// A path is kept while the count before it is under 30, so the path that
						// crosses the limit still fades in full. Every path after it gets alpha
						// zero.
						if (stepCount < MAX_STEPS_TO_SHOW) {
							pathPool.Add(stepPathItem);
						}
						else {
							stepPathItem.Alpha = 0f;
						}
						stepCount += list[j].StepCount;
					}
				}

				for (int i = 0; i < pathPool.Count; i++) {
					var sp = pathPool[i];
					sp.LastStepAlpha = nextFirstStepAlpha;
					// Each step removes about 1/30 of alpha. For example, a 10-step newest path
					// fades from 1 at its last step to about 0.667 at its first, and the next path
					// starts at 0.667.
					nextFirstStepAlpha = Mathf.Max(0, nextFirstStepAlpha - alphaStep * sp.StepCount);
					sp.FirstStepAlpha = nextFirstStepAlpha;
				}
			}
		}
	}
}
