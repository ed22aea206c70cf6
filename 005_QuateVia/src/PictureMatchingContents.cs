/*
 * Keeps a picture grid's cells square and sized to fit the shorter side, less the larger spacing
 * and the padding on both sides: an area 600 high with spacing 10 and 20, padding 25 and 3 columns
 * gives (600 - 20 - 50) / 3 ≈ 176.7.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class PictureMatchingContents : UIBehaviour
{
    [SerializeField]
    private GridLayoutGroup grid;
    [SerializeField]
    private float padding = 25f;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        RectTransform rectTransform = transform as RectTransform;
        Vector2 cellSize = grid.cellSize;
        cellSize.x = (Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) - Mathf.Max(grid.spacing.x, grid.spacing.y) - padding * 2f) / grid.constraintCount;
        cellSize.y = cellSize.x;
        grid.cellSize = cellSize;
    }
}
