/*
 * Hides trial items on pause by deactivating the whole holder object, and restores its earlier
 * active state on resume. The item list is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemHolderPauseDisabler : BaseItemPauseDisabler
{
    private bool itemsHolderActiveBeforePause;

    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if (itemsHolder != null)
        {
            // Enable/disable all trial item holders
            if (!visible)
            {
                // A holder that was already inactive before the pause stays inactive on resume.
                itemsHolderActiveBeforePause = itemsHolder.activeSelf;
                if (itemsHolderActiveBeforePause)
                {
                    itemsHolder.SetActive(false);
                }
            }
            else
            {
                itemsHolder.SetActive(itemsHolderActiveBeforePause);
            }
        }
    }
}
