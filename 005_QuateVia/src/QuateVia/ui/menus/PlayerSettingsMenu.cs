/*
 * Edits one player's settings: letter case, reading level, level set, the adventure map and
 * guide-arrow toggles, and the PIN or house pass code. Awake fills the dropdown options once from
 * the game settings. Initialize runs on every show; it picks the player, decides which sections
 * are visible and selects the stored values. The Switch and Toggled handlers write changes
 * straight into the player's progress settings. Pass code changes go through an optional password
 * check, a PIN menu, a save to disk and, for online users, a queued server call that rolls back on
 * failure.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adventuremap;
using QuateVia.connection;
using QuateVia.levelselector;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace QuateVia.ui.menus {
    public class PlayerSettingsMenu : BaseMenu {
        /// <summary>
        /// EmbeddedIntoScene hides the exit button and lets the level set be changed. It also skips
        /// saving pass code changes to disk and server.
        /// </summary>
        public enum PlayerSettingsMenuMode {
            NormalMenu,
            EmbeddedIntoScene
        }

        public Player CurrentPlayer { get; set; }
        public PlayerManager ManagerRef { get; set; }

        [Header("Player settings menu")]
        [SerializeField]
        private PlayerSettingsMenuMode menuMode = PlayerSettingsMenuMode.NormalMenu;
        [SerializeField]
        private GameObject pinButton = null;
        [SerializeField]
        private GameObject setHousePassCodeButton = null;
        [SerializeField]
        private GameObject exitButton = null;
        public Toggle AdventureMapToggle;
        [SerializeField]
        private Toggle showGuideArrowsToggle = null;

        [Header("Letter case settings")]
        public GameObject lettercaseSettings;
        [SerializeField]
        private TMP_Dropdown lettercaseDropdown = null;
        public Sprite lowercaseSprite = null;
        public Sprite uppercaseSprite = null;
        public Sprite autocaseSprite = null;

        [Header("Reading level settings")]
        [SerializeField]
        private TMP_Dropdown readingLevelDropdown = null;
        public GameObject readingLevelSettings;
        public Sprite readingLevelSpriteAuto;
        public Sprite readingLevelSpriteLetters;
        public Sprite readingLevelSpriteWords;
        public Sprite readingLevelSpriteFluency;
        public Sprite readingLevelSpriteAuditoryDuration;

        [Header("Level set settings")]
        [SerializeField]
        private TMP_Dropdown levelSetDropdown = null;
        [SerializeField]
        private GameObject levelSetSettings = null;
        /// <summary>
        /// Loaded from Resources in Awake, and only when level sets are in use. Null keeps the
        /// level set section hidden.
        /// </summary>
        private LevelSetAsset levelSets = null;

        /// <summary>
        /// False while Initialize is selecting stored values, so that dropdown change handlers
        /// fired by those selections do not write the values back.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// The adventure map toggle value read in Initialize. OnHideMenu compares against it to see
        /// whether the player changed it.
        /// </summary>
        private bool adventureMapSettingWas = false;

        /// <summary>
        /// Tells callers whether this menu has anything to show for the player. Any one enabled
        /// feature is enough.
        /// </summary>
        public static bool HaveSettingsForPlayer(Player player)
        {
            if (game.GameSettings.playerCreation.PinSettingType != PINType.None)
            {
                return true;
            }

            if(LaunchConfig.Instance.gameID == GameID.GraphoGame2022 || LaunchConfig.Instance.gameID == GameID.GraphoGame2021)
            {
                return true;
            }

            // Because && binds tighter than ||, the letter case term counts only when the setting
            // is shown and the case is not OFF.
            if ( game.GameSettings.levelSelection.levelSelector == game.LevelSelectorType.ADVENTURE_MAP ||
				game.GameSettings.textSettings.showPlayerLetterCaseSetting && game.GameSettings.textSettings.letterCase != ItemCase.OFF ||
				game.GameSettings.generalSettings.ReadingLevelSettingsAvailable != null ||
				!string.IsNullOrEmpty(player.passCode) ||
				game.GameSettings.levelSelection.UseLevelSets )
			{
				return true;
			}

			return false;
		}

		internal override void OnHideMenu()
		{
			base.OnHideMenu();

			if (LaunchConfig.Instance.gameID == GameID.GraphoGame2022 || LaunchConfig.Instance.gameID == GameID.GraphoGame2021)
			{
				// Restarts the level selector only if one exists in the scene, the adventure map
				// toggle is visible, and its value differs from the one read in Initialize.
				if(FindObjectOfType<BaseLevelSelector>() != null && adventureMapSettingWas != AdventureMapToggle.isOn && AdventureMapToggle.gameObject.activeInHierarchy)
				{
					BaseLevelSelector.StartLevelSelector();
				}
			}
        }

		/// <summary>
		/// Letter case options are added in a fixed order (automatic, lowercase, uppercase) that
		/// UpdateLetterCaseSelection and SwitchLetterCase rely on as indices 0, 1 and 2.
		/// </summary>
		void Awake()
		{
			if (menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene)
			{
				exitButton.SetActive(false);
			}

			// Set up the available options for letter case dropdown
			lettercaseDropdown.ClearOptions();
			List<TMP_Dropdown.OptionData> lcdOptions = lettercaseDropdown.options;
			lcdOptions.Add(new TMP_Dropdown.OptionData( Language.Get("settings_LetterCaseAutomatic"), autocaseSprite ) );
			lcdOptions.Add(new TMP_Dropdown.OptionData( Language.Get("settings_LetterCaseLowercase"), lowercaseSprite ) );
			lcdOptions.Add(new TMP_Dropdown.OptionData( Language.Get("settings_LetterCaseUppercase"), uppercaseSprite ) );

			readingLevelDropdown.ClearOptions();
			if (game.GameSettings.generalSettings.ReadingLevelSettingsAvailable != null)
			{
				// Set up the available options for reading level dropdown
				List<TMP_Dropdown.OptionData> rldOptions = readingLevelDropdown.options;

				// Dropdown index i matches index i of ReadingLevelSettingsAvailable, which
				// SwitchReadingLevel uses to map a choice back to a setting.
				foreach (Graphogame.levels.ReadingLevelSetting setting in game.GameSettings.generalSettings.ReadingLevelSettingsAvailable)
				{
					rldOptions.Add(new TMP_Dropdown.OptionData(GetTextForReadingLevel(setting), GetSpriteForReadingLevel(setting)));
				}
			}

			if( game.GameSettings.levelSelection.UseLevelSets )
			{
				// Load our level sets
				levelSetDropdown.ClearOptions();
				levelSets = Resources.Load<LevelSetAsset>("LevelSets");

				if( levelSets != null )
				{
					List<TMP_Dropdown.OptionData> lsOptions = levelSetDropdown.options;

					// Options follow the asset's array order, so a dropdown index is also an index
					// into levelSets.levelSets.
					foreach(LevelSet set in levelSets.levelSets)
					{
						lsOptions.Add(new TMP_Dropdown.OptionData( set.levelsName, set.setIcon ) );
					}
				}
			}
			else
			{
				levelSets = null;
			}
		}

		/// <summary>
		/// Public entry so other code can route an escape press through the same dropdown handling.
		/// </summary>
		public bool CheckESCPress()
		{
			return HandleESCPress();
		}

		/// <summary>
		/// Closes the first expanded dropdown it finds and reports the press as handled. Returns
		/// false when none is open, so the escape can be handled elsewhere.
		/// </summary>
		internal override bool HandleESCPress()
		{

			if( lettercaseDropdown.IsActive() && lettercaseDropdown.IsExpanded )
			{
				lettercaseDropdown.Hide();
				return true;
			}

			if( readingLevelDropdown.IsActive() && readingLevelDropdown.IsExpanded )
			{
				readingLevelDropdown.Hide();
				return true;
			}

			if( levelSetDropdown.IsActive() && levelSetDropdown.IsExpanded )
			{
				levelSetDropdown.Hide();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Pass null to edit the current player from PlayerHandler. Progress is loaded from local
		/// storage if it is not present yet, because every later section reads it.
		/// </summary>
		public void Initialize(Player player)
		{
			isInitialized = false;

			// used to initialize player to target settings to edit
			CurrentPlayer = player;

			// Use default one (present user) if no player specified upon launch
			if (CurrentPlayer == null)
				CurrentPlayer = PlayerHandler.CurrentPlayer;

			if(CurrentPlayer.progress == null)
			{
				CurrentPlayer.LoadLocalPlayerProgress();
			}

			// Check if we have the option for adventure map
			AdventureMapToggle.gameObject.SetActive(false);

			if (LaunchConfig.Instance.gameID == GameID.GraphoGame2022 || LaunchConfig.Instance.gameID == GameID.GraphoGame2021)
			{
				// Make sure this player has adventure map progress
				if (CurrentPlayer.progress != null && CurrentPlayer.progress.Contains(ProgressID.mapScreenProgress))
				{
					AdventureMapToggle.gameObject.SetActive(true);

					bool defaultValue = false;
					if(CurrentPlayer.progress == null || !CurrentPlayer.progress.Contains(ProgressID.mapScreenProgress))
					{
						defaultValue = true;
					}
					AdventureMapToggle.isOn = CurrentPlayer.progress.GetSetting<bool>(ProgressID.adventureMapEnabledSetting, defaultValue);

					// Force a value in case this is the first time and there was no existing setting for this player
					CurrentPlayer.progress.SetSetting(ProgressID.adventureMapEnabledSetting, AdventureMapToggle.isOn);

					adventureMapSettingWas = AdventureMapToggle.isOn;
				}
			}

			showGuideArrowsToggle.gameObject.SetActive(false);
			if(LaunchConfig.Instance.gameID == GameID.GraphoGame2022 || LaunchConfig.Instance.gameID == GameID.GraphoGame2021
				|| game.GameSettings.levelSelection.levelSelector == game.LevelSelectorType.ADVENTURE_MAP)
			{
			    // Guide arrows default to on when the player has no stored value.
			    showGuideArrowsToggle.isOn = CurrentPlayer.progress.GetSetting(ProgressID.showAdventureMapGuideArrowsSetting, true);
			    showGuideArrowsToggle.gameObject.SetActive(true);
			}

			if ( !game.GameSettings.textSettings.showPlayerLetterCaseSetting || game.GameSettings.textSettings.letterCase == ItemCase.OFF )
			{
				lettercaseSettings.SetActive(false);
			}
			else
			{
				lettercaseSettings.SetActive(true);

				// Selects the stored case, then RefreshShownValue makes the dropdown label match
				// it.
				ItemCase letterCase = CurrentPlayer.progress.GetLetterCase(); // letter case
				UpdateLetterCaseSelection(letterCase);
				lettercaseDropdown.RefreshShownValue();
			}

			if (game.GameSettings.generalSettings.ReadingLevelSettingsAvailable == null)
			{
				readingLevelSettings.SetActive(false);
			}
			else
			{
				readingLevelSettings.SetActive(true);

				Graphogame.levels.ReadingLevelSetting setting = CurrentPlayer.progress.GetReadingLevelSetting(); // Reading level
				UpdateReadingLevelSelection(setting);
				readingLevelDropdown.RefreshShownValue();
			}

			if( levelSets == null )
			{
				levelSetSettings.SetActive(false);
			}
			else
			{
				levelSetSettings.SetActive(true);

				// The stored name is matched against level set file names. An empty or missing
				// name selects the first set.
				string curSet = CurrentPlayer.progress.GetSetting<string>( ProgressID.LevelSetName ); // Level set
				UpdateLevelSetSelection( curSet );
				levelSetDropdown.RefreshShownValue();

				// Don't let players change things during play; can't/shouldn't load in other sets while a set is in use
				levelSetDropdown.interactable = menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene || Ekapeli.CheatsEnabled;

				// This die is cast; don't create too small levelsets before calling above UpdateLevelSetSelection, since what would it then show?
				// Either way, don't allow to change
				var gm = GameModule.FindModule();
				if ( gm != null && gm is BaseLevelSelector )
				{
					levelSetDropdown.interactable = false;
				}
			}

			// Each button shows for its configured PIN type. A player who already has a Default or
			// house pass code also gets the button for that code's type, even when the configured
			// type differs.
			pinButton.SetActive(game.GameSettings.playerCreation.PinSettingType == PINType.Default);
			setHousePassCodeButton.SetActive(game.GameSettings.playerCreation.PinSettingType == PINType.HousePassCode);
            if (!string.IsNullOrEmpty(CurrentPlayer.passCode))
            {
                PINType pinCodeType = PINBaseMenu.GetPINTypeForPassCode(CurrentPlayer.passCode);
                if (pinCodeType == PINType.Default && !pinButton.activeSelf)
                {
                    pinButton.SetActive(true);
                }
                else if (pinCodeType == PINType.HousePassCode && !setHousePassCodeButton.activeSelf)
                {
                    setHousePassCodeButton.SetActive(true);
                }
            }

			// From here on, the Switch handlers accept dropdown changes.
			isInitialized = true;
		}

		internal override void OnShowMenu()
		{
			base.OnShowMenu();

			// Reinitializes on every show so the menu reflects the player's current stored
			// settings.
			Initialize(CurrentPlayer);
		}

		internal override void OnLeavingMenus()
		{
			base.OnLeavingMenus();

			// Cleared so the next show falls back to PlayerHandler.CurrentPlayer unless a caller
			// sets CurrentPlayer first.
			CurrentPlayer = null;
			ManagerRef = null;
		}

		/// <summary>
		/// Unknown values log an error and return null, so that option gets no sprite.
		/// </summary>
		private Sprite GetSpriteForReadingLevel(Graphogame.levels.ReadingLevelSetting readingLevelSetting)
		{
			switch(readingLevelSetting)
			{
				case Graphogame.levels.ReadingLevelSetting.Automatic:
					return readingLevelSpriteAuto;
				case Graphogame.levels.ReadingLevelSetting.Fluency:
					return readingLevelSpriteFluency;
				case Graphogame.levels.ReadingLevelSetting.Letters:
					return readingLevelSpriteLetters;
				case Graphogame.levels.ReadingLevelSetting.Words:
					return readingLevelSpriteWords;
				case Graphogame.levels.ReadingLevelSetting.AuditoryDuration:
					return readingLevelSpriteAuditoryDuration;
				default:
					Debug.LogError( "Unknown reading level setting: " + readingLevelSetting );
					return null;
			}
		}

		/// <summary>
		/// Unknown values log an error and produce a red UNKNOWN label instead of a localized name.
		/// </summary>
		private static string GetTextForReadingLevel(Graphogame.levels.ReadingLevelSetting readingLevelSetting)
		{
			switch(readingLevelSetting)
			{
				case Graphogame.levels.ReadingLevelSetting.Automatic:
					return Language.Get( "settings_ReadingLevelAutomatic" );
				case Graphogame.levels.ReadingLevelSetting.Fluency:
					return Language.Get( "settings_ReadingLevelFluency" );
				case Graphogame.levels.ReadingLevelSetting.Letters:
					return Language.Get( "settings_ReadingLevelLetters" );
				case Graphogame.levels.ReadingLevelSetting.Words:
					return Language.Get( "settings_ReadingLevelWords" );
				case Graphogame.levels.ReadingLevelSetting.AuditoryDuration:
					return Language.Get( "settings_ReadingLevelAuditoryDuration" );
				default:
					Debug.LogError( "Unknown reading level setting: " + readingLevelSetting );
					return "<color=red>UNKNOWN</color>";
			}
		}

		/// <summary>
		/// Maps a stored case to a dropdown index: ALL to 1, UPPERCASE to 2, and OFF, AUTO or
		/// anything else to 0.
		/// </summary>
		private void UpdateLetterCaseSelection( ItemCase letterCaseSetting )
		{
			switch( letterCaseSetting )
			{
				case ItemCase.ALL:
					lettercaseDropdown.value = 1;
					break;
				case ItemCase.UPPERCASE:
					lettercaseDropdown.value = 2;
					break;
				case ItemCase.OFF:
				default:
					lettercaseDropdown.value = 0;
					break;
			}
		}

		/// <summary>
		/// Searches the available settings for the stored one without stopping early, so a value
		/// listed twice selects its last index. A value that is not listed leaves the dropdown
		/// where it was.
		/// </summary>
		private void UpdateReadingLevelSelection( Graphogame.levels.ReadingLevelSetting setting )
		{
			for( int i = 0; i < game.GameSettings.generalSettings.ReadingLevelSettingsAvailable.Length; i++ )
			{
				if( game.GameSettings.generalSettings.ReadingLevelSettingsAvailable[i] == setting )
				{
					readingLevelDropdown.value = i;
				}
			}
		}

		/// <summary>
		/// Compares file names ignoring case. Like the reading level search, it keeps the last
		/// match and leaves the selection unchanged when nothing matches.
		/// </summary>
		private void UpdateLevelSetSelection( string currentSet )
		{
			if( string.IsNullOrEmpty( currentSet ) )
			{
				levelSetDropdown.value = 0;
			}
			else
			{
				for( int i = 0; i < levelSets.levelSets.Length; i++ )
				{
					if( levelSets.levelSets[i].levelsFile.name.EqualsIgnoreCase( currentSet ) )
					{
						levelSetDropdown.value = i;
					}
				}
			}
		}

		/// <summary>
		/// Reverse of UpdateLetterCaseSelection: index 1 stores ALL, 2 stores UPPERCASE, and 0 or
		/// any other index stores AUTO.
		/// </summary>
		public void SwitchLetterCase(int value)
		{
			if (isInitialized && CurrentPlayer != null)
			{
				// Get current
				ItemCase letterCaseUsed = CurrentPlayer.progress.GetLetterCase();

				// Update to new
				switch( value )
				{
					case 1:
						letterCaseUsed = ItemCase.ALL;
						break;
					case 2:
						letterCaseUsed = ItemCase.UPPERCASE;
						break;
					case 0:
					default:
						letterCaseUsed = ItemCase.AUTO;
						break;
				}

				CurrentPlayer.progress.SetSetting(ProgressID.letterCase, letterCaseUsed);
			}
		}

		/// <summary>
		/// Maps the chosen index back through ReadingLevelSettingsAvailable. An index outside the
		/// array, for example 5 with four settings, is caught, logged and stored as Automatic.
		/// </summary>
		public void SwitchReadingLevel(int value)
		{
			if(isInitialized && CurrentPlayer != null)
			{
				// Get new setting
				Graphogame.levels.ReadingLevelSetting newSetting = Graphogame.levels.ReadingLevelSetting.Automatic;
				try
				{
					newSetting = game.GameSettings.generalSettings.ReadingLevelSettingsAvailable[value];
				}
				catch(Exception e)
				{
					Debug.LogError( "Something wrong with reading level; game settings and dropdown list not in sync? " + e );
					newSetting = Graphogame.levels.ReadingLevelSetting.Automatic;
				}

				// Set it on current player
				CurrentPlayer.progress.SetSetting(ProgressID.readingLevelSetting, newSetting);

				// Update level selection if relevant
				GameModule gm = GameModule.FindModule();
				// An active level selector recreates its next play levels so the new reading level
				// applies without leaving it.
				if (null != gm && gm is BaseLevelSelector)
				{
					(gm as BaseLevelSelector).RecreateNextPlayLevels(false);
				}
			}
		}

		/// <summary>
		/// A negative index, or one that throws while resolving, stores a null level set name.
		/// UpdateLevelSetSelection later shows null as the first set.
		/// </summary>
		public void SwitchLevelSet(int value)
		{
			if(isInitialized && CurrentPlayer != null)
			{
				// Get new setting
				string levelSetName = null;
				if( value >= 0 )
				{
					try
					{
						levelSetName = levelSets.levelSets[value].levelsFile.name;
					}
					catch(Exception e)
					{
						Debug.LogError( "Could not set level set: " + levelSetName + ", " + e );
					}
				}

				// Set it on current player
				CurrentPlayer.progress.SetSetting(ProgressID.LevelSetName, levelSetName);
			}
		}

		/// <summary>
		/// Written immediately; OnHideMenu decides whether the level selector needs restarting.
		/// </summary>
		public void AdventureMapSettingToggled(bool value)
		{
			CurrentPlayer.progress.SetSetting(ProgressID.adventureMapEnabledSetting, value);
		}

		public void ShowGuideArrowsSettingToggled(bool value)
		{
			CurrentPlayer.progress.SetSetting(ProgressID.showAdventureMapGuideArrowsSetting, value);

			// The guidance system is notified only when an instance exists, so the setting can
			// also be changed away from the map.
			if (MapGuidanceSystem.HasInstance)
			{
				MapGuidanceSystem.Instance.OnGuideArrowsToggled(value);
			}
		}

		public void SetHousePassCode()
		{
			SetPassCode(PerformSetPlayerPIN, PINType.HousePassCode);
		}

		public void SetPlayerPIN()
		{
			SetPassCode(PerformSetPlayerPIN, PINType.Default);
		}

		/// <summary>
		/// In the cases listed below, the setter runs at once. Otherwise it runs only after a
		/// password check returns OK, and any other result drops the change.
		/// </summary>
		private void SetPassCode(Action<Player, PINType> passCodeSetter, PINType pinType)
		{
			if (CurrentPlayer != null)
			{
				if (user.UserHandler.Instance.CurrentUser.isLocal ||                     // Don't poll the password if this is not a user player
					menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene ||              // Session admin sets/checks the password
					(PlayerHandler.CurrentPlayer != null && !string.IsNullOrEmpty(PlayerHandler.CurrentPlayer.passCode))) // Already have confirmed the current code
				{
					// Note that we pass the method AS the current live parameter value that will be bound to the passCodeSetter delegate (an action is a delegate), so this
					// always points to the current one
					passCodeSetter(CurrentPlayer, pinType);
				}
				else
				{
					PasswordChecker.PasswordCheck(delegate (PasswordChecker.PasswordResult pwResult) {
						if (PasswordChecker.PasswordResult.OK == pwResult)
						{
							passCodeSetter(CurrentPlayer, pinType);
						}
					});
				}
			}
		}

		/// <summary>
		/// Opens the PIN menu for the given type in set mode and handles its result in
		/// codeAppliedListener. The previous code is captured before anything changes so it can be
		/// compared against and restored.
		/// </summary>
		private void PerformSetPlayerPIN(Player player, PINType pinType )
		{
			string previousCode = player.passCode;

			string prefabToUse = PINBaseMenu.GetMenuPrefabForPINType(pinType);

			MenuManager.Instance.SwitchMenu(prefabToUse, delegate (GameObject go)
			{
				PINBaseMenu pinMenu = go.GetComponent<PINBaseMenu>();

				// we are setting the pin NOT verifying the pin as in player selection
				pinMenu.Init(CurrentPlayer.createdTimeStamp.Ticks, Language.Get("choosePIN"));

				pinMenu.dialogPurpose = PINBaseMenu.DialogPurpose.SetPassCode;
				pinMenu.PassCodeToVerify = player.passCode;

				pinMenu.codeAppliedListener = delegate (string code)
				{
					// A null code changes nothing. An unchanged code returns before any save, and
					// an empty one clears the pass code to null.
					if (code != null)
					{
						if (code == previousCode)
						{
							if (Game.IsDebugBuild)
							{
								Debug.Log("Pass code was the same, skipping update..");
							}
							return;
						}
						else
						{
							if (code.Length > 0)
							{
								player.passCode = code;
							}
							else
							{
								player.passCode = null;
							}
						}

						// Embedded mode only logs the change; it is neither saved to disk nor sent
						// to the server.
						if (menuMode == PlayerSettingsMenuMode.EmbeddedIntoScene)
						{
							print("Pass code was updated.");
						}
						else
						{
							// Save change
							PlayerHandler.SavePlayerToDisk(player);

							// Check if we need to update the change to the server
							if (!user.UserHandler.Instance.CurrentUser.isLocal)
							{
								ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"));
								// The progress dialog stays up until the server answers and is
								// closed on both success and failure.
								GameServer.Instance.QueueNetworkCall(() =>
								{
									GameServer.Instance.SetPlayerPIN(user.UserHandler.Instance.CurrentUser, player.playerID, player.passCode, delegate (GraphoStatusCode result)
									{
										if (result == GraphoStatusCode.STATUS_OK)
										{
											Debug.Log("Player pin changed on the server!");
										}
										else
										{
											// On any status other than OK, the player sees an
											// error, and the saved code goes back to the one held
											// before this change.
											MenuManager.Instance.ShowErrorDialog(Language.Get("setPINErrorTitle"), Language.Get("setPINError"));

											// Restore to previous pin code and re-save
											player.passCode = previousCode;
											PlayerHandler.SavePlayerToDisk(player);
										}

										ProgressDialogUI.CloseProgressDialog();
									});
								}, 10.0f);
							}
						}
					}
				};
			});
		}
	}
}
