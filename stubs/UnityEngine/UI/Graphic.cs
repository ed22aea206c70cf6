// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic and VertexHelper: colour, material and
// raycast target are kept; a cross-fade sets its final value on the CanvasRenderer at once.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();

        public void Clear() => m_Positions.Clear();
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        // Nothing is drawn, so no mesh is ever rebuilt.
        public virtual void SetVerticesDirty() { }
        /// <summary>
        /// Unity's Graphic adds a quad covering its RectTransform here, while this stub leaves the
        /// helper empty.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = canvasRenderer.GetAlpha();
            canvasRenderer.SetColor(targetColor);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
        public class CullStateChangedEvent : UnityEvent<bool> { }

        public CullStateChangedEvent onCullStateChanged { get; set; } = new CullStateChangedEvent();
    }
}
