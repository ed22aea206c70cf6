/*
 * Builds trials from pooled sprite item objects laid out like the mesh factory: grid-type items
 * get positions and one shared size first, then every item is created, scaled and moved. After
 * creation, all item labels are handed to ItemTextResizer as one batch, and items with an image
 * but no text hide their Text child. While enabled, the factory listens for resolution changes and
 * re-runs grid placement for every active pooled object using the last layout.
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
    public class SpriteItemFactory : PositioningItemFactory
    {
        [Header("SpriteItemFactory")]
        public Sprite baseSprite;

        public Sprite correctSprite;

        public Sprite wrongSprite;

        public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout,
            GameEventListener<MouseClickedEvent> clickListener)
        {
            lastLayout = layout;

            ResetTrialItems();

            List<BaseTrialObject> trialItems = new List<BaseTrialObject>();

            List<TrialItem> instructionTypeTrialItems = new List<TrialItem>(); // for text and distractor items
            List<TrialItem> gridChoiceItems = activeTrial.Items;

            for (int i = 0; i < gridChoiceItems.Count; i++)
            {
                TrialItem _trialItem1 = gridChoiceItems[i];
                if (_trialItem1.itemType == ItemType.REGULAR || _trialItem1.itemType == ItemType.TEXT || _trialItem1.itemType == ItemType.DISTRACTOR)
                {
                    instructionTypeTrialItems.Add(_trialItem1);
                }
            }

            // The size passed in is the override or 0.36; PlaceItems returns the smaller size of
            // the chosen grid when more than five items, or more than the column cap, force a 2D
            // grid.
            var itemSize = overridingItemSize < .01f ? DEFAULT_ITEM_WIDTH : overridingItemSize;
            var maxItemSize = PlaceItems(instructionTypeTrialItems, layout, itemSize);

            // collect all text components in this batch for easy scanning through
            List<TextMeshPro> textTargets = null;
            
            foreach (var _item in gridChoiceItems)
            {
                var trialItem = CreateItem(maxItemSize, _item, _item.RichText);

                // trial items get different placement and event listener
                if (_item.canClick && _item.itemType != ItemType.MODEL)
                    trialItem.gameObject.AddEventListener(clickListener);

                // default logical positioning
                if (_item.itemType == ItemType.MODEL)
                {
                    // bottom in middle
                    GameObjectExtensions.SetLogicalPosition(trialItem.gameObject, 0f, -.7f);
                }
                else if (_item.itemType == ItemType.POSTVIEW)
                {
                    // hidden ONLY by placement -> still clickable
                    trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                    // Here the postview stays active and is only moved to (0, -0.5), while the
                    // model goes to (0, -0.7).
                    GameObjectExtensions.SetLogicalPosition(trialItem.gameObject, 0f, -.5f);
                }
                else
                    GameObjectExtensions.SetLogicalPosition(trialItem.gameObject, _item.logicalPosition.x, _item.logicalPosition.y);

                trialItems.Add(trialItem);

                // GetComponentInChildren also finds a TextMeshPro on the item itself, and only the
                // first one per item is collected.
                TextMeshPro tmp = trialItem.GetComponentInChildren<TextMeshPro>();
                if (tmp != null)
                {
                    // save text for resizing
                    if (textTargets == null)
                    {
                        textTargets = new List<TextMeshPro>();
                    }

                    textTargets.Add(tmp);
                }
            }

            // The list is created lazily, so a batch with no text components skips the size
            // normalisation.
            if (textTargets != null)
            {
                QuateVia.ingame.ItemTextResizer.NormalizeTextSize(textTargets);
            }

            return trialItems;
        }

        public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text,
            bool showText = true, float x = 0, float y = 0, float speedX = 0, float speedY = 0)
        {
            if (itemPrefab == null)
                itemPrefab = Resources.Load("ItemObject") as TrialObject;

            BaseTrialObject trialItem = null;
            for (int i = 0; i < trialItemPool.Count; i++)
            {
                if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
                {
                    trialItem = trialItemPool[i];
                    ResetItemObject(trialItem);

                    // Reused objects become clickable again only for clickable items; a null item
                    // leaves the object as the reset made it.
                    if (item == null || !item.canClick)
                        break;

                    trialItem.gameObject.SetClickable(true);
                    break;
                }
            }

            if (trialItem == null)
            {
                trialItem = Instantiate(itemPrefab) as TrialObject;
                trialItemPool.Add(trialItem);

                // A new object gets this factory's base sprite before its first reset.
                if (trialItem is SpriteTrialObject)
                {
                    ((SpriteTrialObject) trialItem).baseSprite = baseSprite;
                }

                ResetItemObject(trialItem);
            }

            trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

            SetTrialItemParent(trialItem.transform, true, true);
            if (item != null)
            {
                trialItem.name = "ItemObject " + item.name;
                trialItem.Item = item;
            }

            trialItem.gameObject.SetObjectLayer(ObjectLayer.WORLD_SPACE);

            // Sizing is skipped for custom layouts; x and y default to 0, and GenerateTrial
            // positions the item afterwards.
            if (lastLayout == null || !lastLayout.customLayout)
                PositionAndScaleItem(trialItem.gameObject, new Vector2(x, y), itemSize);
            
            trialItem.gameObject.AddOrGetComponent<WispTarget>(); // so it blinks at correct time

            // image only items
            if (item != null && !string.IsNullOrEmpty(item.Image) && string.IsNullOrEmpty(item.RichText))
            {
                // Turning showText off here stops the label from being written below, even if the
                // caller asked for it.
                showText = false; // hide child text object in image only items
                var imageTextWrapper = trialItem.transform.Find("Text");
                if (imageTextWrapper != null)
                {
                    imageTextWrapper.gameObject.SetActive(false);
                }
            }

            if (item != null && item.itemType != ItemType.TEXT && showText && text != null && text.Length > 0)
            {
                SetText(trialItem.gameObject, text, OverrideFont);
            }

            trialItem.tag = GameObjectType.INGAME.tag;

            return trialItem;
        }

        private void OnEnable()
        {
            // Attached on every enable and detached on disable, so a disabled factory does not
            // re-place items.
            ResolutionChange.Instance.AttachListener(ResolutionChanged);
        }

        private void OnDisable()
        {
            if (!Game.Exited)
            {
                ResolutionChange.DetachListener(ResolutionChanged);
            }
        }

        private void ResolutionChanged()
        {
            // Custom layouts are left alone, and nothing happens before the first GenerateTrial
            // sets lastLayout.
            if (lastLayout == null || lastLayout.customLayout)
                return;

            List<BaseTrialObject> trialItems = new List<BaseTrialObject>();
            for (int i = 0; i < trialItemPool.Count; i++)
            {
                // Active pooled objects of any type are taken as the current trial's items and
                // placed with a default size of 0, which PlaceItems turns into the override or
                // 0.36.
                if (trialItemPool[i].gameObject.activeSelf)
                {
                    trialItems.Add(trialItemPool[i]);
                }
            }

            // Returns early when no item object is active, leaving grid placement untouched.
            if (trialItems.Count <= 0)
                return;

            PlaceItems(trialItems, lastLayout, 0f, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y, DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);
        }
    }
}
