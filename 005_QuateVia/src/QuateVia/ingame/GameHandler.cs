/*
 * Drives the start and end of levels through one shared instance made by CreateInstance.
 * StartLevel records the player's previous best result, then StartLevelInternal plays a demo first
 * when the level has one: the demo becomes CurrentLevel and the level itself waits in nextLevel.
 * When LevelFinished runs, a waiting level is started next; otherwise the queued module scenes run
 * in order, falling back to the default level selector. CancelLevel and LevelFinished both add the
 * elapsed module time to the player's data first.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using System;
using System.Collections.Generic;

namespace QuateVia.ingame
{
	/// <summary>
	/// Contains last finished level information to be used for e.g. level selector animations so they know what level
	/// to animate and whether the player got a fast time or not.
	/// </summary>
	public class LastFinishedLevelInfo
	{
		/// <summary>
		/// Gets the previous best level result. NOTE! Might be null!
		/// </summary>
		public ProtoPlayedLevelResult previousBestResult 			= null;

		/// <summary>
		/// Gets the name of the level.
		/// </summary>
		public string levelName 									= null;
	}

	public class GameHandler
	{
        /// <summary>
        /// Adaptation created for the current level
        /// </summary>
        public AdaptationBase adaptation;

        public static GameHandler Instance
        {
            get;
            private set;
        }

        public GameLevel CurrentLevel
        {
            get;
            private set;
        }

        /// <summary>
        /// First in, first out: StartNextModule always takes index 0.
        /// </summary>
        public List<SceneName> queuedModules = new List<SceneName>();

        /// <summary>
        /// Level to start once the current demo finishes. DemoParser also consumes demo entries
        /// from it, so several demos can run one after another before the level.
        /// </summary>
        private GameLevel nextLevel;
        /// <summary>
        /// Set by StartLevel and handed out once by UseLastFinishedLevelInfo. Starting a waiting
        /// level from LevelFinished does not replace it, so it keeps describing the level the
        /// player chose.
        /// </summary>
        private LastFinishedLevelInfo lastFinishedLevelInfo;

        #region Statics

        internal static void CreateInstance()
        {
            Instance = new GameHandler();
        }

		#endregion

		#region Events

		private event DefaultDelegate _levelStartEvent = null;
		/// <summary>
		/// Event for when a game level is started
		/// </summary>
		public event DefaultDelegate LevelStartEvent
		{
			add { _levelStartEvent = DelegateHelper.RegisterEvent(_levelStartEvent, value); }
			remove { _levelStartEvent -= value; }
		}

		#endregion

		#region Level Functions

		public void InitLevel(GameLevel levelUnit)
		{
			CurrentLevel = levelUnit;

            // The adaptation is recreated for every level, demos included, and StartLevelInternal
            // reads the module scene from it.
            adaptation = AdaptationBase.CreateAdaptationInstance(CurrentLevel);
		}

        /// <summary>
        /// Starts a level. This also resets the lastFinishedInfo and records the previously best result
        /// that can be used to e.g. animate the level selector.
        /// </summary>
        /// <param name="levelUnit"></param>
        /// <returns></returns>
        public bool StartLevel(GameLevel levelUnit)
		{
            lastFinishedLevelInfo = new LastFinishedLevelInfo();

            lastFinishedLevelInfo.levelName = levelUnit.FullName;
            // Read before the level is played, so it reflects only earlier results; it can be
            // null.
            lastFinishedLevelInfo.previousBestResult = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(lastFinishedLevelInfo.levelName, false);

			return StartLevelInternal(levelUnit);
		}

		/// <summary>
		/// Plays a demo first if the level has one, initializes the level and activates the scene of its module.
		/// </summary>
		/// <param name="levelUnit"> Level to start </param>
		public bool StartLevelInternal(GameLevel levelUnit)
		{
            // Demo parsing runs outside the try block, so a malformed demo sequence or a missing
            // demo throws to the caller instead of returning false.
            if (levelUnit.settings.demoSettings.HasDemo)
            {
                nextLevel = levelUnit.DeepCopy();
                levelUnit = DemoParser.GetDemoLevel(ref nextLevel);
            }

            try
            {
                // If a step below throws, CurrentLevel and adaptation may already refer to the new
                // level even though no scene was activated. The error is then logged and false
                // returned.
                InitLevel(levelUnit);

                SceneName scene = adaptation.GetLevelModule().GetGameModuleScene();
                Game.Instance.ActivateModule(scene, false);

                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Error starting level: " + levelUnit.FullName);
                UnityEngine.Debug.LogException(e);
                return false;
            }
		}

		/// <summary>
		/// Called when the current game is cancelled.
		/// Updates the level time, processes the player data and clears the level state.
		/// </summary>
		protected internal void CancelLevel()
		{
			UpdateLevelTime();
            GameSettings.PlayerDataProcessor.ProcessPlayerData(PlayerHandler.CurrentPlayer);

            lastFinishedLevelInfo = null;
            nextLevel = null;
            CurrentLevel = null;
		}

		/// <summary>
		/// Called when a level is finished.
		/// Starts the level following a demo, or else the next queued module.
		/// </summary>
		protected internal void LevelFinished(SceneName nextModule = SceneName.MainMenu)
		{
			UpdateLevelTime();
            PlayerHandler.CurrentPlayer.UpdateProgressOverviewTimes();

            CurrentLevel = null;

            // A waiting level takes priority and nextModule is then ignored. nextLevel is cleared
            // before the call because StartLevelInternal may set it again for another demo.
            if (nextLevel != null)
            {
                var levelUnit = this.nextLevel;
                this.nextLevel = null;
                StartLevelInternal(levelUnit);
            }
            else
            {
                // MainMenu and None (a reward with no scene of its own) mean there is nothing to
                // queue, since StartNextModule already maps an empty choice to the level selector.
                if (nextModule != SceneName.MainMenu && nextModule != SceneName.None)
                    QueueModule(nextModule);

                StartNextModule();
            }
		}

		#endregion

		#region Utilitity

		private void UpdateLevelTime()
		{
			// The int cast drops any fraction of a millisecond.
			PlayerHandler.CurrentPlayer.analysisData.IncreaseLevelTime((int)ModuleTime.instance.elapsedModuleTime.TotalMilliseconds);
		}

        public void QueueModule(SceneName nextModule)
        {
            queuedModules.Add(nextModule);
        }

        public void StartNextModule()
        {
            SceneName nextModule = SceneName.MainMenu;

            if (queuedModules.Count > 0)
            {
                nextModule = queuedModules[0];
                queuedModules.RemoveAt(0);
            }

            // MainMenu is never activated from here. With an empty queue or a queued MainMenu, the
            // default level selector opens instead.
            if (nextModule == SceneName.MainMenu)
                nextModule = BaseLevelSelector.DefaultLevelSelectorType;

            Game.Instance.ActivateModule(nextModule, false);
        }

		#endregion

		#region Internals

		internal void CallLevelStartedEvent()
		{
			if (_levelStartEvent != null) _levelStartEvent();
		}

		internal LastFinishedLevelInfo UseLastFinishedLevelInfo()
		{
			// Reading clears the field, so only the first caller gets the info. Later callers get
			// null until the next StartLevel.
			var ret = this.lastFinishedLevelInfo;
			this.lastFinishedLevelInfo = null;
			return ret;
		}

		#endregion
	}
}
