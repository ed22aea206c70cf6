/*
 * Adjusts trial pacing for flashing words. Only the first trial starts with the delay its caller
 * passes; every later one waits defaultTrialDelay. At a trial's end the routine waits frame by
 * frame until the game clears trialAnimPlaying, resets each still-active item object through the
 * game, then waits defaultTrialDelay more.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.flashingwords
{
public class FlashingWordsTrialBehaviour : BaseTrialBehaviour
{
    WaitForSeconds trialEndWait;
    /// <summary>
    /// Cleared on the first start, so the caller's delay applies only once per behaviour instance.
    /// </summary>
    bool firstTrial = true;
    
    protected override void Awake()
    {
        base.Awake();
        
        trialEndWait = new WaitForSeconds(defaultTrialDelay);
    }

    protected internal override IEnumerator StartTrialRoutine(float startDelay = 0)
    {
        if (firstTrial)
        {
            firstTrial = false;
            return base.StartTrialRoutine(startDelay);
        }
        
        return base.StartTrialRoutine(defaultTrialDelay);
    }

    protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
        // wait for necessary animations to have finished
        while (trialAnimPlaying)
            yield return null; 
        
        // Fade trial items before generating new items to prevent them from overlapping
        if (baseModule.trialItemFactory != null)
            for (int i = baseModule.trialItemFactory.activeTrialObjects.Count-1; i >= 0; i--)
            {
                var itemObject = baseModule.trialItemFactory.activeTrialObjects[i].gameObject;
                if (itemObject.activeSelf)
                    baseModule.FadeAndResetTrialItem(itemObject, false);
            }

        yield return trialEndWait;
    }
}
}
