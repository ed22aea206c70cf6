/*
 * Builds the answer objects for one shooting-range trial and spreads them across the planks.
 * GenerateTrial resets earlier items, creates objects for targets and then distractors up to the
 * level's on-screen limit, shuffles them and places them row by row. CreateItem supplies each
 * object, reusing a deactivated pooled one before it instantiates a new one. Click listeners are
 * attached only the first time a given object is produced.
 */
using QuateVia;
using System;
using System.Collections;
using UnityEngine;
using QuateVia.adaptation;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.ingame.shootingrangegame;

public class ShootingRangeItemFactory : ItemFactory
{
    [Header("ShootingRangeItemFactory")]
    public GameObject[] planks;
    public ShootingRangeGame module;

    private List<BaseTrialObject> createdObjects = new List<BaseTrialObject>();

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<QuateVia.game.MouseClickedEvent> clickListener)
    {
        ResetTrialItems();

        int maxCount = module.adaptation.levelSettings.moduleSettings.maxItemsOnScreen;
        List<TrialItem> targetItems = activeTrial.GetTargets();
        List<TrialItem> distractorItems = activeTrial.GetDistractors();
        List<BaseTrialObject> objects = new List<BaseTrialObject>(maxCount);

        // add both targets and distractors
        foreach (var list in new List<TrialItem>[] { targetItems, distractorItems })
        {
            bool limitReached = false;
            foreach (TrialItem item in list)
            {
                limitReached = objects.Count >= maxCount;
                if(limitReached)
                {
                    Debug.LogWarning(string.Format("Unable to create all the {0} + {1} items, since the maximum count limit is {2} items", targetItems.Count, distractorItems.Count, maxCount));
                    break;
                }

                BaseTrialObject trialObject = CreateItem(item);

                objects.Add(trialObject);
                // Pooled objects come back in later trials; tracking them keeps the click listener
                // from being attached twice.
                if(!createdObjects.Contains(trialObject))
                {
                    createdObjects.Add(trialObject);
                    // Add an event listener for each created item
                    trialObject.gameObject.AddEventListener(clickListener);
                }
            }
            if (limitReached) break;
        }

        if (objects.Count > 0)
        {
            objects.Shuffle();

            // Spacing comes from the first object's plate: plateOffset is the plate's full width
            // and is the step between neighbouring plates.
            Bounds plateBounds = ((ShootingTrialObject)objects[0]).rotatingItem.plate.GetBounds();
            float plateSize = plateBounds.extents.x;
            float plateGap = plateBounds.size.z - plateSize * 2;
            float plateOffset = plateSize * 2;

            int objectIndex = 0;
            bool currentOffsetIsRight = false;

            for (int plankIndex = 0; plankIndex < planks.Length; plankIndex++)
            {
                GameObject plank = planks[plankIndex];

                float plankHeight = plank.GetBounds().size.y;

                // Objects are split as evenly as possible, and the first (count mod planks) planks
                // take one extra: 7 objects on 3 planks give 3, 2, 2.
                int currentPlankAmount = objects.Count / planks.Length + (plankIndex < (objects.Count % planks.Length) ? 1 : 0);

                if(plankIndex == 0)
                {
                    // Only the first plank's count decides the half-step shift to the right, and
                    // the same shift applies to every plank.
                    currentOffsetIsRight = (currentPlankAmount & 1) == 0;
                }

                Vector3 basePosition = new Vector3( (currentOffsetIsRight ? plateOffset * .5f : 0f), plankHeight * .5f - plateGap * .75f, 0.05f);
                for (int i = 0; i < currentPlankAmount; ++i)
                {
                    BaseTrialObject item = objects[objectIndex++];

                    // Plates fan out from the base position: i = 0, 1, 2, 3, 4 give steps 0, −1,
                    // +1, −2, +2. With an even count the half-step shift centres the row, so four
                    // plates sit at +0.5, −0.5, +1.5 and −1.5 widths.
                    int sideStep = (i + 1) / 2;

                    Vector3 offset = basePosition + plateOffset * new Vector3((((i & 1) == 0 ) ? 1 : -1) * sideStep, 0, 0);

                    // Offsets are added in world axes to the plank's position, so the plank's
                    // rotation is not applied.
                    item.transform.position = plank.transform.position + offset;
                }
            }
        }

        ItemTextResizer.NormalizeTextSize(objects);

        return objects;
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        if (item == null)
            return null;
        // If a prefab for a item object wasn't set, try loading from resources
        if (itemPrefab == null)
        {
            itemPrefab = Resources.Load("ItemObject") as TrialObject;
        }
        BaseTrialObject itemObj = null;

        // First try searching from Pool objects
        for (int i = 0; i < trialItemPool.Count; i++)
        {

            // The first deactivated pooled object is reused, and it becomes clickable only when
            // the answer allows clicks.
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {

                itemObj = trialItemPool[i];
                ResetItemObject(itemObj);
                if(item.canClick)
                {
                    itemObj.gameObject.SetClickable(true);
                }
                break;
            }
        }

        // Couldn't find existing Item, create new one
        if (itemObj == null)
        {
            itemObj = Instantiate(itemPrefab) as TrialObject;
            ResetItemObject(itemObj);
            trialItemPool.Add(itemObj);
        }

        // Marking the object ACTIVE keeps a later CreateItem call in the same trial from reusing
        // it.
        itemObj.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

        // Reset buttons instantly to the other side if needed (for some scenes this was the only solution that worked consistently)
        SetTrialItemParent(itemObj.transform, true, true);


        itemObj.name = "ItemObject " + item.name;
        // Mark the item object to have this answer option
        itemObj.Item = item;

        if (item.RichText != null && item.RichText.Length > 0)
        {
            Color c = Color.black;
            c.a = 0f;
            TMPro.TextMeshPro text = itemObj.GetComponentInChildren<TMPro.TextMeshPro>();
            if (text != null)
            {
                text.text = item.RichText;
                ItemFactory.SetOverrideFont(text, ItemFactory.OverrideFont);
            }
        }
        itemObj.tag = GameObjectType.INGAME.tag;

        return itemObj;
    }
}
