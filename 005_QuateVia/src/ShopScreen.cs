/*
 * Drives the shop scene by wiring the card selector, the inventory panel and the pause menu
 * together and performing purchases. Awake subscribes to their events and loads the shop contents
 * from the static shopInventory if one has been set, otherwise from debugShopInventory. Buying
 * deducts coins, adds the card to the PlayerInventory setting and marks permanent cards sold out.
 * Scrolling the card strip or exiting first clears the current selection.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using QuateVia;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.player;
using QuateVia.game;
using PauseMenu = QuateVia.ui.menus.PauseMenu;

using Random = UnityEngine.Random;

public class ShopScreen : GameModule
{
    /// <summary>
    /// Read once in Awake, where it takes precedence over debugShopInventory. It is then reset to
    /// null so a later shop load does not reuse it.
    /// </summary>
    public static ShopInventory shopInventory;

    [Header("Shop Screen")]
    public ShopInventory debugShopInventory;
    public InventoryHandler inventory;
    public InventoryActivator inventoryActivator;
    public ShowCardSelector cardSelector;
    public AudioClip transactionSound;
    public AudioClip clickSound;
    public Button menuButton;
    public Button inventoryButton;
    public Button avatarButton;
    [SerializeField]
    private QuateVia.pets.PetSpawner petHolder;
    [SerializeField]
    private ScrollRect  scrollPanel;

    /// <summary>
    /// Horizontal scroll position recorded on selection and on deselecting by scroll;
    /// HandleShopScrolled measures movement from it.
    /// </summary>
    private float lastScrollPos;

    bool enableInputs = true;
    public bool EnableInputs
    {
        get { return enableInputs; }
        set
        {
            // Only a real change touches the four buttons.
            if (enableInputs != value)
            {
                enableInputs = value;
                exitButton.GetComponent<Button>().interactable = value;
                menuButton.interactable = value;
                inventoryButton.interactable = value;
                avatarButton.interactable = value;
            }
        }
    }

    void Awake()
    {
        cardSelector.CardInstaBuyListeners += CardInstaBuy;
        cardSelector.CardSelectedListeners += HandleCardSelected;
        cardSelector.CardBoughtListeners += HandleCardBuying;
        inventory.CardChangedListeners += HandleCardChanged;
        inventory.CardActivatedListeners += HandleCardActivated;
        inventoryActivator.InventoryOpenedListeners += HandleInventoryOpening;
        inventoryActivator.InventoryClosedListeners += HandleInventoryClosing;
        if (shopInventory != null)
        {
            cardSelector.shopCards.inventoryPrefab = shopInventory;
            cardSelector.shopCards.Reload();
            shopInventory = null;
        }
        else if (debugShopInventory != null)
        {
            cardSelector.shopCards.inventoryPrefab = debugShopInventory;
            cardSelector.shopCards.Reload();
        }
        lastScrollPos = scrollPanel.horizontalNormalizedPosition;
    }

    void OnDestroy ()
    {
        Game.SetPaused(false, PauseCause.MODULE);
    }

    public void OpenMenu()
    {
        MenuManager.Instance.SwitchMenu("Pause Menu", delegate(GameObject m)
        {
            m.GetComponent<PauseMenu>().menuType = PauseMenu.MenuType.MinimalPauseMenu;
        });

        MenuManager.Instance.OnLeavingMenusListener += MenusClosed;
        EnableInputs = false;

        // The panel pause is lifted in MenusClosed, which removes itself from
        // OnLeavingMenusListener, so each OpenMenu call is matched by one unpause.
        Game.SetPaused(true, PauseCause.PANEL);
    }

    void MenusClosed(GameObject lastMenu)
    {
        MenuManager.Instance.OnLeavingMenusListener -= MenusClosed;
        EnableInputs = true;

        Game.SetPaused(false, PauseCause.PANEL);
    }

    /// <summary>
    /// With animations off, the HIDDEN branch of ShowCardSelector's SetState coroutine runs to its
    /// end without yielding. The card is hidden at once, before animations are switched back on.
    /// </summary>
    void HandleInventoryOpening ()
    {
        cardSelector.enableAnimations = false;
        cardSelector.State = ShowCardSelector.CardState.HIDDEN;
        cardSelector.enableAnimations = true;
    }

    void HandleInventoryClosing ()
    {
        petHolder.ActivatePet();
    }

    void HandleCardChanged(Card card)
    {
        // Only INVENTORY and MAP cards whose CanUse passes can be selected; a null card disables
        // selecting.
        bool canSelect = false;
        if (card != null)
        {
            canSelect = (card.Category == CardCategory.INVENTORY || card.Category == CardCategory.MAP);
            if (canSelect && !card.CanUse())
            {
                canSelect = false;
            }
        }
        inventory.selectedCard.EnableSelecting = canSelect;
    }

    void HandleCardActivated(Card card)
    {
        if (card.Category == CardCategory.MAP)
        {
            inventoryActivator.CloseInventory();

            // The map card is handed to MapScreen through UseCardQueue before the shop exits.
            QuateVia.levelselector.map.MapScreen.UseCardQueue = card;

            ExitModule();
        }
    }

    public void HandleShopScrolled()
    {
        if (cardSelector.SelectedShopCard != null && cardSelector.State == ShowCardSelector.CardState.VISIBLE)
        {
            float newScrollPos = scrollPanel.horizontalNormalizedPosition;

            // Positions within 0.001 of either end are ignored. Otherwise a move of more than 0.01
            // from the last recorded position deselects: from 0.40, a move to 0.405 keeps the card
            // and a move to 0.42 hides it. The baseline is only updated when deselecting, so small
            // moves add up.
            if (newScrollPos > 0.001f && newScrollPos < 0.999f)
            {
                if (Mathf.Abs(lastScrollPos - newScrollPos) > 0.01f)
                {
                    cardSelector.SelectedShopCard = null;
                    lastScrollPos = newScrollPos;
                }
            }
        }


    }

    void HandleCardBuying(ShopCard shopCard)
    {
        BuyCard(shopCard, false);
    }

    /// <summary>
    /// stolen skips only the coin deduction and price tag recolouring; the sound, inventory update
    /// and button refresh happen either way.
    /// </summary>
    void BuyCard(ShopCard shopCard, bool stolen)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        
        GetComponent<AudioSource>().PlayOneShot(transactionSound);

        if (!stolen)
        {
            progress.ChangeCoinCount(-shopCard.Price); // Remove the coins from the wallet

            cardSelector.ShopCards.ColorizePriceTags();
        }

        PlayerInventory playerInventory = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());

        // When AddCard returns false, nothing is saved and the card is not marked sold out. Only
        // permanent cards become sold out; others stay for sale.
        if (playerInventory.AddCard(shopCard.Card, false)) // Store the card in the inventory
        {
            progress.SetSetting(ProgressID.playerInventory, playerInventory, QuateVia.player.DataChangeImportance.Normal);
            shopCard.SoldOut = shopCard.Card.IsPermanent;
        }

        AvatarButtonManager.UpdateButtonsAvailability();
    }

    /// <summary>
    /// Reached with Left Shift held, bypassing the buy button whose interactable state gates the
    /// normal path, so the coin count is checked here.
    /// </summary>
    void CardInstaBuy(ShopCard shopCard)
    {
        // Check if enough to buy
        if (shopCard.Price > PlayerHandler.CurrentPlayer.progress.CoinCount)
            return;

        BuyCard(shopCard, false);

        // The coin count changed, so the selected card's buy button is re-evaluated.
        cardSelector.UpdateBuyButton();
    }

    void HandleCardSelected(ShopCard shopCard)
    {
        // Resetting the baseline means only scrolling after this selection counts toward
        // deselecting it.
        lastScrollPos = scrollPanel.horizontalNormalizedPosition;

        GetComponent<AudioSource>().PlayOneShot(clickSound);
    }

    public override bool ExitModule()
    {
        // With a card selected, the first exit only deselects it and returns false; a second call
        // leaves for the level selector.
        if (cardSelector.SelectedShopCard)
        {
            cardSelector.SelectedShopCard = null;
            return false; // do not close the shop yet
        }

        QuateVia.levelselector.BaseLevelSelector.StartLevelSelector();

        return true;
    }

    public void ForceExitModule()
    {
        // Instead of going back to the games menu, continue on to level selector (so a game activity is not behind it).
        QuateVia.levelselector.BaseLevelSelector.StartLevelSelector();
    }

    public override void ProcessModuleCheat()
    {
        Debug.Log("Add money");
        PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(1000);
    }
}
