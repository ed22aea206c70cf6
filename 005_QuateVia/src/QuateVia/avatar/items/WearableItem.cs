/*
 * Describes one wearable prefab: the slot it fills, extra slots it hides, its models for the
 * legacy and new avatar, and how its material is tinted. The colouring helpers take a newAvatar
 * flag that picks between the legacy and the new shader setting.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class WearableItem : MappedPrefab
    {
        /// <summary>
        /// GetShaderColorName returns the member name as text, e.g. _HairColor; NotColored marks an
        /// item that is not tinted.
        /// </summary>
        public enum ShaderColorID
        {
            NotColored = 0, // no color set
            _Color = 1,
            _ClothesColor = 2,
            _HairColor = 3,
            _DetailColor = 4,
            _ItemColor = 5
        }

        public AvatarSlot slot;
        [BitMask]
        public AvatarSlot hideSlots;

        [Space]
        [Tooltip("Model(s) for the legacy avatar item.")]
        public GameObject[] legacyModels;
        [Tooltip("Model for the new avatar item.")]
        public GameObject newModel;
        [Tooltip("If true, the new model armature bones are swapped to follow avatar bones. Used for new clothing models.")]
        public bool syncWithAvatarBones;

        [Header("Shader coloring")]
        public ShaderColorID legacyShaderColorName;
        public ShaderColorID shaderColorName;
        [Tooltip("If true, _SkinColor shader variable will be set.")]
        public bool shaderNeedsSkinColor;
        [Tooltip("Index of the material that gets colored. Zero in most cases.")]
        public int coloredMaterialIndex = 0;

        /// <summary>
        /// Every slot the item blocks; e.g. an item in the hat slot that also hides hair yields hat
        /// | hair.
        /// </summary>
        public AvatarSlot UsedSlots { get { return slot | hideSlots; } }

        public string GetShaderColorName(bool newAvatar)
        {
            if (newAvatar)
                return shaderColorName.ToString();
            else
                return legacyShaderColorName.ToString();
        }
        
        public bool IsColorableInShader(bool newAvatar)
        {
            if (newAvatar)
                return shaderColorName != ShaderColorID.NotColored;
            else
                return legacyShaderColorName != ShaderColorID.NotColored;
        }
    }
}
