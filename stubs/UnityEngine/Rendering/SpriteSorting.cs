// Stand-in for Unity's UnityEngine.Rendering.SortingGroup, UnityEngine.SpriteMask and UnityEngine.TextMesh: values kept, nothing drawn.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        /// <summary>
        /// sortingLayerName and sortingLayerID are separate here, so setting one leaves the other
        /// unchanged, where Unity keeps them in step.
        /// </summary>
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine
{
    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize => 16;
        public bool dynamic => true;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor anchor { get; set; }
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
    }
}
