/*
 * Listens for inventory card changes and allows selecting the shown card only when it exists, can
 * be used and is in the INVENTORY category; any other case, including no card, turns selecting
 * off.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class CardUseHandler : MonoBehaviour
    {
        public InventoryHandler inventory;

        private void Awake()
        {
            inventory.CardChangedListeners += HandleCardChanged;
        }

        private void HandleCardChanged(QuateVia.Card card)
        {
            var enableSelecting = false;

            if (card != null)
            {
                if (card.CanUse())
                {
                    enableSelecting = card.Category == global::CardCategory.INVENTORY;
                }
            }

            inventory.selectedCard.EnableSelecting = enableSelecting;
        }
    }
}
