/*
 * Offers clothing colour IDs, adding the extra set only for the new avatar model, and stores the
 * choice in ClothesColorPrefabID.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
    public class ClothesColorChooser : BaseColorChooser
    {
        public override List<int> GetColors(Player player)
        {
            var colors = new List<int>(AvatarColors.DEFAULT_CLOTHES_COLOR_IDS);
            if (avatar.IsNewAvatarModel)
            {
                colors.AddRange(AvatarColors.EXTRA_CLOTHES_COLOR_IDS);
            }

            return colors;
        }

        public override void SetColor(int color)
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                avatar.playerAvatarSettings.ClothesColorPrefabID = color;
            }
        }

        protected override int GetDefaultColor()
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                return avatar.playerAvatarSettings.ClothesColorPrefabID;
            }

            // When there are no avatar settings this returns 0, and CreateColors then warns and
            // selects the first button unless 0 is listed.
            return 0;
        }
    }
}
