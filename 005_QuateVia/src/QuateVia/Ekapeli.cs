/*
 * Drives scene changes and app lifecycle for the whole game. ActivateModule starts a coroutine
 * that closes menus, blocks input, shows a persistent loading dialog, nearly stops time, saves
 * player data, loads the scene and checks that it loaded, then restores input and time and
 * unpauses. App pause and quit report play time and upload data, and a resume after too long a
 * pause returns to the player selector. A disk-full event only sets a flag that Update turns into
 * a blocking dialog. The test robot swaps out the run, sleep, error-report and time settings, and
 * restores them when it is switched off.
 */
using QuateVia.user;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.GoKitLite;
using System;
using SceneManagement = UnityEngine.SceneManagement.SceneManager;
using QuateVia.sound;
using QuateVia.files;
using QuateVia.ui;
using Graphogame.debug;
using QuateVia.ingame;
using System.Diagnostics;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using QuateVia.GraphoTools;
using UnityEngine.UI;
using TMPro;
using GoKitLite = Prime31.GoKitLite.GoKitLite;
using Input = UnityEngine.Input;
using Random = UnityEngine.Random;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.adventuremap;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.utils;
using QuateVia.connection;

namespace QuateVia {
    /// <summary>
    /// Ekapeli, base module for whole game.<br/>
    /// Manages modules (loading new modules, module logic).<br/>
    /// Has MenuManager for menu GameObjects to form previous/next menu logic.<br/>
    /// Binds MovieManager to all scenes.<br/>
    /// </summary>
    public class Ekapeli : Game {

        /// <summary>
        /// Time scale applied while the test robot runs. A value above 1 also sets the audio
        /// mixer's masterPitch to the same number, e.g. 4 makes play and sound four times faster.
        /// </summary>
        public float robotTimeScale = 4;

        /// <summary>
        /// Set by DiskSpaceWarning and read by Update, so the warning dialog is built on a later
        /// frame and not inside the listener call.
        /// </summary>
        private bool shouldWarnAboutDiskSpace;
        private FullScreenLoadAnim loadingDialogAnim;
        private GameObject _loadingDialogObj;
        /// <summary>
        /// runInBackground, sleepTimeout and notifyDevelopersOfErrorsWas hold the values in force
        /// just before the test robot was switched on, and are written back when it is switched
        /// off.
        /// </summary>
        private bool runInBackground;
        private int sleepTimeout;
        /// <summary>
        /// Level the robot restarts after every scene load while no level is running; cleared when
        /// the robot is turned off.
        /// </summary>
        private GameLevel robotLoopLevel = null;
        private bool alreadyInitialized;
        private bool notifyDevelopersOfErrorsWas;
        /// <summary>
        /// Set at the end of a scene load so that the next Update logs the load time measured from
        /// sceneLoadStartTime.
        /// </summary>
        private bool ReportLoadTimeOnNextUpdate;
        private float sceneLoadStartTime;

        /// <summary>
        /// When true, a possible bug in the app might be causing infinite loops while doing some action.
        /// Robot should reset app if it notices the same scene being loaded repeatedly.
        /// </summary>
        public bool testRobotActive { get;
            private set; }

        public static BoolDelegate cheatsToggledListener;

        /// <summary>
        /// Every assignment logs and notifies cheatsToggledListener, even when the value does not
        /// change.
        /// </summary>
        public static bool CheatsEnabled {
            get {
                return _cheatsEnabled;
            }
            set {
                _cheatsEnabled = value;
                if (value) {
                    Debug.Log("Cheats <color=green>enabled</color>");
                }
                else {
                    Debug.Log("Cheats <color=red>disabled</color>");
                }

                if (cheatsToggledListener != null) {
                    cheatsToggledListener.Invoke(_cheatsEnabled);
                }
            }
        }
        private static bool _cheatsEnabled;

        public static bool Lukimat => true;
        // This build is the Lukimat edition, not the Elsano one.
        public static bool Elsano => false;

        public static string deviceName { get; set; }
        private bool lowerScreenResolution;

        /// <summary>
        /// Creates the loading canvas from Resources on first use only and keeps it across scene
        /// loads with DontDestroyOnLoad, so one instance serves every scene change.
        /// loadingDialogAnim is filled in at the same time, so callers must come through here
        /// before touching it.
        /// </summary>
        private GameObject GetLoadingDialog() {
            if (_loadingDialogObj == null) {
                _loadingDialogObj = Instantiate(Resources.Load("GUI/uGUI/WaitAnimationCanvas")) as GameObject;
                DontDestroyOnLoad(_loadingDialogObj);
                loadingDialogAnim = _loadingDialogObj.GetComponentInChildren<FullScreenLoadAnim>();
            }

            return _loadingDialogObj;
        }

        public static void CreateInstance() {
            if (_instance == null) {
                Initialize();
            }
        }

        /// <summary>
        /// Adds the component to the persistent object, and adding it runs Awake at once, so
        /// Game.IsMobile and Game.IsDebugBuild must already be set. A second call only logs in
        /// debug builds and keeps the first instance.
        /// </summary>
        private static void Initialize() {
            if (_instance != null) {
                if (IsDebugBuild) {
                    Debug.Log("<color=red>Trying to reinit Ekapeli</color>");
                }
                return;
            }
            _instance = PersistentObject.AddComponent<Ekapeli>();
            gameState = GameState.INITIALIZED;
        }

        /// <summary>
        /// gameState starts as NONE when the type is first used and moves to INITIALIZED when the
        /// instance is created.
        /// </summary>
        static Ekapeli() {
            gameState = GameState.NONE;
        }

        public static Ekapeli EkapeliInstance => (Ekapeli) _instance;

        private void Start() {
            Debug.Log($"Build date: {VersionInfo.Instance.BuildDateString()}\n" +
                      $"Platform: {VersionInfo.Instance.platform}\n"+
                      $"Device type: {SystemInfo.deviceType}\n" +
                      $"OS: {SystemInfo.operatingSystem}\n" +
                      $"Device model: {SystemInfo.deviceModel}\n" +
                      $"Version code: {VersionInfo.Instance.versionCode}\n");
        }

        private void Awake() {
            deviceName = SystemInfo.deviceName;
            
            // The error logger is registered first, so log output from the rest of startup already
            // goes to it.
            errorLogger = gameObject.AddComponent<ErrorLog>();
            LogCallbackHandler.RegisterLogCallback(errorLogger.LogHandler);

            GameHandler.CreateInstance();

            // The listener only sets a flag. The check below may trigger it during Awake, and
            // Update shows the dialog later.
            FileOperations.DiskFullListener += DiskSpaceWarning;
            DiskSpaceChecker.PerformDiskSpaceCheck();

            CheckConnection.Init();

            gameObject.AddComponent<QualityMonitor>();
            QualityMonitor.Instance.AutomaticallyReduceQualityLevel = false;

            // Refresh rates of 30 or below, and 59, are raised to 60; others are kept. So 30 gives
            // 60, 59 gives 60, and 120 stays 120.
            int frameRate = Screen.currentResolution.refreshRate;
            if (frameRate <= 30 || frameRate == 59) {
                frameRate = 60;
            }

            Application.targetFrameRate = frameRate;
            Input.multiTouchEnabled = false;

            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            if (IsMobile) {
                Debug.Log($"Screen res: {Screen.width} x {Screen.height}");

                // Marks very-low-quality mobile devices whose long side exceeds 1920 and short
                // side exceeds 1080, e.g. 2560x1440. 1920x1200 does not qualify. The reduction
                // itself happens once, in the first Update.
                if (QualitySettings.GetQualityLevel() <= (int)GraphicsQualityLevel.VERY_LOW && (Mathf.Max(Screen.width, Screen.height) > 1920 && Mathf.Min(Screen.width, Screen.height) > 1080)) {
                    lowerScreenResolution = true;
                }
            }

            var commonDataPath = DataStorage.Instance.GetCommonFile("");
            if (IsDebugBuild) {
                if (commonDataPath == null) {
                    Debug.LogError("Could not initialize common data path");
                }
                else {
                    Debug.Log("Common data path is " + commonDataPath.FullName);
                }
            }

            gameObject.AddComponent<DebugCommands>();
        }

        /// <summary>
        /// OnEnable should only ever be called once on initial startup. On subsequent calls, it means that Unity re-enabled the scripts, typically after a new build, and something is very wrong.
        /// </summary>
        private void OnEnable() {
            if (alreadyInitialized) {
                Debug.LogError("You're probably seeing this because the code has been recompiled and Unity re-enabled all scripts. If you're seeing errors in the logs, this is the likely cause. Normally Ekapeli OnEnable should only ever be called once during the gameplay.");
            }
            alreadyInitialized = true;
        }

        private bool IsSceneChanging() {
            return gameState == GameState.LOADING_MODULE;
        }

        // Load module type
        public override void ActivateModule(SceneName moduleType, bool force=false) {
            // A repeat request for the current scene within five seconds of its load is dropped
            // unless force is set. Time.timeSinceLevelLoad is scaled time, so under a robot time
            // scale of 4 that is about 1.25 real seconds.
            if (!force && this._currentSceneName == moduleType && Time.timeSinceLevelLoad < 5) {
                Debug.LogWarning("Trying to activate the same scene twice in a short time");
                return;
            }

            if (IsSceneChanging()) {
                Debug.Log("Current scene is: " + this._currentSceneName + ", changing to: " + moduleType);
                // This is a critical error. ErrorLog is protected against recursion with a semaphore, so it should survive an error being generated during an error, which happens if we assert this.
                Debug.LogError("Changing scene while changing scene!");
            }

            // Both scene-name fields change before the coroutine starts, so the same-scene check
            // above already sees the new target during loading.
            this._currentSceneName = moduleType;
            this.CurrentSceneName = moduleType;
            string sceneName = moduleType.ToString();
            Debug.Log("Starting module " + sceneName);


            StartCoroutine(ActivateModuleAsync(sceneName));
        }

        /// <summary>
        /// Every path through the load ends the same way: the dialog shuts, the time scale is
        /// restored, the scene-started event fires, input is re-enabled, the state becomes scene
        /// and the game unpauses. So a failed load still leaves the game usable.
        /// </summary>
        private IEnumerator ActivateModuleAsync(string sceneName) {
            sceneLoadStartTime = Time.realtimeSinceStartup;
            MenuManager.Instance.CloseAllMenus();
            GInput.inputEnabled = false;
            GUIHandler.SetGUIButtonsDisabled(true);

            InvokeSceneEnded();
            GetLoadingDialog().SetActive(true);
            loadingDialogAnim.InitializeShowTimer(0);
            // Time is slowed to 0.001 instead of 0 while loading. gameState switches to
            // changingScene, which makes ExitPlayer back off and the scene-change check log an
            // error.
            Time.timeScale = 0.001f;
            gameState = GameState.LOADING_MODULE;
            // Waiting one frame lets the loading dialog appear before the stacks are reset, data
            // is saved and the load begins.
            yield return null;

            GUIHandler.ResetStacks(false);
            GInput.ClearEscapeHandlers(false);

            // Player data is written to disk before the old scene is unloaded.
            PlayerDataSaver.Instance.SaveToDisk();

            // Start loading the scene
            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
            yield return async;
            // Takes the first build-settings scene path that contains the name. A result of -1
            // means no scene in the build matches, and this counts as failure even though the load
            // returned.
            int sceneIndex = -1;
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++) {
                if (SceneUtility.GetScenePathByBuildIndex(i).Contains(sceneName)) {
                    sceneIndex = i;
                    break;
                }
            }
            // On failure the GUI stacks and escape handlers from before the change are restored
            // and an error dialog is shown. On success those backups are discarded.
            if (sceneIndex == -1 || !VerifySceneIsLoaded(sceneName)) {
                //Something went wrong...
                GUIHandler.RestorePreviousStacks();
                GInput.RestorePreviousEscapeHandlers();

                //Problem is in the assetbundles if the scene isnt found here. Scene is missing from the build settings scene list.
                Debug.LogError("Cannot start module " + sceneName + ", scene index: " + sceneIndex);
                if (Application.isEditor) {
                    Debug.LogError("NOTE: Even though scenes may appear correct in the Editor Build Settings, you can run <b>GraphoGame\\Build\\Include Scenes</b> and try again. Sometimes scenes are moved and the build settings list is not properly updated, even though it looks correct.");
                }
                MenuManager.Instance.ShowErrorDialog("Cannot start module", "Unable to start module <b>" + sceneName + "</b>! Seems it isn't included in this version of the game..");
            }
            else {
                GUIHandler.ClearPreviousStacksBackup();
                GInput.ClearPreviousEscapeHandlersBackup();
            }

            loadingDialogAnim.ShutDown();
            Time.timeScale = TimeScale;

            InvokeSceneStarted(sceneName);
            GInput.inputEnabled = true;

            gameState = GameState.RUNNING;

            // With the robot on, each finished load may restart its loop level.
            if (testRobotActive) {
                HandleRobotSceneChange();
            }

            ReportLoadTimeOnNextUpdate = true;
            SetPaused(false, PauseCause.Code);
        }

        /// <summary>
        /// Case-insensitive match against the scenes currently open. Returns isLoaded of the first
        /// match, or false when no open scene has that name.
        /// </summary>
        private static bool VerifySceneIsLoaded(string sceneName) {
            for (int i = 0; i < SceneManagement.sceneCount; i++) {
                var scene = SceneManagement.GetSceneAt(i);
                if (scene.name.EqualsIgnoreCase(sceneName)) {
                    return scene.isLoaded;
                }
            }
            return false;
        }

        /// <summary>
        /// Only when no level is running and a loop level is set does this start one. A
        /// levelSelector level is deep-copied and given a concrete module by the chooser, so the
        /// stored loop level keeps its levelSelector type for the next round.
        /// </summary>
        private void HandleRobotSceneChange() {
            SetTestRobotActive(true);
            if (GameHandler.Instance.CurrentLevel == null && robotLoopLevel != null) {
                Debug.Log("Robot is looping level " + robotLoopLevel.FullName);

                if (robotLoopLevel.moduleSettings.gameModule == IngameModule.Generic) {
                    var level = robotLoopLevel.DeepCopy();
                    new levelselector.DefaultGenericModuleChooser().ChooseGenericModule(level, null);
                    GameHandler.Instance.StartLevel(level);
                }
                else {
                    GameHandler.Instance.StartLevel(robotLoopLevel);
                }
            }
        }

        public bool InternetReachable() {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        /// <summary>
        /// Sets Exited first, so Update stops showing the disk warning and the logout listener
        /// stops acting. It then asks the platform to exit and runs the quit work: time report,
        /// data upload and removal of the ConnectionShutDown component.
        /// </summary>
        public static void ExitGame() {
            Exited = true;
            ApplicationExit.Exit();
            HandleQuit();
        }

        private void OnApplicationQuit() {
            Exited = true;
            HandleQuit();
        }

        /// <summary>
        /// Runs on both pause and resume. Game time is reported each time, data is uploaded only
        /// when pausing with servers in use, and auto logout is checked on resume.
        /// </summary>
        protected override void OnApplicationPause(bool pauseStatus) {
            base.OnApplicationPause(pauseStatus);

            // Drops a pending load-time report so that it is not logged across the app pause.
            ReportLoadTimeOnNextUpdate = false;
            PlayerHandler.ReportAnalyticsGameTime();

            if (pauseStatus && game.GameSettings.onlineSettings.useServers) {
                SendPlayerDataToServerInMainThread();
            }

            HandleAutoPlayerExit(pauseStatus, PauseCause.AppSwitch);
        }

        /// <summary>
        /// Only resumes are checked. For example, with a 10-minute timeout and a 12-minute latest
        /// pause, the player is sent to the player selector.
        /// </summary>
        private void HandleAutoPlayerExit(bool pauseValue, PauseCause cause) {
            if (pauseValue == false && ShouldExitAfterCurrentPause()) {
                Debug.Log("Game was paused for " + ModuleTime.instance.latestPauseTime.TotalMinutes + " minutes and we're logging the player out.");
                ExitPlayer();
            }
        }

        /// <summary>
        /// Compares the length of the most recent pause, measured by ModuleTime, against
        /// gamePauseTimeoutMins. A selected player is required, and a timeout of 0 or less disables
        /// the check.
        /// </summary>
        public bool ShouldExitAfterCurrentPause() {
            return game.GameSettings.generalSettings.gamePauseTimeoutMins > 0 && PlayerHandler.IsPlayerSelected && ModuleTime.instance.latestPauseTime.TotalMinutes > game.GameSettings.generalSettings.gamePauseTimeoutMins;
        }

        /// <summary>
        /// While the adventure map is changing, the exit is queued on the map instead; during any
        /// other scene change nothing is done. Otherwise a running trial game is aborted before the
        /// player selector starts.
        /// </summary>
        public void ExitPlayer() {
            if (AdventureMapLevelSelector.MapSceneIsChanging) {
                Debug.Log("Map is changing now, delaying autoexit..");
                AdventureMapLevelSelector.Instance.QueueExitAfterMapChange();
                return;
            }
            
            if (IsSceneChanging()) {
                // player will be asked password anyways at login screen, so no need to exit here
                return;
            }

            var trialGame = GameModule.FindModule<BaseTrialGame>();
            if (trialGame != null) {
                trialGame.AbortLevel(false);
            }
            PlayerSelector.StartPlayerSelector();
        }

        /// <summary>
        /// Shared by ExitGame and OnApplicationQuit.
        /// </summary>
        private static void HandleQuit() {
            Debug.Log("Game quitting");

            PlayerHandler.ReportAnalyticsGameTime();
            SendPlayerDataToServerInMainThread();

            var connectionShutDown = FindObjectOfType<ConnectionShutDown>();
            if (connectionShutDown) {
                Destroy(connectionShutDown);
            }
        }

        /// <summary>
        /// Sends only for a non-local user with an auth token while the server is reachable. Both
        /// servers are switched to single-threaded mode around the wait and the sends, then
        /// switched back. The user is checked again before its settings are sent.
        /// </summary>
        private static void SendPlayerDataToServerInMainThread() {
            if (game.GameSettings.onlineSettings.useServers && GameServer.hasInstance) {
                if (UserHandler.Instance.CurrentUser != null &&
                    !UserHandler.Instance.CurrentUser.isLocal &&
                    !string.IsNullOrEmpty(UserHandler.Instance.CurrentUser.AuthToken) &&
                    !GameServer.Instance.ServerUnReachable()) {

                    GameServer.Instance.ForceSingleThreaded = true;
                    LogServer.Instance.ForceSingleThreaded = true;

                    GraphoServerConnection.WaitForImportantSendsToComplete();

                    PlayerHandler.SendPlayerDataToServer(PlayerHandler.CurrentPlayer);
                    if (UserHandler.Instance.CurrentUser != null) {
                        UserHandler.Instance.CurrentUser.settings.SendToServer(false);
                    }
                    GameServer.Instance.ForceSingleThreaded = false;
                    LogServer.Instance.ForceSingleThreaded = false;
                }
                else {
                    // A missing user or token stays silent; only an unreachable server is logged.
                    if (GameServer.Instance.ServerUnReachable()) {
                        Debug.Log("Didn't send data on pause because we're probably offline.");
                    }
                }
            }
        }

        /// <summary>
        /// Quit game after the given predicate returns true
        /// </summary>
        public static void ExitGameDelayed(Func<bool> waitPredicate, bool pauseDuringWait=true) {
            // Runs as a coroutine on the Ekapeli instance, so that instance must exist. It keeps
            // waiting while the predicate returns true and exits on the first frame it returns
            // false.
            EkapeliInstance.StartCoroutine(EkapeliInstance.DelayedExitGameRoutine(waitPredicate, pauseDuringWait));
        }

        /// <summary>
        /// Quit game after a certain time has elapsed
        /// </summary>
        public static void ExitGameDelayed(float delay, bool pauseDuringWait=true) {
            // The deadline is fixed in real time. With delay 2 at realtime 100, the game exits on
            // the first frame at or after 102, whatever Time.timeScale is.
            var waitTime = Time.realtimeSinceStartup + delay;
            ExitGameDelayed(() => Time.realtimeSinceStartup < waitTime, pauseDuringWait);
        }

        /// <summary>
        /// A null predicate exits at once without pausing. With pauseDuringWait, the game is
        /// paused, input is disabled and every Selectable found is made non-interactable; none of
        /// this is undone, since the game then exits.
        /// </summary>
        private IEnumerator DelayedExitGameRoutine(Func<bool> waitPredicate, bool pauseDuringWait=true) {
            if (waitPredicate != null) {
                if (pauseDuringWait) {
                    SetPaused(true, PauseCause.Code);
                    GInput.inputEnabled = false;

                    var selectables = FindObjectsOfType<Selectable>();
                    foreach (var selectable in selectables) {
                        selectable.interactable = false;
                    }
                }

                while (waitPredicate.Invoke()) {
                    yield return null;
                }
            }

            ExitGame();
        }

        public void Update() {
            // Counts the remaining session time down with unscaled delta, so the loading slowdown
            // and the robot time scale do not affect it. Once it drops below zero it stops: 0.01
            // minus a 0.016 frame gives -0.006, and after that nothing changes.
            if (PlayerHandler.IsPlayerSelected && game.GameSettings.generalSettings.maxSessionTime > 0 && PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining >= 0) {
                PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining -= Time.unscaledDeltaTime;
            }

            // Lowers the resolution to 75% on not so low-end phones
            if (lowerScreenResolution) {
                // Applied once, then the flag clears: 2560x1440 becomes 1920x1080.
                int width = Mathf.RoundToInt(Screen.width * 0.75f);
                int height = Mathf.RoundToInt(Screen.height * 0.75f);
                Debug.Log($" - Using reduced screen resolution, lowering to {width} x {height}..");
                Screen.SetResolution(width, height, true);
                lowerScreenResolution = false;
            }

            if (ReportLoadTimeOnNextUpdate) {
                ReportLoadTimeOnNextUpdate = false;
                ErrorLog.LogWithoutConsole($"Loading scene {SceneManager.GetActiveScene().name} took {Time.realtimeSinceStartup - sceneLoadStartTime}");
            }

            // Waits until the game has not exited and no module is loading. The flag clears first
            // so the dialog shows once. Coroutines of this object and of the current module, and
            // all tweens, are stopped and the game is paused. Confirming the dialog exits the
            // game.
            if (!Exited && shouldWarnAboutDiskSpace && !IsLoadingNextModule) {
                Debug.Log("Showing disk space warning");
                shouldWarnAboutDiskSpace = false;
                SetPaused(true, PauseCause.Code);
                StopAllCoroutines();
                var module = GameModule.FindModule();
                if (module != null) {
                    module.StopAllCoroutines();
                }

                if (GoKitLite.HasInstance) {
                    GoKitLite.instance.stopAllTweens(false);
                }
                MenuManager.Instance.ShowErrorDialog(Language.Get("diskSpaceCheck_WarningTitle"), Language.Get("diskSpaceCheck_WarningMessage"), delegate {
                    Debug.Log("Exiting due to low disk space.");
                    ExitGame();
                });
            }

            // Escape handlers are updated every frame, after the disk-space check.
            GInput.UpdateEscapeHandlers();
        }

        internal FullScreenLoadAnim GetLoadingAnimation() {
            GetLoadingDialog(); //Create it
            return loadingDialogAnim;
        }

        /// <summary>
        /// Turning the robot on saves the current settings only when it was off, so repeated
        /// activations keep the original values. Turning it off writes them back. A paused game is
        /// resumed, or its menus are closed, because the robot cannot act while paused.
        /// </summary>
        public void SetTestRobotActive(bool value) {
            if (testRobotActive != value) {
                Debug.Log($"Set test robot active <color={(value?"green":"red")}>{value}</color>");
            }

            // Robot resumes game (unpause) if already paused, since otherwise it CANNOT do anything more
            if (Paused) {
                if (MenuManager.Instance.InMenus()) {
                    MenuManager.Instance.CloseAllMenus();
                }
                else {
                    SetPaused(false, PauseCause.Code);
                }
            }

            if (!testRobotActive) {
                // Robot got activated
                runInBackground = Application.runInBackground;
                sleepTimeout = Screen.sleepTimeout;
                notifyDevelopersOfErrorsWas = ErrorLog.notifyDevelopersOfErrors;
            }

            testRobotActive = value;

            if (testRobotActive) {
                Application.runInBackground = testRobotActive;
                ErrorLog.notifyDevelopersOfErrors = true;
                // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on.
                Screen.sleepTimeout = -1;
                TimeScale = robotTimeScale;
                Time.timeScale = TimeScale;
                if (robotTimeScale > 1f) {
                    SoundEngine.Instance.defaultAudioMixerGroup.audioMixer.SetFloat("masterPitch", robotTimeScale);
                }
            }
            else {
                Application.runInBackground = runInBackground;
                Screen.sleepTimeout = sleepTimeout;
                robotLoopLevel = null;
                ErrorLog.notifyDevelopersOfErrors = notifyDevelopersOfErrorsWas;
                TimeScale = 1f;
                Time.timeScale = TimeScale;
                if (robotTimeScale > 1f) {
                    SoundEngine.Instance.defaultAudioMixerGroup.audioMixer.SetFloat("masterPitch", 1f);
                }
            }

            // The current module, if there is one, is told the new state.
            var module = GameModule.FindModule();
            if (module != null) {
                module.SetTestRobotActive(testRobotActive);
            }
        }

        public bool ToggleTestRobot() {
            SetTestRobotActive(!testRobotActive);
            return testRobotActive;
        }

        /// <summary>
        /// A non-null level also switches the robot on; null only clears the loop.
        /// </summary>
        internal void SetRobotLevelLoop(GameLevel level) {
            robotLoopLevel = level;
            if (level != null) {
                SetTestRobotActive(true);
            }
        }

        /// <summary>
        /// May be raised by the disk-full event of FileOperations or by the startup disk check. It
        /// only sets the flag that Update reads.
        /// </summary>
        public void DiskSpaceWarning() {
            Debug.LogWarning("Running low on disk space!");
            shouldWarnAboutDiskSpace = true;
        }

        /// <summary>
        /// Compares the days since the build date with the limit. For example, a limit of 30 days
        /// and a build 31 days old shows the dialog and returns true. The game exits only when the
        /// dialog is confirmed.
        /// </summary>
        internal static bool CheckExpiration(TimeSpan limit) {
            var timeSpan = DateTime.Now - VersionInfo.Instance.buildDate;
            if (timeSpan.TotalDays > limit.TotalDays) {
                Debug.LogError("Game expired");
                MenuManager.Instance.ShowErrorDialog("Game expired", "This editable version has expired and can no longer be used.", delegate {
                    GameModule.DisableGUIButtons();
                    ExitGame();
                });
                return true;
            }
            return false;
        }
    }
}
