// Stand-in for Unity's render settings (RenderSettings, AmbientMode, LightmapSettings, LightProbes, Projector,
// ShaderVariantCollection): values kept, nothing lit or rendered.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Light sun { get; set; }
    }

    public sealed class LightProbes : Object
    {
        /// <summary>
        /// Always 0 here, while Unity reports the number of baked probes.
        /// </summary>
        public int count => 0;
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; }
    }

    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public float fieldOfView { get; set; } = 30f;
        public float aspectRatio { get; set; } = 1f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 2f;
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        /// <summary>
        /// Only the flag is set here, while Unity compiles the collection's variants.
        /// </summary>
        public void WarmUp() { isWarmedUp = true; }
        public void Clear() { }
    }
}
