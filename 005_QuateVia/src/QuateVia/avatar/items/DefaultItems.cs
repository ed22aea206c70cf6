/*
 * Gives the default item prefab ID for an avatar slot. Feet, hands, pants and shirt have fixed
 * IDs, hair depends on gender, and any other slot returns -1.
 */
using QuateVia.player;

namespace QuateVia.avatar.items
{
    public class DefaultItems
    {
        public const int DEFAULT_HANDS = 3;
        public const int DEFAULT_FEET = 2;
        public const int DEFAULT_HAIR_MALE = 1;
        public const int DEFAULT_HAIR_FEMALE = -960234895;
        public const int DEFAULT_SHIRT = 5;
        public const int DEFAULT_PANTS = 4;
        public const int DEFAULT_DRESS = 6;

        public static int GetDefaulSlotItemID(AvatarSlot avatarSlot, Gender gender)
        {
            switch (avatarSlot)
            {
                case AvatarSlot.feet: return DEFAULT_FEET;
                // Every gender other than Male gets the female hair ID.
                case AvatarSlot.hair: return gender == Gender.Male ? DEFAULT_HAIR_MALE : DEFAULT_HAIR_FEMALE;
                case AvatarSlot.hands: return DEFAULT_HANDS;
                case AvatarSlot.pants: return DEFAULT_PANTS;
                case AvatarSlot.shirt: return DEFAULT_SHIRT;
                default: return -1;
            }
        }
    }
}
