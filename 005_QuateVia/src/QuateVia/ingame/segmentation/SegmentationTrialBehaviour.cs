/*
 * Ends a segmentation trial. A canceled trial skips all of this. A first-try success with
 * correct-trial feedback shows the real spaces, and then the routine waits in
 * HideTrialItemsAfterDelay until the player continues.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.segmentation
{

  public class SegmentationTrialBehaviour : TextClickingTrialBehaviour
  {
    protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
      if (baseModule.trialResult == TrialResult.Canceled)
      {
        yield break;
      }

      bool showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst ? feedback.HasCorrectTrialFeedback : false;

      if (showCorrect)
        ((SegmentationTask)baseModule).ShowSmokePuffs();

      yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, 0.66f));
    }
  }

}
