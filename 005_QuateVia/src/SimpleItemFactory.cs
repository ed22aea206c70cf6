/*
 * Hands out trial item objects from the pool without any grid placement or scaling. A DEACTIVATED
 * pooled object is reset and reused; otherwise a new instance of itemPrefab is created, pooled and
 * reset. Either way it is marked ACTIVE, parented, put on the world-space layer and tagged as
 * in-game, and a null item still yields an object, just without a name, item or text.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using TMPro;
using UnityEngine;

public class SimpleItemFactory : ItemFactory
{
    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<MouseClickedEvent> clickListener)
    {
        // One object per trial item, in the trial's order; only clickable items hear clicks.
        var objects = new List<BaseTrialObject>(activeTrial.Items.Count);
        foreach (TrialItem item in activeTrial.Items)
        {
            BaseTrialObject trialObject = CreateItem(item);
            if (item.canClick)
            {
                trialObject.gameObject.AddEventListener(clickListener);
            }
            objects.Add(trialObject);
        }
        return objects;
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        BaseTrialObject trialItem = null;
        for (int i = 0; i < trialItemPool.Count; i++)
        {
			if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
				trialItem = trialItemPool[i];
                ResetItemObject(trialItem);

                if (item == null || !item.canClick) break;
                trialItem.gameObject.SetClickable(true);
                break;
            }
        }
        if (trialItem == null)
        {
            trialItem = Object.Instantiate(itemPrefab) as TrialObject;
            trialItemPool.Add(trialItem);

            ResetItemObject(trialItem);
        }

        trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

        SetTrialItemParent(trialItem.transform);
        if (item != null)
        {
            trialItem.name = "ItemObject " + item.name;
            trialItem.Item = item;
        }

        trialItem.gameObject.SetObjectLayer(ObjectLayer.WORLD_SPACE);
        
        trialItem.gameObject.AddOrGetComponent<WispTarget>(); // so it blinks at correct time
        
        // TEXT items and items without rich text get no label.
        if (item != null && item.itemType != ItemType.TEXT && !string.IsNullOrEmpty(item.RichText))
        {
            SetText(trialItem.gameObject, item.RichText, OverrideFont);
        }

        trialItem.tag = GameObjectType.INGAME.tag;

        return trialItem;
    }
}
