/*
 * One card tile of the shop: the card's picture, its price tag and the sold-out, too-expensive,
 * locked, new and colourable marks. The shop listens to its button; a sold-out or locked tile can't
 * be clicked. The shop turns tiles out of view into plain children of a hidden parent (visibleNow)
 * and switches their layouts off once all are placed.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

public class ShopCard : MonoBehaviour
{
    public Button button;
    [SerializeField] private Image picture;
    [SerializeField] private PriceTag priceTag;
    [SerializeField] private GameObject soldOutMark;
    [SerializeField] private GameObject lockedMark;
    [SerializeField] private GameObject newItemMark;
    [SerializeField] private GameObject colorableMark;
    [SerializeField] private Color affordableColor = Color.white;
    [SerializeField] private Color tooExpensiveColor = Color.red;

    /// <summary>
    /// Whether the tile sits in the visible grid (true) or under the shop's hidden parent.
    /// </summary>
    public bool visibleNow;

    private Card card;
    private bool soldOut;
    private bool locked;
    private bool tooExpensive;
    private bool isNewItem;
    private bool colorable;

    public Card Card
    {
        get { return card; }
        set
        {
            card = value;
            if (picture != null && card != null)
                picture.sprite = card.GetPictureOrOverride();
        }
    }

    public int Price
    {
        get { return priceTag != null ? priceTag.Price : 0; }
        set { if (priceTag != null) priceTag.Price = value; }
    }

    public bool SoldOut
    {
        get { return soldOut; }
        set { soldOut = value; SetMark(soldOutMark, value); UpdateInteractable(); }
    }

    public bool Locked
    {
        get { return locked; }
        set { locked = value; SetMark(lockedMark, value); UpdateInteractable(); }
    }

    public bool TooExpensive
    {
        get { return tooExpensive; }
        set
        {
            tooExpensive = value;
            if (priceTag != null && priceTag.priceText != null)
                priceTag.priceText.color = value ? tooExpensiveColor : affordableColor;
        }
    }

    public bool IsNewItem
    {
        get { return isNewItem; }
        set { isNewItem = value; SetMark(newItemMark, value); }
    }

    public bool Colorable
    {
        get { return colorable; }
        set { colorable = value; SetMark(colorableMark, value); }
    }

    private static void SetMark(GameObject mark, bool on)
    {
        if (mark != null)
            mark.SetActive(on);
    }

    private void UpdateInteractable()
    {
        if (button != null)
            button.interactable = !soldOut && !locked;
    }

    /// <summary>
    /// Destroys the children under root that hold none of the tile's own parts (the card prefab
    /// is shared with other screens, whose extra objects the shop doesn't show).
    /// </summary>
    public void RemoveUnusedChildren(Transform root)
    {
        for (int i = root.childCount - 1; i >= 0; i--)
        {
            Transform child = root.GetChild(i);
            if (HoldsPart(child))
            {
                if (!IsPart(child))
                    RemoveUnusedChildren(child);
            }
            else
            {
                Destroy(child.gameObject);
            }
        }
    }

    private bool IsPart(Transform t)
    {
        return (button != null && t == button.transform) || (picture != null && t == picture.transform)
            || (priceTag != null && t == priceTag.transform) || (soldOutMark != null && t == soldOutMark.transform)
            || (lockedMark != null && t == lockedMark.transform) || (newItemMark != null && t == newItemMark.transform)
            || (colorableMark != null && t == colorableMark.transform);
    }

    private bool HoldsPart(Transform t)
    {
        if (IsPart(t))
            return true;
        for (int i = 0; i < t.childCount; i++)
        {
            if (HoldsPart(t.GetChild(i)))
                return true;
        }
        return false;
    }

    public void SetContentSizeFitterEnabled(bool value)
    {
        foreach (ContentSizeFitter fitter in GetComponentsInChildren<ContentSizeFitter>(true))
            fitter.enabled = value;
    }

    public void SetLayoutsEnabled(bool value)
    {
        foreach (LayoutGroup layout in GetComponentsInChildren<LayoutGroup>(true))
            layout.enabled = value;
    }
}
