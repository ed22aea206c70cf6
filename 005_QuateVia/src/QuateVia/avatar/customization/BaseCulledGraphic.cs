/*
 * Base for UI components that react when their MaskableGraphic is culled or shown again, for
 * example by a RectMask2D in a scroll view. Subclasses implement OnCullingChanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.customization
{
    [RequireComponent(typeof(MaskableGraphic))]
    public abstract class BaseCulledGraphic : MonoBehaviour
    {
        private MaskableGraphic graphic;

        protected abstract void OnCullingChanged(bool culled);

        protected virtual void Awake()
        {
            graphic = GetComponent<MaskableGraphic>();
            graphic.onCullStateChanged.AddListener(OnCullingChanged);
        }
    }
}
