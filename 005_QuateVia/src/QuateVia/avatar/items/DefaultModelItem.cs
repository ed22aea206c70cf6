/*
 * A wearable item that also carries a legacy default cloth model and its material.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class DefaultModelItem : WearableItem
    {
        [Header("Legacy avatar default model")]
        public ClothModel defaultModel;

        public Material clothMaterial;
    }
}
