/*
 * Hides trial items on pause by fading the assigned CanvasGroup to alpha 0. On resume it restores
 * the saved alpha, interactable and blocksRaycasts. The itemsHolder argument only gates the call;
 * the CanvasGroup used is the serialized one.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanvasGroupPauseDisabler : BaseItemPauseDisabler
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    private float alphaBeforePause = 0;
    private bool interactable;
    private bool blockRaycasts;

    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if (itemsHolder != null)
        {
            if (!visible)
            {
                // Only alpha is changed on hide; the other two flags are saved so resume writes
                // back the same values. Calls are expected to alternate hide and show.
                alphaBeforePause = canvasGroup.alpha;
                interactable = canvasGroup.interactable;
                blockRaycasts = canvasGroup.blocksRaycasts;
                canvasGroup.alpha = 0;
            }
            else
            {
                canvasGroup.alpha = alphaBeforePause;
                canvasGroup.interactable = interactable;
                canvasGroup.blocksRaycasts = blockRaycasts;
            }
        }
    }
}
