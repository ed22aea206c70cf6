/*
 * Changes answer handling for flashing words. A disabled item stays visible without fading, and
 * one wrong click locks all items and ends the trial at once.
 */
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.flashingwords
{
public class FlashingWordsItemBehaviour : BaseItemBehaviour
{
	protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0)
	{
		SetCanClickItem(itemObject, false);
		itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
	}

	protected internal override void WrongItemClicked(GameObject clickedObject)
	{
		baseModule.WrongClicked(clickedObject, true);
		
		BaseTrialObject itemObject = clickedObject.GetComponent<BaseTrialObject>();

		baseModule.trialBehaviour.SetTrialItemsClickable(false);
		DisableTrialItem(itemObject);
		
		baseModule.trialBehaviour.EndTrial();
	}
}
}
