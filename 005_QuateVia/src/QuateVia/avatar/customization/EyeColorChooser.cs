/*
 * Offers the fixed default eye colour IDs, with no extra set for the new model, and stores the
 * choice in EyeColorPrefabID. Without avatar settings the current ID reads as 0.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
    public class EyeColorChooser : BaseColorChooser
    {
        public override List<int> GetColors(Player player)
        {
            // The defaults are copied into a new list, so callers can change the result without
            // touching the shared IDs.
            return new List<int>(AvatarColors.DEFAULT_EYE_COLOR_IDS);
        }

        public override void SetColor(int color)
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                avatar.playerAvatarSettings.EyeColorPrefabID = color;
            }
        }

        protected override int GetDefaultColor()
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                return avatar.playerAvatarSettings.EyeColorPrefabID;
            }

            return 0;
        }
    }
}
