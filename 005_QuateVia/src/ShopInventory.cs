/*
 * Selects which cards a shop offers, and keeps per-shop records in the current player's progress
 * settings. GatherCards loads the card list from CardsMap once into a static cache. FilterCards
 * then applies the category and feature masks, removes blacklisted IDs and adds whitelisted ones,
 * and SortCards orders a copy with CardComparer. The static helpers read and write two
 * dictionaries keyed by shop name: a progress counter and a list of available card IDs. Each
 * dictionary is written back whole with SetSetting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.game;
using QuateVia.avatar;
using QuateVia.player;

public class ShopInventory : MonoBehaviour
{
    /// <summary>
    /// Bit masks; ~0 sets every bit, so by default no category or feature is excluded.
    /// </summary>
    public CardCategory categories = (CardCategory)~0;
    public CardFeature features = (CardFeature)~0;

    [Tooltip("Blacklist card IDs to exclude them from the shop, no matter what settings.")]
    public List<int> blacklistedCardIDs;

    [Tooltip("Whitelist card IDs to include them in the shop, no matter what settings.")]
    public List<int> whitelistedCardIDs;
    
    /// <summary>
    /// Orders unlocked cards before locked ones. Among cards with the same lock state, two COLORS
    /// cards are ordered by their colour; other pairs go by category, then sortingCategory, then
    /// ascending price.
    /// </summary>
    public class CardComparer : IComparer<CardInfo>
    {
        public int Compare(CardInfo card1, CardInfo card2)
        {
            if (!card1.locked && card2.locked) return -1;
            if (card1.locked && !card2.locked) return 1;

            if (card1.cardCategory == CardCategory.COLORS && card2.cardCategory == CardCategory.COLORS) {
                // If looking up either colour throws, the exception is swallowed and the pair
                // falls through to the category and price ordering below.
                try {
                    ColorsMap cMap = ColorsMap.Instance;
                    Color color1 = cMap.GetColor(card1.prefabID);
                    Color color2 = cMap.GetColor(card2.prefabID);
                    return QuateVia.avatar.CustomColorComparer.CompareMethod(color1, color2);
                } catch (Exception) { }
            }

            if (card1.cardCategory == card2.cardCategory) {
                if (card1.sortingCategory == card2.sortingCategory) {
                    // Example: two cards of the same category and sortingCategory priced 50 and 20
                    // compare as 20 before 50.
                    return card1.price.CompareTo(card2.price);
                } else {
                    return card1.sortingCategory.CompareTo(card2.sortingCategory);
                }
            } else {
                return card1.cardCategory.CompareTo(card2.cardCategory);
            }
        }
    }

    public static readonly CardComparer CARD_COMPARER = new CardComparer();

    public List<CardInfo> FilteredCards
    {
        get {
            return GatherCards();
        }
    }
    public List<CardInfo> FilteredNonSortedCards
    {
        get {
            return GatherCards(false);
        }
    }

    /// <summary>
    /// Static, so the first loaded list is shared by every ShopInventory and is never cleared here;
    /// later changes in CardsMap are not picked up.
    /// </summary>
    static List<CardInfo> cachedCards;

    /// <summary>
    /// Every call, including each read of FilteredCards or FilteredNonSortedCards, builds a new
    /// filtered list; only the unfiltered source list is cached, and ApplyCardFilters copies it
    /// before removing anything.
    /// </summary>
    private List<CardInfo> GatherCards(bool sort = true)
    { 
        bool caching = true;
    
        List<CardInfo> cards = cachedCards;
           
        if(cards == null)
        {
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
        
            if(caching)
                cachedCards = cards;
        }
    
        var filteredCards = FilterCards(cards);

        if (sort) filteredCards = SortCards(filteredCards);

        return filteredCards;
    }

    /// <summary>
    /// Returns a new list of the cards whose category shares a bit with categories and whose
    /// features share a bit with features, dropping any card flagged NotForSale. A card with no
    /// feature bits at all never passes, even with the default all-bits mask.
    /// </summary>
    public static List<CardInfo> ApplyCardFilters(List<CardInfo> cards, CardCategory categories, CardFeature features)
    {
        List<CardInfo> filteredCards = new List<CardInfo>(cards);
        filteredCards.RemoveAll(
                    c => ((c.cardCategory & categories) == 0)
                );

        if (filteredCards.Count > 0)
        {
            filteredCards.RemoveAll(
                c => ((c.features & features) == 0) || ((c.features & CardFeature.NotForSale) == CardFeature.NotForSale)
            );
        }

        return filteredCards;
    }
    
    private List<CardInfo> FilterCards(List<CardInfo> cards)
    {
        var filteredCards = ApplyCardFilters(cards, categories, features);

        if (blacklistedCardIDs != null && blacklistedCardIDs.Count > 0) {
            for (int i = filteredCards.Count - 1; i >= 0; i--) {
                if (blacklistedCardIDs.Contains(filteredCards[i].prefabID)) {
                    filteredCards.RemoveAt(i);
                }
            }
        }

        // Whitelisted cards are looked up in the unfiltered list and added after the blacklist
        // pass. They therefore bypass the category, feature and NotForSale filters, and an ID on
        // both lists ends up included.
        if (whitelistedCardIDs != null && whitelistedCardIDs.Count > 0) {
            for (int i = 0; i < whitelistedCardIDs.Count; i++) {
                int cardID = whitelistedCardIDs[i];
                CardInfo card = cards.Find((c) => c.prefabID == cardID);
                // A found card always has this prefabID, so a mismatch means no card matched; the
                // ID is logged and skipped.
                if (card.prefabID != cardID) {
                    Debug.LogWarning("Whitelisted card ID " + cardID + " was not found in CardsMap!");
                    continue;
                }
                // Contains prevents a duplicate when the card already passed the filters or is
                // listed twice in the whitelist.
                if (!filteredCards.Contains(card)) filteredCards.Add(card);
            }
        }

        return filteredCards;
    }

    private List<CardInfo> SortCards(List<CardInfo> cards)
    {
        List<CardInfo> sortedCards = new List<CardInfo>(cards);
        sortedCards.Sort(CARD_COMPARER);
        return sortedCards;
    }

    /// <summary>
    /// Increments the stored counter for shopName, starting from 1 when the shop has no entry
    /// (absent becomes 1, 3 becomes 4), saves the dictionary and returns the new value.
    /// </summary>
    public static int AdvanceShopProgress(string shopName)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        var dict = progress.GetSetting<Dictionary<string, int>>(ProgressID.shopProgressData, new Dictionary<string, int>());
        int progressNum = 0;
        if (dict.ContainsKey(shopName))
        {
            progressNum = dict[shopName] + 1;
        }
        else
        {
            progressNum = 1;
        }
        
        dict[shopName] = progressNum;
        progress.SetSetting(ProgressID.shopProgressData, dict, DataChangeImportance.Normal);

        // Each advance also removes the seenPricesInShop setting, with an importance level named
        // as not triggering a server save.
        PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.seenPricesInShop, DataChangeImportance.DoesNotTriggerSaveToServer);
        
        if (Game.IsDebugBuild) {
            Debug.Log(" - Advanced shop progress for " + shopName + " TO " + progressNum);
        }
        
        return progressNum;
    }

    public static int GetShopProgress(string shopName)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        var dict = progress.GetSetting<Dictionary<string, int>>(ProgressID.shopProgressData, new Dictionary<string, int>());
        if (dict.ContainsKey(shopName)) {
            return dict[shopName];
        }
        return 0;
    }

    /// <summary>
    /// Returns a copy of the stored ID list, so changes by the caller leave the stored entry
    /// untouched, or a new empty list when the shop has no entry.
    /// </summary>
    public static List<int> GetShopAvailableInventory(string shopName)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        var dict = progress.GetSetting<Dictionary<string, List<int>>>(ProgressID.ShopAvailableInventories, new Dictionary<string, List<int>>());
        if (dict.TryGetValue(shopName, out List<int> inventory)) {

            if (Game.IsDebugBuild) {
                Debug.Log("LOAD: Shop " + shopName + " has " + inventory.Count + " items available.");
            }
            
            return new List<int>(inventory);
        }
        return new List<int>();
    }

    /// <summary>
    /// Replaces this shop's entry with the given list and writes the whole dictionary back; other
    /// shops' entries are kept.
    /// </summary>
    public static void StoreShopAvailableInventory(string shopName, List<int> inventory)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        var dict = progress.GetSetting<Dictionary<string, List<int>>>(ProgressID.ShopAvailableInventories, new Dictionary<string, List<int>>());
        dict[shopName] = inventory;

        if (Game.IsDebugBuild) {
            Debug.Log("STORE: Shop " + shopName + " now has " + inventory.Count + " items available.");
        }

        progress.SetSetting(ProgressID.ShopAvailableInventories, dict, DataChangeImportance.Normal);
    }
}
