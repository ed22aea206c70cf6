/*
 * Hands out pooled UITrialObjects for UI trials. CreateItem reuses the first DEACTIVATED pool
 * entry, reset and moved to the active parent, or instantiates the prefab when none is free. It
 * then marks the object ACTIVE and fills text, image and selectable from the TrialItem, or blanks
 * them for a null item. GenerateTrial makes one object per trial item, and GenerateGridTrial first
 * resizes a GridLayoutGroup to a square and can pad it with blank cells. Clickability is switched
 * for all items at once through the CanvasGroup.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia;
using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIItemFactory : ItemFactory
{
    [Header("UIItemFactory")]
    [SerializeField]
    private CanvasGroup itemsGroup;

    public CanvasGroup ItemsGroup
    {
        get { return itemsGroup; }
    }

    [SerializeField] [Tooltip("If true, trial objects will be moved from the active trial objects parent to the pool parent.")]
    private bool allowItemReparenting;

    /// <summary>
    /// Sets interactable on the whole group rather than on each item; with no group assigned this
    /// does nothing.
    /// </summary>
    public override void SetTrialItemsClickable(bool value)
    {
        if (itemsGroup != null)
        {
            itemsGroup.interactable = value;
        }
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        UITrialObject it = null;

        //Find an unused TrialObject
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            // The direct cast throws InvalidCastException if the pool holds a BaseTrialObject that
            // is not a UITrialObject.
            UITrialObject baseTrialObj = (UITrialObject) trialItemPool[i];
            if (baseTrialObj.ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                it = baseTrialObj;
                // Reset comes before reparenting so the reused object carries nothing over from
                // its last trial.
                it.ResetTrialObject();
                SetTrialItemParent(it.transform, true, true);
                break;
            }
        }

        //All TrialObjects being used, create new one
        if (it == null)
        {
            it = UnityEngine.Object.Instantiate(itemPrefab) as UITrialObject;
            trialItemPool.Add(it);
            // New instances take local placement from the prefab (worldPositionStays false), while
            // reused ones keep their world position.
            SetTrialItemParent(it.transform, true, false);
        }


        // Marking ACTIVE right away keeps the next CreateItem call, for example in GenerateTrial's
        // loop, from picking the same pool entry.
        it.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

        //Give the trial item data
        /////////////////////////////////////////////////
        if (item != null)
        {
            it.Item = item;
            if (it.text != null)
            {
                // Empty rich text hides the text; otherwise the text is shown and the factory's
                // override font applied.
                if (string.IsNullOrEmpty(item.RichText))
                {
                    it.text.gameObject.SetActive(false);
                    it.text.text = string.Empty;
                }
                else
                {
                    it.text.gameObject.SetActive(true);
                    it.text.text = item.RichText;
                    SetOverrideFont(it.text, OverrideFont);
                }
            }

            if (it.itemImage != null)
            {
                // Only a null image name hides the image; any other value is looked up through
                // ResourceList.
                if (item.Image == null)
                {
                    it.itemImage.gameObject.SetActive(false);
                    it.itemImage.sprite = null;
                }
                else
                {
                    it.itemImage.gameObject.SetActive(true);
                    it.itemImage.sprite = ResourceList.Instance.GetSprite(item.Image);
                }
            }

            if (it.selectable != null)
            {
                // The item's canClick flag decides whether this particular item can be selected.
                it.selectable.interactable = item.canClick;
            }
        }
        else
        {
            // If no trial item data is present, deactivate selectable
            if (it.selectable != null)
            {
                // A null item becomes a blank, non-interactive cell with no text or image.
                it.selectable.interactable = false;
            }
            if (it.text != null)
            {
                it.text.text = string.Empty;
                it.text.gameObject.SetActive(false);
            }

            if (it.itemImage != null)
            {
                it.itemImage.sprite = null;
                it.itemImage.gameObject.SetActive(false);
            }
        }

        // Shown whether or not item data was given.
        it.gameObject.SetActive(true);
        return it;
    }

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial,
        GameEventListener<QuateVia.game.MouseClickedEvent> clickListener)
    {
        List<BaseTrialObject> trialItems = new List<BaseTrialObject>();

        //Go through all trial items and select a TrialObject for each
        ////////////////////////////////////////////
        for (int j = 0; j < activeTrial.Items.Count; j++)
        {
            TrialItem item = activeTrial.Items[j];

            BaseTrialObject it = CreateItem(item);
            trialItems.Add(it);
        }

        return trialItems;
    }
    
    public List<UITrialObject> GenerateGridTrial(List<TrialItem> trialItems, GridLayoutGroup grid, bool fillGrid = true)
    {
        List<UITrialObject> generatedItems = new List<UITrialObject>();

        int itemCount = trialItems.Count;
        // Smallest square that fits the items, never below 2 per side; for example 5 items give
        // ceil(sqrt 5) = 3, a 3×3 grid, and 1 item gives 2.
        int gridSize = Mathf.Max(2, Mathf.CeilToInt(Mathf.Sqrt(itemCount)));
        // The overall size is read from the old column count before it is overwritten, so the grid
        // keeps its footprint; for example 2 cells of 300 (600 wide) become 3 cells of 200.
        var width = grid.constraintCount * grid.cellSize.x;
        var height = grid.constraintCount * grid.cellSize.y;
        grid.constraintCount = gridSize;
        grid.cellSize = new Vector2(width / gridSize, height / gridSize);

        // With fillGrid every cell gets an object; for 5 items in a 3×3 grid, indices 5 to 8 get
        // null items and become blank cells.
        var gridItemCount = fillGrid ? (gridSize * gridSize) : itemCount;
        for (int i = 0; i < gridItemCount; i++)
        {
            TrialItem item = null;
            if (i < itemCount)
            {
                item = trialItems[i];
            }

            var it = (UITrialObject)CreateItem(item);
            // Each object's ItemHolder is given the trial item, or null for blank cells; the
            // object must carry an ItemHolder.
            it.GetComponent<ItemHolder>().item = item;
            generatedItems.Add(it);
            if (item == null)
            {
                // Blank cells leave the active list, so code walking activeTrialObjects (such as
                // skipping a trial) never meets an item with no data, while the cell stays marked
                // ACTIVE in the pool.
                activeTrialObjects.Remove(it);
            }
        }

        return generatedItems;
    }
    
    public override void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays)
    {
        // Moving to the active parent is left to the base factory; sending to the pool only
        // removes the item from the active list, and moves it under ItemsPoolHolder just when
        // allowItemReparenting is set.
        if (activeParent)
        {
            base.SetTrialItemParent(item, activeParent, worldPositionStays);
        }
        else
        {
            var trialObject = item.GetComponent<BaseTrialObject>();
            activeTrialObjects.Remove(trialObject);
            if (allowItemReparenting)
            {
                item.SetParent(ItemsPoolHolder, worldPositionStays);
            }
        }
    }
}
