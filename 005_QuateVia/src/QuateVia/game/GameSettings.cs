/*
 * Groups the game's configuration into one plain object per concern: cards, shop, online play,
 * logging, text, UI, sound, adventure map and general session options. Most values can be read by
 * anyone, but their setters are internal, so only code inside this assembly can change them after
 * construction. Some properties compute their value instead of storing it. The online flags
 * combine with forceLocalModeOnly, and the volume defaults read and write LocalSettingsManager
 * instead of this object. Constructors and field initializers set the defaults, and no value is
 * range-checked, so readers get whatever was assigned last.
 */
using System.Collections.Generic;
using Quatevia.levels;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.player.stats;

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
}
