/*
 * One sticker in the sticker shop's grid: its picture, price tag and sticker id. A buyable sticker
 * asks the shop to buy it when clicked, and its price turns to the too-expensive colour while the
 * player's coins do not cover it. EnableLayout switches its layout element, so the shop can freeze
 * the grid once it has been laid out.
 */
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StickerObject : MonoBehaviour, IPointerClickHandler
{
    public Image image;
    public GameObject priceTag;
    public Color affordableColor = Color.white;
    public Color tooExpensiveColor = Color.red;

    private bool buyable;
    private bool tooExpensive;

    public int Price { get; private set; }
    public int StickerID { get; private set; }

    public bool TooExpensive
    {
        get { return tooExpensive; }
        set
        {
            tooExpensive = value;
            PriceTag tag = priceTag.GetComponent<PriceTag>();
            if (tag != null && tag.priceText != null)
                tag.priceText.color = value ? tooExpensiveColor : affordableColor;
        }
    }

    /// <summary>
    /// Shows the sprite and moves the sticker to the local position and scale, at once or as a
    /// short tween.
    /// </summary>
    public void PositionAndScale(Vector3 localPosition, Vector3 scale, Sprite sprite, bool animate)
    {
        image.sprite = sprite;
        if (animate)
        {
            GoKitLite.instance.localPositionTo(transform, 0.3f, localPosition);
            GoKitLite.instance.scaleTo(transform, 0.3f, scale);
        }
        else
        {
            transform.localPosition = localPosition;
            transform.localScale = scale;
        }
    }

    public void SetBuyable(int price, int stickerID)
    {
        Price = price;
        StickerID = stickerID;
        buyable = true;
        PriceTag tag = priceTag.GetComponent<PriceTag>();
        if (tag != null)
            tag.Price = price;
    }

    public void EnableLayout(bool enabled)
    {
        LayoutElement layout = GetComponent<LayoutElement>();
        if (layout != null)
            layout.enabled = enabled;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        StickerShop shop = buyable ? FindObjectOfType<StickerShop>() : null;
        if (shop != null && shop.IsOpen)
            shop.mainModule.StartCoroutine(shop.HandleStickerBuying(this));
    }
}
