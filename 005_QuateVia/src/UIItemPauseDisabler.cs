/*
 * Hides UI trial items during a pause and shows them again. Without restoreItemState, hiding and
 * showing set the image, the text and, when configured, the background and interactability
 * straight to the visible flag. With restoreItemState, hiding first stores each item's current
 * state in itemStates by its list index, and showing puts back exactly what was stored. Items that
 * were already hidden or not interactable before the pause therefore stay that way. Hide and show
 * must get the same list in the same order.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.UI;

public class UIItemPauseDisabler : BaseItemPauseDisabler
{
    [SerializeField]
    private bool controlItemBackground = true;

    [SerializeField]
    private bool controlItemInteractability = true;
    
    [SerializeField] [Tooltip("If true, the item image/text/selectable enabled/interactivity status is saved and restored after pause")]
    private bool restoreItemState;

    private ItemState[] itemStates;

    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if (restoreItemState)
        {
            // The snapshot array only grows and is reused across pauses; 4 items allocate 4 slots,
            // and a later list of 6 replaces it with 6.
            if (itemStates == null || itemStates.Length < itemObjects.Count)
            {
                itemStates = new ItemState[itemObjects.Count];
            }
        }

        for (int i = 0; i < itemObjects.Count; i++)
        {
            var trialObject = itemObjects[i] as UITrialObject;
            // Items of another type are skipped with a warning, but the index still advances, so
            // stored slots stay matched to list positions.
            if (trialObject == null)
            {
                Debug.LogWarning("UIItemPauseDisabler should only be used with UITrialObjects!");
                continue;
            }

            if (restoreItemState)
            {
                if (!visible)
                {
                    StoreItemState(trialObject, i);
                    HideOrShow(trialObject, false);
                }
                else
                {
                    RestoreItemState(trialObject, i);
                }
            }
            else
            {
                HideOrShow(trialObject, visible);
            }
        }
    }

    private void HideOrShow(UITrialObject trialObject, bool visible)
    {
        if (trialObject.itemImage != null)
        {
            // The image and background toggle their component's enabled flag, while the text
            // toggles its whole GameObject.
            trialObject.itemImage.enabled = visible;
        }

        if (trialObject.text != null)
        {
            trialObject.text.gameObject.SetActive(visible);
        }

        if (controlItemBackground)
        {
            if (trialObject.itemBackground != null)
            {
                trialObject.itemBackground.enabled = visible;
            }
        }

        if (controlItemInteractability)
        {
            if (trialObject.selectable != null)
            {
                trialObject.selectable.interactable = visible;
            }
        }
    }

    private void RestoreItemState(UITrialObject item, int index)
    {
        // An index with no stored slot, for example when the list has grown since the pause began,
        // falls back to showing the item fully.
        if (index < 0 || index >= itemStates.Length)
        {
            Debug.LogError("Invalid item index: " + index);
            HideOrShow(item, true);
            return;
        }
        var state = itemStates[index];
        // Each property is written only when it differs from the stored value.
        if (item.itemImage != null && item.itemImage.enabled != state.imageEnabled)
        {
            item.itemImage.enabled = state.imageEnabled;
        }

        if (item.text != null)
        {
            if (item.text.enabled != state.textEnabled)
            {
                item.text.enabled = state.textEnabled;
            }
            if (item.text.gameObject.activeSelf != state.textGOActive)
            {
                item.text.gameObject.SetActive(state.textGOActive);
            }
        }

        if (item.itemBackground != null &&
            item.itemBackground.enabled != state.backgroundEnabled)
        {
            item.itemBackground.enabled = state.backgroundEnabled;
        }

        if (item.selectable != null &&
            item.selectable.interactable != state.interactable)
        {
            item.selectable.interactable = state.interactable;
        }
    }
    
    private void StoreItemState(UITrialObject item, int index)
    {
        // Starts from all-false, so fields for components the item lacks stay false;
        // RestoreItemState skips those components anyway.
        ItemState state = default(ItemState);
        
        if (item.itemImage != null)
        {
            state.imageEnabled = item.itemImage.enabled;
        }
        if (item.text != null)
        {
            state.textEnabled = item.text.enabled;
            state.textGOActive = item.text.gameObject.activeSelf;
        }
        if (item.itemBackground != null)
        {
            state.backgroundEnabled = item.itemBackground.enabled;
        }
        if (item.selectable != null)
        {
            state.interactable = item.selectable.interactable;
        }
        itemStates[index] = state;
    }
    
    /// <summary>
    /// One item's visibility and interactability as captured when a pause began.
    /// </summary>
    private struct ItemState
    {
        public bool imageEnabled;    
        public bool textEnabled;
        public bool textGOActive;
        public bool backgroundEnabled;
        public bool interactable;
    }

}
