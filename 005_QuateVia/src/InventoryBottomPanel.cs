/*
 * Once at Start, sizes the panel to the buttons panel's scaled height plus padding and to its
 * parent's full width.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryBottomPanel : UIBehaviour
{
    public RectTransform buttonsPanel;
    public float padding;

    RectTransform _transform;
    RectTransform parent;

    protected override void Start()
    {
        base.OnRectTransformDimensionsChange();

        if (buttonsPanel == null)
        {
            return;
        }

        if (_transform == null)
        {
            _transform = GetComponent<RectTransform>();
            parent = _transform.parent as RectTransform;
        }

        // Example: height 120 at scale 0.5 with padding 10 gives 120 * 0.5 + 10 = 70.
        float newHeight = buttonsPanel.rect.height * buttonsPanel.localScale.y + padding;
        _transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        _transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);
    }
}
