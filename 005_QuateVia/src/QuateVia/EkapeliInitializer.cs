/*
 * Builds the global game state once, from whichever scene starts first. It sets platform flags,
 * loads the fixed game settings and creates the Ekapeli instance. For a game build it also sets up
 * servers, a logout listener and the game's singletons. Order matters: Ekapeli's Awake reads the
 * platform flags, and ModuleTime subscribes to the game instance's events only if that instance
 * already exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

using Random = UnityEngine.Random;
using QuateVia.user;
using QuateVia.connection;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.utils;
using QuateVia.files;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.adventuremap;

namespace QuateVia {
    /// <summary>
    /// Place to init stuff that depends on C# Reflection or other methods that might not be available on some platforms.
    /// 
    /// DO NOT REMOVE, *IMPORTANT* STUFF HAPPENS IN HERE!
    /// </summary>
    [DisallowMultipleComponent]
    public class EkapeliInitializer : MonoBehaviour {

        /// <summary>
        /// Does nothing in the SponsorScreen scene; any other scene runs Initialize.
        /// </summary>
        private void Awake() {
            if (SceneManager.GetActiveScene().name == "SponsorScreen") {
                Debug.Log("Ignoring EkapeliInitializer in SponsorScreen");
                return;
            }

            Initialize();
        }

        /// <summary>
        /// Returns at once when a game instance exists, so every scene can carry this component
        /// without repeating setup.
        /// </summary>
        public static void Initialize() {
            if (Game.Instance != null) {
                return;
            }

            Loom.Initialize();

            // All platforms have checkbox for this to be enabled
            // Having this true is often causing weird issues with multiple roots per one scene
            // Keep this false, if you want something alive during whole game, create .PersistentObject.CreateInstance()
            Application.runInBackground = false;

            // Initialize some global static stuff first
            var platform = Application.platform;
            // Set before Ekapeli.CreateInstance, whose Awake reads IsMobile and IsDebugBuild.
            Game.IsMobile = platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
            Game.IsDebugBuild = Debug.isDebugBuild;

            // Force game settings for standalone build
            const GameID gameId = GameID.Ekapeli_NEWADVENT;
            // Settings are always loaded for Ekapeli_NEWADVENT, whatever the launch configuration
            // says.
            game.GameSettings.LoadSettings(gameId);

            ResourceList.ForceInit();
            Ekapeli.CreateInstance();
            QualitySettings.vSyncCount = LocalSettingsManager.Instance.VSyncEnabled ? 1 : 0;

            // Only modules flagged mustHaveCurrentPlayer get a test player, and only when no
            // player is selected.
            var module = GameModule.FindModule();
            if (module != null && module.mustHaveCurrentPlayer) {
                if (PlayerHandler.CurrentPlayer == null) {
                    // In case scene was manually started from editor
                    PlayerHandler.SetTestPlayer();
                }
            }

            if (game.GameSettings.isGame) {

                GraphoServerConnection.InitServers(LaunchConfig.Instance.gameID);

                if (AuthServer.hasInstance) {
                    // The listener hands its work to Loom's main-thread queue, because Unity scene
                    // and object calls must run on the main thread. It does nothing once the game
                    // has exited, and it saves the adventure map before switching to LoginScreen.
                    AuthServer.Instance.logoutListener = delegate {
                        if (!Game.Exited) {
                            Loom.QueueOnMainThread(() => {
                                // Save adventure map since have to log user out
                                if (AdventureMapLevelSelector.HasInstance) {
                                    AdventureMapLevelSelector.Instance.Save();
                                }

                                Debug.LogWarning("Forcing user exit to LoginScreen");
                                Game.Instance.ActivateModule(SceneName.LoginScreen);
                            });
                        }
                    };
                }

                // Initialize internal memory
                ModuleTime.CreateInstance();
                game.CardsMap.ForceInit();
                game.WearableItems.ForceInit();
                PlayerPets.ForceInit();

                // The full game logger exists only when fullLogs is on, and it subscribes to game
                // events right after creation.
                if (game.GameSettings.logging.fullLogs) {
                    game.Logging.GameLogger.CreateInstance();
                    game.Logging.GameLogger.instance.SubscribeEvents();
                }
                
                GameLevels.CreateInstance();

                SoundEngine.CreateInstance();
                MusicEngine.CreateInstance();
                AutoPauseHandler.CreateInstance();
                PlayerDataSaver.CreateInstance();
            }
            
            // Cursor setup runs for every build, game or not.
            MouseCursorManager.Init();
        }
    }
}
