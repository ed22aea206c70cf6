/*
 * Offers trouser colour IDs from the same clothing palette as ClothesColorChooser, with extras on
 * the new model. The choice is stored separately in PantsColorPrefabID, so clothes and trousers
 * can differ.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia
{
    namespace avatar
    {
        namespace customization
        {
            public class PantsColorChooser : BaseColorChooser
            {
                public override List<int> GetColors(Player player)
                {
                    // This reuses the clothing ID lists, so the clothes and trousers choosers
                    // always show the same colours in the same order.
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
                        avatar.playerAvatarSettings.PantsColorPrefabID = color;
                    }
                }

                protected override int GetDefaultColor()
                {
                    if (avatar != null && avatar.playerAvatarSettings != null)
                    {
                        return avatar.playerAvatarSettings.PantsColorPrefabID;
                    }

                    // Without avatar settings this returns 0, and CreateColors then selects the
                    // first button unless 0 is listed.
                    return 0;
                }
            }
        }
    }
}
