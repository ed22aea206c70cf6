/*
 * Drives a two-step new-player form: a name-and-gender step, then a player-settings step, both run
 * by one component. The create button moves the form forward. On the first step it may first check
 * the research code with the game server, then switch to settings; on the settings step it creates
 * the player. currentFormState is the shared state that decides which groups and buttons are
 * shown, what rule enables the create button and what Escape does. The Escape listener is attached
 * to a static event in Awake and detached in OnDestroy, so a destroyed form is never called.
 */
using UnityEngine;
using UnityEngine.UI;

using QuateVia.avatar;
using QuateVia.game;
using QuateVia.player;

namespace QuateVia.playercreation
{
    public class NewPlayerForm : BasePlayerCreationForm
    {
        [Header("New Player Form")]

        [SerializeField]
        private GameObject nameAndGenderGroup;
        [SerializeField]
        private GameObject genderSelection;
        
        [SerializeField]
        private GameObject backButton;
        
        [Header("Player Settings")]
        [SerializeField]
        private GameObject playerSettingsGroup;
        [SerializeField]
        private QuateVia.ui.menus.PlayerSettingsMenu playerSettingsMenu;

        private ToggleGroup languageToggleGroup;
        
        /// <summary>
        /// Steps of the form in order. The create button only moves from NameAndGender to
        /// PlayerSettings, and only Escape or BackToNameAndGender moves back.
        /// </summary>
        private enum FormState
        {
            NameAndGender,
            PlayerSettings
        }
        
        private FormState currentFormState;

        protected override void Awake()
        {
            base.Awake();
            
            // Hide gender selection when using new avatars
            if (GameSettings.playerCreation.avatarModel == BaseAvatar.AvatarModelType.NewAvatar)
            {
                // Hide boy and girl options
                genderSelection.SetActive(false);
                
                // Change size of row parent
                RectTransform row = nameAndGenderGroup.GetComponent<RectTransform>();
                // With gender hidden, only the Y of the row's sizeDelta changes, to 600. For
                // example, a row of (800, 400) becomes (800, 600).
                row.sizeDelta = row.sizeDelta.WithY(600);
            }
            
            GInput.OnEscapePressedEvent += OnEscPressed;
            
            // Start with name and gender form
            SwitchFormState(FormState.NameAndGender);
        }
        
        private void OnDestroy()
        {
            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        /// <summary>
        /// Both steps share one rule: the name must be valid, and when the research code row is
        /// visible its field must not be empty. A hidden row makes the code optional. A state with
        /// no case leaves the button as it was.
        /// </summary>
        public override void UpdateCreateButton()
        {
            switch (currentFormState)
            {
                case FormState.NameAndGender:
                case FormState.PlayerSettings:
                    createButton.interactable = nameOK && (!researchCodeGroup.activeSelf || researchCodeField.text.Length > 0);
                    break;
            }
        }

        /// <summary>
        /// Adds only the research code to the base setup, and only when the form has a research
        /// code field.
        /// </summary>
        protected override void InitializeForm(Player player)
        {
            base.InitializeForm(player);

            if (researchCodeField != null)
            {
                researchCodeField.text = player.ResearchCode;
            }
        }

        /// <summary>
        /// Copies the form's fields into playerData. Gender is girl whenever the boy toggle is off,
        /// which includes forms where new avatars hide the gender selection. The avatar gender is
        /// kept equal to the player gender.
        /// </summary>
        protected override void UpdatePlayerData()
        {
            playerData.playerName = playerNameField.text;
            playerData.gender = boyToggle.isOn ? Gender.boy : Gender.girl;
            playerData.excludedFromAnalysis = excludeFromAnalysisToggle.isOn;
            playerData.avatarSettings.Gender = playerData.gender;
            
            if (researchCodeField != null)
            {
                playerData.ResearchCode = researchCodeField.text;
            }
        }

        /// <summary>
        /// Only a press on the name step goes through research code validation; any press on the
        /// settings step creates the player.
        /// </summary>
        public override void CreatePlayerButtonClicked()
        {
            // Validate research code if needed when in name and gender state
            if (currentFormState == FormState.NameAndGender)
            {
                ValidateResearchCodeAndProceed();
            }
            else
            {
                // Create player directly in other states
                ProceedWithPlayerCreation();
            }
        }

        /// <summary>
        /// Shared continuation for the validated and unvalidated paths. On the name step it only
        /// advances to settings, so the player is created only by a later press on the settings
        /// step.
        /// </summary>
        private void ProceedWithPlayerCreation()
        {
            // Go to next state if in name and gender
            if (currentFormState == FormState.NameAndGender)
            {
                SwitchFormState(FormState.PlayerSettings);
            }
            else
            {
                CreatePlayer();
            }
        }
        
        private void ValidateResearchCodeAndProceed()
        {
            // The server check runs only when all five conditions hold. If any fails, for example
            // in offline play with a local user, the form advances without a check.
            if (GameSettings.playerCreation.askPlayerResearchCode && 
                GameSettings.playerCreation.validatePlayerCode &&
                researchCodeField != null &&
                GameSettings.onlineSettings.useServers &&
                !user.UserHandler.Instance.CurrentUser.isLocal)
            {
                // Input stays off while the request is pending, so the form cannot be pressed
                // again. Both result branches below turn it back on.
                GInput.inputEnabled = false;
                
                // Show progress dialog while validating
                QuateVia.ui.menus.ProgressDialogUI.ShowProgressDialog("Validating player code...", true);
                
                // The request is queued on the game server rather than sent at once, so the code
                // text is read when the queued call runs, not when the button was pressed.
                connection.GameServer.Instance.QueueNetworkCall(() =>
                {
                    connection.GameServer.Instance.ValidatePlayerCode(
                        user.UserHandler.Instance.CurrentUser, 
                        researchCodeField.text, 
                        (result) =>
                    {
                        // Always close the progress dialog regardless of result
                        QuateVia.ui.menus.ProgressDialogUI.CloseProgressDialog();
                            
                        // Any status other than DONE counts as a rejected code and keeps the form
                        // on the name step. This includes connection errors.
                        if (result == connection.GraphoStatusCode.DONE)
                        {
                            // Proceed with player creation after validation
                            GInput.inputEnabled = true;
                            ProceedWithPlayerCreation();
                        }
                        else
                        {
                            Debug.LogWarning($"Failed to validate research code {result}");
                            // Show error and enable input
                            MenuManager.Instance.ShowErrorDialog("Error", 
                                Language.Get("invalidResearchCode", "Servers"), null);
                            GInput.inputEnabled = true;
                        }
                    });
                }, 10);
            }
            else
            {
                // No validation needed, proceed with player creation
                ProceedWithPlayerCreation();
            }
        }

        /// <summary>
        /// Returns true when the form consumed the Escape press. On the settings step, the settings
        /// menu gets the first chance to handle it; otherwise the form goes back to the name step.
        /// On the name step, returning false lets the default Escape handling run.
        /// </summary>
        private bool OnEscPressed()
        {
            // Return true if we handle the event (to prevent default)
            if (currentFormState == FormState.PlayerSettings)
            {
                if(playerSettingsMenu.CheckESCPress())
                {
                    // If the submenu handled the ESC press, return true
                    return true;
                }
                // If we're in player settings, go back to name and gender
                BackToNameAndGender();
                return true;
            }
            
            // Otherwise let the default behavior happen
            return false;
        }
        
        /// <summary>
        /// The only place that changes currentFormState. It swaps the visible group, shows exit on
        /// the first step and back on the second, and refreshes the create button because its rule
        /// depends on the state.
        /// </summary>
        private void SwitchFormState(FormState newState)
        {
            currentFormState = newState;
            
            switch (currentFormState)
            {
                case FormState.NameAndGender:
                    nameAndGenderGroup.SetActive(true);
                    playerSettingsGroup.SetActive(false);
                    exitButton.SetActive(true);
                    backButton.SetActive(false);

                    break;
                    
                case FormState.PlayerSettings:
                    nameAndGenderGroup.SetActive(false);
                    playerSettingsGroup.SetActive(true);
                    exitButton.SetActive(false);
                    backButton.SetActive(true);
                    
                    // Initialize player settings menu with current player data
                    playerSettingsMenu.Initialize(playerData);
                    break;
            }
            
            UpdateCreateButton();
        }

        public void BackToNameAndGender()
        {
            SwitchFormState(FormState.NameAndGender);
        }

    }
}
