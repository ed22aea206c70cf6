/*
 * Builds a trial's items as pooled mesh objects. The grid-type items (regular, text, distractor)
 * are laid out first to get one shared item size, and then every item in the trial is created at
 * that size and moved to its spot. Pooled objects are found by their DEACTIVATED state, reset and
 * marked ACTIVE, so one object is never handed out twice in a batch. Clickable regular and
 * distractor items that show a background get the base material and a MeshItemHighlighter, which
 * swaps to the highlight material on hover.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;

public class MeshItemFactory : PositioningItemFactory
{
    [Header("MeshItemFactory")]
    public Material baseMaterial;

    public Material highlightMaterial;

    public Material correctMaterial;


    public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout,
        GameEventListener<MouseClickedEvent> clickListener)
    {
        // Stored first because CreateItem reads lastLayout to decide whether to scale items, and
        // the GenerateTrial overload without a layout reuses it.
        lastLayout = layout;

        List<BaseTrialObject> trialItems = new List<BaseTrialObject>();
        List<TrialItem> instructionTypeTrialItems = new List<TrialItem>();    // for text and distractor items
        List<TrialItem> gridChoiceItems = activeTrial.Items;

        for (int i = 0; i < gridChoiceItems.Count; i++)
        {
            TrialItem _trialItem1 = gridChoiceItems[i];
            if (_trialItem1.itemType == ItemType.REGULAR ||
                _trialItem1.itemType == ItemType.TEXT ||
                _trialItem1.itemType == ItemType.DISTRACTOR)
            {
                instructionTypeTrialItems.Add(_trialItem1);
            }
        }

        // Writes a logicalPosition into each grid item and returns the item size; since no default
        // size is passed, PlaceItems falls back to overridingItemSize or DEFAULT_ITEM_WIDTH.
        var maxItemSize = PlaceItems(instructionTypeTrialItems, layout);
        foreach (var _item in gridChoiceItems)
        {
            var trialItem = CreateItem(maxItemSize, _item, _item.RichText);
            
            // trial items get different placement and event listener
            if (_item.canClick && _item.itemType != ItemType.MODEL)
                trialItem.gameObject.AddEventListener(clickListener);
            
            // Models and postviews ignore the grid: the model sits centred at (0, -0.8) and the
            // postview starts inactive at (0, -0.5), while every other item, grid-type or not,
            // goes to its own logicalPosition.
            if (_item.itemType == ItemType.MODEL)
            {
                // bottom in middle
                GameObjectExtensions.SetLogicalPosition(trialItem.gameObject, 0f, -.8f);
            }
            else if (_item.itemType == ItemType.POSTVIEW)
            {
                // hidden by default
                trialItem.gameObject.SetActive(false);
                GameObjectExtensions.SetLogicalPosition(trialItem.gameObject, 0f, -.5f);
            }
            else 
                GameObjectExtensions.SetLogicalPosition(trialItem.gameObject, _item.logicalPosition.x, _item.logicalPosition.y);

            trialItems.Add(trialItem);
        }
        
        return trialItems;
    }
    
    public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true,
        float x = 0, float y = 0, float speedX = 0, float speedY = 0)
    {
        // A null item yields null, so nothing is taken from the pool.
        if (item == null) return null;
        
        if (itemPrefab == null) itemPrefab = Resources.Load("ItemObject") as TrialObject;

        BaseTrialObject trialItem = null;
        // Reuses the first DEACTIVATED pooled object after resetting it; clicking is turned on
        // again only for items that can be clicked.
        for (int i = 0; i < trialItemPool.Count; i++)
        {
			if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
				trialItem = trialItemPool[i];
                ResetItemObject(trialItem);

                if (!item.canClick) break;
                
                trialItem.gameObject.SetClickable(true);
                break;
            }
        }
		if (trialItem == null)
		{
			trialItem = Object.Instantiate(itemPrefab) as TrialObject;
			trialItemPool.Add(trialItem);
		}

		trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

		SetTrialItemParent(trialItem.transform);
		trialItem.name = "ItemObject " + item.name;
		trialItem.Item = item;

		trialItem.gameObject.SetObjectLayer(ObjectLayer.WORLD_SPACE);

        // With a custom layout the object keeps its scale; x and y default to 0, and GenerateTrial
        // moves the item afterwards.
        if (lastLayout == null || !lastLayout.customLayout)
            PositionAndScaleItem(trialItem.gameObject, new Vector2(x, y), itemSize);

		if (showText && text != null && text.Length > 0 && item.itemType != ItemType.TEXT)
		{
			SetText(trialItem.gameObject, text, OverrideFont);
		}

        trialItem.tag = GameObjectType.INGAME.tag;

        switch (item.itemType)
        {
	        case ItemType.REGULAR:
	        case ItemType.DISTRACTOR:
	        {
		        if (item.canClick && item.GetShowItemBackground())
		        {
			        var meshRenderer = trialItem.GetComponent<Renderer>();
			        if (meshRenderer != null)
				        meshRenderer.material = baseMaterial;

			        var highlighterComponent = trialItem.gameObject.AddComponent<MeshItemHighlighter>();
			        highlighterComponent.baseMaterial = baseMaterial;
			        highlighterComponent.highlightMaterial = highlightMaterial;
		        }

		        break;
	        }
        }

        return trialItem;
    }
}
