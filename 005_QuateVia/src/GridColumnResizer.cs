/*
 * Resizes the cells of a fixed-column GridLayoutGroup whenever its rect changes at runtime. It
 * starts from maxColumns and removes one column at a time until each cell is at least
 * cellSizeMinLimitCM across physically and at least cellMinWidthPercentage of the screen width. It
 * never goes below minColumns. Physical size comes from the parent canvas scale factor and
 * ScreenDPI.DPI. Cells keep the aspect ratio of maxCellSize and are clamped to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class GridColumnResizer : UIBehaviour
{
    [SerializeField]
    private Vector2 maxCellSize = new Vector2(100, 100);
    [SerializeField]
    private int minColumns = 2;
    [SerializeField]
    private int maxColumns = 5;
    [SerializeField]
    private float cellSizeMinLimitCM = 5f;
    [SerializeField, Range(0, 1)]
    private float cellMaxWidthPercentage = 1;
    [Space]
    [SerializeField, Range(0, 1)]
    private float cellMinWidthPercentage = 0;

    private float cellAspect;
    private RectTransform rectTr;
    private RectTransform parentTr;
    private GridLayoutGroup layout;
    private Canvas parentCanvas;

    protected override void Awake()
    {
        base.Awake();
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }
        if (layout.constraint != GridLayoutGroup.Constraint.FixedColumnCount)
        {
            Debug.LogError("Grid constraint should be fixed columns!");
            enabled = false;
            return;
        }
        // Example: a maxCellSize of 200×100 gives an aspect of 2, so every cell's height is half
        // its width.
        cellAspect = maxCellSize.x / maxCellSize.y;
    }


    protected override void OnRectTransformDimensionsChange()
    {
        if(!Application.isPlaying)
        {
            return; // this will mess up the layout in the editor if allowed to run
        }

        base.OnRectTransformDimensionsChange();

        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        if (rectTr == null)
        {
            rectTr = GetComponent<RectTransform>();
            parentTr = rectTr.parent as RectTransform;
        }
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }
        if (parentCanvas == null)
        {
            parentCanvas = GetComponentInParent<Canvas>();
        }
        bool pass = false;
        // Every resize restarts at maxColumns, so widening the parent can bring columns back.
        layout.constraintCount = maxColumns;
        float cellWidth = layout.cellSize.x;
        float parentTrWidth;
        float dpi = ScreenDPI.DPI;

        do
        {
            parentTrWidth = parentTr.rect.width;
            // Returns when the parent is narrower than both max cell sides; by then
            // constraintCount has already been set to maxColumns.
            if (parentTrWidth < maxCellSize.x && parentTrWidth < maxCellSize.y)
            {
                return; // too small to handle
            }
            parentTrWidth -= layout.padding.left;
            parentTrWidth -= layout.padding.right;
            parentTrWidth -= (layout.constraintCount - 1) * layout.spacing.x;
            cellWidth = parentTrWidth / layout.constraintCount;
            pass = true;

            // The loop stops at minColumns even if cells are still below the limits.
            if(parentCanvas != null && layout.constraintCount > minColumns)
            {
                // The larger cell side is used. Canvas units times scaleFactor give pixels,
                // dividing by DPI gives inches, and times 2.54 gives cm. Example with parent width
                // 1000, padding 10+10, spacing 20, aspect 1, scale 1, DPI 160 and maxColumns 5:
                // 900/5 = 180 gives 2.86 cm, too small. Four columns give 230 (3.65 cm) and three
                // give 313.3 (4.97 cm), both under 5. Two columns is minColumns, so the loop stops
                // there.
                float cellPhysicalSizeCM = Mathf.Max(cellWidth, cellWidth / cellAspect) * parentCanvas.scaleFactor / dpi * 2.54f;
                float cellPixelSize = Mathf.Max(cellWidth, cellWidth / cellAspect) * parentCanvas.scaleFactor;
                if(cellPhysicalSizeCM < cellSizeMinLimitCM || cellPixelSize < cellMinWidthPercentage * screenSize.x) // cell too small
                {
                    pass = false;
                    layout.constraintCount = layout.constraintCount - 1;
                }
            }
        }
        while (!pass);

        // If the loop stopped exactly one column below maxColumns and a cell would be wider than
        // cellMaxWidthPercentage of the screen, a column is added back. Its width is re-divided
        // from the parentTrWidth computed on the last pass.
        if(parentCanvas != null 
            && layout.constraintCount == maxColumns - 1
            && Mathf.Max(cellWidth, cellWidth / cellAspect) * parentCanvas.scaleFactor > cellMaxWidthPercentage * screenSize.x)
        {
            layout.constraintCount++;
            cellWidth = (parentTrWidth - layout.spacing.x) / layout.constraintCount;
        }

        Vector2 cellSize = new Vector2(cellWidth, cellWidth / cellAspect);
        // Because cellAspect comes from maxCellSize, a width over maxCellSize.x also means a
        // height over maxCellSize.y, so both clamp together and the aspect holds.
        cellSize.x = Mathf.Min(cellSize.x, maxCellSize.x);
        cellSize.y = Mathf.Min(cellSize.y, maxCellSize.y);

        layout.cellSize = cellSize;
    }
}
