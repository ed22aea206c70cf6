/*
 * Base for cards kept in the player's inventory. The INVENTORY category makes Card.Use require an
 * inventory entry before running the card.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    public abstract class InventoryCardBehaviour : BaseCardBehaviour
    {
        public override CardCategory GetCategory()
        {
            return CardCategory.INVENTORY;
        }
    }
}
