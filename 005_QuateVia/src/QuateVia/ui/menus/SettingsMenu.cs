/*
 * Settings hub that opens the sound menu directly and opens the player settings menu only after
 * the parental gate succeeds; the player settings button is shown only when a player is active and
 * PlayerSettingsMenu has settings for that player.
 */
using QuateVia.files;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ui.menus
{
    public class SettingsMenu : BaseMenu
    {
        [SerializeField]
        private GameObject playerSettingsButton;

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            playerSettingsButton.SetActive(PlayerHandler.CurrentPlayer != null && PlayerSettingsMenu.HaveSettingsForPlayer(PlayerHandler.CurrentPlayer));
        }

        public void OpenPlayerSettings()
        {
            // The callback receives the gate's outcome; on failure nothing happens.
            ParentalGate.ShowParentalGate(result =>
                {
                    if (result)
                    {
                        MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", menu =>
                            {
                                // Runs once the menu has been switched in and points it at the
                                // current player, with no ManagerRef.
                                PlayerSettingsMenu settingsMenu = menu.GetComponent<PlayerSettingsMenu>();
                                settingsMenu.CurrentPlayer = PlayerHandler.CurrentPlayer;
                                settingsMenu.ManagerRef = null;
                            });
                    }
                }
            );
        }

        public void OpenSoundMenu()
        {
            MenuManager.Instance.SwitchMenu("SoundMenu");
        }
    }
}
