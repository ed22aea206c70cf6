/*
 * Reacts to answers in the picture matching game. A click turns off the item grid's layout so the
 * grid no longer arranges the items, and the chosen item's background is tinted by whether its
 * item is the target.
 */
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    /// <summary>
    /// Handles the logic that occurs when an answer item is given
    /// </summary>
    public class PictureMatchingItemBehaviour : BaseItemBehaviour
    {
        [SerializeField] GridLayoutGroup itemGrid = null;

        [SerializeField] Color correctColor = Color.green;
        [SerializeField] Color wrongColor = Color.red;

        internal override void ItemClicked(BaseEvent e)
        {
            base.ItemClicked(e);
            itemGrid.enabled = false;
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            if (trialObject != null && trialObject.Item != null)
            {
                // Green for the target and red otherwise; PictureMatchingGame sets it back to
                // white on the next trial.
                trialObject.GetComponent<Image>().color = (trialObject.Item.isTarget ? correctColor : wrongColor);
            }
        }
    }
}
