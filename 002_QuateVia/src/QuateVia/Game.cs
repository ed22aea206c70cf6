/*
 * Abstract base MonoBehaviour for the game's single controller. A subclass sets _instance and
 * gameState, implements ActivateModule to switch scenes, and calls the protected Invoke methods to
 * raise scene, quit and pause events. Pausing is static and global: SetPaused flips the instance
 * flag, records the cause, notifies listeners and sets Unity's time scale to 0 or back to
 * TimeScale. Setting Exited fires the quit event and drops the instance and persistent object, and
 * from then on Paused reports true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

namespace QuateVia {

	[DisallowMultipleComponent]
	public abstract class Game : MonoBehaviour {

		public delegate void SceneStartedDelegate(string moduleName);
		public delegate void PauseDelegate(bool pauseValue, PauseCause cause);

		/// <summary>
		/// Not assigned in this class. SetPaused dereferences it, so it must be non-null whenever
		/// the game has not exited.
		/// </summary>
		protected static Game _instance;
		protected ErrorLog errorLogger;

		protected enum GameState {
			NONE = 0,
			INITIALIZED,
			RUNNING,
			LOADING_MODULE,
			EXITED
		}
		/// <summary>
		/// Static, so it is shared by every Game; the Exited setter only ever moves it to EXITED.
		/// </summary>
		protected static GameState gameState = GameState.NONE;
		private bool _paused;
		protected SceneName _currentSceneName;
		public bool IsLoadingNextModule {
			get {
				return gameState == GameState.LOADING_MODULE;
			}
		}

		public static Game Instance {
			get {
				return _instance;
			}
		}
		public static bool IsDebugBuild { get; set; }
		public static bool IsMobile { get; set; }
		/// <summary>
		/// Read once, when the class is first initialised.
		/// </summary>
		private static int _processorCount = SystemInfo.processorCount;
		public static int processorCount {
			get {
				return _processorCount;
			}
		}

		/// <summary>
		/// The speed restored on unpause; changing it does not touch Time.timeScale until the next
		/// unpause.
		/// </summary>
		private static float _timeScale = 1f;
		public static float TimeScale {
			get {
				return _timeScale;
			}
			protected set {
				_timeScale = value;
			}
		}

		private event SceneStartedDelegate _sceneStartedEvent;
		public event SceneStartedDelegate SceneStartedEvent {
			add {
				_sceneStartedEvent = DelegateHelper.RegisterEvent(_sceneStartedEvent, value);
			}
			remove {
				_sceneStartedEvent -= value;
			}
		}
		protected void InvokeSceneStarted(string scene) {
			if(_sceneStartedEvent != null) {
				_sceneStartedEvent(scene);
			}
		}

		private event DefaultDelegate _sceneEndedEvent;
		public event DefaultDelegate SceneEndedEvent {
			add {
				_sceneEndedEvent = DelegateHelper.RegisterEvent(_sceneEndedEvent, value);
			}
			remove {
				_sceneEndedEvent -= value;
			}
		}
		protected void InvokeSceneEnded() {
			if(_sceneEndedEvent != null) {
				_sceneEndedEvent();
			}
		}

		private event DefaultDelegate _quitEvent;
		public event DefaultDelegate QuitEvent {
			add {
				_quitEvent = DelegateHelper.RegisterEvent(_quitEvent, value);
			}
			remove {
				_quitEvent -= value;
			}
		}
		/// <summary>
		/// Only the quit event catches listener exceptions, so a throwing handler cannot stop
		/// Exited from clearing the instance and persistent object, though later handlers in the
		/// list are skipped.
		/// </summary>
		protected void InvokeQuitEvent() {
			if(_quitEvent != null) {
				try {
					_quitEvent();
				}
				catch(Exception e) {
					Debug.LogException(e);
				}
			}
		}
		
		private event PauseDelegate _pauseEvent;
		public event PauseDelegate PauseEvent {
			add {
				_pauseEvent = DelegateHelper.RegisterEvent(_pauseEvent, value);
			}
			remove {
				_pauseEvent -= value;
			}
		}
		protected void InvokePauseEvent() {
			if(_pauseEvent != null) {
				// pauseCause is stored only when pausing, so on unpause listeners still receive
				// the cause of the last pause.
				_pauseEvent(_paused, pauseCause);
			}
		}
		
		public PauseCause pauseCause { get; private set; }
		
		public static bool Paused {
			get {
				if(Exited || _instance == null) {
					return true;
				}
				return _instance._paused;
			}
		}
		
		public static void SetPaused(bool value, PauseCause cause) {
			if(Exited) {
				return;
			}
			ErrorLog.LogWithoutConsole(string.Format("Pause {0}, cause: {1}, was {2}", value, cause, _instance._paused));
			// Repeating the current value does nothing, so neither the cause nor the time scale
			// changes. For example, SetPaused(true, system) followed by SetPaused(false, other)
			// notifies listeners with (false, system).
			if(_instance._paused != value) {
				_instance._paused = value;
				if(value) {
					_instance.pauseCause = cause;
				}
				_instance.InvokePauseEvent();
				if(_instance._paused) {
					Time.timeScale = 0;
				}
				else {
					Time.timeScale = TimeScale;
				}
			}
		}
		
		protected virtual void OnApplicationPause(bool pauseStatus) {
			if(pauseStatus == _paused) {
				return;
			}
			if(pauseStatus) {
				Game.SetPaused(true, PauseCause.system);
			}
			else {
				// Returning to the app unpauses only if the system caused the pause, so a pause
				// made in game stays in effect.
				if(pauseCause == PauseCause.system) {
					Game.SetPaused(false, PauseCause.system);
				}
			}
		}
		
		public abstract void ActivateModule(SceneName moduleType, bool force = false);

		public SceneName CurrentSceneName {
			get {
				// The first loaded scene whose name parses as a SceneName is cached. While the
				// cache holds none, every read searches again.
				if(_currentSceneName != SceneName.none) {
					return _currentSceneName;
				}
				string sceneName = null;
				for(int i = 0; i < SceneManager.sceneCount; i++) {
					Scene scene = SceneManager.GetSceneAt(i);
					sceneName = scene.name;
					SceneName modName;
					try {
						modName = (SceneName) Enum.Parse(typeof(SceneName), sceneName);
						_currentSceneName = modName;
						return _currentSceneName;
					}
					catch {
						continue;
					}
				}
				if(SceneManager.sceneCount == 1) {
					Debug.LogError(string.Format("{0} does not have a SceneName value", SceneManager.GetActiveScene().name));
				}
				else {
					Debug.LogError(string.Format("None of the active scenes have a SceneName value - active scene is {0}", SceneManager.GetActiveScene().name));
				}
				return SceneName.none;
			}
			protected set {
				_currentSceneName = value;
			}
		}

		public SceneName PreviousModule { get; protected set; }

		public bool CurrentModuleIs(SceneName moduleType) {
			if(CurrentSceneName == moduleType) {
				return true;
			}
			// Fallback that compares the enum name with the active scene's name, ignoring case.
			if(moduleType.ToString().Equals(SceneManager.GetActiveScene().name, StringComparison.OrdinalIgnoreCase)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The module component of type T in the loaded scenes, or null when there is none.
		/// </summary>
		public static T FindModule<T>() where T : Component {
			return FindObjectOfType<T>();
		}

		public static bool Exited {
			get {
				return gameState == GameState.EXITED;
			}
			protected set {
				// Acts once: setting true again, or setting false, changes nothing.
				if(value == true && Exited == false) {
					if(_instance != null) {
						_instance.InvokeQuitEvent();
					}
					gameState = GameState.EXITED;
					_persistent = null;
					_instance = null;
				}
			}
		}

		public ErrorLog GetErrorLogger() {
			return errorLogger;
		}
		
		/// <summary>
		/// Needs errorLogger to have been assigned, which this class never does.
		/// </summary>
		public string GetErrorLog(int limit) {
			return errorLogger.GetErrorLog(limit);
		}

		protected static GameObject _persistent;

		// Persistent object will survive scene loads
		public static GameObject PersistentObject {
			get {
				if(Exited) {
					return null;
				}
				// Uses Unity's overloaded null check, so a destroyed object also triggers the
				// search. An existing object named RuntimePersistent is reused before a new one is
				// created.
				if(_persistent == null) {
					_persistent = GameObject.Find("RuntimePersistent");

					if(_persistent == null) {
						_persistent = new GameObject("RuntimePersistent");
					}

					GameObject.DontDestroyOnLoad(_persistent);
				}
				return _persistent;
			}
		}

		/// <summary>
		/// Checks only the cached field, so it stays false until PersistentObject has been read,
		/// even if a RuntimePersistent object already exists.
		/// </summary>
		public static bool PersistentObjectExists () {
			return _persistent != null;
		}

		// Global GUI camera (shared)
		public static Camera GetGUICamera() {
			// Takes the first object tagged GUICamera; the result is null when there is none or it
			// has no Camera component.
			GameObject guic = GameObject.FindGameObjectWithTag("GUICamera");
			if(guic != null) {
				return guic.GetComponent<Camera>();
			}
			else
			{
				return null;
			}
		}
	}
}
