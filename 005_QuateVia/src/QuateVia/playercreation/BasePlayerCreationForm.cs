/*
 * Base for the new-player form; subclasses supply the button handling and the copying of form
 * fields into playerData. The player being created is shared through the static newPlayer, so when
 * the form opens again while it is set, Awake reuses that player and Start refills the fields from
 * it. Otherwise Awake creates a read-only temporary Player, and Start resets the group selection
 * and focuses the name field. CreatePlayer hides the form, fills and publishes playerData, and
 * opens the avatar module chosen by the settings. ExitModule clears newPlayer and returns to the
 * player selector.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.avatar.customization;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playercreation
{
    public abstract class BasePlayerCreationForm : GameModule
    {
        [Header("BasePlayerCreationForm")]
        public TMPro.TMP_InputField playerNameField;
        protected TMPro.TMP_Text playerName;

        [Header("Player Research Code"), SerializeField]
        protected GameObject researchCodeGroup;
        public TMPro.TMP_InputField researchCodeField;

        [Space]
        public Button createButton;
        public Toggle boyToggle;
        public Toggle girlToggle;
        public Toggle excludeFromAnalysisToggle;

        /// <summary>
        /// Set only by CleanAndValidate, which then calls UpdateCreateButton so a subclass can act
        /// on the new value.
        /// </summary>
        protected bool nameOK = false;
        protected string playerPIN;
        protected Player playerData;

        public abstract void CreatePlayerButtonClicked();
        protected abstract void UpdatePlayerData();        
        public abstract void UpdateCreateButton();
        public static Player newPlayer { get; set; }
        public static List<long> SelectedGroupsForNewPlayer { get { return selectedGroupsForNewPlayer; } }
        /// <summary>
        /// Static, so the selection survives module switches; Start clears it only when no player
        /// is in progress.
        /// </summary>
        private static List<long> selectedGroupsForNewPlayer = new();

        /// <summary>
        /// Readable only after Awake has assigned playerData; earlier access throws
        /// NullReferenceException.
        /// </summary>
        public long playerPINSeed { get => playerData.createdTimeStamp.Ticks; }

        public void CreatePlayer()
        {
            // Disable the player creation and start
            if ((bool)gameObject)
            {
                gameObject.SetActive(false);
            }

            // The subclass writes the form values into playerData before it is published as
            // newPlayer for the next module.
            UpdatePlayerData();
            newPlayer = playerData;
            PlayerAvatarCustomization.SetPreviousModule( SceneName.PlayerCreationForm );

            if( GameSettings.playerCreation.avatarModel == avatar.BaseAvatar.AvatarModelType.NewAvatar)
            {
                Game.Instance.ActivateModule(SceneName.AvatarCreation, false);
            }
            else
            {
                Game.Instance.ActivateModule(SceneName.AvatarExpressionCustomization, false);
            }
        }

        protected virtual void Awake()
        {
            researchCodeGroup.SetActive(GameSettings.playerCreation.askPlayerResearchCode);

            // Use longer player name limit
            if (GameSettings.playerCreation.askPlayerResearchCode)
            {
                // The 32-character limit is set only when a research code is asked for; otherwise
                // the field keeps its configured limit.
                playerNameField.characterLimit = 32;
            }

            // An in-progress newPlayer takes precedence over any playerData already set.
            if (newPlayer != null)
            {
                playerData = newPlayer;
            }

            if (playerData == null)
            {
                playerData = new Player(PlayerHandler.GetUniqueTempPlayerID());
                playerData.readOnly = true; // So it does not get saved even by mistake
                PlayerHandler.CachePlayer(playerData);
            }

            playerName = playerNameField.textComponent;
        }

        protected void Start()
        {
            if (newPlayer != null)
            {
                InitializeForm(newPlayer);
            }
            else
            {
                // On start, when jumping from the group manager to here,
                // this will not deselect the selected groups.
                SelectedGroupsForNewPlayer.Clear();

                // Make sure that the group selector shows the current selected group (after player remove)
                NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup = true;

                // Make sure that mobile does not pop up the keyboard!
                if (Game.IsMobile == false)
                {
                    playerNameField.ActivateInputField();
                }

            }
        }

        /// <summary>
        /// Reached from Start only while newPlayer is set. A gender other than boy or girl leaves
        /// both toggles off.
        /// </summary>
        protected virtual void InitializeForm(Player player)
        {
            playerNameField.text = newPlayer.playerName;
            Debug.Log("Gender was " + newPlayer.gender);            
            boyToggle.isOn = newPlayer.gender == Gender.boy;
            girlToggle.isOn = newPlayer.gender == Gender.girl;
            excludeFromAnalysisToggle.isOn = newPlayer.excludedFromAnalysis;
        }

        public override bool ExitModule()
        {
            // Clear the created child
            newPlayer = null;
            // The form is hidden before the player selector module is started.
            gameObject.SetActive(false);
            // Select player names from list
            PlayerSelector.StartPlayerSelector();
            return true;
        }

        public void CleanAndValidate()
        {
            // Clean name on validation
            string n = Player.CleanPlayerName(playerNameField.text);
            // Red marks an invalid name only when something is typed, so an empty field stays
            // black.
            nameOK = Player.IsPlayerNameOK(n);

            if( !nameOK && n.Length > 0 )
            {
                playerName.color = Color.red;
            }
            else
            {
                playerName.color = Color.black;
            }

            // The field is overwritten with the cleaned text, and the create button is refreshed
            // after nameOK has its new value.
            playerNameField.text = n;
            UpdateCreateButton();
        }
    }
}
