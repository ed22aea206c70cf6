// Stand-in for Unity's UnityEngine.UI layout elements: LayoutElement, ContentSizeFitter, LayoutRebuilder
// and LayoutUtility. Sizes are the values set; LayoutUtility reads them with Unity's priority rule.
using System;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : EventSystems.UIBehaviour, ILayoutElement
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public int layoutPriority { get; set; } = 1;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        // no layout is computed in the stand-in, so there is nothing to rebuild
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) =>
            Mathf.Max(GetLayoutProperty(rect, e => e.minWidth), GetLayoutProperty(rect, e => e.preferredWidth));

        public static float GetPreferredHeight(RectTransform rect) =>
            Mathf.Max(GetLayoutProperty(rect, e => e.minHeight), GetLayoutProperty(rect, e => e.preferredHeight));

        // Unity's rule: the enabled element with the highest priority that sets the value (>= 0) wins,
        // and among equal priorities the largest value.
        static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
        {
            float result = 0f;
            int priority = int.MinValue;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement element) || (component is Behaviour b && !b.isActiveAndEnabled)) continue;
                float value = property(element);
                if (value < 0f) continue;
                if (element.layoutPriority > priority) { priority = element.layoutPriority; result = value; }
                else if (element.layoutPriority == priority && value > result) result = value;
            }
            return result;
        }
    }
}
