/*
 * Offers hair colour IDs, the default set plus the extra set on the new avatar model, and stores
 * the choice in HairColorPrefabID.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
    public class HairColorChooser : BaseColorChooser
    {
        public override List<int> GetColors(Player player)
        {
            var colors = new List<int>(AvatarColors.DEFAULT_HAIR_COLOR_IDS);
            // On the new model, every default hair ID is followed by every extra one, so the
            // defaults keep their positions at the front.
            if (avatar.IsNewAvatarModel)
            {
                colors.AddRange(AvatarColors.EXTRA_HAIR_COLOR_IDS);
            }

            return colors;
        }

        public override void SetColor(int color)
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                avatar.playerAvatarSettings.HairColorPrefabID = color;
            }
        }

        protected override int GetDefaultColor()
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                return avatar.playerAvatarSettings.HairColorPrefabID;
            }

            return 0;
        }
    }
}
