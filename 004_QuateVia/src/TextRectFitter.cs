/*
 * Each LateUpdate, sizes the LayoutElement on this object to its TextMeshPro text. Width is the
 * text's preferred width, capped at preferredWidth. Height is the text's preferred height, raised
 * to at least 100 unless compact is set, then capped at maxHeight when that is positive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
[RequireComponent(typeof(LayoutElement))]
public class TextRectFitter : MonoBehaviour
{
    private TextMeshProUGUI tmp;
    private LayoutElement layoutElement;

    public float preferredWidth = 600;

    /// <summary>
    /// Zero or less turns the height cap off.
    /// </summary>
    public float maxHeight = 0;
    
    [SerializeField] private bool compact = false;

    private void Awake()
    {
        tmp = GetComponent<TextMeshProUGUI>();
        layoutElement = GetComponent<LayoutElement>();
    }

    private void LateUpdate()
    {
        // Updating this at Late as otherwise the position of the window is wrong having two
        // frames of extra elements at start, yet text itself is not fault.
        UpdateLayoutSize();
    }

    public void UpdateLayoutSize()
    {
        float width = Mathf.Min(preferredWidth, tmp.preferredWidth);
        // Text 40 high gets 100 when not compact and 40 when compact.
        float height = compact ? tmp.preferredHeight : Mathf.Max(100, tmp.preferredHeight);
        if (maxHeight > 0)
        {
            height = Mathf.Min(maxHeight, height);
        }

        layoutElement.preferredWidth = width;
        layoutElement.preferredHeight = height;
    }
}
