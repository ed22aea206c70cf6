/*
 * Sets up the pause menu for where it was opened and pauses the game while it is open. Start uses
 * menuType, which OpenMenu sets for the level selector, to decide which buttons show. A grid with
 * fewer than four visible buttons then becomes one row. OnShowMenu pauses the game, hides buttons
 * that settings or context rule out, and subscribes ResumeGame so that leaving the menus unpauses.
 */
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PauseMenu : BaseMenu
    {
        public enum MenuType
        {
            // Pause menu for having accessed it while in game    
            InGamePauseMenu,
            // Exit menu for level selecting menu     
            PlayerSelectorExitMenu,
            // Pause menu for having accessed it in Level Selector
            LevelSelectorPauseMenu,
            // Confirmation menu for having accessed it in Level Selector  
            ExitConfirmationMenu,
            // Menu without buttons to change levels, etc.
            MinimalPauseMenu
        };

        public MenuType menuType;
        public GameObject buttons;
        public GameObject quitButton;
        public GameObject changePlayerButton;
        public GameObject exitPlayerButton;
        public GameObject infoButton;
        public Image quitButtonIcon;
        public Sprite mapSprite;

        void Start()
        {
            // Only the in-game, level selector and minimal types change buttons here; the other
            // values keep the prefab's layout.
            switch (menuType)
            {
                case MenuType.InGamePauseMenu:

                    game.LevelSelectorType menutype = game.GameSettings.levelSelection.levelSelector;
                    // The quit button swaps to the map icon only for the two map selector types,
                    // and only if a sprite is assigned.
                    if (menutype == game.LevelSelectorType.MAP || menutype == game.LevelSelectorType.ADVENTURE_MAP)
                    {
                        if (mapSprite != null)
                        {
                            quitButtonIcon.sprite = mapSprite;
                        }
                    }
                    exitPlayerButton.SetActive(true);

                    break;
                case MenuType.LevelSelectorPauseMenu:
                    quitButton.SetActive(false);
                    changePlayerButton.SetActive(true);
                    break;
                case MenuType.MinimalPauseMenu:
                    quitButton.SetActive(false);
                    changePlayerButton.SetActive(false);

                    break;
            }

            var grid = GetComponentInChildren<GridLayoutGroup>();

            if (grid != null)
            {
                int active = 0;
                for (int i = 0; i < grid.transform.childCount; i++)
                {
                    if (grid.transform.GetChild(i).gameObject.activeSelf)
                        active++;
                }

                // Counts children active in themselves. With three active buttons the grid
                // switches to a single fixed row, while four or more keep the prefab's constraint.
                if (active < 4)
                {
                    grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    grid.constraintCount = 1;
                }
            }
        }

        internal override void OnShowMenu()
        {
            // Subscribed for every menu type, while OnHideMenu removes it only for the in-game
            // type; in the other types ResumeGame removes itself when the menus are left.
            MenuManager.Instance.OnLeavingMenusListener += ResumeGame;
            Game.SetPaused(true, PauseCause.PAUSE_MENU);

            // The info button stays visible only in the level selector pause menu with
            // showPlayerInfoMenu on; every other case hides it.
            if (menuType != MenuType.LevelSelectorPauseMenu || (menuType == MenuType.LevelSelectorPauseMenu && !game.GameSettings.uiSettings.showPlayerInfoMenu))
            {
                if (infoButton != null)
                    infoButton.SetActive(false);
            }

            if (menuType == MenuType.InGamePauseMenu)
            {
                // Transform.Find with a plain name searches only direct children, so buttons must
                // hold a child named SettingsButton, or this line throws.
                buttons.transform.Find("SettingsButton").gameObject.SetActive(false);
                if (infoButton != null)
                    infoButton.SetActive(false);
            }

            if(!game.GameSettings.uiSettings.ShowFeedbackScreen)
            {
                var feedbackbtn = transform.FindTransformInChildren("FeedbackButton");
                if (feedbackbtn != null)
                    feedbackbtn.gameObject.SetActive(false);
            }
            
        }

        internal override void OnHideMenu()
        {
            if (menuType == MenuType.InGamePauseMenu)
            {
                MenuManager.Instance.OnLeavingMenusListener -= ResumeGame;
            }
        }

        void ResumeGame(GameObject lastMenu)
        {
            // Unsubscribes itself so the resume runs once per showing of the menu.
            MenuManager.Instance.OnLeavingMenusListener -= ResumeGame;
            Game.SetPaused(false, PauseCause.PAUSE_MENU);
        }

        public void ExitToPlayerSelector()
        {
            Ekapeli.EkapeliInstance.ExitPlayer();
        }

        public void CloseAllMenus()
        {
            MenuManager.Instance.CloseAllMenus();
        }
    }
}
