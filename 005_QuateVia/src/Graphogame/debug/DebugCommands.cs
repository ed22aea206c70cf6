/*
 * Registers keyboard shortcuts as BaseDebugCommand entries in Start and lets each one check its
 * keys every Update while the application has focus. The shortcuts toggle an FPS overlay, a log
 * console that survives scene loads, a command console, the adaptation-state overlay and the test
 * robot, and trigger profile export, level cheats, stream skipping and screenshots. Debug builds
 * also get a cheat toggle and time-scale controls. The FPS overlay text is refreshed here from its
 * FPSScript.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.debug;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.levelselector.stars;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Graphogame.debug {
	public class DebugCommands : MonoBehaviour {
		public List<BaseDebugCommand> commands;
		/// <summary>
		/// Cleared by OnApplicationPause and set by Start and OnApplicationFocus; while false,
		/// Update neither polls shortcuts nor refreshes the FPS text.
		/// </summary>
		private bool focused;
		private FPSScript _fpsScript;
		private Text _fpsText;
		/// <summary>
		/// Template for the FPS overlay: [FPS] is replaced with the current reading, and the
		/// average, when available, is appended after the trailing label.
		/// </summary>
		private string guiTextStr = "Debug mode\nFPS: [FPS]\nAvg. FPS: ";
		private GameObject debugObject = null;
		/// <summary>
		/// Static so the log console is tracked across scene loads, matching its DontDestroyOnLoad
		/// object; null means no console is open.
		/// </summary>
		private static GameObject LogConsoleInstance = null;

		void Start() {
			focused = true;

			commands = new List<BaseDebugCommand>();
			commands.Add(new BaseDebugCommand(ToggleFPSMeter, KeyCode.F1));
			commands.Add(new BaseDebugCommand(() => {
				Ekapeli.EkapeliInstance.ToggleTestRobot();
			}, KeyCode.F2, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(ShowLogConsole, KeyCode.F4, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(ShowDebugConsole, KeyCode.F6, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(() => {
				ProfileExporter.ExportProfiles(false);
			}, KeyCode.E, KeyCode.LeftControl, KeyCode.LeftShift));
			commands.Add(new BaseDebugCommand(TakeMultipleScreenShots, KeyCode.F3, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(TakeScreenshot, KeyCode.F2, KeyCode.LeftShift));
			commands.Add(new BaseDebugCommand(() => {
				var module = GameModule.FindModule();
				// The level cheat applies only when the active module is a level selector;
				// elsewhere the shortcut does nothing.
				if (module is BaseLevelSelector) {
					((BaseLevelSelector)module).HandleLevelCheat();
				}
			}, KeyCode.T, KeyCode.LeftControl));

			commands.Add(new BaseDebugCommand(() => { ShowDimensionAdaptationState(false); }, KeyCode.G, KeyCode.LeftControl, KeyCode.LeftShift));
			commands.Add(new BaseDebugCommand(() => {
				// Skipping is limited to the stream end scene, where a StarsLevelSelector module
				// is expected to be found.
				if (Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.StreamEndScene) {
					GameModule.FindModule<StarsLevelSelector>().SkipStream();
				}
			}, KeyCode.Y, KeyCode.LeftControl, KeyCode.LeftShift));
			// Cheat toggling and time scaling are registered only in debug builds, so these keys
			// do nothing otherwise.
			if (Game.IsDebugBuild) {
				commands.Add(new BaseDebugCommand(() => {
					Ekapeli.CheatsEnabled = !Ekapeli.CheatsEnabled;
				}, KeyCode.D, KeyCode.LeftControl, KeyCode.LeftShift));
				commands.Add(new BaseDebugCommand(() => {
					// Each firing lowers the scale by half the frame's delta time, e.g. 0.02 s
					// gives a step of 0.01. Because deltaTime is itself scaled, steps shrink as
					// the scale drops, and the result is floored at 0.
					float newTimeScale = Time.timeScale - Time.deltaTime * 0.5f;
					Time.timeScale = Mathf.Max(0f, newTimeScale);
				}, KeyCode.PageDown, KeyCode.LeftControl));
				commands.Add(new BaseDebugCommand(() => {
					float newTimeScale = Time.timeScale + Time.deltaTime * 0.5f;
					// Mirror of the slowdown, capped at 5 times normal speed.
					Time.timeScale = Mathf.Min(5f, newTimeScale);
				}, KeyCode.PageUp, KeyCode.LeftControl));
				commands.Add(new BaseDebugCommand(() => {
					Time.timeScale = 1f;
				}, KeyCode.Home, KeyCode.LeftControl));
			}
		}

		/// <summary>
		/// Toggles the adaptation-state overlay, but only during a trial game whose adaptation
		/// implements IDimensionAdaptation. With forceOn an existing overlay is kept instead of
		/// removed, so the call can only create one.
		/// </summary>
		public static void ShowDimensionAdaptationState(bool forceOn = false) {
			var module = GameModule.FindModule();
			if (module is BaseTrialGame
			    && ((BaseTrialGame) module).adaptation is IDimensionAdaptation) {
				var state = FindObjectOfType<AdaptationStateCheat>();
				if (state != null) {
					if (!forceOn) {
						Destroy(state);
					}
				} else {
					UnityEngine.Object.Instantiate(Resources.Load("GUI/AdaptationStates"));
				}
            }
        }

		void OnApplicationFocus() { focused = true; }
		void OnApplicationPause() { focused = false; }

		void Update() {
			if (!focused) {
				return;
			}

			// Update debug commands
			if (commands != null && commands.Count > 0) {
				for (int i = 0; i < commands.Count; i++) {
					commands[i].Update();
				}
			}

			// Update framerate-display
			if (debugObject != null) {
				// FPSScript sets Updated when it has a new reading; clearing it here writes each
				// reading once instead of rebuilding the string every frame.
				if (_fpsScript.Updated) {
					_fpsScript.Updated = false;
					string fpsLine = guiTextStr.Replace("[FPS]", _fpsScript.FpsStr);

					// Without a QualityMonitor the text ends at the average label with no number.
					if (QualityMonitor.HasInstance) {
						_fpsText.text = fpsLine + QualityMonitor.Instance.ComputeAverageFPS().ToString("0.0");
					} else {
						_fpsText.text = fpsLine;
					}
				}
			}
		}

		/// <summary>
		/// After Destroy, Unity's null check on the static reference turns true, so the next call
		/// creates a fresh console.
		/// </summary>
		public static void ShowLogConsole() {
			if (LogConsoleInstance == null) {
				Debug.Log("Show debug console");
				LogConsoleInstance = new GameObject("LogConsole");
				LogConsoleInstance.AddComponent<LogConsole>();
				DontDestroyOnLoad(LogConsoleInstance);
			} else {
				Debug.Log("Close debug console");
				Destroy(LogConsoleInstance);
			}
		}

		public static void ShowDebugConsole() {
			// Relies on DebugConsole setting instance in Awake and clearing it in OnDestroy to
			// tell whether a console is open.
			if (DebugConsole.instance == null) {
				Debug.Log("Show debug console");
				Instantiate(Resources.Load("DebugConsole"));
			} else {
				Debug.Log("Close debug console");
				Destroy(DebugConsole.instance.gameObject);
			}
		}

		public void ToggleFPSMeter() {
			if (debugObject == null) {
				// The Text and FPSScript references are cached for Update, which reads them only
				// while debugObject is set.
				debugObject = Instantiate(Resources.Load<GameObject>("FPSDebugCanvas"), this.transform);
				_fpsText = debugObject.GetComponentInChildren<Text>();
				_fpsScript = debugObject.GetComponent<FPSScript>();
			} else {
				Destroy(debugObject);
				debugObject = null;
			}
		}

		void TakeScreenshot() {
			StartCoroutine(TakeScreenshotRoutine());
		}

		IEnumerator TakeScreenshotRoutine()
		{
			// Waiting for the end of the frame gives a fully rendered image; factor 4 writes the
			// file at four times the screen resolution.
			yield return new WaitForEndOfFrame();
			ScreenCapture.CaptureScreenshot($"c:\\temp\\screenshots\\shotti.png",4);
		}

		public void TakeMultipleScreenShots() {
			StartCoroutine(TakeMultipleScreenShotsRoutine());
		}

		IEnumerator TakeMultipleScreenShotsRoutine() {
			if (Application.isEditor) {
				Debug.LogError("Capturing multiple screenshots of different sizes does not work properly in Editor, make a build instead!");
			}
			yield return null;

			// Target sizes of the saved images; the window is set to half of each and captured at
			// double size.
			Vector2Int[] screenResolutions = {
				new Vector2Int(2732, 2048),
				new Vector2Int(2048, 1536),
				new Vector2Int(960, 640),
				new Vector2Int(1920, 1440),
				new Vector2Int(2208, 1242),
				new Vector2Int(1334, 750),
				new Vector2Int(1136, 640),
				new Vector2Int(2688, 1242)
			};

			// Read once so every image from one run shares the same timestamp prefix.
			DateTime time = DateTime.Now;
			foreach (var resolution in screenResolutions) {
				// Real-time waits before and after resizing give the window time to settle, and
				// they still elapse when the time scale is 0.
				yield return new WaitForSecondsRealtime(0.5f);
				// E.g. 2732x2048 sets a 1366x1024 window, and capturing with factor 2 writes a
				// 2732x2048 image named with that size.
				Screen.SetResolution(resolution.x / 2, resolution.y / 2, false);
				yield return new WaitForSecondsRealtime(0.5f);
				yield return new WaitForEndOfFrame();
				string path = $"C:/temp/screenshots/{time.ToString("yyyy-MM-dd HH-mm-ss")}_{resolution.x}x{resolution.y}.png";
				Directory.CreateDirectory("C:/temp/screenshots/");
				ScreenCapture.CaptureScreenshot(path, 2);
				Debug.Log("ScreenShot saved to " + path);
			}
		}
	}
}
