/*
 * Forwards a clicked item's trial object to the item-selected event, always with false, and
 * reports a formed word and its correctness through the trial-selected event.
 */
using QuateVia.game;

namespace QuateVia.ingame
{
    public class WordFormingItemBehaviour : BaseItemBehaviour
    {

        internal override void ItemClicked(BaseEvent e)
        {
            BaseTrialObject clickedObject = e.sender.GetComponent<BaseTrialObject>();
            itemEvents.InvokeItemSelectedEvent(clickedObject, false);
        }

        internal void WordFormed(string slotString, bool correct)
        {
            itemEvents.InvokeTrialSelectedEvent(slotString, correct);
        }

    }

}
