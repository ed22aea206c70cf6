/*
 * Card component that holds translated text keys, price and pictures, and hands its behaviour to a
 * sibling BaseCardBehaviour found on first access. Use looks the card up by prefabID in the saved
 * player inventory and runs the behaviour. After a successful run it removes one inventory entry
 * for non-permanent cards, plays any activation sound, and raises UsingStarted and then Used.
 * Behaviours such as expiring trial cards raise UsingEnded later, and GetCardInfo copies the
 * card's data into a CardInfo.
 */
using UnityEngine;
using UnityEngine.Events;
using QuateVia.ingame;
using QuateVia.player;

namespace QuateVia
{
    public class Card : MappedPrefab
    {
        public string titleTranslationKey;
        public string titleTranslationSheet = "GraphoUnity";
        public string descriptionTranslationKey;
        public string descriptionTranslationSheet = "GraphoUnity";

        [SerializeField]
        private CardFeature features;

        public int price;
        public CardPriceCategory priceCategory = CardPriceCategory.NORMAL;

        public Sprite picture;
        public string pictureOverride;

        public delegate void CardEventHandler(Card card);

        /// <summary>
        /// NotifyUse, NotifyUsingStarted and NotifyUsingEnded raise these, and each checks for null
        /// first.
        /// </summary>
        public event CardEventHandler CardUsedListeners;
        public event CardEventHandler CardUsingStartedListeners;
        public event CardEventHandler CardUsingEndedListeners;

        public string TranslatedTitle
        {
            get
            {
                // Falls back to the object's name when the key is empty or the sheet lacks it.
                if (string.IsNullOrEmpty(titleTranslationKey) == false && Language.Has(titleTranslationKey, titleTranslationSheet))
                    return Language.Get(titleTranslationKey, titleTranslationSheet);
                return name;
            }
        }

        public string TranslatedDescription
        {
            get
            {
                if (string.IsNullOrEmpty(descriptionTranslationKey) == false && Language.Has(descriptionTranslationKey, descriptionTranslationSheet))
                    return Language.Get(descriptionTranslationKey, descriptionTranslationSheet);
                // Without a translation the description is an empty string.
                return "";
            }
        }

        public CardCategory Category
        {
            get
            {
                // A card without a behaviour counts as use-on-acquire.
                if (CardBehaviour == null)
                    return CardCategory.USE_ON_ACQUIRE;
                return CardBehaviour.GetCategory();
            }
        }

        public CardFeature Features
        {
            get
            {
                return features;
            }
        }

        public CardPermanentType PermanentType
        {
            get
            {
                if (CardBehaviour == null)
                    return CardPermanentType.NOT_PERMANENT;
                return CardBehaviour.GetPermanentType();
            }
        }

        public bool IsPermanent
        {
            get
            {
                if (CardBehaviour == null)
                    return false;
                // Any permanent type other than NOT_PERMANENT, such as PERMANENT_HIDDEN, counts as
                // permanent.
                return CardBehaviour.GetPermanentType() != CardPermanentType.NOT_PERMANENT;
            }
        }

        /// <summary>
        /// This should not be overridden 
        /// </summary>
        public string SortingCategory
        {
            get
            {
                // Null when there is no behaviour to group by.
                if (CardBehaviour == null)
                    return null;
                return CardBehaviour.GetSortingCategory();
            }
        }

        private BaseCardBehaviour m_behaviour;
        internal BaseCardBehaviour CardBehaviour
        {
            get
            {
                // Cached after the first lookup; Unity's null check makes it look again if the
                // cached component was destroyed.
                if (m_behaviour == null)
                    m_behaviour = GetComponent<BaseCardBehaviour>();
                return m_behaviour;
            }
        }

        internal void NotifyUse()
        {
            if (CardUsedListeners != null)
                CardUsedListeners(this);
        }
        internal void NotifyUsingStarted()
        {
            if (CardUsingStartedListeners != null)
                CardUsingStartedListeners(this);
        }
        internal void NotifyUsingEnded()
        {
            if (CardUsingEndedListeners != null)
                CardUsingEndedListeners(this);
        }
        public bool Use()
        {
            if (CardBehaviour != null)
            {
                var progress = PlayerHandler.CurrentPlayer.progress;
                // A player with no saved inventory gets a new, empty one here, which is only saved
                // if an entry is removed.
                PlayerInventory inv = progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
                // The first inventory entry with this prefabID. With duplicates, each use removes
                // only one.
                int cardInventoryIndex = inv.GetCardList().FindIndex(x => x.prefabID == prefabID);
                // Use-on-acquire cards run even with no inventory entry; every other category
                // needs one.
                if (cardInventoryIndex >= 0 || Category == CardCategory.USE_ON_ACQUIRE)
                {
                    // A false result from the behaviour makes the whole call return false with
                    // nothing removed or notified.
                    if (CardBehaviour.Use())
                    {
                        // Permanent cards keep their entry, and a use-on-acquire card with no
                        // entry has nothing to remove.
                        if (!IsPermanent && cardInventoryIndex >= 0)
                        {
                            inv.RemoveCardAt(cardInventoryIndex);
                            progress.SetSetting(ProgressID.playerInventory, inv, DataChangeImportance.Normal);
                        }
                        var cardActivationSound = CardBehaviour.GetComponent<CardActivationSound>();
                        if (cardActivationSound != null)
                            cardActivationSound.PlayActivationSound();
                        // Listeners see UsingStarted before Used.
                        NotifyUsingStarted();
                        NotifyUse();
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CanUse()
        {
            // Unlike Use, this needs an inventory entry for every category, including
            // use-on-acquire.
            return CardBehaviour != null && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).GetCardList().FindIndex(x => x.prefabID == prefabID) >= 0 && CardBehaviour.CanUse();
        }
        public CardInfo GetCardInfo()
        {
            return new CardInfo(prefabID, name, Category, Features, PermanentType, SortingCategory, price, priceCategory);
        }

        /// <summary>
        /// Returns picture override if present otherwise returns normal picture
        /// </summary>
        /// <returns></returns>
        public Sprite GetPictureOrOverride()
        {
            if (!string.IsNullOrEmpty(pictureOverride))
            {
                // pictureOverride is a Resources path. If nothing loads from it, the assigned
                // picture is returned instead.
                Sprite sprite = Resources.Load<Sprite>(pictureOverride);
                if (sprite != null) { return sprite; }
            }
            return picture;
        }

    }
}
