/*
 * Asset, creatable from the Avatar menu, that adds gendered head materials and a pupil material.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    [CreateAssetMenu(menuName = "Avatar/Legacy avatar resources")]
    public class LegacyAvatarResources : BaseAvatarResources
    {
        [Header("Legacy avatar")]
        public Material femaleHeadMaterial;
        public Material maleHeadMaterial;
        public Material pupilMaterial;
    }
}
