/*
 * Places each footprint along the path and then shifts it sideways, alternating between the left
 * and right foot. The shift is a fraction of the sprite width, at right angles to the path
 * direction in the grid plane.
 */
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class FootstepPath : StepPath {
		public float relativeLegDistance = 0.85f;

		public override void PositionStep(Transform step, int stepIndex, int stepCount, float stepLength) {
			base.PositionStep(step, stepIndex, stepCount, stepLength);

			float t = stepIndex / (float)stepCount; // 0 to 1 t along the path for this step

			Vector3 normal = curve.DirectionAt(t);

			// false for left, true for right
			bool isRight = stepIndex % 2 == 0;
			float stepWidth = this.StepSprite.bounds.size.x * relativeLegDistance;

			if (isRight) {
				step.rotation = Quaternion.LookRotation(grid.transform.forward, normal);
			}

			step.position += Vector3.Cross(-grid.transform.forward, normal).normalized * (stepWidth * (isRight ? 1 : -1));
		}

	}
}
