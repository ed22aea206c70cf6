/*
 * Holds the options that govern creating and picking players in a session: the PIN asked at start,
 * the scene a new player first plays, the avatar model, whether a research code is asked, and
 * whether renaming and the test player are allowed. Public fields can be set by any code, while
 * properties with internal setters can only be changed inside this assembly.
 */
using QuateVia.avatar;
using QuateVia.player;

namespace Graphogame.levels
{

	/// <summary>
	/// Contains the player creation settings for a GraphoGame session
	/// </summary>
	public class PlayerCreationSettings
	{
		/// <summary>
		/// The type of PIN code user needs to enter when game starts
		/// </summary>
		public PINType PinSettingType
		{
			get { return _pinSettingType; }
			internal set { _pinSettingType = value; }
		}
		PINType _pinSettingType = PINType.None;

		/// <summary>
		/// Scene in which new players are played for the first time (player creation scene)
		/// </summary>
		public SceneName playerCreationScene = SceneName.FirstPlayerSetup;

		/// <summary>
		/// Should the validation of a test player be checked by the game or is this checked elsewhere (leave this always true unless you really need to change it).
		/// Used by Game, leave this true always in your game.
		/// </summary>
		internal bool validatePlayerCode = true;

		/// <summary>
		/// The avatar model to use for the game
		/// </summary>
		public BaseAvatar.AvatarModelType avatarModel = BaseAvatar.AvatarModelType.LegacyAvatar;

		/// <summary>
		/// Set to true to ask the player's research group code in the player creation
		/// </summary>
		public bool askPlayerResearchCode = false;

		/// <summary>
		/// Whether player can rename his/her profile. Used in the player selection scene.
		/// </summary>
		public bool allowRenamingPlayers { get; internal set; }

		/// <summary>
		/// Whether test player is available.
		/// </summary>
		public bool allowTestPlayer
		{
			get { return _allowTestPlayer; }
			internal set { _allowTestPlayer = value; }
		}

		/// <summary>
		/// The test player is off by default, as is allowRenamingPlayers, which keeps the default
		/// false of an auto property.
		/// </summary>
		private bool _allowTestPlayer = false;

		public PlayerCreationSettings ()
		{
		}
	}
}
