/*
 * Offers the default skin colour IDs and stores the choice in NewSkinColorPrefabID, which is
 * separate from the continuous SkinColor used by the legacy chooser.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
    public class SkinColorChooser : BaseColorChooser
    {
        public override List<int> GetColors(Player player)
        {
            return new List<int>(AvatarColors.DEFAULT_SKIN_COLOR_IDS);
        }

        public override void SetColor(int color)
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                avatar.playerAvatarSettings.NewSkinColorPrefabID = color;
            }
        }

        protected override int GetDefaultColor()
        {
            int current = 0;
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                current = avatar.playerAvatarSettings.NewSkinColorPrefabID;
            }

            // A value of 0 counts as unset: a stored 0, or missing avatar settings, starts on the
            // first default skin ID.
            if (current == 0)
            {
                current = AvatarColors.DEFAULT_SKIN_COLOR_IDS[0];
            }

            return current;
        }
    }
}
