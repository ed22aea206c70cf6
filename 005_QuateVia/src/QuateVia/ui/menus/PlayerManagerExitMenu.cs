/*
 * Exit menu for the player manager. When shown, it hides the feedback button if feedback is turned
 * off, and its exit action activates the player selector scene.
 */
using QuateVia.adventuremap;
using QuateVia.ui.menus;

namespace QuateVia.ui.menus {
    public class PlayerManagerExitMenu : BaseMenu {
        internal override void OnShowMenu() {
            base.OnShowMenu();

            // FindTransformInChildren may return null, so a prefab without the button is left
            // alone.
            if (false == game.GameSettings.uiSettings.ShowFeedbackScreen) {
                // Hide the feedback button if it's disabled
                var fb = transform.FindTransformInChildren("FeedbackButton");
                if (null != fb) {
                    fb.gameObject.SetActive(false);
                }
            }
        }

        internal override void OnHideMenu() {
            base.OnHideMenu();
            SavePrefs(false);
        }

        private void SavePrefs(bool exit) {
        }

        public void ExitToPlayerSelector()
        {
            SavePrefs(true);
            Game.Instance.ActivateModule(SceneName.PlayerSelector, false);
        }
    }
}
