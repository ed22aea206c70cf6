/*
 * Base for inventories: defines the tab ids and two card events that subclasses raise through
 * OnCardActivated and OnCardChanged.
 */
using QuateVia;
using UnityEngine;

/// <summary>
/// Class for handling player inventory items and latest card used.
/// </summary>
public abstract class BaseInventory : MonoBehaviour
{
    /// <summary>
    /// Cards is 0 and the following tabs count up from it; None is -1.
    /// </summary>
    public enum InventoryTab { None = -1, Cards = 0, Wearables, Pets, Colors };

    public delegate void CardHandler(Card card);

    public event CardHandler CardActivatedListeners;
    public event CardHandler CardChangedListeners;

    /// <summary>
    /// Both raisers do nothing when no handler is subscribed.
    /// </summary>
    protected void OnCardActivated(Card card)
    {
        if (CardActivatedListeners != null)
        {
            CardActivatedListeners(card);
        }
    }

    protected void OnCardChanged(Card card)
    {
        if (CardChangedListeners != null)
        {
            CardChangedListeners(card);
        }
    }

    public abstract InventoryTab CurrentTab { get; set; }
}
