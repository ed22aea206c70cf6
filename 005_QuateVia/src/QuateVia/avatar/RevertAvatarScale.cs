/*
 * Updates a button icon to match the active avatar scaling mode, and lets the player cancel that
 * mode by removing the scaler component and its saved setting.
 */
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar
{
    public class RevertAvatarScale : MonoBehaviour
    {
        public Sprite giantHeadSprite;
        public Sprite tinyHeadSprite;
        public Sprite giantAvatarSprite;
        public Image buttonIcon;

        /// <summary>
        /// Body scaling shows the giant-avatar sprite. Head scaling picks a sprite by scale.x: 0.5
        /// shows the tiny-head sprite, and 1.0 or more shows the giant-head sprite. Any other part
        /// leaves the icon unchanged.
        /// </summary>
        public void SelectScalerSprite(AvatarBodyPart part, Vector3 scale) {

            if(part == AvatarBodyPart.Avatar) //giant mode
                buttonIcon.sprite = giantAvatarSprite;
            else
            {
                if(part == AvatarBodyPart.Head)
                {
                    if(scale.x < 1.0f) //small head mode
                        buttonIcon.sprite = tinyHeadSprite;
                    else //giant head mode
                        buttonIcon.sprite = giantHeadSprite;
                }
            }
        }

        public void CancelAvatarScaler() {

            TimedAvatarScaler scaler = FindObjectOfType<TimedAvatarScaler>();

            if(scaler != null)
            {
                Destroy(scaler);

                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);

                if(Game.IsDebugBuild)
                    Debug.Log ("Reverted avatar scaler.");
            }
        }
    }
}
