/*
 * Keeps a GridLayoutGroup's column or row constraint matched to how many cells fit across the
 * content rect, recalculating at Start and whenever the rect changes size. The ContentSizeFitter's
 * fit modes choose the axis: preferred height with free width gives a fixed column count,
 * preferred width with free height gives a fixed row count. Any other combination leaves the grid
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Custom helper component for Content inside a ScrollRect when you want
/// to handle it's size properly based on the number of child elements.
/// Make sure to have a GridLayoutGroup as a component on your Content element
/// Don't forget to have a ContentSizeFitter as well
/// This component should store the Grid Size within itself and command the GridLayoutGroup
/// to resize dynamically
/// </summary>
[RequireComponent(typeof(GridLayoutGroup))]
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(RectTransform))]
public class DynamicGridSize : UIBehaviour
{
    private GridLayoutGroup grid;
    private ContentSizeFitter fitter;

    private bool initialized;

    protected override void Awake()
    {
        base.Awake();

        grid = GetComponent<GridLayoutGroup>();
        fitter = GetComponent<ContentSizeFitter>();

        // OnRectTransformDimensionsChange can fire before Awake, so CalculateGridSize waits for
        // this flag before using the cached components.
        initialized = true;
    }

    protected override void Start()
    {
        base.Start();

        CalculateGridSize();
    }

    protected override void OnRectTransformDimensionsChange ()
    {
        base.OnRectTransformDimensionsChange ();

        CalculateGridSize();
    }

    public void CalculateGridSize()
    {
        if (!initialized)
        { return; }

        RectTransform parentRT = (RectTransform)transform;

        // If fitting Vertically
        if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize &&  
            fitter.horizontalFit == ContentSizeFitter.FitMode.Unconstrained) {

            // The division is truncated. For example, a width of 500 with cell 100 and spacing 10
            // gives 500/110 = 4.54, so 4 columns. Each cell is counted with its spacing, including
            // the last one, and a rect narrower than one cell plus spacing gives 0.
            int cols = 
                (int)(parentRT.rect.width / (grid.cellSize.x + grid.spacing.x));

            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = cols;
        }
        // If fitting Horizontally
        else if (fitter.verticalFit == ContentSizeFitter.FitMode.Unconstrained &&  
            fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) {

            int rows = 
                (int)(parentRT.rect.height / (grid.cellSize.y + grid.spacing.y));

            grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            grid.constraintCount = rows;
        }
    }
}
