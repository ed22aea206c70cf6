/*
 * An older skin colour control that works with a continuous ColorSlider and a Color value rather
 * than a list of colour IDs.
 */
using UnityEngine;
using QuateVia.game;

namespace QuateVia.avatar.customization
{
    public class LegacySkinColorChooser : MonoBehaviour
    {
        [HideInInspector] public PlayerAvatar avatar;

        public ColorSlider skinColorSlider;

        void Start()
        {
            // When no slider is assigned, the first ColorSlider below this object is used.
            if (skinColorSlider == null) { skinColorSlider = GetComponentInChildren<ColorSlider>(); }

            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                // The slider starts at the avatar's stored SkinColor.
                skinColorSlider.Color = avatar.playerAvatarSettings.SkinColor;
            }
        }

        void SetColor(Color color)
        {
            if (avatar != null && avatar.playerAvatarSettings != null)
            {
                avatar.playerAvatarSettings.SkinColor = color;
            }
        }
    }
}
