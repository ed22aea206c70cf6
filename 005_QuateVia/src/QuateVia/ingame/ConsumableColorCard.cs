/*
 * Colour card whose Use only reports success. Card.Use therefore removes it from the inventory,
 * since it is not permanent, and raises the usage events. It requires a CardIconColor next to it.
 */
using UnityEngine;


namespace QuateVia.ingame
{
    [RequireComponent(typeof(CardIconColor))]
    public class ConsumableColorCard : BaseCardBehaviour
    {
        public override bool Use()
        {
            return true;
        }

        public override CardCategory GetCategory()
        {
            return CardCategory.COLORS;
        }
    }
}
