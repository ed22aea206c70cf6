/*
 * Fills a grid of inventory item buttons from a list of cards and sizes its square cells to fit
 * the parent height. Populate reuses existing children as a pool: it hides them all, then
 * re-activates or instantiates one per distinct prefab ID. It stacks duplicates into a count,
 * marks equipped wearables and pets, and may append dimmed silhouettes of pets the player lacks.
 * It then raises InventoryChangedListeners with the owned items; item clicks reach
 * InventoryItemClickedListeners unless the extra-activity restriction takes them.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using QuateVia.avatar.items;
using QuateVia.pets;

[RequireComponent(typeof(GridLayoutGroup))]
public class InventoryContents : UIBehaviour
{
    public delegate void InventoryChangedHandler(List<InventoryItem> cards);
    public delegate void InventoryItemClicked(InventoryItem item);

    public GameObject itemPrefab;
    /// <summary>
    /// The same list instance is cleared and refilled on each Populate, so a held reference changes
    /// with it; silhouettes are never added to it.
    /// </summary>
    public List<InventoryItem> currentItems { get; private set; }

    GridLayoutGroup layout;
    /// <summary>
    /// Row count set in the editor and read in Awake; the resize logic compares against it to add
    /// at most one extra row.
    /// </summary>
    int layoutRows;
    RectTransform rectTr;
    RectTransform parentTr;
    Canvas parentCanvas;
    public RectTransform spacerPanel;

    public event InventoryChangedHandler InventoryChangedListeners;
    public event InventoryItemClicked InventoryItemClickedListeners;


    protected override void Awake()
    {
        base.Awake();
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }

        layoutRows = layout.constraintCount;
    }

    protected override void OnRectTransformDimensionsChange()
    {
        const double MIN_CELL_SIZE_CM = 3.0;

        base.OnRectTransformDimensionsChange();

        if (rectTr == null)
        {
            rectTr = GetComponent<RectTransform>();
            parentTr = rectTr.parent as RectTransform;
        }

        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }

        if (parentCanvas == null)
        {
            parentCanvas = GetComponentInParent<Canvas>();
        }

        float sizeFix;
        bool ok;
        // Runs at most twice: after one increase, constraintCount no longer equals layoutRows, so
        // the second pass always ends the loop.
        do
        {
            float height = parentTr.rect.height;
            height -= layout.padding.top;
            height -= layout.padding.bottom;
            // Spacing sits only between rows, so n rows leave n - 1 gaps.
            height -= (layout.constraintCount - 1) * layout.spacing.y;

            if (spacerPanel != null)
            {
                height -= spacerPanel.rect.height;
            }

            // Example: a parent 600 high with padding 10 and 10, two rows and spacing 20 gives
            // (600 - 20 - 20) / 2 = 280.
            sizeFix = height / layout.constraintCount;
            ok = true;

            // Increase row count if cells are too large.
            if (parentCanvas != null && (layout.constraintCount == layoutRows) && ((((sizeFix * parentCanvas.scaleFactor) / ScreenDPI.DPI) * 2.54f) > MIN_CELL_SIZE_CM))
            {
                // Cell size is measured in centimeters
                ok = false;
                // With scale factor 1 at 160 DPI, 280 px is 280 / 160 * 2.54 = 4.445 cm, over the
                // 3 cm limit. A third row then gives (600 - 20 - 40) / 3 = 180 px, about 2.86 cm.
                // Without a parent canvas no row is added.
                layout.constraintCount = layoutRows + 1;
            }
        }
        while (!ok);

        layout.cellSize = new Vector2(sizeFix, sizeFix);
        // Applies the new cell size to the layout immediately rather than at the next canvas
        // update.
        Canvas.ForceUpdateCanvases();
    }

    public void Populate(List<CardInfo> cards, QuateVia.avatar.items.InventoryHandler inventoryHandler)
    {
        const int OPACITY_PERCENTAGE = 20; //20% opacity

        if (currentItems == null)
        {
            currentItems = new List<InventoryItem>();
        }
        else
        {
            currentItems.Clear();
        }
        // Maps each prefab ID to the item already made for it, so later duplicates only raise its
        // CardCount.
        var existingItems = new Dictionary<int, InventoryItem>();

        List<CardInfo> unaquiredPetCards = null;
        if(inventoryHandler.CurrentTab == BaseInventory.InventoryTab.Pets && QuateVia.game.GameSettings.uiSettings.showPetSilhouettes)
        {
            // Fills the list from the card map, then keeps only pet cards; owned pets are removed
            // below, so only unowned ones remain.
            QuateVia.game.CardsMap.Instance.GetFilteredCardInfoList(ref unaquiredPetCards);
            unaquiredPetCards.RemoveAll((c) => { return c.cardCategory != CardCategory.PETS; });
        }

        //Find the active player avatar
        var avatarInstance = QuateVia.avatar.PlayerAvatar.FindActivePlayerAvatar();

        //Get the player avatar component so we can access the avatars settings
        QuateVia.avatar.PlayerAvatarSettings avatarSettings = null;
        if (avatarInstance != null)
        {
            avatarSettings = avatarInstance.GetComponent<QuateVia.avatar.PlayerAvatar>().playerAvatarSettings;
        }

        //hide all previously existing items. they will be shown again if they are needed
        int existingItemCount = transform.childCount;
        // Hides every pooled child first; the loops below re-activate only the ones they use, so
        // extra children stay hidden.
        for (int i = 0; i < existingItemCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        int currentPetId = PlayerPets.CurrentPlayerPetID;
        for (int i = 0; i < cards.Count; i++)
        {
            CardInfo cardInfo = cards[i];

            if (existingItems.ContainsKey(cardInfo.prefabID))
            {
                existingItems[cardInfo.prefabID].CardCount++;
            }
            else
            {
                Transform cardTr;
                Button cardBtn;
                // Child slots are matched to the card index i, not to the count of distinct items.
                if (i >= existingItemCount)
                {
                    // Not enough existing items, create a new one
                    var cardObj = Instantiate(itemPrefab);
                    cardBtn = cardObj.GetComponent<Button>();
                    // Spread the test robot's click probability evenly across the inventory items.
                    cardBtn.gameObject.AddOrGetComponent<TestRobotClickable>().ClickProbability =
                        1f / cards.Count;
                    cardTr = cardObj.transform;
                    cardTr.SetParent(transform, false);
                }
                else
                {
                    cardTr = transform.GetChild(i);
                    cardTr.gameObject.SetActive(true);
                    cardBtn = cardTr.GetComponent<Button>();
                    cardBtn.interactable = true;
                    // A reused button loses its old listeners, so a click fires only for the item
                    // it now shows.
                    cardBtn.onClick.RemoveAllListeners();
                }

                var cardItem = cardTr.GetComponent<InventoryItem>();

                // Get the Card component from the prefab library, based
                // on the data we got from the inventory
                var cardComponent = QuateVia.game.CardsMap.Instance.GetCard(cardInfo);

                cardItem.InitItem(cardComponent);
                // Colorable is a bit flag in the card's feature mask.
                cardItem.Colorable = (cardInfo.features & CardFeature.Colorable) != 0;
                AddItemClickListener(cardBtn, cardItem);

                // Remember the card-prefab row for increments.
                existingItems[cardInfo.prefabID] = cardItem;
                currentItems.Add(cardItem);

                if (cardItem.Card.Category == CardCategory.WEARABLE && avatarSettings != null)
                {
                    // A wearable counts as equipped when the active avatar's settings have its
                    // items equipped; with no active avatar the flag is not set here.
                    cardItem.CardEquipped = (cardItem.Card.CardBehaviour as WearableItemCard).HasItemsEquipped(avatarSettings);
                }
                else if (cardItem.Card.Category == CardCategory.PETS)
                {
                    // A pet is equipped when it is the player's current pet.
                    cardItem.CardEquipped = (currentPetId == cardItem.Card.prefabID);
                    if(unaquiredPetCards != null)
                    {
                        //if player already owns this pet, remove it from unaquired pet list
                        int index = unaquiredPetCards.FindIndex(c => { return c.prefabID == cardInfo.prefabID; });
                        if(index >= 0)
                            unaquiredPetCards.RemoveAt(index);
                    }
                }
            }
        }

        //populate unaquired pet silhouettes
        if(unaquiredPetCards != null && unaquiredPetCards.Count > 0 && QuateVia.game.GameSettings.uiSettings.showPetSilhouettes)
        {
            existingItemCount = transform.childCount;
            // Silhouettes take the child slots after the cards.Count slots used for owned cards.
            int silhouettesStartIndex = cards.Count;

            for(int i = 0; i < unaquiredPetCards.Count; i++)
            {
                CardInfo cardInfo = unaquiredPetCards[i];

                GameObject cardObj;

                if (silhouettesStartIndex + i >= existingItemCount)
                {
                    // Not enough existing items, create a new one
                    cardObj = Instantiate(itemPrefab);
                    // Silhouette buttons are not interactable and get no click listener.
                    cardObj.GetComponent<Button>().interactable = false;
                    cardObj.transform.SetParent(transform, false);
                }
                else
                {
                    cardObj = transform.GetChild(silhouettesStartIndex + i).gameObject;
                    cardObj.SetActive(true);
                    var btn = cardObj.GetComponent<Button>();
                    btn.interactable = false;
                    btn.onClick.RemoveAllListeners();
                }

                var cardComponent = QuateVia.game.CardsMap.Instance.GetCard(cardInfo);

                var cardItem = cardObj.GetComponent<InventoryItem>();
                cardItem.InitItem(cardComponent);
                cardItem.Colorable = false;

                // Black at 20 / 100 = 0.2 alpha turns the picture into a faint silhouette.
                cardItem.CardPicture.color = new Color( 0f, 0f, 0f, OPACITY_PERCENTAGE / 100f );
            }
        }

        if (InventoryChangedListeners != null)
        {
            InventoryChangedListeners(currentItems);
        }

    }


    private void AddItemClickListener(Button button, InventoryItem item)
    {
        // Passing the item as a parameter gives each button's delegate its own item.
        button.onClick.AddListener(delegate { HandleItemClicked(item); });
    }

    public void HandleItemClicked(InventoryItem item)
    {
        // When the restriction check returns true, the click is dropped and no listener hears it.
        if (LimitExtraActivitiesHandler.HandleRestriction())
        {
            return;
        }

        if (InventoryItemClickedListeners != null)
        {
            InventoryItemClickedListeners(item);
        }
    }
}
