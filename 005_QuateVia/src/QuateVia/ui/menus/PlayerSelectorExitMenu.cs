/*
 * Exit menu for the player selector. It pauses the game while open, hides the feedback button when
 * feedback is off, and unpauses once all menus are left.
 */
using QuateVia.ui.menus;

namespace QuateVia.ui.menus {
    public class PlayerSelectorExitMenu : BaseMenu {
        internal override void OnShowMenu()
		{
			Game.SetPaused(true, PauseCause.MENU);

			if (false == game.GameSettings.uiSettings.ShowFeedbackScreen) {
                // Hide the feedback button if it's disabled
                var fb = transform.FindTransformInChildren("FeedbackButton");
                if (null != fb) {
                    fb.gameObject.SetActive(false);
                }
			}
		}

		internal override void OnLeavingMenus()
		{
			Game.SetPaused(false, PauseCause.MENU);
		}
    }
}
