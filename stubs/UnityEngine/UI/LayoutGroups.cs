// Stand-in for Unity's UnityEngine.UI layout groups (LayoutGroup, Horizontal/Vertical, Grid): they keep
// their settings; the grid lays out its children, the others compute no layout.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        int m_ConstraintCount = 2;

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        /// <summary>
        /// The layout is redone on every engine update while the grid is enabled, whereas Unity's
        /// grid lays out its children only when the layout has been marked for rebuild.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); EngineLoop.EngineUpdate += SetLayout; }
        protected override void OnDisable() { EngineLoop.EngineUpdate -= SetLayout; base.OnDisable(); }

        // Each frame, as the canvas rebuilds its layout: the active children in cells from the upper left, row by row,
        // the block placed in the rect as childAlignment says.
        void SetLayout()
        {
            var children = new System.Collections.Generic.List<RectTransform>();
            // Only activeSelf is checked here, while Unity's layout groups also leave out children
            // whose layout ignorer, such as a LayoutElement, has ignoreLayout on.
            foreach (Transform c in transform) if (c.gameObject.activeSelf && c is RectTransform r) children.Add(r);
            if (children.Count == 0) return;
            Rect rect = ((RectTransform)transform).rect;
            int columns = constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(children.Count / (float)constraintCount - 0.001f)
                : Mathf.FloorToInt((rect.width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x));
            columns = Mathf.Clamp(columns, 1, children.Count);
            int rows = Mathf.CeilToInt(children.Count / (float)columns);
            Vector2 block = new Vector2(columns * cellSize.x + (columns - 1) * spacing.x, rows * cellSize.y + (rows - 1) * spacing.y);
            float left = padding.left + (rect.width - padding.horizontal - block.x) * ((int)childAlignment % 3 * 0.5f);
            float top = padding.top + (rect.height - padding.vertical - block.y) * ((int)childAlignment / 3 * 0.5f);
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                child.anchorMin = child.anchorMax = Vector2.up;
                child.sizeDelta = cellSize;
                float x = left + (cellSize.x + spacing.x) * (i % columns), y = top + (cellSize.y + spacing.y) * (i / columns);
                child.anchoredPosition = new Vector2(x + cellSize.x * child.pivot.x, -y - cellSize.y * (1f - child.pivot.y));
            }
        }
    }
}
