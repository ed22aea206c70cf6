/*
 * Keeps one session log for the selected player and, while a level runs, one level log, and sends
 * game, level, trial, pause and player events into them. SubscribeEvents must run after the Game,
 * GameHandler and PlayerHandler event sources exist. From then on, scene starts open the session,
 * level starts create and bind a level log under it, and level end or quit closes the logs. Every
 * write is skipped while its log is null, so calls made outside a session or level do nothing.
 * After each finished level the player's logs may be uploaded, depending on settings.
 */
using QuateVia.adaptation;
using QuateVia.connection;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.user;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace QuateVia.game.Logging
{
	/// <summary>
	/// Used as one shared object made by CreateInstance; the two log fields are all the state it
	/// keeps.
	/// </summary>
	public class GameLogger
	{
		public static GameLogger instance { get; private set; }

	    /// <summary>
	    /// Set from the first scene start or player selection until QuitSession; while it is null,
	    /// all session logging and every level start do nothing.
	    /// </summary>
	    private GameLog sessionLog;
		/// <summary>
		/// Non-null only between a level start inside a session and LevelEnded or QuitSession.
		/// </summary>
		private GameLog levelLog = null;

        public static void CreateInstance()
		{
			// Repeated calls keep the first object, so the logs and the event bindings stay on one
			// instance.
			if(instance == null)
			{
				instance = new GameLogger();
			}
		}

		/// <summary>
		/// Call once: each call adds every handler again, and each event would then be logged once
		/// per call.
		/// </summary>
		public void SubscribeEvents()
		{
            Game.Instance.SceneStartedEvent += StartScene;
            Game.Instance.SceneEndedEvent += EndScene;
            Game.Instance.QuitEvent += QuitGame;
            Game.Instance.PauseEvent += PauseGame;

            GameHandler.Instance.LevelStartEvent += LevelStarted;
			
			PlayerHandler.PlayerChangedEvent += PlayerChanged;

			// The active scene started before these handlers were attached, so its start is logged
			// here by hand.
			StartScene(SceneManager.GetActiveScene().name);
        }

		public void PlayerChanged()
		{
            if (PlayerHandler.IsPlayerSelected)
            {
                // No session is opened while the menu scene is current; StartScene opens one
                // later, at the next scene start with a player selected.
                if (Game.Instance != null && Game.Instance.CurrentSceneName != SceneName.Menu)
                {
                    StartSession();
                }
            }
			else
			{
				// Deselecting the player closes any level log and then the session log.
				QuitSession();
			}
		}

		public void LevelTimeOut()
		{
			if(levelLog != null)
			{
                levelLog.LogEvent(GameLogEventType.LevelTimeOut);
			}
        }

		public void TrialActive(Trial activeTrial, List<TrialItem> activeTrialItems)
		{
			if(levelLog != null)
			{
				levelLog.LogTrialValues(activeTrial, activeTrialItems);
			}
        }

		public void TrialEnding(TrialResult trialResult, int replayStimuliCount)
		{
			if(levelLog != null)
			{
				levelLog.EndTrial(trialResult, replayStimuliCount);
			}
        }

		public void TrialTimeOut()
		{
			if(levelLog != null)
			{
                levelLog.LogTrialEvent(GameLogEventType.TrialTimeOut);
			}
        }

		public void LevelStarted()
		{
			// Opens a new log for the level, tagged with the game, user and player IDs and the
			// research code; a current user and player must exist.
			var newLevelLog = GameLog.StartLog(GameLogType.Session, LaunchConfig.Instance.gameID, UserHandler.Instance.CurrentUser.UserID, PlayerHandler.CurrentPlayer.playerID, PlayerHandler.CurrentPlayer.ResearchCode);
            var level = GameHandler.Instance.CurrentLevel;
            
			LevelStarted(newLevelLog, level, true);
        }
        
		/// <summary>
		/// The given log is stored and started only while a session exists; otherwise it is neither
		/// stored nor started. With bindEvents true, the module, trial and item events fill the log
		/// by themselves; with false, the caller drives it.
		/// </summary>
		public void LevelStarted(GameLog levelLog, GameLevel level, bool bindEvents)
		{
            if (sessionLog != null)
			{
				this.levelLog = levelLog;
                levelLog.StartLevel(level);

				
				if(bindEvents)
                {
                    var module = GameModule.FindModule<BaseTrialGame>();
                    module.LevelResultEvent += LevelEnded;
                    module.LevelTimeOutEvent += LevelTimeOut;

					BaseTrialBehaviour trialBehaviour = module.trialBehaviour;
                    trialBehaviour.trialEvents.ItemsClickableEvent      += TrialItemsClickable;
                    trialBehaviour.trialEvents.TrialStartingEvent       += levelLog.StartTrial;
                    // These lambdas read module.activeTrial and module.trialResult when the event
                    // fires, not when it is bound, so they always see the current trial.
                    trialBehaviour.trialEvents.TrialActiveEvent         += () => TrialActive(module.activeTrial, trialBehaviour.activeTrialItems);
                    trialBehaviour.trialEvents.TrialEndingEvent         += () => TrialEnding(module.trialResult, module.ReplayedStimuliCountWithButtonClicks);
                    trialBehaviour.trialEvents.TrialTimeOutEvent        += TrialTimeOut;
                    trialBehaviour.trialEvents.TrialFinishedEvent       += levelLog.TrialFinished;

                    module.itemBehaviour.itemEvents.TrialSelectedEvent  += levelLog.ItemSelected;
                }
				
                // Stores the level log's file name in the session log so the two files can be
                // matched.
                sessionLog.LogEvent(GameLogEventType.LevelStart, new LogEventParameter("LevelLog", levelLog.GetLogFileName()));
			}
		}

		public void LevelEnded(LevelResult result, List<LogEventParameter> levelResultParams)
		{
			if(levelLog != null)
			{
				// Adds the result to the caller's list, so the caller's list is changed.
				levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult, result));
				levelLog.EndLevel(levelResultParams);
				// EndLevel writes the level end and EndLog closes the log; clearing levelLog makes
				// later trial calls do nothing.
				levelLog.EndLog();
				levelLog = null;

                // Upload runs only when sending is on, servers are in use, log server settings
                // exist and per-level sending is chosen; all four must hold.
                if (GameSettings.logging.sendLogs && GameSettings.onlineSettings.useServers && LaunchConfig.Instance.LogServerSettings != null && GameSettings.logging.sendLogsAfterEachLevel)
                {
                    LogServer.Instance.SendPlayerLogs(UserHandler.Instance.CurrentUser, PlayerHandler.CurrentPlayer, false, LogsSent);
                }
            }
        }

		private void LogsSent(GraphoStatusCode result, User user, Player player) 
		{

		}

		public void StartScene(string sceneName)
		{
            // Ignored while no player is selected; otherwise a session is opened first if needed,
            // so every scene start lands in a session log.
            if (PlayerHandler.IsPlayerSelected)
			{
				if(sessionLog == null)
				{
					StartSession();
				}
				sessionLog.StartScene(sceneName);
			}
		}

        public GameLog CreateSession(long userID, Player player)
        {
            return CreateSession(userID, player.playerID, player.ResearchCode);
        }

        /// <summary>
        /// Replaces the sessionLog reference with a new log and returns it; StartSession checks for
        /// an existing session first, but this method does not.
        /// </summary>
        public GameLog CreateSession(long userID, long playerID, string additionalInfo = "")
        {
            sessionLog = GameLog.StartLog(GameLogType.Session, LaunchConfig.Instance.gameID, userID, playerID, additionalInfo);
            return sessionLog;
        }

		public void EndScene()
		{
            if (sessionLog != null)
			{
				sessionLog.EndScene();
				// Saves the session log locally at every scene end.
				sessionLog.SaveLocally(true);
			}
        }

		public void StartSession()
		{
			if(sessionLog == null)
			{
                CreateSession(UserHandler.Instance.CurrentUser.UserID, PlayerHandler.CurrentPlayer);
			}
        }

		public void QuitGame()
		{
			// The order matters: the scene is ended and the level gets Quit and AppQuit results
			// before QuitSession logs Quit and closes both logs.
			if(sessionLog != null)
            {
                sessionLog.EndScene();
            }

            if (levelLog != null)
			{
				var param = new List<LogEventParameter>(2);
				param.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelResult, LevelResult.Quit));
                param.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.AppQuit));
                levelLog.EndLevel(param);
            }

			QuitSession();
        }

		public void QuitSession()
		{
			if(levelLog != null)
			{
                levelLog.LogEvent(GameLogEventType.Quit);
                levelLog.EndLog();
                levelLog = null;
            }

            if (sessionLog != null)
            {
				sessionLog.LogEvent(GameLogEventType.Quit);
				sessionLog.EndLog();
                sessionLog = null;
			}
        }

		public void PauseGame(bool pauseStatus, PauseCause cause)
		{
			// Both logs get the same cause parameter, so the session and level entries for one
			// pause match.
			LogEventParameter causeParam = new LogEventParameter("cause", cause.ToString());

            if (pauseStatus)
			{

				if(sessionLog != null)
				{
					sessionLog.LogEvent(GameLogEventType.PauseStart, causeParam);
                }
				
				if(levelLog != null)
				{
					levelLog.LogEvent(GameLogEventType.PauseStart, causeParam);
				}
			}
			else
			{
				if(sessionLog != null)
                {
                    sessionLog.LogEvent(GameLogEventType.PauseEnd, causeParam);
                }

                if (levelLog != null)
                {
                    levelLog.LogEvent(GameLogEventType.PauseEnd, causeParam);
                }
            }
        }

        public void LogTrialParameters(params LogEventParameter[] parameters)
		{
			// The cast picks the IList overload; without it the array would bind to this params
			// method again and it would call itself forever.
			LogTrialParameters(parameters as IList<LogEventParameter>);
        }


		public void LogTrialParameters(IList<LogEventParameter> parameters)
		{
            if (levelLog != null)
            {
                levelLog.LogTrialParameters(parameters);                
            }
        }

		public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters)
		{
            if (levelLog != null)
            {
                levelLog.LogTrialEvent(eventType, parameters);                
            }
        }

		public void LogTrialEvent(GameLogEventType eventType, List<LogEventParameter> parameters)
		{
            if (levelLog != null)
            {
                levelLog.LogTrialEvent(eventType, parameters);                
            }
        }

		public void LogLevelEvent(GameLogEventType eventType, params LogEventParameter[] parameters)
		{
            if (levelLog != null)
			{
				levelLog.LogEvent(eventType, parameters);
			}
		}

		public void LogLevelEvent(GameLogEventType eventType, List<LogEventParameter> parameters)
		{
            if (levelLog != null)
			{
				levelLog.LogEvent(eventType, parameters);
			}
		}

		/// <summary>
		/// Attempt to add a parameter to a previously logged event.
		/// </summary>
		/// <param name="eventType">Event type.</param>
		/// <param name="eventParam">Event parameter.</param>
		/// <param name="timeStamp">Default -1 to attempt adding parameter to previous event of the same type;
		/// otherwise attempt adding parameter to the previous event of the same type that has the given timestamp.</param>
		/// <returns>Always <c>false</c>.</returns>
		public bool AddLevelEventParameter(GameLogEventType eventType, LogEventParameter eventParam, long timeStamp = -1)
		{
			if (levelLog != null) {
				// attempt to add parameter to previously logged log event
				levelLog.AddParameterToExistingEvent(eventType, eventParam, timeStamp);
			}
			return false;
		}

		/// <summary>
		/// Session parameters function. Used to log events that occur on
		/// Session scope, rather than Level scope.
		/// </summary>
		/// <param name="eventType">Event type.</param>
		/// <param name="parameters">Event parameters.</param>
		public void LogSessionEvent(GameLogEventType eventType, params LogEventParameter[] parameters)
		{
            if (sessionLog != null)
			{
				sessionLog.LogEvent(eventType, parameters);
			}
		}

		public void TrialItemsClickable(bool value)
		{
            if (levelLog != null)
            {
                // true is logged as InputAllowed and false as InputDenied, as a trial event.
                GameLogEventType logEvent = value ? GameLogEventType.InputAllowed : GameLogEventType.InputDenied;
                levelLog.LogTrialEvent(logEvent);
            }
        }

		public bool IsSessionActive()
		{
			// True from session creation until QuitSession clears it.
			return sessionLog != null;
		}

		public void AddExtraFileToLevelLog(FileInfo file)
		{
            if (levelLog != null)
			{
                levelLog.AddExtraFile(file);
			}
		}
    }
}
