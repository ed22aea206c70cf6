/*
 * Finds a hint answer in the quiz grid. It scans the grid's child holders in order and returns the
 * first active one whose item's isTarget equals the target argument, or null when none matches.
 */
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.quizgame
{
    public class QuizGameTrialBehaviour : BaseTrialBehaviour
    {
        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
            // all grid holders
            var holderTransform = ((QuizGame)baseModule).grid.transform as RectTransform;
            for (int i = 0; i < holderTransform.childCount; i++)
            {
                var holder = holderTransform.GetChild(i) as RectTransform;
                if (holder.gameObject.activeSelf)
                {
                    var trialObject = holder.GetComponent<UITrialObject>();
                    // With getTargetAnswerRequiresClickable set, holders whose selectable is not
                    // interactable are skipped; holders without an item never match.
                    if (!getTargetAnswerRequiresClickable || trialObject.selectable.interactable)
                    {
                        if (trialObject.Item != null && trialObject.Item.isTarget == target)
                        {
                            return trialObject;
                        }
                    }
                }
            }
            return null;
        }
    }
}
