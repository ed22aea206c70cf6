// Stand-in for Unity's UnityEngine.Light and LightShadows: the light's values are kept; nothing is lit.
namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightShadows shadows { get; set; } = LightShadows.None;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }
}
