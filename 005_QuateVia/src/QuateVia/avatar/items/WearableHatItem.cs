/*
 * Marks a wearable as a hat, with a flag for hats that leave the hair alone.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class WearableHatItem : WearableItem
    {
        [Header("Hat Item")]
        [Tooltip("If true, this hat item does not modify the avatar hair in any way.")]
        public bool dontMessWithHair;
    }
}
