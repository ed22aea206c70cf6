/*
 * Opens the pause, exit and login menus through the shared MenuManager. For the pause menu it
 * picks the variant from the active game module. The Menu key runs whatever is wired to
 * onActivate, but only when no menu or progress dialog is open.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ui.menus
{
    public class OpenMenu : MonoBehaviour
    {
        /// <summary>
        /// Wired in the inspector; Update invokes it on the Menu key, so its listeners alone decide
        /// what that key opens.
        /// </summary>
        public UnityEvent onActivate;

        /// <summary>
        /// Activate instance's linked event <see cref="onActivate"/>.
        /// </summary>
        public void Activate()
        {
            onActivate.Invoke();
        }

        /// <summary>
        /// See <see cref="MenuManager.SwitchMenu(string)"/>.
        /// </summary>
        public void PauseMenu()
        {
            if (!MenuManager.Instance.CanSwitchToMenu("Pause Menu"))
            {
                Debug.LogWarning("Tried to switch to PauseMenu while it was already open!");
                return;
            }

            // With no active module the menu is treated as the level selector variant; only a
            // module that is not a BaseLevelSelector gets the default in-game setup.
            bool isInLevelSelector = true;
            GameModule mod = GameModule.FindModule();
            if (mod != null)
            {
                isInLevelSelector = mod is QuateVia.levelselector.BaseLevelSelector;
            }

            if (isInLevelSelector)
                MenuManager.Instance.SwitchMenu("Pause Menu",
                    m => { m.GetComponent<QuateVia.ui.menus.PauseMenu>().menuType = QuateVia.ui.menus.PauseMenu.MenuType.LevelSelectorPauseMenu; });
            else
                MenuManager.Instance.SwitchMenu("Pause Menu");
        }

        /// <summary>
        /// See <see cref="MenuManager.SwitchMenu(string)"/>.
        /// </summary>
        public void PlayerSelectorExitMenu()
        {
            MenuManager.Instance.SwitchMenu("Exit Menu");
        }

        public void LoginMenu()
        {
            MenuManager.Instance.SwitchMenu("LoginMenu");
        }

        public void PlayerManagerExitMenu()
        {
            MenuManager.Instance.SwitchMenu("PlayerManagerExitMenu");
        }

        void Update()
        {
            // All three conditions must hold: the key press is ignored while any menu is open or a
            // progress dialog is showing.
            if (GInput.GetKeyDown(KeyCode.Menu) && !MenuManager.Instance.InMenus() && !ProgressDialogUI.progressDialogVisible)
            {
                QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
                Activate();
            }
        }
    }
}
