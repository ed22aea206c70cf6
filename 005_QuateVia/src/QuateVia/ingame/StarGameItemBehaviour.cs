/*
 * Customizes item handling in the stars minigame: selected items get a green or red back tint
 * instead of the disabled grey-out, and the trial counts as animating while items are being
 * enabled.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame
{
	public class StarGameItemBehaviour : BaseItemBehaviour
	{
		protected override IEnumerator EnableItemsAfterDelay(float delay)
		{
			// Held true for the whole base enabling, including its delay, so code waiting on
			// trialAnimPlaying waits too.
			baseModule.trialBehaviour.trialAnimPlaying = true;
			yield return StartCoroutine(base.EnableItemsAfterDelay(delay));
			baseModule.trialBehaviour.trialAnimPlaying = false;
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			// Null objects and objects without an item are left unmarked.
			if (trialObject != null && trialObject.Item != null)
			{
				if (trialObject.Item.isTarget)
				{
					// disable disabled grayout if target item was marked
					var spriteTrialObject = trialObject as SpriteTrialObject;
					if (spriteTrialObject != null)
					{
						spriteTrialObject.IgnoreDisabledGreyout = true;
						spriteTrialObject.BackSpriteColor = new Color(0.7f, 1.0f, 0.7f);
					}

					if (pulse)
					{
						trialObject.gameObject.StartPulseAnimation();
					}
				}
				else
				{
					var spriteTrialObject = trialObject as SpriteTrialObject;
					if (spriteTrialObject != null)
					{
						spriteTrialObject.IgnoreDisabledGreyout = true;
						spriteTrialObject.BackSpriteColor = new Color(1.0f, 0.5f, 0.5f);
					}
				}
			}
		}

		internal override protected void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
		{
			// Reparented through the factory before the base disabling and fade run.
			baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
			base.DisableTrialItem(itemObject, fadeTime, delay);
		}
	}
}
