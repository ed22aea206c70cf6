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
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }

    public sealed class LightProbes : Object
    {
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
        public int ignoreLayers { get; set; }
    }

    public sealed class ShaderVariantCollection : Object
    {
        public int shaderCount => 0;
        public int variantCount => 0;
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
        public void Clear() { }
    }
}
