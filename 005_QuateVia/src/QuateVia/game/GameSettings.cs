/*
 * Groups the game's configuration into one plain object per concern: cards, shop, online play,
 * logging, text, UI, sound, adventure map and general session options. Most values can be read by
 * anyone, but their setters are internal, so only code inside this assembly can change them after
 * construction. Some properties compute their value instead of storing it. The online flags
 * combine with forceLocalModeOnly, and the volume defaults read and write LocalSettingsManager
 * instead of this object. Constructors and field initializers set the defaults, and no value is
 * range-checked, so readers get whatever was assigned last.
 */
/*
 * Builds every static settings object for the one game edition picked by a GameID, then exposes
 * those objects as statics for the rest of the game. LoadSettings first creates the launch
 * configuration and uses it to switch the language and create data storage. It then replaces each
 * settings object with a fresh default, and a large switch overwrites only the fields that edition
 * needs. Inside a case, later assignments win, so several branches set a value and then replace
 * it. After the switch, random map spawns, the editable level queue and the card blacklist are
 * derived from whatever the case left, so those steps must stay after it.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.player.stats;
using UnityEngine;
using Graphogame.levels;
using QuateVia.levels;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levelchooser;
using QuateVia.player;
using QuateVia.avatar;
using QuateVia.player.alerts;
using QuateVia.game.Reward;

namespace QuateVia.game
{
	/// <summary>
	/// Card availability is held as combinable flags plus an optional list of card IDs to exclude.
	/// </summary>
	public class CardSettings
	{
		public CardCategory availableCardCategories { get; internal set; }
		public CardFeature availableCardFeatures { get; internal set; }
		/// <summary>
		/// Stays null until BlacklistCardIDs is first called, so readers must check for null before
		/// iterating.
		/// </summary>
		public List<int> BlacklistedCardIDs { get; private set; }

		/// <summary>
		/// Starts with every category and feature enabled, then clears only the GameMisc bit. The
		/// &amp;= ~ mask leaves all other category bits unchanged.
		/// </summary>
		internal CardSettings()
		{
			// Defaults
			availableCardCategories = CardCategory.All;
			availableCardFeatures = CardFeature.All;

			// Remove the default blacklisted categories
			availableCardCategories &= ~CardCategory.GameMisc;
		}


		/// <summary>
		/// Creates the list on the first call and appends on every call. Duplicate IDs are kept,
		/// and a call with no arguments still creates an empty list. Passing an explicit null array
		/// makes List.AddRange throw ArgumentNullException.
		/// </summary>
		protected internal void BlacklistCardIDs(params int[] cardIDs)
		{
			if (BlacklistedCardIDs == null)
			{
				BlacklistedCardIDs = new List<int>();
			}

			BlacklistedCardIDs.AddRange(cardIDs);
		}
	}

	/// <summary>
	/// Shop unlocking and pricing options; the two enums marked deprecated below are still public
	/// fields that callers can set.
	/// </summary>
	public class ShopSettings
	{
		public enum ProgressType
		{
			PassedLevelsPercentage,
			Dynamic,
			PassedLevelCountPercentage,
			RandomAndFull,
		}

		public enum ShopPriceType
		{
			Fixed,
			Adaptive,
		}
		public enum ShopSystemType
		{
			NoShops,
			MultipleShops,
		}

		/// <summary>
		/// Defines how the shop progress is calculated on adventure map.
		/// </summary>
		public ShopSettings.ProgressType progressType;

		/// <summary>
		/// Whether to show locked sticker book items and sticker albums.
		/// </summary>
		public bool showLockedItems;

		/// <summary>
		/// How much of the islands have to be played before the shop is unlocked. Scale from 0 to 1.
		/// </summary>
		public float passedLevelsTarget;

		/// <summary>
		/// [DEPRECATED]
		/// </summary>
		public ShopSettings.ShopPriceType priceSystem;

		public float dynamicLimit
		{
			get;
			internal set;
		}

		public float shopPriceMultiplier
		{
			get;
			internal set;
		}

		/// <summary>
		/// [DEPRECATED]
		/// </summary>
		public ShopSettings.ShopSystemType shopSystem = ShopSystemType.MultipleShops;

		/// <summary>
		/// Only these three values are set here. passedLevelsTarget stays 0 and showLockedItems
		/// stays false because nothing assigns them. shopSystem keeps its field initializer,
		/// MultipleShops.
		/// </summary>
		internal ShopSettings()
		{
			progressType = ProgressType.Dynamic;
			shopPriceMultiplier = 1f;
			dynamicLimit = 0.5f;
		}
	}

	/// <summary>
	/// Online and offline behaviour. The public getters combine each stored flag with
	/// forceLocalModeOnly, so the stored fields are not always what callers see.
	/// </summary>
	public class OnlineSettings
	{
		/// <summary>
		/// Allow creating accounts during the game. False by default.
		/// </summary>
		public bool allowIngameRegistration;

		/// <summary>
		/// Backing value only; the getter also reports true whenever local mode is forced.
		/// </summary>
		private bool _allowLocalMode = true;

		/// <summary>
		/// Allow the game to work without internet connection.
		/// </summary>
		public bool AllowLocalMode
		{
			// Forcing overrides the stored value: with _allowLocalMode false and
			// forceLocalModeOnly true, this still returns true.
			get => _allowLocalMode || forceLocalModeOnly;
			internal set => _allowLocalMode = value;
		}

		/// <summary>
		/// Forces the game to work in local mode regardless of what the auth servers say/do.
		/// Intended to be used with learning preset that do not have profile handling.
		/// </summary>
		public bool forceLocalModeOnly { get; set; } = false;

		private bool _syncAutomatically = true;

		/// <summary>
		/// Automatically update and synchronize changes in level content, settings etc.
		/// </summary>
		public bool SyncAutomatically
		{
			// This is the reverse rule: forcing local mode turns sync off even when
			// _syncAutomatically is true. Both conditions must favour sync for the result to be
			// true.
			get => forceLocalModeOnly == false && _syncAutomatically;
			internal set => _syncAutomatically = value;
		}

		/// <summary>
		/// Automatically update the PC version of the game.
		/// </summary>
		public bool usePCAutoUpdater { get; internal set; }

		public string updateInfoURL { get; internal set; }

		/// <summary>
		/// Worked out again on every read from the current LaunchConfig.Instance. It is true only
		/// when local mode is not forced and an auth server with a non-null ServerName exists. When
		/// forceLocalModeOnly is true the &amp;&amp; short-circuits, so LaunchConfig is never
		/// touched. Otherwise a null Instance would throw NullReferenceException, because only
		/// AuthServerSettings is null-checked.
		/// </summary>
		public bool useServers => forceLocalModeOnly == false && (LaunchConfig.Instance.AuthServerSettings != null &&
		                                                          LaunchConfig.Instance.AuthServerSettings.ServerName !=
		                                                          null);

		/// <summary>
		/// Public, unlike the other settings constructors, so code outside the assembly can create
		/// one. All its defaults come from field and property initializers.
		/// </summary>
		public OnlineSettings()
		{
		}
	}

	/// <summary>
	/// All logging relevant settings.
	/// </summary>
	public class LoggingSettings
	{
		/// <summary>
		/// Send logs to LRS directly after every level
		/// </summary>
		public bool sendLogs
		{
			get;
			internal set;
		}

		/// <summary>
		/// This might be used with the game CEGame. Instead of storing levels in memory.
		/// Sends SessionUpdate in CE history to LRS after each level.
		/// </summary>
		public bool sendLogsAfterEachLevel
		{
			get;
			internal set;
		}

		/// <summary>
		/// Extends log data with selection information (position in UI area, correct position)
		/// </summary>
		public bool fullLogs;

		/// <summary>
		/// Sends session before levels have ended
		/// </summary>
		public bool miniLogs = true;
	}

	/// <summary>
	/// All game text relevant settings.
	/// </summary>
	public class TextSettings
	{
		/// <summary>
		/// Determines typecase that is used when playing game (from item sounds).
		/// </summary>
		public ItemCase letterCase = ItemCase.Undefined;

		/// <summary>
		/// If set to true, shows upper/lower/upper&lower case settings in the player settings under classic UI. False by default.
		/// </summary>
		public bool showPlayerLetterCaseSetting { get; internal set; } = false;

		/// <summary>
		/// If set to true, Text objects with the property canUseSprites = true, can use images in their text. False by default.
		/// </summary>
		public bool allowTextSprites { get; internal set; }
	}

	/// <summary>
	/// UI usability settings
	/// </summary>
	public class UISettings
	{
		/// <summary>
		/// Does the game ask for a parental gate pass e.g. before opening school level editors.
		/// </summary>
		public bool askForParentalGate;

		/// <summary>
		/// Shows the feedback screen after the session. True by default.
		/// </summary>
		public bool ShowFeedbackScreen { get => showFeedbackScreen; internal set => showFeedbackScreen = value; }

		/// <summary>
		/// Permanently enables the credits button. True by default.
		/// </summary>
		public bool creditsButtonEnabled = true;

		/// <summary>
		/// Backing field for ShowFeedbackScreen, declared after the property. Its initializer
		/// supplies the true default the summary promises.
		/// </summary>
		private bool showFeedbackScreen = true;
		private bool _showNaggingScreen = false;

		/// <summary>
		/// Will the player be bothered if there is a possibility to create an account/save progress. False by default.
		/// </summary>
		public bool showNaggingScreen { get => _showNaggingScreen; internal set => _showNaggingScreen = value; }

		private bool _allowCreditsWithoutPlayer = true;

		/// <summary>
		/// Allows the credits button to show up when there is no person created yet. This way only the credits button must be hidden. No credits modal window and such.
		/// </summary>
		public bool allowCreditsWithoutPlayer { get => _allowCreditsWithoutPlayer; internal set => _allowCreditsWithoutPlayer = value; }

		/// <summary>
		/// Returns the current scoremeter type used in the game.
		/// </summary>
		public ScoreMeterType ScoreMeterType { get => scoreMeterType; internal set => scoreMeterType = value; }
		/// <summary>
		/// Default used until the internal setter assigns another meter type.
		/// </summary>
		private ScoreMeterType scoreMeterType = ScoreMeterType.RADIAL;

		/// <summary>
		/// Returns the current used progress type.
		/// </summary>
		public ScoreMeterProgressType ScoreMeterProgressType { get => scoreMeterProgressType; internal set => scoreMeterProgressType = value; }
		/// <summary>
		/// Default used until the internal setter assigns another progress type.
		/// </summary>
		private ScoreMeterProgressType scoreMeterProgressType = ScoreMeterProgressType.ONLY_CORRECT;

		/// <summary>
		/// Shows the player menu on the bottom toolbar of UI2. False by default.
		/// </summary>
		public bool showPlayerInfoMenu { get; internal set; }

		/// <summary>
		/// Backing field; its initializer gives the true default.
		/// </summary>
		private  bool _showAvatarInPlayerSelector = true;
		/// <summary>
		/// Shows the avatar in the player selector menu. True by default.
		/// </summary>
		public bool showAvatarInPlayerSelector { get => _showAvatarInPlayerSelector; internal set => _showAvatarInPlayerSelector = value; }

		/// <summary>
		/// Shows the player id under the player name in the player selector menu if two players have same name. False by default.
		/// </summary>
		private bool _showIdInPlayerSelectorIfSameNames = false;
		/// <summary>
		/// Reads and writes the private field above it. That field carries the summary describing
		/// this setting.
		/// </summary>
		public bool showIdInPlayerSelectorIfSameNames { get => _showIdInPlayerSelectorIfSameNames; internal set => _showIdInPlayerSelectorIfSameNames = value; }

		private bool _showStickerBook = true;

		/// <summary>
		/// Shows the sticker book button option from the player menu. True by default.
		/// </summary>
		public bool showStickerBook { get => _showStickerBook; internal set => _showStickerBook = value; }

		/// <summary>
		/// Determines what kind of info screens the game uses when pressing the info button on Adventure Map View.
		/// </summary>
		public InstructorType instructorType { get; internal set; }

		/// <summary>
		/// Determines whether the pet UI uses pet silhouettes instead of animated animals. False by default.
		/// </summary>
		public bool showPetSilhouettes { get; internal set; }

		public float minButtonSizeCM = 1.35f;

		public bool hidePlayerGroupDropdownInPlayerSelector { get; internal set; } = false;

		/// <summary>
		/// Determines whether pressing the queue in adventure map will show an editable list of upcoming islands when the queue is longer than one level.
		/// </summary>
		public bool userEditableLevelQueue { get; internal set; }

		// Item text brace replacement when high contrast mode is not used
		public string itemTextBraceReplacement1 = "<color=#850000>";
		/// <summary>
		/// Closing half of the pair. The two strings are meant to wrap the same text, so change
		/// them together to keep the colour markup balanced.
		/// </summary>
		public string itemTextBraceReplacement2 = "</color>";
	}

	/// <summary>
	/// Holds no state of its own. Each property forwards to LocalSettingsManager, so every
	/// SoundSettings instance shares the same three values. Setting one here changes the default
	/// seen everywhere that reads LocalSettingsManager.
	/// </summary>
	public class SoundSettings
	{
		/// <summary>
		/// Default and initial value for the global volume.
		/// </summary>
		public float DefaultMasterVolume
		{
			get
			{
				return LocalSettingsManager.DefaultMasterVolume;
			}

			internal set
			{
				LocalSettingsManager.DefaultMasterVolume = value;
			}
		}

		/// <summary>
		/// Default and initial value for the effects volume group.
		/// </summary>
		public float DefaultEffectsVolume
		{
			get
			{
				return LocalSettingsManager.DefaultEffectsVolume;
			}

			internal set
			{
				LocalSettingsManager.DefaultEffectsVolume = value;
			}
		}

		/// <summary>
		/// Default and initial value for the music volume group.
		/// </summary>
		public float DefaultMusicVolume
		{
			get
			{
				return LocalSettingsManager.DefaultMusicVolume;
			}

			internal set
			{
				LocalSettingsManager.DefaultMusicVolume = value;
			}
		}
	}

	/// <summary>
	/// Adventure map options. Of the two collections, only allowedRandomSpawns starts non-null.
	/// </summary>
	public class AdventureMapSettings
	{
		/// <summary>
		/// Returns the value determining does the player have to pass the first level of each environment before being allowed to move to other islands.
		/// </summary>
		public bool RestrictPlayerFreeRoaming { get; internal set; } = false;
		/// <summary>
		/// Contains random spawn points which are used when generate random islands setting is used.
		/// </summary>
		public HashSet<string> allowedRandomSpawns = new HashSet<string>();

		/// <summary>
		/// With the default 0.25, a level of 8 exercises gives 8 × 0.25 = 2 gems, as the property
		/// summary describes. Rounding of non-integer results is not decided here.
		/// </summary>
		private float _collectibleGemsMultiplier = 0.25f;
		/// <summary>
		/// Returns the value which is multiplied with the exercise count to determine how many animal gems can be spawned
		/// </summary>
		public float CollectibleGemsMultiplier { get => _collectibleGemsMultiplier; internal set => _collectibleGemsMultiplier = value; }

		/// <summary>
		/// This will be used to override prefabs from the resources folder. Used with "Alternative version" feature.
		/// </summary>
		private Dictionary<string, string> _prefabOverride;
		/// <summary>
		/// Null until assigned, because there is no default dictionary. Callers must handle the
		/// null case before looking up prefab names.
		/// </summary>
		public Dictionary<string, string> PrefabOverride { get => _prefabOverride; internal set => _prefabOverride = value; }
	}

	/// <summary>
	/// Session timing and game-identity options, plus two player-data service objects.
	/// </summary>
	public class GeneralSettings
	{
		public float maxSessionTime;
		/// <summary>
		/// -1 is the value kept when nothing configures a per-level session time.
		/// </summary>
		private long sessionLevelTimeSeconds = -1;
		public long SessionLevelTimeSeconds { get => sessionLevelTimeSeconds; internal set => sessionLevelTimeSeconds = value; }
		public float limitExtraActivitySecondsPerLevel;
		public bool strictLimitExtraActivities;   // Strict limit: Require extra activity selection when session end is coming instead of skipping it

		/// <summary>
		/// If only one sound folder is available, use it automatically instead of a drop-down
		/// </summary>
		public string defaultSoundFolder { get; internal set; }

		/// <summary>
		/// Null until assigned; no default array is created here.
		/// </summary>
		public ReadingLevelSetting[] ReadingLevelSettingsAvailable;

		/// <summary>
		/// Letters based on which the letter screen creates letter pages. A custom letter button amount can be set for using these. (LetterScreenBoardController.MULTI_PAGE_LETTERS_PER_PAGE)
		/// If left null a default array is used. Check the LetterScreenData.
		/// </summary>
		public string[] letterScreenLetters { get; internal set; }

		/// <summary>
		/// The single flag behind both isEkapeli and isQuateVia, so those two always report
		/// opposite values.
		/// </summary>
		private bool _isEkapeli = false;

		/// <summary>
		/// A setting to let progress to expire after defined amount of days. A day waits until the next day starts.
		/// </summary>
		public int expirationDays { get; internal set; }

		/// <summary>
		/// Default wait time after a wrong answer.
		/// </summary>
		public float defaultWaitAfterWrong
		{
			get => _defaultWaitAfterWrong;
			internal set => _defaultWaitAfterWrong = value;
		}

		/// <summary>
		/// Backing field for defaultWaitAfterWrong, declared after the property; the default wait
		/// is 1.
		/// </summary>
		private float _defaultWaitAfterWrong = 1f;

		public bool isGame = true;

		public bool isEkapeli { get => _isEkapeli; internal set => _isEkapeli = value; }
		/// <summary>
		/// Read-only and derived; change it by setting isEkapeli.
		/// </summary>
		public bool isQuateVia => !_isEkapeli;

		public float gamePauseTimeoutMins = 30.0f; // How long without user input until the game pauses waiting for input

		public float autoPauseSeconds = 60.0f; // How long inputless time before auto-paused game automatically resets to previous spot from player

		/// <summary>
		/// Used to get an instance that implements the IPlayerStatsProvider.
		/// </summary>
		public IPlayerStatsProvider PlayerStatsProvider { get; internal set; }

		/// <summary>
		/// Used to get arbitrary player data for the player profile in MMLs.
		/// </summary>

		public PlayerDataProcessor PlayerDataProcessor { get; internal set; }

		/// <summary>
		/// PlayerDataProcessor always gets a new instance here. PlayerStatsProvider starts null and
		/// must be assigned through its internal setter before callers use it. Fields without
		/// initializers, such as maxSessionTime, stay 0, and ReadingLevelSettingsAvailable stays
		/// null.
		/// </summary>
		internal GeneralSettings()
		{
			PlayerDataProcessor = new PlayerDataProcessor();
			PlayerStatsProvider = null;
		}
	}

    /// <summary>
    /// Only static members; the settings objects are replaced only inside LoadSettings, and callers
    /// read them through the properties below.
    /// </summary>
    public class GameSettings {

        /// <summary>
        /// Each LoadSettings call assigns brand-new objects, so a caller that cached one of these
        /// references keeps the old object after a reload and will not see the new edition's
        /// values.
        /// </summary>
        public static LevelSelectionSettings levelSelection { get; private set; }
        /// <summary>
        /// Only the GraphoLearn_NoSyllable case adds triggers and limits to this object and calls
        /// Activate on it; every other edition leaves it as constructed.
        /// </summary>
        public static QuateVia.adaptation.dimension.DimensionSettings dimensionSettings { get; private set; }
        /// <summary>
        /// Most GraphoLearn editions replace this default with one whose limitExtraActivitySeconds
        /// is 180; the Minecraft and Brirovex groups and EkapeliMinipeli_SWE_Learn replace it with
        /// a plain new instance.
        /// </summary>
        public static ResearchSettings researchSettings { get; private set; }
        /// <summary>
        /// Replaced only for GraphoLearn_NoSyllable, which passes 50 and "GoldTreasurePrefab";
        /// every other edition keeps the parameterless default.
        /// </summary>
        public static NewPlayerReward newPlayerReward { get; private set; }
        public static PlayerCreationSettings playerCreation { get; private set; }
        public static CardSettings cardSettings { get; private set; }
        public static ShopSettings shopSettings { get; private set; }
        public static RewardSettings rewardSettings { get; private set; }
        public static OnlineSettings onlineSettings { get; private set; }
        public static TextSettings textSettings { get; private set; }
        public static LoggingSettings logging { get; private set; }
        public static UISettings uiSettings { get; private set; }
        public static SoundSettings soundSettings { get; private set; }
        public static AdventureMapSettings adventureMapSettings { get; private set; }
        public static GeneralSettings generalSettings { get; private set; }

        /// <summary>
        /// These forwarders dereference generalSettings on every access, so reading any of them
        /// before the first LoadSettings call throws a NullReferenceException. After a reload they
        /// reflect the new GeneralSettings object at once.
        /// </summary>
        public static bool isGame { get => generalSettings.isGame; }
        public static bool isEkapeli { get => generalSettings.isEkapeli; }
        public static bool isGraphoGame { get => generalSettings.isQuateVia; }
        public static string defaultSoundFolder { get => generalSettings.defaultSoundFolder; }

        /// <summary>
        /// The value lives on generalSettings, not in a field of its own, so whatever one
        /// LoadSettings call assigns is dropped when the next call creates a new GeneralSettings.
        /// Cases assign it before they register it with PlayerDataProcessor.
        /// </summary>
        public static IPlayerStatsProvider PlayerStatsProvider { get => generalSettings.PlayerStatsProvider; internal set => generalSettings.PlayerStatsProvider = value; }
        /// <summary>
        /// Every AddListener call in this method goes through this getter, so whatever object
        /// GeneralSettings holds here receives all progress listeners for the edition.
        /// </summary>
        public static PlayerDataProcessor PlayerDataProcessor { get => generalSettings.PlayerDataProcessor; internal set => generalSettings.PlayerDataProcessor = value; }

        /// <summary>
        /// A bare call loads Ekapeli_vanha because of the default argument. An unknown ID reaches
        /// the default case, which only logs an error. Execution still continues through the
        /// post-switch steps, so the game runs on constructor defaults rather than stopping.
        /// </summary>
        public static void LoadSettings(GameID gameID = GameID.Ekapeli_vanha) {
            // LaunchConfig is built first because the next two calls read its Locale and pass the
            // instance to DataStorage.
            LaunchConfig.Instance = new LaunchConfig(gameID);
            // The language is switched to the locale that LaunchConfig derived from the ID before
            // any settings object is constructed.
            Language.SwitchLanguage(LaunchConfig.Instance.Locale);
            DataStorage.CreateInstance(LaunchConfig.Instance);

            // Every settings object is recreated before the switch, so no value set by an earlier
            // call survives. Cases then set only what differs from the constructor defaults.
            levelSelection = new LevelSelectionSettings();
            dimensionSettings = new DimensionSettings();
            researchSettings = new ResearchSettings();
            newPlayerReward = new NewPlayerReward();
            playerCreation = new PlayerCreationSettings();
            cardSettings = new CardSettings();
            shopSettings = new ShopSettings();
            rewardSettings = new RewardSettings();
            onlineSettings = new OnlineSettings();
            textSettings = new TextSettings();
            logging = new LoggingSettings();
            uiSettings = new UISettings();
            soundSettings = new SoundSettings();
            adventureMapSettings = new AdventureMapSettings();
            // generalSettings is created before the switch because the PlayerStatsProvider and
            // PlayerDataProcessor forwarders write and read through it. Using either forwarder
            // before this assignment would touch a null or stale object.
            generalSettings = new GeneralSettings();

            // Grouped case labels share one block, and inner if-chains on gameID make the shared
            // blocks diverge. The braces give each block its own scope, which lets several cases
            // declare a local named levelChooser.
            switch (gameID) {
                // Eight IDs share this block. Common Ekapeli setup comes first, then per-ID
                // branches for selector, letter case, sound folder and letter list. The shared
                // progress listeners follow, and last come the overrides for the three learner
                // IDs.
                case GameID.Ekapeli_alku:
                case GameID.Ekapeli_NEWADVENT:
                case GameID.Ekapeli_maahanmuuttaja:
                case GameID.DortaLix:
                case GameID.EkapeliEnglantiOppijalla:
                case GameID.EkapeliSpanjaOppijalla:
                case GameID.EkapeliSaksaOppijalla:
                case GameID.SuomenKielenMuut: {

                        // isEkapeli is set to true only here and in Ekapeli_vanha; every other
                        // edition keeps the GeneralSettings default.
                        generalSettings.isEkapeli = true;
                        uiSettings.ShowFeedbackScreen = true;
                        uiSettings.askForParentalGate = true;

                        // Only this group shows the per-player letter case setting; Ekapeli_vanha
                        // sets the same flag to false.
                        textSettings.showPlayerLetterCaseSetting = true;
                        playerCreation.allowRenamingPlayers = true;

                        // Only this group of editions carries an update info address of its own;
                        // the localServerPort redirect after the switch gives every edition one.
                        onlineSettings.updateInfoURL = "http://updates.example/updateInfoEkapeli.xml";

                        // Adaptive prices, a gem multiplier of 1 and RandomAndFull progress form
                        // the same trio that Ekapeli_vanha, Debug_demo, EkapeliMinipeli_SWE_Testi
                        // and DVCLLevel0 set.
                        shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                        adventureMapSettings.CollectibleGemsMultiplier = 1f;
                        shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;

                        // MultipleShops here makes the post-switch step add the "multiple shops"
                        // random spawn for all eight IDs of this group.
                        shopSettings.shopSystem = ShopSettings.ShopSystemType.MultipleShops;
                        shopSettings.showLockedItems = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.forceLocalModeOnly = false;

                        // CorrectAndWrong is the group default. SuomenKielenMuut turns the summary
                        // off, the English learner ID switches to Stars, and the Spanish and
                        // German learner IDs set CorrectAndWrong again.
                        rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
                        rewardSettings.hideLevelSummaryDetails = true;

                        // The default list has 23 letters and is kept by Ekapeli_alku,
                        // Ekapeli_maahanmuuttaja and the three learner IDs. DortaLix and
                        // SuomenKielenMuut replace it with a 25-letter list that adds X and Å. The
                        // list must be final before the listeners below are built, because each of
                        // them receives this array.
                        generalSettings.letterScreenLetters = new string[] { "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R", "S", "T", "U", "V", "Y", "Ä", "Ö" };

                        // Ekapeli_maahanmuuttaja shows upper case only and uses the plain map with
                        // its own chooser. The chooser is fed the "Practice" and "StoryRewards"
                        // stream names, and the selector itself gets no stream names.
                        if (gameID == GameID.Ekapeli_maahanmuuttaja) {
                            textSettings.letterCase = ItemCase.Upper;
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, null, null, -1, false, new EkapeliMaahanmuuttajaLevelChooser("Practice", "StoryRewards"));
                            generalSettings.defaultSoundFolder = "sound";
                        } else if (gameID == GameID.DortaLix) {
                            // DortaLix uses the adventure map with a chooser built from "letters"
                            // and "words", shows both cases, switches to the 25-letter list and
                            // hides the credits button.
                            textSettings.letterCase = ItemCase.Both;
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, new DortaLixLevelChooser("letters", "words"));
                            generalSettings.defaultSoundFolder = "sound";
                            generalSettings.letterScreenLetters = new string[] { "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R", "S", "T", "U", "V", "X", "Y", "Å", "Ä", "Ö" };
                            uiSettings.creditsButtonEnabled = false;

                        } else if (gameID == GameID.SuomenKielenMuut) {
                            // SuomenKielenMuut shows lower case only with DefaultLevelChooser. It
                            // also asks for a research code without validating it and forbids
                            // local mode. Together with the adventure map, asking for the code
                            // makes the post-switch step set userEditableLevelQueue to true.
                            textSettings.letterCase = ItemCase.Lower;
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, new DefaultLevelChooser());
                            generalSettings.defaultSoundFolder = "sound";
                            generalSettings.letterScreenLetters = new string[] { "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R", "S", "T", "U", "V", "X", "Y", "Å", "Ä", "Ö" };
                            uiSettings.creditsButtonEnabled = false;


                            // SuomenKielenMuut turns off the level summary that the group default
                            // set to CorrectAndWrong.
                            rewardSettings.levelSummary = LevelSummaryType.None;
                            playerCreation.askPlayerResearchCode = true;
                            playerCreation.validatePlayerCode = false;
                            onlineSettings.AllowLocalMode = false;
                        } else {
                            // Ekapeli_alku, Ekapeli_NEWADVENT and the three learner IDs reach this branch. The
                            // chooser receives four stream names, and the selector receives
                            // "Practice" and "Assessment". For the learner IDs, this selection is
                            // rebuilt further down with ADVENTURE_MAP.
                            textSettings.letterCase = ItemCase.Both;
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
                            // This sound folder differs from the plain "sound" folder that the
                            // other branches of this group use.
                            generalSettings.defaultSoundFolder = "sound/kirjainaanet";

                            // Only this branch offers these five reading level options. DortaLix,
                            // Ekapeli_maahanmuuttaja and SuomenKielenMuut keep whatever
                            // GeneralSettings provides by default.
                            generalSettings.ReadingLevelSettingsAvailable = new ReadingLevelSetting[] {
                                ReadingLevelSetting.Automatic,
                                ReadingLevelSetting.Letters,
                                ReadingLevelSetting.Words,
                                ReadingLevelSetting.AuditoryDuration,
                                ReadingLevelSetting.Fluency
                            };
                        }

                        // The radial score meter applies to the whole group; Ekapeli_vanha is the
                        // only other edition that sets it.
                        uiSettings.ScoreMeterType = adaptation.ScoreMeterType.RADIAL;

                        // CollectCoins is the group default; only the English learner ID replaces
                        // it, with ConstantCoins.
                        rewardSettings.defaultReward = RewardType.CollectCoins;

                        // Logging is fully on for the group, but sendLogsAfterEachLevel is never
                        // set here, so it keeps the LoggingSettings default. Most GraphoLearn
                        // editions set that flag to true.
                        logging.sendLogs = true;
                        logging.miniLogs = true;
                        logging.fullLogs = true;

                        // The 2-second pause after a wrong answer is set explicitly only here, in
                        // GraphoLearn_NoSyllable and in Ekapeli_vanha.
                        generalSettings.defaultWaitAfterWrong = 2.0f;

                        // HousePassCode is the PIN style for this group, for the AanneKirjainaanne
                        // and Minecraft groups, for the Brirovex pair and for
                        // EkapeliMinipeli_SWE_Learn.
                        playerCreation.PinSettingType = PINType.HousePassCode;
                        uiSettings.showPlayerInfoMenu = true;

                        // The provider is stored through the forwarder into generalSettings and
                        // then registered, so the two lines must stay in this order. It and the
                        // next three listeners receive the same letter array instance, already
                        // final for this ID.
                        PlayerStatsProvider = new EkapeliAlkuPlayerStatsProvider(generalSettings.letterScreenLetters);
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                        // The knowledge tracker and the letter mistake alerts are built from the
                        // same letter list as the stats provider, so all three cover the same
                        // letters.
                        PlayerDataProcessor.AddListener(new CurrentPlayerKnowledge(generalSettings.letterScreenLetters), true);
                        PlayerDataProcessor.AddListener(new LetterMistakeAlertProcessor(generalSettings.letterScreenLetters), true);
                        PlayerDataProcessor.AddListener(new ReverseReadingAlertProcessor(), true);
                        // The two graphs are registered with false as the second argument, while
                        // the provider and the alert processors pass true. The flag is chosen per
                        // listener.
                        PlayerDataProcessor.AddListener(new LetterLearnedGraph(generalSettings.letterScreenLetters), false);

                        PlayerDataProcessor.AddListener(new ReadingLevelGraph(), false);

                        // Only Ekapeli_maahanmuuttaja and Ekapeli_alku get the auditory duration
                        // alerts. Ekapeli_alku is also one of the IDs that reach the branch
                        // offering the AuditoryDuration reading level.
                        if (gameID == GameID.Ekapeli_maahanmuuttaja || gameID == GameID.Ekapeli_alku) {
                            PlayerDataProcessor.AddListener(new AuditoryDurationAlertProcessor(), true);
                        }

                        // Extra activities are capped at 120 seconds, two minutes per level, for
                        // every ID in the group.
                        generalSettings.limitExtraActivitySecondsPerLevel = 120f;

                        // The three learner IDs replace the selection made in the else branch with
                        // the same chooser and stream names but ADVENTURE_MAP. Because they also
                        // ask for a research code, the post-switch step makes their level queue
                        // user-editable.
                        if (gameID == GameID.EkapeliEnglantiOppijalla ||
                            gameID == GameID.EkapeliSpanjaOppijalla ||
                            gameID == GameID.EkapeliSaksaOppijalla)
                        {
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
                            playerCreation.askPlayerResearchCode = true;
                            playerCreation.validatePlayerCode = false;
                        }

                        // For the English learner ID, the CollectCoins and CorrectAndWrong set
                        // earlier are overwritten. It ends with a constant 5 coins per reward and
                        // a Stars summary with both details and percent hidden.
                        if (gameID == GameID.EkapeliEnglantiOppijalla) {
                            rewardSettings.defaultReward = RewardType.ConstantCoins;
                            rewardSettings.constantCoinsRewardAmount = 5;
                            rewardSettings.levelSummary = LevelSummaryType.Stars;
                            rewardSettings.hideLevelSummaryDetails = true;
                            rewardSettings.hideLevelSummaryPercent = true;
                        } else if (gameID == GameID.EkapeliSpanjaOppijalla || gameID == GameID.EkapeliSaksaOppijalla) {
                            // The Spanish and German learner IDs reassign the same reward type and
                            // summary that the group default already set, so they end identical to
                            // it.
                            rewardSettings.defaultReward = RewardType.CollectCoins;
                            rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
                        }

                    }
                    break;
                // The two mapping-test IDs share this block. They use lower case only, no feedback
                // screen and the Starling instructor.
                case GameID.GraphoLearn_MappingTest:
                case GameID.GraphoLearn_Syl_Testi: {
                        textSettings.letterCase = ItemCase.Lower;

                        uiSettings.ShowFeedbackScreen = false;

                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;
                        // Unlike the Ekapeli group, this block also sends logs after each level.
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        // The STARS selector is built from its type alone; UseLevelSets is
                        // switched on only in this edition.
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                        levelSelection.UseLevelSets = true;

                        // availableCardCategories is treated as a set of flags. Combining with the
                        // complement removes just that category and keeps the rest, and clearing
                        // an absent category changes nothing.
                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                        shopSettings.showLockedItems = true;
                        // The 1.5 price multiplier appears only here; other editions use 1 or 2.
                        shopSettings.shopPriceMultiplier = 1.5f;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        // Plain Coins with a multiplier of 1, while the other GraphoLearn editions
                        // use 2.
                        rewardSettings.defaultReward = RewardType.Coins;
                        rewardSettings.rewardCoinMultiplier = 1f;

                        playerCreation.askPlayerResearchCode = true;
                        // PINType.None appears only in this block; the other editions use Default
                        // or HousePassCode, or keep the constructor default.
                        playerCreation.PinSettingType = PINType.None;

                        // Each edition that sets this gives its own markup string: this block an
                        // alpha tag, others a color tag. Editions that never set it keep the
                        // UISettings default.
                        uiSettings.itemTextBraceReplacement1 = "<alpha=#88>";

                        // 600 seconds is ten minutes. The same value is used by most GraphoLearn
                        // editions and by Debug_demo.
                        generalSettings.SessionLevelTimeSeconds = 600L;
                        uiSettings.instructorType = InstructorType.Starling;

                        uiSettings.minButtonSizeCM = 0.9f;

                        // This edition builds the research settings in a local variable and
                        // publishes them to researchSettings only after automaticProfileExport has
                        // been set. The other cases assign a new instance directly.
                        ResearchSettings research = new ResearchSettings() {
                            limitExtraActivitySeconds = 180f,//Default to 3 minutes
                        };

                        uiSettings.allowCreditsWithoutPlayer = false;

                        research.automaticProfileExport = false;

                        rewardSettings.showFireworksReward = true;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;

                        // Expiration is set to -1 in several test and research editions.
                        // Debug_demo first sets 360 and then replaces it with -1.
                        generalSettings.expirationDays = -1;

                        // Only after this assignment do the static property and the rest of the
                        // game see the research settings configured above.
                        researchSettings = research;

                        // These are the lowest default volumes in the method; most other editions
                        // use 0.3 or 0.5.
                        soundSettings.DefaultMusicVolume = 0.1f;
                        soundSettings.DefaultEffectsVolume = 0.2f;

                        // This edition passes (true, true) to the provider. The other GraphoLearn
                        // editions pass (true, false), and GraphoLearn_NoSyllable passes (false,
                        // false).
                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, true);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                        // The same three alert processors follow the provider in the mapping-test
                        // block, the V2 group, GraphoLearn_Plus_Finnish, GraphoLearn_Test_Start
                        // and GraphoLearn_NoSyllable.
                        PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor(), true);
                    }
                    break;
                // Three IDs share this block. Only the rule for local mode differs between them.
                case GameID.Opettajan_etakonsoli_V2:
                case GameID.GraphoLearn_Plus_English:
                case GameID.GraphoLearn_Plus_LukivaikeusTesti: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;
                        // GraphoLearn_Plus_LukivaikeusTesti allows local mode only where Unity's
                        // Application.isMobilePlatform is false, that is on desktop rather than
                        // mobile runtimes such as Android and iOS. The other two IDs never allow
                        // local mode.
                        if(gameID == GameID.GraphoLearn_Plus_LukivaikeusTesti) {
                            if (Application.isMobilePlatform) {
                                onlineSettings.AllowLocalMode = false;
                            } else {
                                onlineSettings.AllowLocalMode = true;
                            }
                        } else {
                            onlineSettings.AllowLocalMode = false;
                        }

                        soundSettings.DefaultMusicVolume = 0.3f;
                        soundSettings.DefaultEffectsVolume = 0.3f;

                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        uiSettings.showPlayerInfoMenu = true;

                        // With streamAdvanceRequirement set to 2, the STARS selector uses the same
                        // advance requirement here as in GraphoLearn_Plus_Finnish and
                        // GraphoLearn_Test_Start.
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                        levelSelection.streamAdvanceRequirement = 2;

                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                        shopSettings.showLockedItems = true;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;
                        // Coins are doubled, and the shop price multiplier set just after stays at
                        // 1, so rewards go further in the shop than in the mapping-test block.
                        rewardSettings.rewardCoinMultiplier = 2f;

                        shopSettings.shopPriceMultiplier = 1f;
                        generalSettings.SessionLevelTimeSeconds = 600L;

                        playerCreation.askPlayerResearchCode = true;
                        // The default PIN type is chosen here, unlike the house passcode used by
                        // the school-style editions.
                        playerCreation.PinSettingType = PINType.Default;

                        uiSettings.minButtonSizeCM = 0.9f;

                        // GraphoLearn_Test_Start uses the same "sound/ItemSounds" folder, while
                        // GraphoLearn_Plus_Finnish uses "sound".
                        generalSettings.defaultSoundFolder = "sound/ItemSounds";
                        uiSettings.instructorType = InstructorType.Starling;

                        rewardSettings.showFireworksReward = true;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;

                        // Assigned directly, unlike the mapping-test block, because no field is
                        // changed after construction.
                        researchSettings = new ResearchSettings() {
                            limitExtraActivitySeconds = 180f,//Default to 3 minutes
                        };

                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                        PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor(), true);
                    }
                    break;
                // Matches the V2 group with three differences: local mode is always off, players
                // can be renamed, and sounds come from "sound".
                case GameID.GraphoLearn_Plus_Finnish: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;
                        onlineSettings.AllowLocalMode = false;
                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        uiSettings.showPlayerInfoMenu = true;

                        soundSettings.DefaultMusicVolume = 0.3f;
                        soundSettings.DefaultEffectsVolume = 0.3f;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                        levelSelection.streamAdvanceRequirement = 2;

                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                        shopSettings.showLockedItems = true;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;
                        rewardSettings.rewardCoinMultiplier = 2f;

                        shopSettings.shopPriceMultiplier = 1f;
                        generalSettings.SessionLevelTimeSeconds = 600L;

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.Default;
                        playerCreation.allowRenamingPlayers = true;

                        uiSettings.minButtonSizeCM = 0.9f;

                        generalSettings.defaultSoundFolder = "sound";
                        uiSettings.instructorType = InstructorType.Starling;

                        rewardSettings.showFireworksReward = true;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;

                        researchSettings = new ResearchSettings() {
                            limitExtraActivitySeconds = 180f,//Default to 3 minutes
                        };

                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                        PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor(), true);
                    }
                    break;

                // This edition runs local-only. forceLocalModeOnly is true and in-game
                // registration is off while local mode stays allowed, and the edition never
                // expires because expirationDays is -1.
                case GameID.GraphoLearn_Test_Start: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = false;

                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.forceLocalModeOnly = true;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        generalSettings.expirationDays = -1;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                        levelSelection.streamAdvanceRequirement = 2;

                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                        shopSettings.showLockedItems = true;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;
                        rewardSettings.rewardCoinMultiplier = 2f;

                        shopSettings.shopPriceMultiplier = 1f;
                        generalSettings.SessionLevelTimeSeconds = 600L;

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.Default;

                        uiSettings.minButtonSizeCM = 0.9f;

                        generalSettings.defaultSoundFolder = "sound/ItemSounds";
                        uiSettings.instructorType = InstructorType.Starling;

                        rewardSettings.showFireworksReward = true;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;

                        researchSettings = new ResearchSettings() {
                            limitExtraActivitySeconds = 180f,//Default to 3 minutes
                        };

                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                        PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor(), true);

                    }
                    break;
                // This is the only edition that configures adaptive dimensions and calls Activate.
                // It is also the only one here that sets askPlayerResearchCode to false, so the
                // post-switch step leaves userEditableLevelQueue untouched for it.
                case GameID.GraphoLearn_NoSyllable: {

                        // A single extra card id is blacklisted here; the post-switch step calls
                        // BlacklistCardIDs again with the common pair of ids.
                        cardSettings.BlacklistCardIDs(new int[]{ 371354957 });

                        // Only DECORATION is cleared, so PLAY_TABLE stays available here, unlike
                        // in the other GraphoLearn editions.
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        shopSettings.shopPriceMultiplier = 1f;

                        // PassedLevelCountPercentage appears only in this edition; the rest use
                        // PassedLevelsPercentage or RandomAndFull, or keep the default.
                        shopSettings.progressType = ShopSettings.ProgressType.PassedLevelCountPercentage;
                        shopSettings.dynamicLimit = 1f;
                        shopSettings.passedLevelsTarget = 100f; //To force only 1 Entity to be unlocked

                        shopSettings.showLockedItems = false;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = true;

                        // This is the only edition that changes the reward for a new player, to 50
                        // with the "GoldTreasurePrefab" name.
                        newPlayerReward = new NewPlayerReward(50, "GoldTreasurePrefab");

                        uiSettings.showPlayerInfoMenu = true;
                        uiSettings.itemTextBraceReplacement1 = "<color=#850000>"; // brick red of adventuremap

                        textSettings.letterCase = ItemCase.Both;

                        // The chooser gets its pre-assessment stream name through a property. The
                        // selector below receives "Practice" and null for its second stream.
                        GeneralDimensionLevelChooser levelChooser = new GeneralDimensionLevelChooser();
                        levelChooser.preAssessmentStreamName = "Pre-Assessment";

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, "Practice", null, -1, false, levelChooser);

                        generalSettings.defaultSoundFolder = "sound";

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;
                        rewardSettings.rewardCoinMultiplier = 2f;

                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        generalSettings.defaultWaitAfterWrong = 2.0f;
                        generalSettings.SessionLevelTimeSeconds = 600L;

                        researchSettings = new ResearchSettings() {
                            limitExtraActivitySeconds = 180f, //Default to 3 minutes
                        };

                        uiSettings.instructorType = InstructorType.Starling;
                        uiSettings.minButtonSizeCM = 0.9f;

                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;

                        // With the research code off, the post-switch step never considers this
                        // edition for an editable level queue.
                        playerCreation.askPlayerResearchCode = false;
                        playerCreation.PinSettingType = PINType.Default;

                        // The provider is built with (false, false), the only such pair in the
                        // method, and the same three alert processors follow it.
                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(false, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                        PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor(), true);
                        PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor(), true);

                        // letter stream

                        dimensionSettings.generalDimensionContentRequirement = RequirementType.knowsCharacters;

                        // Using this setting to enable adding learned letters into level contents in letter stream.
                        dimensionSettings.generalDimensionShowLearnedLetters = true;

                        // When this limit is reached, player is transferred in letter-only mode (syllable contents and triggers disabled).
                        dimensionSettings.generalDimensionLettersOnlyLimit = 0.6f;



                        // syllable training stream

                        string[] trigger = new string[] { "SyllableTraining:" + "Syllable training 1" };

                        // The minimum chance for syllable content is set to 0.85 before the
                        // syllable training trigger and its limit are registered.
                        dimensionSettings.SetMinContentChance(ContentType.Syllables, 0.85f);
                        // The "syllable_training" trigger watches Letters with 0.6 and -1 and
                        // carries the one-element array of training level labels built just above.
                        DimensionTrigger dt = new DimensionTrigger("syllable_training", ContentType.Letters, 0.6f, -1, trigger);
                        dimensionSettings.AddDimensionTrigger(dt);
                        // The Syllables limit names its trigger through dt.name, so the limit
                        // stays linked to the trigger even if the trigger's string changes. A
                        // copied literal would not stay linked.
                        DimensionLimit dl = new DimensionLimit(ContentType.Syllables, 0, dt.name);
                        dimensionSettings.AddDimensionLimit(dl);


                        // read content

                        DimensionTrigger dt2 = new DimensionTrigger("words", ContentType.Syllables, 0.6f, -1);
                        // The words step follows the same pattern: the "words" trigger watches
                        // Syllables at 0.6, and a Words limit with 0 is keyed to that trigger's
                        // name.
                        dimensionSettings.AddDimensionTrigger(dt2);
                        DimensionLimit dl2 = new DimensionLimit(ContentType.Words, 0, dt2.name);
                        dimensionSettings.AddDimensionLimit(dl2);



                        // Minimal pairs Trigger and limit
                        string[] minimalPairTriggerNames = new string[2] {"diphtongs", "minimalPairs"};
                        // The demo level label is queued by the shared listener below when the
                        // minimal pair check passes.
                        string[] minimalPairDemoLevels = new string[1] { "Demo:Minimal pair demo 1" };
                        // The diphthong and minimal pair triggers pass -1 in the float slot and an
                        // integer (21 and 18), unlike the float thresholds above. Their names come
                        // from the shared array, so the listener check and the Words limit use
                        // exactly the same strings.
                        DimensionTrigger triggerDiphtongs = new DimensionTrigger(minimalPairTriggerNames[0], ContentType.Syllables, -1, 21);
                        // PlayerHandler.CurrentPlayer is read when the delegate runs, not when the
                        // settings load, so the delegate acts on whoever is playing at that
                        // moment. It adds the demo level to the queue only when
                        // CheckAdaptationTriggers over both names returns true.
                        DefaultDelegate triggerEnabledListener = delegate() {
                            if (PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(minimalPairTriggerNames)) {
                                PlayerHandler.CurrentPlayer.progress.AddRangeToList(ProgressID.levelQueue, minimalPairDemoLevels);
                            }
                        };
                        // One delegate instance is attached to both triggers, so the check runs
                        // each time either trigger becomes enabled.
                        triggerDiphtongs.AddTriggerEnabledListener(triggerEnabledListener);
                        dimensionSettings.AddDimensionTrigger(triggerDiphtongs);
                        DimensionTrigger triggerMinimalPairs = new DimensionTrigger(minimalPairTriggerNames[1], ContentType.Words, -1, 18);
                        triggerMinimalPairs.AddTriggerEnabledListener(triggerEnabledListener);
                        dimensionSettings.AddDimensionTrigger(triggerMinimalPairs);
                        // The Words limit with 19 is tied to both minimal pair trigger names
                        // through the same array the listener checks.
                        DimensionLimit limitMinimalPairsWords = new DimensionLimit(ContentType.Words, 19, minimalPairTriggerNames);
                        dimensionSettings.AddDimensionLimit(limitMinimalPairsWords);


                        // fluence stream

                        DimensionTrigger toFluency = new DimensionTrigger("FluencyContents", ContentType.Words, 1f, -1);
                        // This trigger watches Words at 1; its listener is attached after the
                        // trigger has been added to dimensionSettings.
                        dimensionSettings.AddDimensionTrigger(toFluency);

                        // When the fluency trigger fires, the listener moves the current player
                        // onto a different levels file and changes which content dimensions are
                        // active. The warning only marks the event in the Unity log.
                        toFluency.AddTriggerEnabledListener(delegate () {
                            Debug.LogWarning("Fluency trigger reached - contents should be changed");

                            string newContentPath = "levels/fluency_levels.txt";

                            // The new path is written to the player's progress under LevelsFile
                            // and to GameLevels.LevelsResourcePath before
                            // GameLevels.CreateInstance is called.
                            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LevelsFile, newContentPath);
                            GameLevels.LevelsResourcePath = newContentPath;
                            GameLevels.CreateInstance();

                            // After the switch, the item knowledge limit becomes 6, the Letters
                            // dimension is turned off, and Syllables and Words are turned on, so
                            // adaptation continues without letter content.
                            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.adaptationItemKnowledgeLimit, 6f);
                            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Letters, false);
                            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Syllables, true);
                            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Words, true);

                        });

                        // Activate is called once, after every trigger, limit and listener has
                        // been added; no other edition calls it.
                        dimensionSettings.Activate();
                    }
                break;
                // This edition uses the Pelican instructor and the DESK selector and clears only
                // the PLAY_TABLE cards. Of the logging flags it sets only fullLogs, so the rest
                // keep their defaults. DESK plus the research code gives it an editable level
                // queue after the switch.
                case GameID.Opettajan_etakonsoli: {

                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;

                        uiSettings.instructorType = InstructorType.Pelican;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK);

                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.Default;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;

                        logging.fullLogs = true;

                        generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                    }
                break;
                // Here the DESK selector with a research code also leads to an editable level
                // queue after the switch.
                case GameID.EkapeliMinipeli_AanneKirjainaanne: {

                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = false;

                        uiSettings.instructorType = InstructorType.Starling;

                        onlineSettings.allowIngameRegistration = true;
                        // Local mode is set only on mobile platforms, where it is forbidden; on
                        // desktop it keeps whatever OnlineSettings sets by default.
                        if (Application.isMobilePlatform) {
                            onlineSettings.AllowLocalMode = false;
                        }
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        generalSettings.expirationDays = -1;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK);

                        // Assigning NONE replaces the whole category set, unlike the bit clears
                        // used elsewhere, so no card category is available.
                        cardSettings.availableCardCategories = CardCategory.NONE;

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.HousePassCode;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                        // The sticker book button is hidden, but useStickerBook is untouched, so
                        // the post-switch "stickerbook" spawn still depends on the RewardSettings
                        // default.
                        uiSettings.showStickerBook = false;

                        rewardSettings.defaultReward = RewardType.Coins;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;

                        generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                        soundSettings.DefaultMusicVolume = 0.3f;
                        soundSettings.DefaultEffectsVolume = 0.3f;

                        uiSettings.askForParentalGate = true;
                        uiSettings.hidePlayerGroupDropdownInPlayerSelector = true;

                        // Only the stats provider is registered here; this edition adds no alert
                        // processors.
                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    }
                break;
                // Six IDs share this block. All of them use the adventure map with a research
                // code, so the post-switch step gives every one an editable level queue.
                case GameID.EkapeliMinipeli_Monilukutaito:
                case GameID.GraphoLearn_Minecraft:
                case GameID.GraphoLearn_Minecraft_demo:
                case GameID.GraphoLearn_Minecraft_Preop2:
                case GameID.GraphogameSwissGermanEducational:
                case GameID.GraphogameSwissGermanPrinotra: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;

                        uiSettings.instructorType = InstructorType.Starling;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        generalSettings.expirationDays = -1;

                        // One ReadAllLevelChooser is configured per ID below.
                        // GiveRandomLevelsAtEnd starts as true and is switched off for
                        // GraphoLearn_Minecraft, GraphoLearn_Minecraft_Preop2 and
                        // GraphogameSwissGermanPrinotra.
                        ReadAllLevelChooser levelChooser = new ReadAllLevelChooser();
                        levelChooser.GiveRandomLevelsAtEnd = true;

                        if (gameID == GameID.EkapeliMinipeli_Monilukutaito) {
                            // EkapeliMinipeli_Monilukutaito alone uses custom pretests, a
                            // "StoryRewards" story stream and the NewAvatar model.
                            levelChooser.UseCustomPretests = true;
                            levelChooser.StoryStreamName = "StoryRewards";
                            playerCreation.avatarModel = BaseAvatar.AvatarModelType.NewAvatar;
                        } else if (gameID == GameID.GraphoLearn_Minecraft || gameID == GameID.GraphoLearn_Minecraft_Preop2 || gameID == GameID.GraphogameSwissGermanPrinotra) {
                            // These three IDs turn off custom pretests, local mode and random
                            // levels at the end.
                            levelChooser.UseCustomPretests = false;
                            onlineSettings.AllowLocalMode = false;
                            levelChooser.GiveRandomLevelsAtEnd = false;
                        } else if (gameID == GameID.GraphoLearn_Minecraft_demo) {
                            // The demo forbids local mode only on mobile platforms; on desktop it
                            // keeps the local mode set at the top of the block.
                            levelChooser.UseCustomPretests = false;

                            if (Application.isMobilePlatform) {
                                onlineSettings.AllowLocalMode = false;
                            }
                        }

                        // GraphogameSwissGermanEducational gets its own SwissGermanLevelChooser,
                        // with ForceAllSupportLevels on and local mode off; the other five IDs get
                        // the ReadAllLevelChooser built above.
                        if(gameID == GameID.GraphogameSwissGermanEducational) {
                            SwissGermanLevelChooser swissLevelChooser = new SwissGermanLevelChooser();
                            swissLevelChooser.GiveRandomLevelsAtEnd = false;
                            swissLevelChooser.ForceAllSupportLevels = true;
                            onlineSettings.AllowLocalMode = false;
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, swissLevelChooser);
                        } else {
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, levelChooser);
                        }

                        // DECORATION is cleared with a bit clear and PETS is added with a bitwise
                        // or, leaving every other category as the constructor set it.
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);
                        cardSettings.availableCardCategories |= CardCategory.PETS;

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.HousePassCode;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;

                        uiSettings.itemTextBraceReplacement1 = "<color=#5AD6FFFF>";// something tealish blue

                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;
                        // EkapeliMinipeli_Monilukutaito overrides the Stars summary chosen just
                        // above with StarsWithAvatar.
                        if (gameID == GameID.EkapeliMinipeli_Monilukutaito) {
                            rewardSettings.levelSummary = LevelSummaryType.StarsWithAvatar;
                        }

                        generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                        soundSettings.DefaultMusicVolume = 0.3f;
                        soundSettings.DefaultEffectsVolume = 0.3f;

                        // Trace: GraphoLearn_Minecraft, GraphoLearn_Minecraft_Preop2,
                        // GraphogameSwissGermanEducational and GraphogameSwissGermanPrinotra get 60
                        // seconds per level and doubled prices. EkapeliMinipeli_Monilukutaito and
                        // GraphoLearn_Minecraft_demo get 120 seconds, a multiplier of 1, separate
                        // passed and failed rewards, a parental gate and a hidden group dropdown.
                        if (gameID == GameID.GraphoLearn_Minecraft || gameID == GameID.GraphoLearn_Minecraft_Preop2 || gameID == GameID.GraphogameSwissGermanEducational || gameID == GameID.GraphogameSwissGermanPrinotra) {
                            generalSettings.limitExtraActivitySecondsPerLevel = 60f;
                            shopSettings.shopPriceMultiplier = 2f;
                        } else {
                            generalSettings.limitExtraActivitySecondsPerLevel = 120f;
                            shopSettings.shopPriceMultiplier = 1f;

                            rewardSettings.separatePassedAndFailedRewards = true;

                            uiSettings.askForParentalGate = true;
                            uiSettings.hidePlayerGroupDropdownInPlayerSelector = true;
                        }

                        researchSettings = new ResearchSettings();

                        // The strict limit is set for the whole group, on top of the per-level
                        // seconds chosen above.
                        generalSettings.strictLimitExtraActivities = true;

                        // Free roaming starts restricted for all six IDs and is released again
                        // below for EkapeliMinipeli_Monilukutaito and
                        // GraphogameSwissGermanPrinotra. The "pets" spawn is added for all six.
                        adventureMapSettings.RestrictPlayerFreeRoaming = true;
                        adventureMapSettings.allowedRandomSpawns.Add("pets");

                        // Only the demo adds a "jukebox" spawn on top of "pets".
                        if (gameID == GameID.GraphoLearn_Minecraft_demo) {
                            adventureMapSettings.allowedRandomSpawns.Add("jukebox");
                        }

                        if (gameID == GameID.EkapeliMinipeli_Monilukutaito || gameID == GameID.GraphogameSwissGermanPrinotra) {
                            adventureMapSettings.RestrictPlayerFreeRoaming = false;
                        }

                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    }
                break;
                // The Swedish and Norwegian comprehension IDs share this block. They differ in
                // selector and rewards.
                case GameID.Comprehension_Swedish_Brirovex:
                case GameID.Comprehension_Norwegian_Brirovex: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = false;

                        uiSettings.instructorType = InstructorType.Starling;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        generalSettings.expirationDays = -1;

                        ReadAllLevelChooser levelChooser = new ReadAllLevelChooser();
                        levelChooser.UseCustomPretests = false;
                        levelChooser.GiveRandomLevelsAtEnd = false;
                        levelChooser.RepeatFailedLevelsAtEndOfStream = false;

                        // On mobile platforms local mode is forbidden; on desktop it stays allowed
                        // as set above.
                        if (Application.isMobilePlatform) {
                            onlineSettings.AllowLocalMode = false;
                        }

                        // Trace: the Swedish ID gets LIST and the Norwegian ID gets ADVENTURE_MAP.
                        // Both ask for a research code, but only the Norwegian one passes the
                        // selector check after the switch and gets an editable level queue.
                        levelSelection = new LevelSelectionSettings(gameID == GameID.Comprehension_Swedish_Brirovex ? LevelSelectorType.LIST : LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, levelChooser);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.HousePassCode;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        // The Swedish ID shows no reward and no level summary, and at most one
                        // star per level.
                        if (gameID == GameID.Comprehension_Swedish_Brirovex) {
                            rewardSettings.defaultReward = RewardType.None;
                            rewardSettings.levelSummary = LevelSummaryType.None;
                            rewardSettings.maxStarsForLevel = 1;
                        } else {
                            rewardSettings.levelSummary = LevelSummaryType.Stars;
                            rewardSettings.hideLevelSummaryDetails = true;

                            rewardSettings.defaultReward = RewardType.Coins;
                        }

                        uiSettings.itemTextBraceReplacement1 = "<color=#5AD6FFFF>";// something tealish blue

                        generalSettings.defaultSoundFolder = "sound/SoundGL";

                        soundSettings.DefaultMusicVolume = 0.3f;
                        soundSettings.DefaultEffectsVolume = 0.3f;

                        generalSettings.limitExtraActivitySecondsPerLevel = 60f;

                        researchSettings = new ResearchSettings();

                        generalSettings.strictLimitExtraActivities = true;

                        // With the sticker book off and NoShops chosen, neither the "stickerbook"
                        // nor the "multiple shops" spawn is added after the switch.
                        rewardSettings.useStickerBook = false;
                        shopSettings.shopSystem = ShopSettings.ShopSystemType.NoShops;

                        adventureMapSettings.RestrictPlayerFreeRoaming = true;

                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    }
                break;
                // This edition sets isGame to false, turns off both log levels and opens every
                // card category and feature by assigning ALL outright.
                case GameID.MiniGame_Data_Collection: {
                        textSettings.letterCase = ItemCase.Lower;

                        uiSettings.ShowFeedbackScreen = false;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST);

                        uiSettings.ScoreMeterType = ScoreMeterType.NONE;

                        rewardSettings.defaultReward = RewardType.Coins;

                        logging.miniLogs = false;
                        logging.fullLogs = false;

                        generalSettings.isGame = false;

                        cardSettings.availableCardCategories = CardCategory.ALL;
                        cardSettings.availableCardFeatures = CardFeature.ALL;
                    }
                break;
                // No letter case or level selection is set, so this edition runs on the
                // TextSettings and LevelSelectionSettings constructor defaults, with isGame false
                // and every card category and feature enabled.
                case GameID.Graphogame_runner_single_turn: {
                        uiSettings.ShowFeedbackScreen = false;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = false;
                        logging.fullLogs = false;

                        generalSettings.isGame = false;

                        cardSettings.availableCardCategories = CardCategory.ALL;
                        cardSettings.availableCardFeatures = CardFeature.ALL;
                    }
                break;
                // The letter case is left at the TextSettings default. The LIST selector means the
                // research code request does not give this edition an editable level queue.
                case GameID.Ekapeli_spl_test: {
                        uiSettings.ShowFeedbackScreen = true;

                        uiSettings.instructorType = InstructorType.Starling;

                        uiSettings.showIdInPlayerSelectorIfSameNames = true;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = false;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST);
                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.validatePlayerCode = false;

                        uiSettings.ScoreMeterType = ScoreMeterType.NONE;

                    }
                break;
                // This is the only edition that allows a test player. It also hides avatars in the
                // player selector, gives no reward and uses DESK, so the research code makes its
                // level queue editable.
                case GameID.EkapeliMinipeli_FIN_Reading: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;

                        uiSettings.instructorType = InstructorType.Starling;

                        uiSettings.showAvatarInPlayerSelector = false;

                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.AllowLocalMode = false;
                        onlineSettings.forceLocalModeOnly = false;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK);

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.Default;

                        playerCreation.allowTestPlayer = true;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                        uiSettings.showStickerBook = false;

                        uiSettings.showIdInPlayerSelectorIfSameNames = true;

                        rewardSettings.defaultReward = RewardType.None;

                        logging.fullLogs = true;
                        logging.sendLogs = true;

                        playerCreation.validatePlayerCode = false;

                        generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                    }
                break;
                // DESK is paired with MonilukutaitoLevelChooser and the Pelican instructor, with
                // no reward and the sticker book button hidden.
                case GameID.EkapeliMinipeli_GRE_Reading: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;

                        uiSettings.instructorType = InstructorType.Pelican;

                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.AllowLocalMode = false;
                        onlineSettings.forceLocalModeOnly = false;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK, null, null, -1, false, new MonilukutaitoLevelChooser());

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.Default;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                        uiSettings.showStickerBook = false;

                        uiSettings.showIdInPlayerSelectorIfSameNames = true;

                        rewardSettings.defaultReward = RewardType.None;

                        logging.fullLogs = true;
                        logging.sendLogs = true;

                        playerCreation.validatePlayerCode = false;

                        generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                    }
                break;
                // This edition matches Opettajan_etakonsoli except that it leaves the card
                // categories untouched.
                case GameID.EkapeliMinipeli_TackingETA: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = true;

                        uiSettings.instructorType = InstructorType.Pelican;

                        onlineSettings.allowIngameRegistration = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK);

                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.PinSettingType = PINType.Default;

                        uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        rewardSettings.defaultReward = RewardType.Coins;

                        logging.fullLogs = true;

                        generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                    }
                break;
                // Both IDs start on LIST with a 360-day expiration. Debug_demo then switches to
                // STARS, -1 expiration and a 1200 session limit, and asks for a research code.
                // Trace: neither ID gets an editable level queue, because SWE_Testi does not set
                // the research code and STARS is not one of the selectors the post-switch step
                // accepts.
                case GameID.Debug_demo:
                case GameID.EkapeliMinipeli_SWE_Testi: {

                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = false;

                        levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST);

                        rewardSettings.defaultReward = RewardType.CollectCoins;

                        generalSettings.expirationDays = 360;

                        logging.fullLogs = true;
                        logging.sendLogs = true;

                        shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                        adventureMapSettings.CollectibleGemsMultiplier = 1f;
                        shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;

                        uiSettings.askForParentalGate = true;

                        // Everything inside this branch applies only to Debug_demo;
                        // EkapeliMinipeli_SWE_Testi keeps the values set above.
                        if (gameID == GameID.Debug_demo) {
                            levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);

                            generalSettings.expirationDays = -1;

                            generalSettings.maxSessionTime = 1200f;
                            playerCreation.askPlayerResearchCode = true;
                            playerCreation.validatePlayerCode = false;

                            shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                            shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
                            generalSettings.SessionLevelTimeSeconds = 600L;

                            researchSettings = new ResearchSettings() {
                                limitExtraActivitySeconds = 180f,//Default to 3 minutes
                            };

                            soundSettings.DefaultMusicVolume = 0.5f;
                            soundSettings.DefaultEffectsVolume = 0.5f;

                            cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                            cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);
                        }
                    }
                break;
                // This is the only edition that validates the research code. Its adventure map
                // plus research code would make the level queue editable, but the post-switch step
                // resets that flag to false for this ID.
                case GameID.EkapeliMinipeli_SWE_Learn: {
                        textSettings.letterCase = ItemCase.Both;

                        uiSettings.ShowFeedbackScreen = false;

                        rewardSettings.defaultReward = RewardType.CollectCoins;

                        generalSettings.expirationDays = -1;

                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.forceLocalModeOnly = false;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;
                        logging.sendLogs = true;

                        shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                        shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;

                        uiSettings.askForParentalGate = true;

                        playerCreation.PinSettingType = PINType.HousePassCode;
                        playerCreation.askPlayerResearchCode = true;
                        playerCreation.validatePlayerCode = true;

                        soundSettings.DefaultMusicVolume = 0.5f;
                        soundSettings.DefaultEffectsVolume = 0.5f;

                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);
                        // Decoration and play table cards are removed and pets are added, the same
                        // card mix as the Minecraft group apart from PLAY_TABLE.
                        cardSettings.availableCardCategories |= CardCategory.PETS;

                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;

                        // The chooser keeps random levels at the end and turns off custom pretests
                        // before it is handed to the adventure map selector.
                        ReadAllLevelChooser levelChooser = new ReadAllLevelChooser();
                        levelChooser.GiveRandomLevelsAtEnd = true;
                        levelChooser.UseCustomPretests = false;
                        levelChooser.GiveRandomLevelsAtEnd = true;
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, levelChooser);

                        generalSettings.limitExtraActivitySecondsPerLevel = 120f;
                        shopSettings.shopPriceMultiplier = 1f;

                        researchSettings = new ResearchSettings();

                        generalSettings.strictLimitExtraActivities = true;

                        rewardSettings.separatePassedAndFailedRewards = true;

                        // Only the "pets" spawn is added here; free roaming stays at the
                        // AdventureMapSettings default.
                        adventureMapSettings.allowedRandomSpawns.Add("pets");

                        adventureMapSettings.CollectibleGemsMultiplier = 1f;

                        PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                        PlayerStatsProvider.showCorrectPercentageSorting = true;
                        PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    }
                break;
				// This edition uses the plain map with a ReadAllLevelChooser and a 360-day
				// expiration. It asks for a research code without validating it, so the
				// post-switch step makes its level queue editable.
				case GameID.DVCLLevel0: {
						textSettings.letterCase = ItemCase.Both;

						uiSettings.ShowFeedbackScreen = false;

						rewardSettings.defaultReward = RewardType.CollectCoins;

						generalSettings.expirationDays = 360;

						uiSettings.instructorType = InstructorType.Starling;

						onlineSettings.allowIngameRegistration = true;
						onlineSettings.AllowLocalMode = true;
						onlineSettings.forceLocalModeOnly = false;
						logging.miniLogs = true;
						logging.fullLogs = true;
						logging.sendLogsAfterEachLevel = true;
						logging.sendLogs = true;


						rewardSettings.levelSummary = LevelSummaryType.Stars;
						rewardSettings.hideLevelSummaryDetails = true;

						ReadAllLevelChooser levelChooser = new ReadAllLevelChooser();
						levelChooser.GiveRandomLevelsAtEnd = true;
						levelChooser.UseCustomPretests = false;
						levelChooser.GiveRandomLevelsAtEnd = true;
						levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, null, null, -1, false, levelChooser);

						shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
						adventureMapSettings.CollectibleGemsMultiplier = 1f;
						shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;

						uiSettings.askForParentalGate = true;

						playerCreation.askPlayerResearchCode = true;
						playerCreation.validatePlayerCode = false;

						soundSettings.DefaultMusicVolume = 0.5f;
						soundSettings.DefaultEffectsVolume = 0.5f;

						rewardSettings.separatePassedAndFailedRewards = true;

						cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

						PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
						PlayerStatsProvider.showCorrectPercentageSorting = true;
						PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
					}
					break;
                // This edition is loaded by a bare LoadSettings call. It shares most Ekapeli
                // values but hides the letter case setting, shows a Stars summary, turns the
                // sticker book off, doubles coins and uses GarravoLevelChooser with the 25-letter
                // list. It registers no progress listeners.
                case GameID.Ekapeli_vanha: {
                        generalSettings.isEkapeli = true;
                        uiSettings.ShowFeedbackScreen = true;
                        uiSettings.askForParentalGate = true;

                        textSettings.showPlayerLetterCaseSetting = false;
                        playerCreation.allowRenamingPlayers = true;

                        shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                        adventureMapSettings.CollectibleGemsMultiplier = 1f;
                        shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;

                        shopSettings.shopSystem = ShopSettings.ShopSystemType.MultipleShops;
                        shopSettings.showLockedItems = false;
                        onlineSettings.AllowLocalMode = true;
                        onlineSettings.allowIngameRegistration = true;
                        onlineSettings.forceLocalModeOnly = false;

                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;
                        rewardSettings.useStickerBook = false;
                        shopSettings.shopSystem = ShopSettings.ShopSystemType.MultipleShops;

                        textSettings.letterCase = ItemCase.Both;
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, new GarravoLevelChooser());
                        generalSettings.defaultSoundFolder = "sound";
                        generalSettings.letterScreenLetters = new string[] { "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R", "S", "T", "U", "V", "X", "Y", "Å", "Ä", "Ö" };
                        // Credits stay visible here, unlike DortaLix and SuomenKielenMuut.
                        uiSettings.creditsButtonEnabled = true;

                        uiSettings.ScoreMeterType = adaptation.ScoreMeterType.RADIAL;
                        uiSettings.showStickerBook = false;

                        rewardSettings.defaultReward = RewardType.Coins;
                        rewardSettings.rewardCoinMultiplier = 2f;

                        cardSettings.availableCardCategories &= ~(CardCategory.PLAY_TABLE);
                        cardSettings.availableCardCategories &= ~(CardCategory.DECORATION);

                        logging.sendLogs = true;
                        logging.miniLogs = true;
                        logging.fullLogs = true;
                        logging.sendLogsAfterEachLevel = true;

                        generalSettings.defaultWaitAfterWrong = 2.0f;
                    }
                break;
                // An unknown ID only logs an error, so LoadSettings still returns normally with
                // constructor defaults and the post-switch adjustments.
                default:
                    Debug.LogError("No settings for GameID " + gameID);
                break;
            }

            // As LaunchConfig's servers, dev_settings.ini's localServerPort points the update info
            // address at the stand-in servers on this machine.
            int localServerPort = new DevSettingsManager().LocalServerPort();
            if (localServerPort > 0) {
                onlineSettings.updateInfoURL = "http://127.0.0.1:" + localServerPort + "/updateinfo.xml";
            }

            // These spawns are derived after the switch so that they match each edition's final
            // shop system and sticker book choice. Adding them inside the cases would miss later
            // overrides.
            if(shopSettings.shopSystem == ShopSettings.ShopSystemType.MultipleShops) {
                adventureMapSettings.allowedRandomSpawns.Add("multiple shops");
            }
            if (rewardSettings.useStickerBook) {
                adventureMapSettings.allowedRandomSpawns.Add("stickerbook");
            }

            // Trace: an edition that asks for a research code and uses ADVENTURE_MAP, MAP or DESK
            // gets an editable level queue. STARS and LIST editions never get one here, and
            // editions that do not ask for the code keep the UISettings default.
            if (playerCreation.askPlayerResearchCode) {
                if (levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP || levelSelection.levelSelector == LevelSelectorType.MAP || levelSelection.levelSelector == LevelSelectorType.DESK) {
                    uiSettings.userEditableLevelQueue = true;
                }
                // EkapeliMinipeli_SWE_Learn would pass the check above; this reset must come after
                // it to keep that edition's queue fixed.
                if(gameID == GameID.EkapeliMinipeli_SWE_Learn) {
                    uiSettings.userEditableLevelQueue = false;
                }
            }

            // GraphoLearn_Minecraft, GraphoLearn_Minecraft_Preop2 and
            // GraphogameSwissGermanEducational get one pair of blacklisted card ids. Every other
            // ID, including an unknown one, GraphogameSwissGermanPrinotra and
            // GraphoLearn_Minecraft_demo, gets the other pair.
            if (gameID != GameID.GraphoLearn_Minecraft && gameID != GameID.GraphoLearn_Minecraft_Preop2 && gameID != GameID.GraphogameSwissGermanEducational) {
                cardSettings.BlacklistCardIDs(new int[] { -1402769698, 1148523824 });
            } else {
                cardSettings.BlacklistCardIDs(new int[] { 21630807, -975103854 });
            }
		}

    }
}
