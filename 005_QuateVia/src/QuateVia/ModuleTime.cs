/*
 * Measures the time played in each scene apart from the time paused, using stopwatches driven by
 * the game's scene-start, scene-end and pause events. When a scene ends, the played milliseconds
 * go to the player's session totals and to the per-module analysis data. They also go to the level
 * play time when a trial game is running. A separate stopwatch holds only the length of the latest
 * pause, which the game reads on resume to decide on auto logout.
 */
using System;
using System.Diagnostics;
using QuateVia.GraphoTools;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine.SceneManagement;

namespace QuateVia {
    /// <summary>
    /// Tracks game time in modules separately from play time.<br/>
    /// This is so that game time can be small and not include loading times etc.<br/>
    /// Also keeps track of session time. SessionUI uses this.
    /// </summary>
    public class ModuleTime {

        /// <summary>
        /// Set once by CreateInstance; stays null until then.
        /// </summary>
        public static ModuleTime instance { get; private set; }

        private bool hasPlayer;
        private Player currentPlayer;
        private string currentModule;

        /// <summary>
        /// moduleWatch runs while the game is unpaused in a scene, and pauseWatch while it is
        /// paused. latestPauseWatch restarts at each pause and stops on resume, and it is not reset
        /// between scenes.
        /// </summary>
        private Stopwatch moduleWatch = new Stopwatch();
        private Stopwatch pauseWatch = new Stopwatch();
        private Stopwatch latestPauseWatch = new Stopwatch();

        public long currentModuleStartTimeUnix { get; private set; }

        public static void CreateInstance() {
            if (instance == null) {
                instance = new ModuleTime();
            }
        }

        /// <summary>
        /// Subscribes only if a game instance exists, then starts timing the active scene at once,
        /// so time before the first scene event is counted.
        /// </summary>
        private ModuleTime() {
            if (Game.Instance != null) {
                Game.Instance.SceneStartedEvent += StartModule;
                Game.Instance.SceneEndedEvent += EndModule;
                Game.Instance.PauseEvent += PauseListener;
            }
            StartModule(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Records the player present at start, and a null module means no player. Both scene
        /// watches reset, and the one matching the current pause state starts.
        /// </summary>
        public void StartModule(string module) {
            currentModule = module;
            currentModuleStartTimeUnix = DateTime.UtcNow.UnixTimeStampMilliSeconds();
            if (module == null) {
                currentPlayer = null;
            }
            else {
                currentPlayer = PlayerHandler.CurrentPlayer;
            }

            hasPlayer = currentPlayer != null;

            pauseWatch.Reset();
            moduleWatch.Reset();

            if (Game.Paused) {
                pauseWatch.Start();
            }
            else {
                moduleWatch.Start();
            }
        }

        /// <summary>
        /// Stops both watches before flushing so the flushed value is final, then forgets the
        /// player.
        /// </summary>
        public void EndModule() {
            moduleWatch.Stop();
            pauseWatch.Stop();

            FlushModuleTime();

            currentPlayer = null;
            hasPlayer = false;
        }

        public TimeSpan elapsedModuleTime => moduleWatch.Elapsed;
        public TimeSpan elapsedPauseTime => pauseWatch.Elapsed;

        public TimeSpan latestPauseTime => latestPauseWatch.Elapsed;

        /// <summary>
        /// Adds played time only when a player was present at scene start and some time has
        /// elapsed. For example, 90.5 s becomes 90500 ms, which is added to session play time, to
        /// session level play time if a trial game module is found, and to the module's analysis
        /// time.
        /// </summary>
        private void FlushModuleTime() {
            if (hasPlayer) {
                var timeInModule = elapsedModuleTime;

                if (timeInModule.Ticks > 0) {
                    if (currentPlayer != null) {
                        var elapsedMS = (long)moduleWatch.Elapsed.TotalMilliseconds;

                        ErrorLog.LogWithoutConsole(
                            $"Module time for player {currentPlayer.playerID} in module {currentModule} is {elapsedModuleTime.TotalSeconds:0.000} -> {elapsedMS}");

                        // Playtime is only counted during level gameplay (including level loading time)
                        if (GameModule.FindModule<BaseTrialGame>() != null) {
                            PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime(elapsedMS);
                        }
                        
                        PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime(elapsedMS);
                        currentPlayer.analysisData.IncreaseModuleTime(currentModule, elapsedMS);

                        ErrorLog.LogWithoutConsole("Session play time: " + TimeUnits.MSToMinSecStr(PlayerHandler.CurrentPlayerSessionTimes.sessionTotalPlayTimeMS));

                        ErrorLog.LogWithoutConsole("Total play time: " + currentPlayer.analysisData.TotalGameTimeSeconds);
                    }
                    else {
                        UnityEngine.Debug.LogWarning("Current player is null!");
                    }
                }
            }
        }

        /// <summary>
        /// Pausing stops module time and restarts the latest-pause measure from zero. Resuming
        /// stops both pause watches and continues module time.
        /// </summary>
        private void PauseListener(bool value, PauseCause cause) {
            if (value) {
                moduleWatch.Stop();
                pauseWatch.Start();
                latestPauseWatch.Reset();
                latestPauseWatch.Start();
            }
            else {
                latestPauseWatch.Stop();
                pauseWatch.Stop();
                moduleWatch.Start();
            }
        }

    }
}
