/*
 * The player's inventory panel: shows the owned cards of the current tab (cards, wearables, pets or
 * colours) in its contents grid. A clicked card of the cards tab is shown on the selected-card panel
 * and used with its use button (a map card is left to the listeners, the map uses it); a clicked
 * wearable or pet is used at once (worn or taken out); a clicked colour opens the colouring popup on
 * the panel's avatar. Listeners hear each card shown (CardChangedListeners) and each card used
 * (CardActivatedListeners).
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.items
{
    public class InventoryHandler : BaseInventory
    {
        public InventoryContents contents;
        public InventoryCard selectedCard;
        public PlayerAvatar panelAvatar;
        [SerializeField] private InventoryInfoPanelSwitcher infoPanelSwitcher;
        [SerializeField] private ColoringPopup coloringPopup;

        private InventoryTab currentTab = InventoryTab.None;
        private bool usingCard;

        public override InventoryTab CurrentTab
        {
            get { return currentTab; }
            set
            {
                currentTab = value;
                if (infoPanelSwitcher != null)
                    infoPanelSwitcher.SwitchTab(value);
                if (AvatarButtonManager.HasInstance)
                    AvatarButtonManager.Instance.SwitchTab(value);
                Refresh();
            }
        }

        private void Awake()
        {
            contents.InventoryItemClickedListeners += HandleItemClicked;
            if (selectedCard != null && selectedCard.UseButton != null)
                selectedCard.UseButton.GetComponent<Button>().onClick.AddListener(UseSelectedCard);
            if (coloringPopup != null)
                coloringPopup.InventoryHandler = this;
        }

        private void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// Fills the grid again with the current player's cards of the current tab and clears the
        /// selected card.
        /// </summary>
        public void Refresh()
        {
            if (selectedCard != null)
                selectedCard.SelectedItem = null;
            if (currentTab == InventoryTab.None || PlayerHandler.CurrentPlayer == null || PlayerHandler.CurrentPlayer.progress == null)
                return;
            PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            contents.Populate(GetTabCards(inventory, currentTab), this);
        }

        /// <summary>
        /// The cards tab holds every card that is not a wearable, a pet or a colour.
        /// </summary>
        private static List<CardInfo> GetTabCards(PlayerInventory inventory, InventoryTab tab)
        {
            switch (tab)
            {
                case InventoryTab.Wearables: return inventory.GetCardsOfCategory(CardCategory.WEARABLE);
                case InventoryTab.Pets: return inventory.GetCardsOfCategory(CardCategory.PETS);
                case InventoryTab.Colors: return inventory.GetCardsOfCategory(CardCategory.COLORS);
                default:
                    const CardCategory avatarCards = CardCategory.WEARABLE | CardCategory.PETS | CardCategory.COLORS;
                    return inventory.GetCardList().FindAll(c => (c.cardCategory & avatarCards) == 0);
            }
        }

        private void HandleItemClicked(InventoryItem item)
        {
            if (usingCard || item == null || item.Card == null)
                return;

            Card card = item.Card;
            switch (currentTab)
            {
                case InventoryTab.Wearables:
                case InventoryTab.Pets:
                    OnCardChanged(card);
                    if (card.Use())
                    {
                        OnCardActivated(card);
                        Refresh();
                    }
                    break;
                case InventoryTab.Colors:
                    OnCardChanged(card);
                    if (coloringPopup != null && panelAvatar != null)
                    {
                        coloringPopup.gameObject.SetActive(true);
                        coloringPopup.PopulatePopup(item, item.CardCount, panelAvatar, () => { OnCardActivated(card); Refresh(); });
                        coloringPopup.ShowPopup(item.transform.position);
                    }
                    break;
                default:
                    selectedCard.SelectedItem = item;
                    selectedCard.EnableSelecting = card.CanUse();
                    OnCardChanged(card);
                    break;
            }
        }

        /// <summary>
        /// The use button of the selected card: plays the card's use animation (which uses it)
        /// and tells the listeners; a MAP card goes to the listeners unused, as the map uses it.
        /// </summary>
        public void UseSelectedCard()
        {
            if (usingCard || selectedCard.SelectedItem == null || !selectedCard.SelectedItem.Card.CanUse())
                return;
            StartCoroutine(UseCardRoutine(selectedCard.SelectedItem.Card));
        }

        private IEnumerator UseCardRoutine(Card card)
        {
            usingCard = true;
            if (card.Category != CardCategory.MAP)
                yield return StartCoroutine(selectedCard.PlayCardEffect());
            usingCard = false;
            OnCardActivated(card);
            Refresh();
        }
    }
}
