// Stand-in for Unity's Canvas, CanvasGroup, CanvasRenderer, RenderMode and ICanvasRaycastFilter
// (namespace UnityEngine, part of the UI module): they keep the values set and draw nothing.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public Canvas rootCanvas
        {
            get
            {
                var canvases = GetComponentsInParent<Canvas>(true);
                return canvases.Length > 0 ? canvases[canvases.Length - 1] : this;
            }
        }

        /// <summary>
        /// Does nothing, unlike Unity's, which brings every canvas and its layout up to date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
    }
}
