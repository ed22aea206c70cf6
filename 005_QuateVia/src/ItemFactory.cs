/*
 * Shared factory implementation that keeps trial objects under two parents: an active holder for
 * items in play and a pool holder for idle ones. SetTrialItemParent moves an object between them
 * and keeps activeTrialObjects in step. The reset methods return objects to the pool. Awake
 * subscribes to the game's pause event, which hands visibility to a BaseItemPauseDisabler. The
 * override font name and its loaded asset are static, shared by every factory.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

public abstract class ItemFactory : BaseItemFactory
{
    /// <summary>
    /// Names of the holder objects found or created when no holder is assigned.
    /// </summary>
    public const string TRIAL_ITEMS_POOL_NAME = "TrialItemsPool";
    public const string TRIAL_ITEMS_OBJ_NAME = "ActiveTrialItems";

    [Header("ItemFactory")]
    [SerializeField]
    private Transform _itemsPoolHolder;

    [SerializeField]
    [Tooltip("The items holder transform that will act as a parent to all the active trial item objects.")]
    private Transform activeTrialItemsHolder;

    [SerializeField]
    [Tooltip("The items holder that will be disabled when the game is paused. If no value is set, use activeTrialItemsHolder.")]
    private Transform itemsHolderToDisable;

    [SerializeField]
    protected BaseTrialObject itemPrefab;

    /// <summary>
    /// Only pruned, reset and cleared here; subclasses fill it.
    /// </summary>
    protected List<BaseTrialObject> trialItemPool;

    private static string _overrideFont;

    /// <summary>
    /// Font asset loaded from Resources for the current override name; null when no name is set or
    /// loading failed.
    /// </summary>
    private static TMPro.TMP_FontAsset customFont;
    public static string OverrideFont
    {
        get
        {
            return _overrideFont;
        }
        set
        {
            // Setting the same name again skips reloading, so a failed load is not retried until
            // the name changes.
            if (_overrideFont == value)
            {
                return;
            }

            if (!string.IsNullOrEmpty(value))
            {
                customFont = Resources.Load<TMPro.TMP_FontAsset>(value);
                if (customFont == null)
                {
                    Debug.LogWarning("Didn't find override font " + value);
                }
            }
            else
            {
                customFont = null;
            }

            _overrideFont = value;
        }
    }

    /// <summary>
    /// Resolved in Awake if left empty.
    /// </summary>
    public BaseItemPauseDisabler itemPauseDisabler;

    public Transform ItemsPoolHolder
    {
        get
        {
            // Falls back to a found or created TrialItemsPool object when none is assigned.
            if (_itemsPoolHolder == null)
            {
                GameObject poolObject = GameObjectExtensions.FindOrCreateGameObject(TRIAL_ITEMS_POOL_NAME);
                _itemsPoolHolder = poolObject.transform;
            }
            return _itemsPoolHolder;
        }
    }

    public Transform ActiveTrialItemsHolder
    {
        get
        {
            if (activeTrialItemsHolder == null)
            {
                GameObject holderObject = GameObjectExtensions.FindOrCreateGameObject(TRIAL_ITEMS_OBJ_NAME);
                activeTrialItemsHolder = holderObject.transform;
            }
            return activeTrialItemsHolder;
        }
    }

    public override BaseTrialObject ItemPrefab
    {
        get { return itemPrefab; }
    }

    public override List<BaseTrialObject> activeTrialObjects { get; protected set; }

    /// <summary>
    /// The lists are created here, so activeTrialObjects is usable from Start onwards, as
    /// DummyItemFactory relies on.
    /// </summary>
    protected virtual void Awake()
    {
        trialItemPool = new List<BaseTrialObject>(8);
        activeTrialObjects = new List<BaseTrialObject>(8);

        Game.Instance.PauseEvent += OnPause;

        if (itemsHolderToDisable == null)
        {
            // Reading ActiveTrialItemsHolder here may create the ActiveTrialItems object.
            itemsHolderToDisable = ActiveTrialItemsHolder;
        }

        // Lookup order: the disabler assigned in the inspector, then any in the scene, then a new
        // ItemTextPauseDisabler on this object.
        if (itemPauseDisabler == null)
        {
            itemPauseDisabler = FindObjectOfType<BaseItemPauseDisabler>();
            if (itemPauseDisabler == null)
            {
                itemPauseDisabler = gameObject.AddComponent<ItemTextPauseDisabler>();
            }
        }
    }

    private void OnDestroy()
    {
        if (!Game.Exited)
        {
            Game.Instance.PauseEvent -= OnPause;
        }

        // Because the font state is static, destroying any factory unloads the shared font and
        // clears the name for all of them.
        if (customFont != null)
        {
            Resources.UnloadAsset(customFont);
        }

        customFont = null;
        _overrideFont = null;
    }

    private void OnPause(bool value, PauseCause cause)
    {
        // A pause value of true hides the items and false shows them; nothing happens while there
        // are no active objects.
        if (itemPauseDisabler != null && itemsHolderToDisable != null && activeTrialObjects.Count > 0)
        {
            itemPauseDisabler.SetTrialItemsVisible(itemsHolderToDisable.gameObject, activeTrialObjects, !value);
        }
    }

    public override void ResetTrialItems()
    {
        if (trialItemPool != null)
        {
            // Walking backwards lets destroyed entries, detected by Unity's null check, be removed
            // without skipping others.
            for (int i = trialItemPool.Count - 1; i >= 0; i--)
            {
                // Destroyed
                if (trialItemPool[i] == null)
                {
                    trialItemPool.RemoveAt(i);
                    continue;
                }
                // Resetting also reparents the object to the pool holder and drops it from
                // activeTrialObjects.
                ResetItemObject(trialItemPool[i]);
            }
        }
    }

    public void ResetActiveTrialItems()
    {
        // ResetItemObject removes the object at i from this list, so walking backwards keeps the
        // remaining indices valid.
        for (int i = activeTrialObjects.Count - 1; i >= 0; i--)
        {
            BaseTrialObject baseTrialObject = activeTrialObjects[i];

            // Destroyed
            if (baseTrialObject == null)
            {
                activeTrialObjects.RemoveAt(i);
                continue;
            }
            ResetItemObject(baseTrialObject);
        }
    }

    #region Enabling/disabling trial items

    public override void SetTrialItemsClickable(bool value)
    {
        for (int i = 0; i < activeTrialObjects.Count; i++)
        {
            BaseTrialObject item = activeTrialObjects[i];
            // Items whose TrialItem is missing or not clickable keep their current state.
            if (item.Item != null && item.Item.canClick)
            {
                item.ItemState = value ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
            }
        }
    }

    public override void ResetItemObject(BaseTrialObject trialObject)
    {
        // Reset happens before reparenting, so the object is already deactivated when it moves to
        // the pool.
        trialObject.ResetTrialObject();
        SetTrialItemParent(trialObject.transform, false);
    }

    public override void SetTrialItemParent(Transform item, bool activeParent = true, bool worldPositionStays = true)
    {
        BaseTrialObject trialObject = item.GetComponent<BaseTrialObject>();
        if (activeParent)
        {
            // The Contains checks keep each object in the list at most once; transforms without a
            // BaseTrialObject are reparented but not tracked.
            if (trialObject != null && !activeTrialObjects.Contains(trialObject))
            {
                activeTrialObjects.Add(trialObject);
            }
            // worldPositionStays true keeps the item's world position, rotation and scale across
            // the parent change.
            item.SetParent(ActiveTrialItemsHolder, worldPositionStays);
        }
        else
        {
            if (trialObject != null && activeTrialObjects.Contains(trialObject))
            {
                activeTrialObjects.Remove(trialObject);
            }
            item.SetParent(ItemsPoolHolder, worldPositionStays);
        }
    }

    #endregion

    public static void SetText(GameObject gameObject, string text, string overrideFont = null)
    {
        // Transform.Find with a plain name checks only direct children named Text; without one,
        // nothing happens.
        Transform textTm = gameObject.transform.Find("Text");
        if (textTm != null)
        {
            textTm.gameObject.SetActive(true);
            var textMesh = textTm.GetComponent<TMPro.TextMeshPro>();
            if (textMesh != null)
            {
                textMesh.text = text;
                SetOverrideFont(textMesh, overrideFont);
            }
            else
            {
                // Only the 3D TextMeshPro component is accepted; other TMP_Text kinds, such as the
                // UI one, throw.
                throw new InvalidOperationException("Only TextMeshPro is supported");
            }
        }
    }

    public static void SetOverrideFont(TMPro.TMP_Text text, string overrideFont)
    {
        if (text == null)
        {
            // Ignore
            return;
        }

        // Always updates the shared override, so a null or empty name clears the loaded font for
        // later calls too, without restoring this text's font.
        OverrideFont = overrideFont;

        if (customFont != null && !string.IsNullOrEmpty(overrideFont))
        {
            text.font = customFont;
        }
    }

    public void SetTrialItemEnabled(BaseTrialObject trialObject, bool value)
    {
        // Order: reparent and track, then set the state, then show or hide the text.
        SetTrialItemParent(trialObject.transform, value);
        trialObject.ItemState = value ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
        trialObject.TextEnabled = value;
    }

    /// <summary> Removes an item object from the pool, without destroying it. </summary>
    internal void RemoveItemObject(BaseTrialObject trialObject)
    {
        // The object keeps its current parent and stays alive.
        activeTrialObjects.Remove(trialObject);
        trialItemPool.Remove(trialObject);
    }

    internal void ClearPooledItemObjects()
    {
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            // Only pooled objects are destroyed, and the list is emptied afterwards.
            Destroy(trialItemPool[i].gameObject);
        }
        trialItemPool.Clear();
    }
}
