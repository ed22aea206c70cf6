// Stand-in for TextMesh Pro's assets: TMP_FontAsset (its material) and TMP_ColorGradient presets.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_ColorGradient : ScriptableObject { }
}
