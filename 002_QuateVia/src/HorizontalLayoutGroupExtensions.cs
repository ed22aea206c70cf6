/*
 * Centers the content of a horizontal layout group by setting equal left and right padding from
 * the parent's width.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper to make it easier to center horizontal layout group in a dynamically sized content frame.
/// </summary>
public static class HorizontalLayoutGroupExtensions
{

    public static void SetAutoPadding(this HorizontalLayoutGroup horizontalGroup, float contentElementWidth, float parentWidth = -1)
    {
        RectOffset padding = horizontalGroup.padding;
        // A parentWidth of zero or less means the width is read from the parent RectTransform of
        // the group's transform.
        if (parentWidth <= 0)
        {
            parentWidth = ((RectTransform)horizontalGroup.transform.parent).rect.width;
        }
        // For example, a parent 800 wide and content 300 wide give (int)(400 - 150) = 250 on each
        // side. If the content is wider than the parent, the padding becomes negative.
        padding.left = (int)(parentWidth * .5f - contentElementWidth * .5f);
        padding.right = (int)(parentWidth * .5f - contentElementWidth * .5f);
        horizontalGroup.padding = padding;
    }
}
