/*
 * Base for cards whose category is USE_ON_ACQUIRE, which lets Card.Use run them even when the
 * inventory has no entry for the card.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    public abstract class UseOnAcquireCardBehaviour : BaseCardBehaviour
    {

        public override CardCategory GetCategory()
        {
            return CardCategory.USE_ON_ACQUIRE;
        }
    }
}
