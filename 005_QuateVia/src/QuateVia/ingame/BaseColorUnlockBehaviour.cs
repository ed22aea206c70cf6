/*
 * Colour unlock cards that are used on acquire. Use spawns the unlock effect prefab tinted with
 * the card's icon colour. They report the type PERMANENT_HIDDEN, so Card.Use keeps their inventory
 * entry. The clothes and hair variants only run the shared Use.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    [System.Obsolete]
    [RequireComponent(typeof(CardIconColor))]
    public abstract class BaseColorUnlockBehaviour : UseOnAcquireCardBehaviour
    {
        public UnityEngine.GameObject unlockEffectPrefab;
        public override bool CanUse()
        {
            return true;
        }

        public override bool Use()
        {
            if (unlockEffectPrefab != null)
            {
                CardIconColor iconColorTag = GetComponent<CardIconColor>();
                GameObject unlockEffect = Instantiate(unlockEffectPrefab);
                // The effect prefab must contain a ColorUnlockEffectUGUI in its children, and the
                // card must carry a CardIconColor.
                unlockEffect.GetComponentInChildren<ColorUnlockEffectUGUI>().Color = iconColorTag.iconColor;
            }
            return true;
        }
        public override CardPermanentType GetPermanentType()
        {
            // Because this is not NOT_PERMANENT, Card.IsPermanent is true and the inventory entry
            // survives use.
            return CardPermanentType.PERMANENT_HIDDEN;
        }
    }

    [System.Obsolete]
    public class ClothesColorUnlock : BaseColorUnlockBehaviour
    {
        public override bool Use()
        {
            // The base result is ignored and success is always reported.
            base.Use();
            return true;
        }
    }

    [System.Obsolete]
    public class HairColorUnlock : BaseColorUnlockBehaviour
    {
        public override bool Use()
        {
            base.Use();
            return true;
        }
    }
}
