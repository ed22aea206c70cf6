/*
 * Drives one inventory card slot. It shows the card's picture, a stack-count badge and an equipped
 * marker, and tints the background by card category. Assigning Card sets the sprite, the object
 * name and the category colour. CardCount and CardEquipped keep their UI objects in step with the
 * stored values. Awake pushes the serialized count through its setter and clears the equipped
 * flag. InitItem resets a slot for a newly given card and adds its icon colour and detail.
 */
using QuateVia;
using UnityEngine;
using TMPro;

public class InventoryItem : MonoBehaviour
{
    [SerializeField]
    private Card card;
    [SerializeField]
    private int cardCount;
    [SerializeField]
    private GameObject cardCountObj;
    [SerializeField]
    private TextMeshProUGUI cardCountText;
    [SerializeField]
    private GameObject cardEquippedObj;
    [SerializeField]
    private UnityEngine.UI.Image cardPicture;
    [SerializeField]
    private UnityEngine.UI.Image colorableTag;
    [SerializeField]
    private UnityEngine.UI.Image cardBackground;
     /// <summary>
     /// Background tints per category. The wearable and equipped colours are swapped by the
     /// equipped state; the others are fixed once, when the card is assigned.
     /// </summary>
     public Color wearableColor = Color.white;
    public Color equippedColor = Color.white;
    public Color levelCardColor = Color.white;
    public Color mapCardColor = Color.white;
    public Color usableCardColor = Color.white;
     public Color colorBottleColor = Color.white;

    private bool cardEquipped;

    public UnityEngine.UI.Image CardPicture { get { return cardPicture; } }

    public int CardCount
    {
        get { return cardCount; }
        set
        {
            cardCount = value;
            // The number is written only above one, so a single card shows no badge and the text
            // keeps its old value while hidden. E.g. a value of 3 shows "3" with the badge on, and
            // a later 1 hides the badge.
            if (value > 1)
            {
                cardCountText.text = value.ToString(); 
            }
            if(cardCountObj != null)
                cardCountObj.SetActive(value > 1);
        }
    }

    public bool Colorable
    {
        get { return colorableTag.gameObject.activeSelf; }
        set { colorableTag.gameObject.SetActive(value);  }
    }
    public bool CardEquipped
    {
        get { return cardEquipped; }
        set { cardEquipped = value;
            cardEquippedObj.SetActive(value);

            if(card != null) {
                // Only wearable and pet cards repaint on equip changes; every other category keeps
                // the colour set when the card was assigned.
                if(card.Category == CardCategory.WEARABLE ||  card.Category == CardCategory.PETS) {
                    SetWearableColor();
                }
            }
        }
    }

    private void SetWearableColor()
    {
           if(cardEquipped) {
                cardBackground.color = equippedColor;
            } else {
                cardBackground.color = wearableColor;
            }
    }

    public Card Card
    {
        get { return card; }
        set
        {
            card = value;
            Sprite s;
            if (card != null)
            {
                s = card.GetPictureOrOverride();
            }
            else
            {
                s = null;
            }
            cardPicture.sprite = s;
            name = card != null ? card.name : "(Invalid card)";

            // A null card clears the sprite and names the slot "(Invalid card)", then returns
            // before any colouring, so the background keeps whatever colour it had.
            if (card == null)
            {
                return;
            }

            // Pets get the usable colour here, and a later CardEquipped call repaints them with
            // the wearable or equipped colour. Categories not listed leave the background
            // unchanged.
            switch(this.Card.Category) {
                case CardCategory.WEARABLE:
                    SetWearableColor();
                    break;
                case CardCategory.MAP:
                    cardBackground.color = mapCardColor;
                    break;
                case CardCategory.INGAME:
                    cardBackground.color = levelCardColor;
                    break;
                case CardCategory.PETS:
                case CardCategory.INVENTORY:
                    cardBackground.color = usableCardColor;
                    break;
                case CardCategory.COLORS:
                    cardBackground.color = colorBottleColor;
                    break;            }

        }
    }

    private void Awake()
    {
        // Sends the serialized count through the setter so the badge and its text match it from
        // the start.
        CardCount = cardCount;
        CardEquipped = false;
    }

    public void InitItem(Card card)
    {
        Card = card;
        CardCount = 1;
        CardEquipped = false;
        // Icon colour and detail overlays are read from the card's GameObject after the sprite is
        // set, so they apply to the new picture.
        CardIconColor.ApplyColor(cardPicture, card.gameObject);
        CardIconDetail.ApplyDetailSprite(cardPicture, card.gameObject, true);
    }
}
