/*
 * Shows one desk-style screen with a single button for the next level. After the shared base
 * startup, it shows or hides the sticker book button according to the UI setting and asks the
 * level chooser for one level. If a level exists, its name goes in the header and the button
 * starts the next level. If none exists, the button shows the diploma with the player name and
 * content texts and gets no click handler.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using QuateVia.ZalnenorTools.Localization;
using TMPro;
using QuateVia.levels;



namespace QuateVia.levelselector
{
    public class DeskLevelSelector : BaseLevelSelector
    {
        /// <summary>
        /// Scene references set in the inspector; Start assumes levelButton, stickerBook and the
        /// texts are assigned.
        /// </summary>
        [Header("DeskLevelSelector")]
        public GameObject levelButton;
        public TextMeshProUGUI headerText;  // shows minigame name etc
        public TextMeshProUGUI playerNameText;
        public TextMeshProUGUI contentText;
        public Sprite diploma;
        public GameObject stickerBook;

        /// <summary>
        /// The base Start runs first so the level set, coins and queue handling are done before the
        /// next level is requested.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            //init stickerBook button
            if (!QuateVia.game.GameSettings.uiSettings.showStickerBook)
            {
                stickerBook.SetActive(false);
            }
            else
            {
                stickerBook.AddEventListener<QuateVia.game.MouseClickedEvent>(delegate
                {
                    OpenStickerBook();
                });
            }

            //init level button
            GameLevel level = GetNextLevel();
            if (level != null)
            {
                // Translation is turned off so it does not replace the level name placed in the
                // header.
                headerText.gameObject.GetComponent<ComponentTranslator>().enabled = false;  // Disable translations because desk selector shows minigame name in header
                headerText.text = level.VisibleName;

                //start button
                levelButton.AddEventListener<QuateVia.game.MouseClickedEvent>(delegate
                {
                    StartNextLevel();
                });
            }
            else
            {
                // change the level button image to the diploma
                Image buttonImage = levelButton.GetComponent<Image>();
                
                if (buttonImage != null)
                {
                    buttonImage.sprite = diploma;
                }
                playerNameText.gameObject.SetActive(true);
                contentText.gameObject.SetActive(true);

                // remove (color) change for highlighted (mouseover) -> desk not clickable
                levelButton.GetComponent<Button>().transition = Selectable.Transition.None;
            }
        }

        public GameLevel GetNextLevel()
        {
            List<GameLevel> nextLevels = QuateVia.game.GameSettings.levelSelection.levelChooser.FindNextPlayLevels(1, genericModuleChooser);
            if (nextLevels != null && nextLevels.Count > 0)
            {
                return nextLevels[0];
            }
            return null;
        }

        private void OpenStickerBook()
        {
            Game.Instance.ActivateModule(SceneName.StickerBookGui, false);
        }

        /// <summary>
        /// Redirects the cheat to the list selector, the same screen the base class opens.
        /// </summary>
        protected internal override void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.ListLevelSelection);
        }
    }
}
