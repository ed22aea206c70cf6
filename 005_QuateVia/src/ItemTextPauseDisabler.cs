/*
 * Hides only the text of each active item on pause by toggling the GameObject of the TMP_Text that
 * GetComponentInChildrenRecursive returns. Items without text are left alone, and the holder
 * argument is ignored.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ItemTextPauseDisabler : BaseItemPauseDisabler
{
    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> activeItemObjects, bool visible)
    {
        for (int i = 0; i < activeItemObjects.Count; i++)
        {
            var text = activeItemObjects[i].gameObject.GetComponentInChildrenRecursive<TMP_Text>();
            if (text != null)
            {
                text.gameObject.SetActive(visible);
            }
        }
    }
}
