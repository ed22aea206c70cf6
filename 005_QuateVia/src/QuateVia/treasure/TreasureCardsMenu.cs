/*
 * Hosts the dealt reward cards and builds the random card list for one chest. PrepareCards puts
 * predetermined cards first. It then rolls for one item card and one money card, and fills the
 * remaining slots with a coin flip between avatar colour cards and sticker cards. Random picks
 * come from ColorsMap, CardsMap and StickersMap. Sticker cards are instantiated from a prefab that
 * is loaded from Resources on first use. The close button reaches the chest through closeListener.
 */
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.treasure
{
    public class TreasureCardsMenu : BaseMenu
    {
        public Transform cardsHolder;
        public Button closeButton;

        internal override void OnShowMenu()
        {
            // TreasureChest turns these layout components off after the cards are placed, so they
            // are turned back on each time the menu is shown; otherwise a reused menu would not
            // lay out new cards.
            cardsHolder.GetComponent<ContentSizeFitter>().enabled = true;
            cardsHolder.GetComponent<LayoutGroup>().enabled = true;
        }

        internal override bool HandleESCPress()
        {
            return true;
        }

        public ColorCardInfo GetRandomColorCard()
        {
            List<ColorCardInfo> colors = ColorsMap.Instance.GetColors(ColorType.ComboColor, true);

            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to Count-1.
            return colors[Random.Range(0, colors.Count)];
        }

        public CardInfo GetRandomItemCard()
        {
            // Only cards marked PossibleReward are kept. Pets and avatar colour cards are left
            // out, and on the adventure map so are blacklisted prefab IDs.
            List<CardInfo> filteredCards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref filteredCards);
            List<CardInfo> possibleCards = new List<CardInfo>();
            for (int index = 0; index < filteredCards.Count; index++)
            {
                CardInfo cardInfo = filteredCards[index];
                if (cardInfo.cardCategory == CardCategory.PETS)
                    continue; // Exclude pets

                if ((cardInfo.features & CardFeature.AvatarColor) == CardFeature.AvatarColor)
                    continue; // Exclude colors and color combos

                if ((cardInfo.features & CardFeature.PossibleReward) != CardFeature.PossibleReward)
                    continue; // Exclude cards that shouldn't be given for rewards

                if (AdventureMapLevelSelector.IsPlayingAdventureMap() &&
                    AdventureMapLevelSelector.IsCardBlacklisted(cardInfo.prefabID))
                    continue; // Exclude cards from the blacklist while in adventure map

                possibleCards.Add(cardInfo);
            }

            // PrepareCards skips any returned card whose prefabID is 0.
            if (possibleCards.Count <= 0)
            {
                return CardInfo.defaultCard;
            }

            if (AdventureMapLevelSelector.IsPlayingAdventureMap())
            {
                CardInfo nothingCardInfo = CardsMap.Instance.GetCardInfo(371354957); // Special case for adventure map levels, have a chance of getting nothing
                // Three copies are appended to weight the draw. With 7 eligible cards, this card
                // is drawn with a chance of 3 in 10.
                for (int i = 0; i < 3; i++)
                {
                    possibleCards.Add(nothingCardInfo);
                }
            }

            return possibleCards[Random.Range(0, possibleCards.Count)];
        }

        public StickerInfo GetRandomSticker()
        {
            return StickersMap.Instance.stickers[Random.Range(0, StickersMap.Instance.stickers.Count)];
        }

        public List<Card> PrepareCards(TreasureContents treasureContents)
        {
            int totalCards = treasureContents.totalCards;
            // A total of zero or less becomes one, so a chest always deals at least one card.
            if (totalCards <= 0)
            {
                totalCards = 1;
            }
            List<Card> cards = new List<Card>();

            // Predetermined cards first
            if (treasureContents.predeterminedCards != null)
            {
                // Predetermined cards beyond totalCards are ignored. For example, 5 predetermined
                // cards with a total of 3 gives the first three, and nothing random is rolled.
                int nCards = Mathf.Min(treasureContents.predeterminedCards.Length, totalCards);
                for (int i = 0; i < nCards; i++)
                {
                    Card predeterminedCard = treasureContents.predeterminedCards[i];
                    cards.Add(predeterminedCard);
                    Debug.Log("Added predetermined reward card " + (predeterminedCard != null ? predeterminedCard.prefabID : 0));
                }
            }

            // If a slot is left, there is a 20% chance of one item card.
            if (cards.Count < totalCards && Random.value < 0.2f)
            {
                CardInfo itemCardInfo = GetRandomItemCard();
                if (itemCardInfo.prefabID != 0) // Item cards can be 0 if none could be given
                {
                    Card itemCard = CardsMap.Instance.GetCard(itemCardInfo);
                    cards.Add(itemCard);
                    Debug.Log("Added item reward " + itemCardInfo.prefabID);
                }
            }

            // A money card is possible only when moneyCardID is non-zero and a slot is left, with
            // a 30% chance.
            if (cards.Count < totalCards && treasureContents.moneyCardID != 0 && Random.value < 0.3f)
            {
                Card moneyCard = CardsMap.Instance.GetCard(treasureContents.moneyCardID);
                cards.Add(moneyCard);
                Debug.Log("Added money bag reward");
            }

            // Each pass is a 50/50 choice between colour and sticker. A colour pick with prefabID
            // 0 adds nothing, and the loop simply rolls again, so it ends only once totalCards
            // cards are in the list.
            while (cards.Count < totalCards)
            {
                if (Random.value <= 0.5f)
                {
                    ColorCardInfo colorCardInfo = GetRandomColorCard();
                    if (colorCardInfo.prefabID != 0) // Color cards can be 0 if none could be given
                    {
                        Card colorCard = ColorsMap.CreateCardInstance(colorCardInfo, null);
                        cards.Add(colorCard);
                        Debug.Log("Added color reward " + colorCardInfo.prefabID);
                    }
                }
                else
                {
                    StickerInfo stickerInfo = GetRandomSticker();
                    Card stickerCard = CreateStickerCard(stickerInfo);
                    cards.Add(stickerCard);
                    Debug.Log("Added sticker reward " + stickerInfo.spriteName);
                }
            }

            return cards;
        }

        private Card CreateStickerCard(StickerInfo stickerInfo)
        {
            // Load prefab if missing
            if (stickerCardPrefab == null)
            {
                // The prefab is cached in stickerCardPrefab, so Resources.Load runs once per menu
                // instance. The prefab must carry both a Card and a StickerCard component.
                stickerCardPrefab = Resources.Load<GameObject>("GenericStickerCard");
            }

            // Instantiate card and initialize it
            GameObject cardGO = Instantiate(stickerCardPrefab);
            // The instance is hidden from the hierarchy view, named after the sticker sprite, and
            // given the StickerInfo through its StickerCard component.
            cardGO.hideFlags = HideFlags.HideInHierarchy;
            Card card = cardGO.GetComponent<Card>();
            card.name = "StickerCard_" + stickerInfo.spriteName;
            StickerCard stickerCard = cardGO.GetComponent<StickerCard>();
            stickerCard.stickerInfo = stickerInfo;
            return card;
        }

        private GameObject stickerCardPrefab;

        public DefaultDelegate closeListener;

        public void InvokeCloseListener()
        {
            // The button is disabled before the listener runs, so the close routine can't be
            // started twice from it.
            closeButton.interactable = false; // Disabled without animation...
            if (closeListener != null)
            {
                closeListener();
            }
        }
    }
}
