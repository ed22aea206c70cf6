/*
 * Lays trial items out on a grid inside a logical area and scales each item object to a common
 * size. By default the area runs in x from -0.9 over a width of 1.8 and in y from -0.99 over a
 * height of 1.7. PlaceItems over TrialItems computes the grid, writes each item's logicalPosition
 * and returns the size; the overload over item objects then applies those positions and sizes
 * unless the layout is custom. Subclasses create the objects, the shared lastLayout lets trials be
 * regenerated or re-placed without passing the layout again, and the overriding fields let a scene
 * force orientation, column and row counts, and item size.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using TMPro;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// ItemFactory class that can position trial items on the Canvas
    /// </summary>
    [Serializable]
    public abstract class PositioningItemFactory : ItemFactory
    {
        /// <summary>
        /// Up to this many items can fit on one row before PlaceItems switches to a 2D grid search.
        /// </summary>
        protected const int DEFAULT_MAX_COLUMNS = 5;

        protected const float DEFAULT_ITEM_AREA_X = -.9f;
        protected const float DEFAULT_ITEM_AREA_WIDTH = 1.8f;
        protected const float DEFAULT_ITEM_AREA_Y = -.99f;
        protected const float DEFAULT_ITEM_AREA_HEIGHT = 1.7f;
        
        protected const float DEFAULT_ITEM_WIDTH = .36f;

        /// <summary>
        /// Layout of the last generated trial; it is read by CreateItem in subclasses and by the
        /// GenerateTrial overload that takes no layout.
        /// </summary>
        public LayoutParameter lastLayout;

        [Header("PositioningItemFactory")]
        public LayoutOrientation overridingOrientation = LayoutOrientation.AUTO;
        
        public int overridingColumnCount = 0;
        
        public int overridingRowCount = 0;
        
        /// <summary>
        /// negative or 0 will revert to default item size
        /// </summary>
        public float overridingItemSize = 0;

        public abstract List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout,
            GameEventListener<MouseClickedEvent> clickListener);

        public abstract BaseTrialObject CreateItem(float itemSize, TrialItem item, string text,
            bool showText = true, float x = 0, float y = 0, float speedX = 0, float speedY = 0);

        /// <summary>
        /// Needs lastLayout from an earlier call, since grid placement reads the layout's fields.
        /// </summary>
        public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial,
            GameEventListener<MouseClickedEvent> clickListener)
        {
            return GenerateTrial(activeTrial, lastLayout, clickListener);
        }

        public List<BaseTrialObject> GenerateLineTrial(Trial activeTrial, int columnCount,
            GameEventListener<MouseClickedEvent> clickListener, bool customLayout = false)
        {
            LayoutParameter layout = new LayoutParameter();
            layout.orientation = overridingOrientation;
            // A zero override means the caller's column count is used; a zero row count leaves
            // PlaceItems with its own limit of 10 rows.
            layout.maxColumns = overridingColumnCount == 0 ? columnCount : overridingColumnCount;
            layout.maxRows = overridingRowCount == 0 ? 0 : overridingRowCount;
            layout.customLayout = customLayout;

            return GenerateTrial(activeTrial, layout, clickListener);
        }

        public override BaseTrialObject CreateItem(TrialItem item)
        {
            // Sizes below 0.01, including zero and negatives, mean the default width of 0.36.
            float itemSize = overridingItemSize < .01f ? DEFAULT_ITEM_WIDTH : overridingItemSize;
            return CreateItem(item, itemSize);
        }

        public BaseTrialObject CreateItem(TrialItem item, float size)
        {
            return CreateItem(size, item, item != null ? item.RichText : null);
        }

        /// <summary>
        /// Set to either fit line item grid or items will be placed to max column count range and
        /// use flow to additional rows
        /// </summary>
        /// <param name="layout">Item layout</param>
        /// <param name="defaultItemSize">Default size for items</param>
        public void PlaceItems(List<BaseTrialObject> itemObjects, LayoutParameter layout, float defaultItemSize = 0f,
            float itemAreaX = DEFAULT_ITEM_AREA_X, float itemAreaY = DEFAULT_ITEM_AREA_Y,
            float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT)
        {
            // scale items to fit the area
            List<TrialItem> placeItems = new List<TrialItem>(itemObjects.Count);
            for (int i = 0; i < itemObjects.Count; i++)
            {
                placeItems.Add(itemObjects[i].Item);
            }

            // Positions are written into the TrialItem objects, so they are read back by index
            // from the same list.
            var itemSize = PlaceItems(placeItems, layout, defaultItemSize, itemAreaX, itemAreaY, itemAreaWidth,
                itemAreaHeight);

            for (int i = 0; i < itemObjects.Count; i++)
            {
                BaseTrialObject trialObject = itemObjects[i];
                TrialItem item = placeItems[i];
                trialObject.Item = item;

                if (!layout.customLayout)
                    PositionAndScaleItem(trialObject.gameObject, item.logicalPosition, itemSize);
            }
        }

        /// <summary>
        /// Set size and position of the item
        /// </summary>
        /// <param name="tempItem"></param>
        /// <param name="position"></param>
        /// <param name="itemSize"></param>
        protected void PositionAndScaleItem(GameObject tempItem, Vector2 position, float itemSize)
        {
            // sprite renderer - use sprite render size for scaling
            SpriteRenderer renderer = tempItem.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                Bounds bounds = new Bounds();
                if (renderer.sprite != null)
                {
                    bounds = renderer.sprite.bounds;
                } 
                else
                {
                    // spriterenderer on parent, renderer bounds on child
                    var childRenderers = renderer.GetComponentsInChildren<SpriteRenderer>();
                    // The union starts from an empty Bounds at the origin, so the origin is always
                    // inside it.
                    foreach (var childRenderer in childRenderers)
                    {
                        if (childRenderer.sprite != null)
                        {
                            bounds.Encapsulate(childRenderer.sprite.bounds);
                        }
                    }
                }

                // Sprite items are scaled from their on-screen width. The top-left and
                // bottom-right bounds corners are projected through the main camera, and their x
                // distance divided by screen width and doubled gives the width in logical units,
                // where the screen is 2 wide. For example, 192 pixels on a 1920-pixel screen gives
                // 0.2, and an item size of 0.36 then gives a scale of 1.8.
                Vector3 screenPoint = UnityEngine.Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
                float objectWidth = Mathf.Abs(UnityEngine.Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0)).x - screenPoint.x) / Screen.width * 2;
                
                float scaleBy = itemSize / objectWidth;
                // The scale is set outright, not multiplied, so calling this again with the same
                // size gives the same result.
                tempItem.transform.localScale = new Vector3(scaleBy, scaleBy, scaleBy);

                tempItem.SetLogicalPosition(position.x, position.y);
            }
            else
            {
                float objectWidth = tempItem.GetLogicalWidth(); // use same for bot width

                float scaleBy = itemSize / objectWidth;
                Vector3 scale = tempItem.transform.localScale;
                // Here the current scale is multiplied by the ratio, so the result depends on the
                // scale the object already has.
                tempItem.transform.localScale = new Vector3(scale.x * scaleBy, scale.y * scaleBy, scale.z * scaleBy);
                
                tempItem.SetLogicalPosition(position.x, position.y);
            }

        }

        /// <summary>
        /// Place trial items on a grid to fit the viewable area
        /// </summary>
        /// <param name="placeItems"></param>
        /// <param name="layout"></param>
        /// <param name="defaultItemSize"></param>
        /// <param name="itemAreaX"></param>
        /// <param name="itemAreaY"></param>
        /// <param name="itemAreaWidth"></param>
        /// <param name="itemAreaHeight"></param>
        /// <returns>Item size</returns>
        public float PlaceItems(List<TrialItem> placeItems, LayoutParameter layout, float defaultItemSize = 0f,
            float itemAreaX = DEFAULT_ITEM_AREA_X, float itemAreaY = DEFAULT_ITEM_AREA_Y,
            float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT)
        {
            // use overriding item size if set and no layout is given
            if (defaultItemSize < .01f)
            {
                // A default size below 0.01 means overridingItemSize is used, and if that is also
                // below 0.01, DEFAULT_ITEM_WIDTH.
                defaultItemSize = overridingItemSize < .01f ? DEFAULT_ITEM_WIDTH : overridingItemSize;
            }

            int itemCount = placeItems.Count;
            int maxItemCountParallel = 10; // default max items while placing

            float aspectRatio = UnityEngine.Camera.main.aspect;

            // Columns are capped at the item count and at 10, or at the layout's maxColumns when
            // that is positive.
            int maxColumns = Mathf.Min(maxItemCountParallel, itemCount);
            if (layout.maxColumns > 0)
            {
                maxColumns = Mathf.Min(layout.maxColumns, itemCount);
            }

            int gridRowCount = 1;
            int gridColumnCount = itemCount; // in case of one row

            // Rows are capped at 10, or lower when the layout sets maxRows.
            int rowLimit = maxItemCountParallel; // row limit for single line item distribution (height check orientation)
            if (layout.maxRows > 0)
            {
                rowLimit = Math.Min(layout.maxRows, rowLimit);
            }

            // Only the vertical search uses this height; at a 16:9 aspect of about 1.778, the
            // default 1.7 becomes about 0.956.
            float adjustedItemAreaHeight = itemAreaHeight / UnityEngine.Camera.main.aspect;
            
            // Five or fewer items that the column cap allows all go on one row; otherwise both a
            // column-driven and a row-driven grid are searched and one of them is chosen.
            if (itemCount > DEFAULT_MAX_COLUMNS || maxColumns < itemCount)
            {
                // 2d grid, place items to the grid that fits the area best

                // 1) find grid with fewest rows and the minimum amount of columns to theoretically fit all items
                float horizontalGridItemSize = 0;
                bool foundFittingHorizontalGrid = false;
                Vector2 horizontalGrid = Vector2.zero;
                // Worked example with 8 items, aspect 1.778 and no layout limits: 1 to 3 columns
                // give one row each (3 / 1.778 truncates to 1), which is too few. 4 columns give 2
                // rows, so the grid is 4 by 2 with size min(0.36, 1.8 / 4) = 0.36.
                for (int hColumns = 1; hColumns <= maxColumns; hColumns++)
                {
                    horizontalGridItemSize = Mathf.Min(defaultItemSize, itemAreaWidth / hColumns);
                    int hRows = (int) Mathf.Max(1, hColumns / aspectRatio);
                    hRows = Mathf.Clamp(hRows, 0, rowLimit);
                    if (hColumns * hRows >= itemCount)
                    {
                        horizontalGrid = new Vector2(hColumns, hRows);
                        foundFittingHorizontalGrid = true;
                        break;
                    }
                }

                // If no column count fits, the size from the last tried count is kept and rows
                // become ceil(items / maxColumns), still clamped to rowLimit, so the grid can stay
                // too small until step 3 adds rows or columns.
                if (!foundFittingHorizontalGrid)
                {
                    // set as many columns as possible
                    int hRows = Mathf.CeilToInt((float) itemCount / maxColumns);
                    hRows = Mathf.Clamp(hRows, 0, rowLimit);
                    horizontalGrid = new Vector2(maxColumns, hRows);
                }

                // first have the deduced max number of elements for each grid row (from width);
                // does the smaller result or larger fit the grid better

                // 2) find grid with fewest rows and the minimum amount of columns to theoretically fit all items
                float verticalGridItemSize = 0;
                bool foundFittingVerticalGrid = false;
                Vector2 verticalGrid = Vector2.zero;
                // In the same example, 1 row gives 1 column and 2 rows give 3 columns (6 slots),
                // while 3 rows give 5 columns, so the grid is 5 by 3 with size min(0.36, 0.956 /
                // 3), about 0.319.
                for (int vRows = 1; vRows <= rowLimit; vRows++)
                {
                    verticalGridItemSize = Mathf.Min(defaultItemSize, adjustedItemAreaHeight / vRows);
                    int vColumns = (int) Mathf.Max(1, vRows * aspectRatio);
                    vColumns = Mathf.Clamp(vColumns, 0, maxColumns);
                    if (vRows * vColumns >= itemCount)
                    {
                        verticalGrid = new Vector2(vColumns, vRows);
                        foundFittingVerticalGrid = true;
                        break;
                    }
                }

                // Without a fit, columns become ceil(items / rowLimit) clamped to maxColumns, with
                // rowLimit rows.
                if (!foundFittingVerticalGrid)
                {
                    // set as many columns as possible
                    int vColumns = Mathf.CeilToInt((float) itemCount / rowLimit);
                    vColumns = Mathf.Clamp(vColumns, 0, maxColumns);
                    verticalGrid = new Vector2(vColumns, rowLimit);
                }
                
                // decide final placing grid
                bool placeHorizontally = false;
                
                // AUTO determines the arrangement of options by whether screen is landscape or portrait:
                // Landscape -> horizontal, Portrait -> vertical
                if (layout.orientation == LayoutOrientation.AUTO)
                {
                    // Use item size for deciding orientation instead
                    // -> prevent amount of columns from randomly limiting / defining grid row count
                    placeHorizontally = horizontalGridItemSize >= verticalGridItemSize;
                }
                else
                {
                    placeHorizontally = layout.orientation == LayoutOrientation.HORIZONTAL;
                }

                // 3) make sure all items fit the final grid
                if (placeHorizontally)
                {
                    // In the example, AUTO picks horizontal because 0.36 is at least 0.319, giving
                    // the 4 by 2 grid.
                    gridColumnCount = (int) horizontalGrid.x;
                    gridRowCount = (int) horizontalGrid.y;
                    // Extra rows, or extra columns in the vertical case, are added when the chosen
                    // grid has fewer slots than items. For example, 8 items with maxColumns 3 and
                    // maxRows 2 fall back to a 3 by 2 grid at 16:9 with AUTO, and here get ceil(8
                    // / 3) = 3 rows.
                    if (gridRowCount * gridColumnCount < itemCount)
                    {
                        int originalCount = gridRowCount;
                        gridRowCount = Mathf.CeilToInt((float) itemCount / gridColumnCount);
                        Debug.LogWarning("Unable to fit " + itemCount + " items to [" + gridColumnCount + "x" +
                                         originalCount + "] grid. Using " + gridRowCount + " rows instead.");
                    }

                    // The chosen grid's size replaces the default size and is the value returned.
                    defaultItemSize = horizontalGridItemSize;
                }
                else
                {
                    gridColumnCount = (int) verticalGrid.x;
                    gridRowCount = (int) verticalGrid.y;
                    if (gridRowCount * gridColumnCount < itemCount)
                    {
                        int originalCount = gridColumnCount;
                        gridColumnCount = Mathf.CeilToInt((float) itemCount / gridRowCount);
                        Debug.LogWarning("Unable to fit " + itemCount + " items to [" + originalCount + "x" +
                                         gridRowCount + "] grid. Using " + gridColumnCount + " columns instead.");
                    }

                    defaultItemSize = verticalGridItemSize;
                }
            }

            // 4) calculate how to inset up to max row length, skip empty spots
            // create evenly used rows
            gridRowCount = (int) Mathf.Ceil(itemCount / (float) gridColumnCount);
            // rowsUsed reports the row count after it is recomputed from the columns, which drops
            // any row the items would leave empty.
            layout.rowsUsed = gridRowCount;
            int totalItemsInGrid = gridRowCount * gridColumnCount;

            // Rows are spaced by the area height per row, capped at the size times the aspect;
            // columns are spaced by the item size, capped at the area width per column. In the
            // example that gives min(0.85, 0.64) = 0.64 and min(0.45, 0.36) = 0.36.
            float itemWidth = defaultItemSize * aspectRatio;
            float itemWidthByColumns = Mathf.Min(itemAreaWidth / gridColumnCount, defaultItemSize);
            float itemHeightByRows = Mathf.Min(itemAreaHeight / gridRowCount, itemWidth);
            float totalHeight = itemHeightByRows * gridRowCount;

            // A single row stays at y 0; more rows are centred on the area's mid-height, with the
            // first row at the smallest y and each later row one row height further on. In the
            // example the first row is at -0.99 + 0.85 - 0.64 + 0.32 = -0.46 and the second at
            // 0.18.
            float currentHeight = 0;
            if (gridRowCount > 1)
            {
                // middle item on top of other middle targets
                currentHeight = itemAreaY + itemAreaHeight * .5f - totalHeight * .5f + itemHeightByRows * .5f;
            }

            // start placing from top left
            int skipSpots = totalItemsInGrid - itemCount;
            // Empty slots are shared between the first and last row, with the last getting the
            // larger half. For example, 7 items on a 4 by 2 grid leave 1 empty slot, so row 0
            // keeps 4 items and row 1 gets 3; each row is centred on the area's mid x.
            int itemCounter = 0;
            for (int currentRow = 0; currentRow < gridRowCount; currentRow++)
            {
                int itemsOnCurrentRow = gridColumnCount;
                if (currentRow == 0)
                {
                    itemsOnCurrentRow -= (int) (skipSpots * .5f);
                }
                else if (currentRow == gridRowCount - 1)
                {
                    itemsOnCurrentRow -= (int) Mathf.Ceil(skipSpots * .5f);
                }

                // The first centre sits half the row's span left of the middle, so 4 items at 0.36
                // spacing start at -0.54 and end at 0.54.
                float currentWidth = itemAreaX + itemAreaWidth * .5f - (itemsOnCurrentRow - 1) * .5f * itemWidthByColumns;
                for (int i = 0; i < itemsOnCurrentRow; i++)
                {
                    placeItems[itemCounter].logicalPosition = new Vector2(currentWidth, currentHeight);

                    itemCounter++;
                    currentWidth += itemWidthByColumns;
                }

                currentHeight += itemHeightByRows;
            }

            return defaultItemSize;
        }
    }
}
