/*
 * An inventory card for a set of wearables that toggles the whole set on the active avatar. Using
 * it wears every item if any is missing; otherwise it takes them all off and restores the default
 * items. Use refuses a set where two items claim the same slot, and WasEquippedOnUse records which
 * way the last use went. HasItemsEquipped and UsesSlots answer questions about the set without
 * using the card.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class WearableItemCard : BaseCardBehaviour
    {
        public List<WearableItem> itemDefinitions;

        public bool WasEquippedOnUse { get; set; }

        public override bool CanUse()
        {
            return SanityCheckItems();
        }

        /// <returns>True if this card was used</returns>
        public override bool Use()
        {
            // Fails without side effects if the set is invalid or no active avatar is found.
            if (!CanUse())
            {
                return false;
            }

            var avatarGO = PlayerAvatar.FindActivePlayerAvatar();
            if (avatarGO == null)
            {
                return false;
            }

            var playerAvatar = avatarGO.GetComponent<PlayerAvatar>();
            var wearingItem = false;

            foreach (var itemDefinition in itemDefinitions)
            {
                // One unequipped item is enough to choose wearing; e.g. a hat and shirt set with
                // only the shirt on is worn in full.
                if (!playerAvatar.playerAvatarSettings.IsEquipped(itemDefinition.prefabID))
                {
                    wearingItem = true;
                    break;
                }
            }

            // If any item is not worn yet, wear the whole set
            if (wearingItem)
            {
                foreach (var itemDefinition in itemDefinitions)
                {
                    playerAvatar.WearItem(itemDefinition.gameObject, true, true);
                }
            }
            else // Else take off all the items
            {
                foreach (var itemDefinition in itemDefinitions)
                {
                    // Items are removed by slot, then the defaults refill the freed slots.
                    playerAvatar.UnWearItem(itemDefinition.slot, true, false);
                }
                playerAvatar.WearDefaultItems(true);
            }

            WasEquippedOnUse = wearingItem;

            return true;
        }

        public override CardCategory GetCategory()
        {
            return CardCategory.WEARABLE;
        }

        public override CardPermanentType GetPermanentType()
        {
            return CardPermanentType.PERMANENT;
        }

        public bool HasItemsEquipped(PlayerAvatarSettings avatarSettings)
        {
            // Null entries are skipped, and an empty list counts as equipped.
            for (int i = 0; i < itemDefinitions.Count; i++)
            {
                WearableItem item = itemDefinitions[i];
                if (item && !avatarSettings.IsEquipped(item.prefabID))
                {
                    return false;
                }
            }

            return true;
        }

        public bool UsesSlots(AvatarSlot slots)
        {
            for (int i = 0; i < itemDefinitions.Count; i++)
            {
                WearableItem item = itemDefinitions[i];
                // Checks the slot and the hidden slots together, so an item that only hides a slot
                // still counts as using it.
                if (item && (item.UsedSlots & slots) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        private bool SanityCheckItems()
        {
            // Slot bits seen so far; a repeat, e.g. two shirt items, fails the check, while a slot
            // of value 0 adds no bit and never collides.
            int slots = 0;

            foreach (var item in itemDefinitions)
            {
                int itemSlot = (int)item.slot;
                if ((slots & itemSlot) == 0)
                {
                    slots |= itemSlot;
                }
                else
                {
                    Debug.LogError("WearableItem set has several items that use slot: " + item.slot);
                    return false;
                }
            }

            return true;
        }
    }
}
