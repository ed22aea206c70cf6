/*
 * Resets the balloon trial items at the end of a trial, but only after any running trial animation
 * has finished.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
public class BalloonGameTrialBehaviour : BaseTrialBehaviour {

	public int minimumItemsPerTrial  = 1;

	protected override IEnumerator PlayTrialEndAnimationRoutine()
	{
		// Wait if we are playing a trial animation before trying to destroy the balloons
		while (trialAnimPlaying)
		{
			yield return null;
		}

		// Reset these items once there are no target left and the wisp has got them
		baseModule.trialItemFactory.ResetTrialItems();
	}
	
}
}
