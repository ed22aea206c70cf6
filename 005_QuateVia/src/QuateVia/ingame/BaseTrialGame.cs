/*
 * Runs one trial-based level from load to reward. Awake sets up the current level, the trial sound
 * engine, trial counting and the item and trial behaviours, and leaves the component disabled.
 * Then either a random additive background scene or a one-frame delay leads to StartLevel, which
 * enables the component so Unity's Start builds the GUI. Trial-behaviour events drive the
 * per-trial bookkeeping, and the click handlers turn each answer into sounds, highlights,
 * score-bar calls, coins, item-mistake counts and a speed-clicking estimate. A normal end runs
 * EndLevel, the pass criteria and adaptation, then the ending animation and summary, then
 * StartReward; abort and skip take shorter paths, and the guarded levelState keeps None, Running,
 * Ending, StartingReward in order and nothing may leave Aborted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Prime31.GoKitLite;

using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.levelselector;
using QuateVia.levels;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.GUI;
using QuateVia.ui;
using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.ingame.levelsummary;
using QuateVia.ingame.scorebar;

namespace QuateVia.ingame {

/// <summary>
/// Subclasses supply a level for testing and the items of each trial; the whole level flow, scoring
/// and reward handling live in this base.
/// </summary>
[DisallowMultipleComponent]
public abstract class BaseTrialGame : GameModule {

    /// <summary>
    /// Keys read through GetModuleParam from the level's module settings. The Template attribute
    /// names the value type each key is expected to hold, and a missing key falls back to the
    /// default given at each call site.
    /// </summary>
    public enum BaseModuleParams {
        [Template(typeof(TrialWrongFeedback))]
        TrialWrongFeedback,     //Override complete wrong feedback settings
        [Template(typeof(TrialCorrectFeedback))]
        TrialCorrectFeedback,     //Override complete correct feedback settings
        [Obsolete("Don't use this, use TrialCorrectFeedback instead")]
        [Template(typeof(TrialCorrectFeedback))]
        TrialCorrectFeedBack,     //Obsolete - spelling mistake!
        [Template(typeof(bool))]
        RepeatSoundAfterWrong, //Repeat trial instruction after wrong answer
        [Template(typeof(bool))]
        RepeatSoundAfterCorrect, //Repeat trial instruction after correct answer
        [Template(typeof(float))]
        TrialTimeOut, //Timeout for abandoning the trial (in seconds)
        [Template(typeof(float))]
        TrialSkipButtonTime, //How fast the skip button appears
        [Template(typeof(int))]
        WrongAnswerCountLimitDuringForceCorrect, //How many times it's okay to pick wrong answer during force correct trial
        [Template(typeof(string))]
        ItemClickedSound,
        [Template(typeof(string))]
        CorrectItemSound,
        [Template(typeof(string))]
        CorrectOnFirstItemSound, 
        [Template(typeof(string))]
        WrongItemSound,
        [Template(typeof(string))]
        AudioIndicatorResourcePath, //Resource path that will be loaded and instantiated from resources
        [Template(typeof(bool))]
        EnableAudioIndicatorInteraction, //Whether the previously mentioned path's UI elements will be interactive
        [Template(typeof(bool))]
        ScoreBarIgnoresPracticeTrials,
        [Template(typeof(string))]
        DimensionLimit, //format is folder/dimension/WeakestIndex-StrongestIndex, e.g. letters/phase/0-9 - won't show the level if parameter is missing or premise isn't true
        [Template(typeof(bool))]
        ShowLevelSummary
    }

    /// <summary>
    /// Level lifecycle checked by the levelState setter: None at creation, Running from StartLevel,
    /// Ending from EndLevel, StartingReward from StartReward, and Aborted from AbortLevel as the
    /// final state.
    /// </summary>
    private enum LevelState {
        None,
        Running,
        Ending,
        StartingReward,
        Aborted
    }

    /// <summary>
    /// Inspector card settings; its ID lists are merged with the level's own blacklist when a card
    /// panel is created in a practice level.
    /// </summary>
    [Serializable]
    public class LevelCards {
        public GameObject cardHolderPanelPrefab;
        [HideInInspector]
        public CardHolderPanel cardHolderPanel;
        [SerializeField]
        public List<int> blacklistedCardIDs;
        [SerializeField]
        public List<int> whitelistedCardIDs;
    }

    /// <summary>
    /// Raised with the final result and the parameters gathered in levelResultParams, from the
    /// normal ending, the skip path and the abort path alike.
    /// </summary>
    public delegate void LevelResultDelegate(LevelResult result, List<LogEventParameter> levelResultParams);
    private LevelResultDelegate _levelResultEvent;
    /// <summary>
    /// Adding goes through DelegateHelper.RegisterEvent, while removing is a plain delegate
    /// subtraction.
    /// </summary>
    public event LevelResultDelegate LevelResultEvent { add { _levelResultEvent = DelegateHelper.RegisterEvent(_levelResultEvent, value); } remove { _levelResultEvent -= value; } }
    private DefaultDelegate _levelEndedEvent;
    public event DefaultDelegate LevelEndedEvent { add { _levelEndedEvent = DelegateHelper.RegisterEvent(_levelEndedEvent, value); } remove { _levelEndedEvent -= value; } }
    private DefaultDelegate _levelTimeOutEvent;
    public event DefaultDelegate LevelTimeOutEvent { add { _levelTimeOutEvent = DelegateHelper.RegisterEvent(_levelTimeOutEvent, value); } remove { _levelTimeOutEvent -= value; } }
    /// <summary>
    /// Starts as Failed and becomes Passed only when ProcessLevelEnding finds the level passed;
    /// skipping sets Cheated and aborting sets Quit.
    /// </summary>
    private LevelResult levelResult = LevelResult.Failed;
    /// <summary>
    /// Collects end type, pass type, pass parameter and compared values for logging. Nothing here
    /// clears it, so every entry added during the level goes out with each LevelResultEvent call.
    /// </summary>
    private List<LogEventParameter> levelResultParams = new List<LogEventParameter>();

    [Header("Behaviours")]
    public BaseItemFactory trialItemFactory;

    [SerializeField]
    protected BaseTrialBehaviour _trialBehaviour;
    public BaseTrialBehaviour trialBehaviour {
        get { return _trialBehaviour; }
    }

    [SerializeField]
    protected BaseItemBehaviour _itemBehaviour;
    public BaseItemBehaviour itemBehaviour {
        get { return _itemBehaviour; }
    }
    
    [Header("ExtraScene")]
    [SerializeField]
    protected Camera sceneCam;
    [SerializeField]
    protected Transform sceneAvatar;
    [SerializeField, BitMask]
    protected BackgroundScene backgroundScenes;
    [SerializeField]
    protected bool ignoreScenePositions = false;
    [SerializeField]
    protected bool useBgroundExtraProps = true;
    [SerializeField]
    protected bool useBGSceneBackgroundObject = true;

    [Header("Level")]
    //level feedback and instructions
    public LevelSounds levelSounds;
    public LevelCards levelCards;

    //GUI
    public GameObject wispPrefab;
    protected GameObject trialInfoWisp;
    /// <summary>
    /// Cached on first read from trialInfoWisp; stays null until ToggleTrialInfo has created the
    /// wisp.
    /// </summary>
    private Wisp _wisp;
    public Wisp WispInstance {
        get {
            if (_wisp == null && trialInfoWisp != null) {
                _wisp = trialInfoWisp.GetComponent<Wisp>();
            }
            return _wisp;
        }
    }

    /// <summary>
    /// If left empty in the inspector, Start instantiates one from resources; HighlightPoint uses
    /// it without a null check.
    /// </summary>
    [SerializeField]
    private HighlightPool highlightPool;
    public ItemParticles itemParticles;
    /// <summary>
    /// Gap in seconds given to the sound queue between consecutive trial instruction clips.
    /// </summary>
    protected internal float timeBetweenItemSounds = 0.5f;

    [Tooltip("This object shows the instruction text for the current level.")]
    public GameObject levelInstructionsText;
    protected internal bool showExitButton = true;
    /// <summary>
    /// Read from the ShowLevelSummary parameter in InitLevel, default true. Together with the
    /// global summary type it decides whether the summary prefab is loaded and whether
    /// ShowLevelSummaryRoutine waits for it.
    /// </summary>
    protected bool showLevelSummary;
    private bool showTrialInfo = false;
    protected GameObject trialInfo;
    protected internal GameLevel currentLevel;
    protected internal ScoreMeterType scoreMeterType;
    /// <summary>
    /// Static, so the bubble prefab loaded once is reused by every later level.
    /// </summary>
    private static GameObject levelInstructionsTextPrefab;
    [SerializeField]
    protected TestRobot testRobotPrefab;
    protected TestRobot testRobotInstance;

    /// <summary>
    /// Shared adaptation object taken from GameHandler; InitLevel points its baseTrialGame back at
    /// this level.
    /// </summary>
    public AdaptationBase adaptation { get; private set; }
    public Trial activeTrial { get; set; }
    public TrialTimeCounter trialTimeCounter { get; private set; }
    public TrialCountBehaviour trialCountBehaviour { get; private set; }
    public TrialResult trialResultBefore { get; set; }
    private TrialResult _trialResult;
    /// <summary>
    /// Every assignment first moves the old value into trialResultBefore, so a later answer in the
    /// same trial can see what the earlier one produced; ResetTrialValues writes the backing field
    /// to clear both without that shift.
    /// </summary>
    public TrialResult trialResult {
        get { return _trialResult; }
        set {
            trialResultBefore = _trialResult;
            _trialResult = value;
        }
    }
    /// <summary>
    /// While true, Update stops adding time to TimeOutTime; it is held during the level
    /// instructions.
    /// </summary>
    public bool pauseTimeOutTimer { get; set; }

    protected internal GameObject scoreBarObj;
    protected internal ScoreBarSystem scoreBar;

    /// <summary>
    /// Wrong-answer counts keyed by each trial's first-target logging name; filled by
    /// RecordItemMistake and compared with maxMistakesPerItem at the level end.
    /// </summary>
    protected internal Dictionary<string, int> itemMistakes = new Dictionary<string, int>();
    protected internal CoinCollector coinCollector;
    protected bool scoreBarIgnoresPracticeTrials = false;

    protected internal bool replayedStimuli = false;
    protected bool levelWasSkipped = false;

    /// <summary>
    /// Set only by EndAndFailLevel; makes ProcessLevelEnding skip the pass criteria and fail the
    /// level.
    /// </summary>
    private bool levelNeedsToFail = false;
    /// <summary>
    /// Set in StartLevel when the level lists training levels and the player has not passed it yet.
    /// </summary>
    private bool trainingEnabled = false;
    /// <summary>
    /// Set by DoLevelSkip; a super skip also records 10 correct and 0 wrong answers in
    /// ProcessSkipping.
    /// </summary>
    private bool superSkip = false;
    /// <summary>
    /// Total extra trials granted for speed clicking. WrongClicked grants only while it is below
    /// 15, so grants of 2 stop after 8 grants, 16 trials in all.
    /// </summary>
    private int extraTrialsForSpeedClickersGiven = 0;

    //GUI element references found from scene
    private GameObject rightLowerLayout;

    /// <summary>
    /// Incremented after every finished trial; PlayTrialInstruction uses zero to recognise the
    /// first trial.
    /// </summary>
    internal short trialNumber { get; set; }
    /// <summary>
    /// Counted only for non-practice trials on their first try, or on every try with
    /// CountOnlyCorrectTrialsForLevelEnding; UpdateTrialCounters counts every result other than
    /// CorrectOnFirst as wrong.
    /// </summary>
    protected internal short correctTrialsInLevel;
    protected internal short wrongTrialsInLevel;

    private LevelState _levelState;
    /// <summary>
    /// Out-of-order transitions are logged but still applied. Only leaving Aborted throws, so after
    /// an abort any state change, including StartReward, raises InvalidOperationException.
    /// </summary>
    private LevelState levelState {
        get { return _levelState; }
        set {
            if (_levelState == LevelState.Aborted) {
                throw new System.InvalidOperationException("Cannot change state after abort");
            }

            switch (value) {
                case LevelState.Running:
                    if (_levelState != LevelState.None) {
                        Debug.LogError("Running must be called after None");
                    }
                    break;
                case LevelState.Ending:
                    if (_levelState != LevelState.Running) {
                        Debug.LogError("Ending must be called after Running");
                    }
                    break;
                case LevelState.StartingReward:
                    if (_levelState != LevelState.Ending) {
                        Debug.LogError(string.Format("StartingReward must be called after Ending. Current state: {0}", _levelState));
                    }
                    break;
            }
            _levelState = value;
        }
    }

    public bool levelStarted {
        get {
            return _levelState != LevelState.None;
        }
    }

    /// <summary>
    /// True in Ending, StartingReward and Aborted; false before the start and while running.
    /// </summary>
    public bool levelEnded {
        get {
            return levelStarted && _levelState != LevelState.Running;
        }
    }

    public HourGlass hourGlass { get; private set; }
    /// <summary>
    /// Speaker-button replays in the current trial, capped by allowedSoundReplays and reset by
    /// ResetTrialValues.
    /// </summary>
    protected int replayedStimuliWithSpeakerButtonCount;
    
    /// <summary>
    /// Added to the coin bar's value when the coin score is computed, and zeroed once coins move to
    /// the pending counter in StartReward.
    /// </summary>
    protected internal int BonusCoins { get; set; }
    /// <summary>
    /// Coins earned on first answers through GiveCoinsForCoinsReward; the default branch of
    /// CalculateCoinScore starts from this value.
    /// </summary>
    protected internal int coinsGiven = 0;
    /// <summary>
    /// Per-trial click counts reset by ResetTrialValues; the correct count is handed to adaptation
    /// when a trial ends.
    /// </summary>
    protected internal int correctAnswerClickedTimesOnTrial = 0;
    protected internal int wrongAnswerClickedTimesOnTrial = 0;
    /// <summary>
    /// Scaled seconds since the trial became active, used for the single automatic instruction
    /// repeat.
    /// </summary>
    protected float autoRepeatTimer;
    public GameObject replayButton;

    private PlayerAvatar currentPlayerAvatar;
    /// <summary>
    /// Searches for the Player-tagged object only once. lookedForPlayer then stays true, so an
    /// avatar that appears later is never found and the property keeps returning null.
    /// </summary>
    protected PlayerAvatar playerAvatar {
        get {
            if (!lookedForPlayer) {
                GameObject p = GameObject.FindGameObjectWithTag("Player");
                if (p != null) {
                    currentPlayerAvatar = p.GetComponent<PlayerAvatar>();
                    if (currentPlayerAvatar == null) {
                        Debug.LogError("Found avatar with Player tag, but it didn't have the PlayerAvatar component. Only the player avatar should be tagged Player.");
                    }
                }
                lookedForPlayer = true;
            }
            return currentPlayerAvatar;
        }
    }

    private bool lookedForPlayer;
    private BaseAvatarExpressions playerAvatarExpressions;
    /// <summary>
    /// Caches the expressions component of the avatar. Reading it with no avatar would fail, which
    /// is why the click handlers check playerAvatar first.
    /// </summary>
    protected BaseAvatarExpressions PlayerAvatarExpressions {
        get {
            if (playerAvatarExpressions == null) {
                playerAvatarExpressions = playerAvatar.GetComponent<BaseAvatarExpressions>();
                if (playerAvatarExpressions == null) {
                    Debug.LogError("Player avatar should have AvatarExpressions / NewAvatarExpressions - component!");
                }
            }
            return playerAvatarExpressions;
        }
    }

    private float timeOutTimePrivate = 0f;
    /// <summary>
    /// Accumulated active level time in unscaled seconds, compared with levelTimeOut; negative
    /// assignments are clamped to 0.
    /// </summary>
    public float TimeOutTime {
        get {
            return timeOutTimePrivate;
        }
        set {
            timeOutTimePrivate = value;
            if (timeOutTimePrivate < 0)
                timeOutTimePrivate = 0;
        }
    }
    
    protected GameObject audioIndicatorObject;
    /// <summary>
    /// Default prefab path for the audio indicator, overridable by the AudioIndicatorResourcePath
    /// parameter; an empty override means no indicator is created.
    /// </summary>
    private string audioIndicatorResourcePath = "GUI/Pelican";
    protected bool enableAudioIndicatorInteraction = true;
    
    /// <summary>
    /// TimeOutTime at the end of the previous trial, used to cap the time charged for a single very
    /// slow trial.
    /// </summary>
    private float previousTimeOutTime;

	//logging related
	private float levelStartedTime;
	/// <summary>
	/// Created in StartLevel only when mini logs are on and the level is not a demo. Pass checks,
	/// speed clicking and instruction repeats treat a null logger as no history.
	/// </summary>
	private MiniLogger minilogger;
    private LevelResultStats resultStats = new LevelResultStats();
    /// <summary>
    /// One timer per recent click made while no trial could be answered. Each starts at 10 seconds
    /// and is dropped when it runs out, so the count is the clicks of roughly the last ten seconds.
    /// </summary>
    private List<float> clickedOutsideTrialCount = new List<float>();
    /// <summary>
    /// One penalty value per speed-clicking check; only the last seven are averaged.
    /// </summary>
    private List<float> speedClickingCollector = new List<float>();

    private bool _cinematicPlaying = false;
    /// <summary>
    /// Virtual so a subclass can report its own cinematic; while true, the delayed automatic trial
    /// cancel cannot run.
    /// </summary>
    internal virtual bool levelAnimPlaying {
        get {
            return _cinematicPlaying;
        }
        set {
            _cinematicPlaying = value;
        }
    }

    public BaseSoundEngine trialSoundEngine { get; private set; }
    
	//fade-in bg screen - bg change
	private FullScreenLoadAnim loadAnim;
	protected bool playingLevelInstructions = false;

    /// <summary>
    /// The summary prefab loads asynchronously from level start so it is ready at the end;
    /// levelSummaryError marks a failed load so the wait in ShowLevelSummaryRoutine can stop.
    /// </summary>
    private ResourceRequest levelSummaryAsyncLoad;
    private GameObject levelSummaryObj;
    private LevelSummaryBase levelSummary;

    public RandomSound OnCorrectSound { get; protected set; }

    public int ReplayedStimuliCountWithButtonClicks {
        get {
            return replayedStimuliWithSpeakerButtonCount;
        }
    }

    private bool levelSummaryError = false;
    /// <summary>
    /// Set by OnPause when a trial's pause went over its limit; Update performs the cancel on a
    /// later frame and clears the flag.
    /// </summary>
    private bool delayedAutoTrialCancel = false;

    /// <summary>
    /// Auto pause is refused after the level ends and while the trial sound engine is playing, so
    /// instructions are not cut off; with no sound engine it is allowed.
    /// </summary>
    public override bool CanAutoPause {
        get {
            if (levelEnded) {
                return false;
            }
            if (trialSoundEngine == null) {
                return true;
            } else {
                return !trialSoundEngine.IsPlaying();
            }
        }
    }

    /// <summary>
    /// Without a level from GameHandler, one is built with GetLevelForTesting so the scene can run
    /// on its own.
    /// </summary>
    protected virtual void Awake() {
        if (GameHandler.Instance.CurrentLevel == null) {
            Debug.Log("No current level, starting level with test values");
            GameHandler.Instance.InitLevel(GetLevelForTesting());
        }
        InitLevel();
    }
    /// <summary>
    /// Must return a complete level; used only when no current level exists at Awake.
    /// </summary>
    public abstract GameLevel GetLevelForTesting();

    /// <summary>
    /// Builds the items of the next trial; the trial flow that calls it lives outside this class.
    /// </summary>
    protected internal abstract List<TrialItem> GenerateTrial();

    /// <summary>
    /// Disabling first keeps Update and Unity's Start waiting until StartLevel has run.
    /// currentLevel must be set before SetTrialBehaviour, which passes its module settings and
    /// subscribes the trial listeners.
    /// </summary>
    protected void InitLevel() {
        enabled = false;
        currentLevel = GameHandler.Instance.CurrentLevel;
        adaptation = GameHandler.Instance.adaptation;
        adaptation.baseTrialGame = this;
        // The coin collector is parented under this object and the score bar receives it, so both
        // depend on finding it.
        rightLowerLayout = GameObject.Find("rightlayout");
        if (rightLowerLayout == null) {
            Debug.LogError("Could not find 'rightlayout', it should be in Level uGUI Holder/Canvas!");
        }
        showLevelSummary = GetModuleParam<bool>(BaseModuleParams.ShowLevelSummary, true);
        // Each level gets its own trial sound engine instance, separate from the global
        // SoundEngine.
        GameObject go = Instantiate(Resources.Load("TrialSoundEngine") as GameObject);
        trialSoundEngine = go.GetComponent<BaseSoundEngine>();
        trialCountBehaviour = gameObject.AddOrGetComponent<TrialCountBehaviour>();
        trialCountBehaviour.Initialize();
        InitItemFactory();
        SetTrialBehaviour();
        SetItemBehaviour();
        trialTimeCounter = new TrialTimeCounter();

        // The loading screen is kept fully shown and may not close until the level is ready; both
        // start paths later allow shutting.
        loadAnim = CreateLoadingAnimation();
        loadAnim.ShowFully();
        loadAnim.PreventShutting();

        // Loaded only when both the global summary type and the module parameter allow it, which
        // are the same checks ShowLevelSummaryRoutine makes before waiting.
        if (GameSettings.rewardSettings.levelSummary != Reward.LevelSummaryType.None && showLevelSummary) {
            StartCoroutine(LoadLevelSummaryRoutine());
        }
        
        // The collector shares resultStats, so its tally is what CalculateCoinScore reads.
        // coinsPerAnswer is 1 unless the reward parameter parses as an integer; for example "3"
        // gives 3 and "x" keeps 1.
        if (adaptation.RewardType == Reward.RewardType.CollectCoins) {
            GameObject coinCollectorPrefab = Resources.Load<GameObject>("CoinCollector");
            GameObject coinCollectorObj = Instantiate(coinCollectorPrefab);
            coinCollectorObj.transform.SetParent(rightLowerLayout.transform, false);
            coinCollector = coinCollectorObj.GetComponentInChildren<CoinCollector>();
            coinCollector.resultStats = resultStats;
            coinCollector.coinsPerAnswer = 1;
            int i = 0;
            if (int.TryParse(currentLevel.settings.rewardSettings.rewardParameter, out i)) {
                coinCollector.coinsPerAnswer = i;
            }
        }
        // LoadBackgroundScene returns true when it has taken over starting the level or has
        // aborted it; only otherwise is the level started after one frame.
        if (!LoadBackgroundScene()) {
            StartCoroutine(DelayedEnable());
        }
    }

    /// <summary>
    /// Waits one frame, closes the loading screen, starts the level and enables the component;
    /// Unity then calls Start because the component has become enabled.
    /// </summary>
    private IEnumerator DelayedEnable() {
        yield return null;
        if (loadAnim != null) {
            loadAnim.AllowShutting();
            loadAnim.ShutDown();
        }
        StartLevel();
        enabled = true;
    }
    
    /// <summary>
    /// A factory set in the inspector wins over one found on the same object.
    /// </summary>
    protected virtual void InitItemFactory() {
        if (trialItemFactory == null)
            trialItemFactory = GetComponent<BaseItemFactory>();
    }

    FullScreenLoadAnim CreateLoadingAnimation() {
        return Ekapeli.EkapeliInstance.GetLoadingAnimation();
    }

	/// <summary>
	/// Skipped while the game exits. The pause listener is removed under the same timeout condition
	/// StartLevel used to add it, and the global pause is cleared so nothing after this level
	/// starts paused.
	/// </summary>
	protected virtual void OnDestroy() {
		if (!Game.Exited && Game.Instance != null) {
			if (trialTimeCounter != null) {
				trialTimeCounter.Dispose();
				trialTimeCounter = null;
			}
			if (currentLevel.settings.passSettings.levelPauseTimeout > 0 || currentLevel.settings.passSettings.trialPauseTimeout > 0) {
				Game.Instance.PauseEvent -= OnPause;
			}
			Game.SetPaused(false, PauseCause.game);
		}
	}

    /// <summary>
    /// An empty path leaves the clip already assigned in levelSounds.
    /// </summary>
    private void SetItemSound(string soundPath, ref AudioClip targetClip) {
        if (!string.IsNullOrEmpty(soundPath)) {
            targetClip = BaseSoundEngine.LoadClip(soundPath);
        }
    }

    /// <summary>
    /// Wraps the single loaded clip in a new SoundSet; an empty path keeps the existing set.
    /// </summary>
    private void SetItemSound(string soundPath, ref SoundSet targetClip) {
        if (!string.IsNullOrEmpty(soundPath)) {
            targetClip = ScriptableObject.CreateInstance<SoundSet>();
            targetClip.sounds = new AudioClip[1];
            targetClip.sounds[0] = BaseSoundEngine.LoadClip(soundPath);
        }
    }

    /// <summary>
    /// Called from DelayedEnable or after the background scene loads. It sets Running, so a second
    /// call logs a state error.
    /// </summary>
    protected virtual void StartLevel() {
        SoundEngine.Instance.StopAllSounds(true);
        Debug.Log("Started level " + currentLevel.FullName);

        levelStartedTime = Time.realtimeSinceStartup;
		// Mini logs start from the module start time so their times line up with the module clock.
		if (GameSettings.logging.miniLogs && currentLevel.analysisSettings.levelIntention != LevelIntention.DEMO) {
			minilogger = new MiniLogger();
			minilogger.Initialize(ModuleTime.instance.currentModuleStartTimeUnix);
		}
		levelWasSkipped = false;
        levelState = LevelState.Running;
        
		string trainingLevelString = currentLevel.settings.trainingLevels;
		trainingEnabled = false;
		if (trainingLevelString != null && trainingLevelString.Length > 0) {
			trainingEnabled = true;
		}
		// A level already passed never asks for training, even if training levels are listed.
		if ( PlayerHandler.CurrentPlayer.playedLevels.IsPassed(currentLevel)) {
			trainingEnabled = false;
		}
	    activeTrial = null;
	    // This prediction includes practice trials.
	    adaptation.predictedTrialCount = trialCountBehaviour.GetTrialsLeft(true);
	    LightmapManager lightManager = FindObjectOfType<LightmapManager>();
		if (lightManager != null) {
			if (lightManager.sampleSceneLighting)
				lightManager.GrabSceneLighting(true);
			// A random lighting setup is chosen from index 0 up to Count minus 1.
			if (lightManager.chooseRandomLighting)
				lightManager.ActiveLightingIndex = UnityEngine.Random.Range(0, lightManager.lightingSetups.Count);
		}
		// OnPause is only needed when a pause limit exists; OnDestroy removes it under the same
		// condition.
		if (currentLevel.settings.passSettings.levelPauseTimeout > 0 || currentLevel.settings.passSettings.trialPauseTimeout > 0) {
			Game.Instance.PauseEvent += OnPause;
		}
    }

    /// <summary>
    /// The trial is marked Canceled before it ends, so the end listeners and counters see the
    /// cancellation.
    /// </summary>
    protected virtual void CancelTrial() {
        Debug.Log(string.Format("Aborting trial automatically, pause time {0} is greater than limit of {1}", trialTimeCounter.pauseTime, currentLevel.settings.passSettings.trialPauseTimeout));
        if (GameSettings.logging.fullLogs) {
            LogEventParameter param = new LogEventParameter("pauseTime", string.Format("{0} > {1}", trialTimeCounter.pauseTime, currentLevel.settings.passSettings.trialPauseTimeout));
            GameLogger.instance.LogTrialEvent(GameLogEventType.AutoAbort, param);
        }
        trialResult = TrialResult.Canceled;
        trialBehaviour.EndTrial();
    }

    /// <summary>
    /// Called on both pause and resume. Limits are checked only on resume, when the length of the
    /// pause just ended is known.
    /// </summary>
    protected void OnPause(bool value, PauseCause cause) {
        OnPauseInternal(value, cause);

        if (value || levelEnded) {
            return;
        }
        bool abortLevel = false;
        bool cancelTrialForced = false;
        // A long pause during an active trial only flags a cancel; Update performs it later, once
        // no animation is playing.
        if (currentLevel.settings.passSettings.trialPauseTimeout > 0 && !value && !levelEnded && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active) {
            if (trialTimeCounter.pauseTime.TotalSeconds > currentLevel.settings.passSettings.trialPauseTimeout) {
                cancelTrialForced = true;
            }
        }
        // A pause longer than levelPauseTimeout aborts the level; for example a 400 s pause
        // against a 300 s limit. The level selector opens unless the game is set to exit after
        // this pause.
        if (currentLevel.settings.passSettings.levelPauseTimeout > 0 && !levelEnded && !value) {
            if (ModuleTime.instance.latestPauseTime.TotalSeconds > currentLevel.settings.passSettings.levelPauseTimeout) {
                Debug.Log(string.Format("Aborting level automatically, pause time {0} is greater than limit of {1}", ModuleTime.instance.latestPauseTime.TotalSeconds, currentLevel.settings.passSettings.levelPauseTimeout));
                if (GameSettings.logging.fullLogs) {
                    LogEventParameter param = new LogEventParameter("pauseTime", string.Format("{0} > {1}", ModuleTime.instance.latestPauseTime.TotalSeconds, currentLevel.settings.passSettings.levelPauseTimeout));
                    GameLogger.instance.LogLevelEvent(GameLogEventType.AutoAbort, param);
                }
                abortLevel = true;
            }
        }
        // A level abort takes precedence; the trial cancel is flagged only when the level
        // continues.
        if (abortLevel) {
            AbortLevel(!Ekapeli.EkapeliInstance.ShouldExitAfterCurrentPause());
        } else if (cancelTrialForced) {
            delayedAutoTrialCancel = true;
        }
    }
    /// <summary>
    /// Hook for subclasses, called on every pause change before the timeout checks.
    /// </summary>
    protected virtual void OnPauseInternal(bool value, PauseCause cause) {

    }

    /// <summary>
    /// Returns false when no scene is flagged, so InitLevel starts the level itself.
    /// </summary>
    private bool LoadBackgroundScene() {
        if (backgroundScenes == BackgroundScene.None) {
            return false;
        }
        List<BackgroundScene> randomScenes = backgroundScenes.GetFlaggedScenes();
        if (randomScenes.Count <= 0) {
            return false;
        }
        string selectedScene = null;
        // Picks at random among the flagged scenes and drops any that is not in the build, until
        // one can load or none is left. For example, with three flagged and one missing, at most
        // one pick fails.
        while (randomScenes.Count > 0) {
            int randomIndex = UnityEngine.Random.Range(0, randomScenes.Count);
            selectedScene = randomScenes[randomIndex].ToString();
            if (Application.CanStreamedLevelBeLoaded(selectedScene)) {
                break;
            } else {
                Debug.LogError("Background scene " + selectedScene + " not included!");
                randomScenes.RemoveAt(randomIndex);
                selectedScene = null;
            }
        }
        // With no loadable scene the level aborts, and true is still returned so nothing else
        // starts it.
        if (string.IsNullOrEmpty(selectedScene)) {
            Debug.LogError("Could not load any background scene!");
            AbortLevel();
            return true;
        }
        if (Game.IsDebugBuild) {
            Debug.Log("Load background scene " + selectedScene);
        }
        StartCoroutine(LoadBackgroundSceneRoutine(selectedScene));
        return true;
    }

    /// <summary>
    /// Loaded additively so the level's own scene stays; it is then made the active scene, which
    /// new objects and lighting settings use.
    /// </summary>
    private IEnumerator LoadBackgroundSceneRoutine(string sceneName) {
        AsyncOperation load = SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        yield return load;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        // Every group's camera and background object is switched off first, so only the chosen
        // group's are switched back on below.
        ScenePositions[] scenes = FindObjectsOfType<ScenePositions>();
        List<ScenePositions> enabledSceneList = new List<ScenePositions>();
        // With ignoreScenePositions the list stays empty, and the first group found only gets its
        // extra props set.
        if (!ignoreScenePositions) {
            enabledSceneList.AddRange(scenes);
        }
        foreach (ScenePositions scene in scenes) {
            if (scene.sceneCamera != null) {
                scene.sceneCamera.gameObject.SetActive(false);
            }
            if (scene.backgroundObject != null) {
                scene.backgroundObject.SetActive(false);
            }
        }
        if (enabledSceneList.Count > 0) {
            ScenePositions selectedGroup = enabledSceneList[UnityEngine.Random.Range(0, enabledSceneList.Count)];
            if (sceneAvatar != null) {
                LoadPosition(sceneAvatar.transform, selectedGroup.avatarPos);
                // With worldPositionStays the avatar keeps its world placement, and its local
                // scale then becomes the product of both scales per axis; for example an anchor of
                // (2,2,1) and an avatar of (0.5,0.5,1) give (1,1,1).
                if (selectedGroup.reparentAvatar) {
                    sceneAvatar.transform.SetParent(selectedGroup.avatarPos, true);
                    sceneAvatar.transform.localScale = new Vector3(selectedGroup.avatarPos.localScale.x * sceneAvatar.transform.localScale.x, selectedGroup.avatarPos.localScale.y * sceneAvatar.transform.localScale.y, selectedGroup.avatarPos.localScale.z * sceneAvatar.transform.localScale.z);
                }
            }
            if (selectedGroup.extraProps != null) {
                //Loaded on purpose whether auto or not, selected group might require extra props, e.g. northern foliage are valid even on water background
                selectedGroup.extraProps.SetActive(useBgroundExtraProps);
            }
            if (selectedGroup.backgroundObject != null) {
                selectedGroup.backgroundObject.SetActive(useBGSceneBackgroundObject);
            }
            // A group camera replaces sceneCam, which is switched off; without one, the level's
            // camera, if active, moves to the group's camera anchor.
            if (selectedGroup.sceneCamera != null) {
                selectedGroup.sceneCamera.gameObject.SetActive(true);
                if (sceneCam != null) {
                    sceneCam.gameObject.SetActive(false);
                }
                sceneCam = selectedGroup.sceneCamera;
            } else if (sceneCam != null && sceneCam.gameObject.activeInHierarchy) {
                LoadPosition(sceneCam.transform, selectedGroup.cameraPos);
            }
        } else {
            if (scenes[0].extraProps != null) {
                scenes[0].extraProps.SetActive(useBgroundExtraProps);
            }
        }
        // The level starts and the component enables while the loading screen still shows; trials
        // start only after the fade-out ends.
        StartLevel();
        enabled = true;
        if (loadAnim != null) {
            // The listener clears itself before shutting the screen down, so it runs once.
            loadAnim.animDoneListener = delegate () {
                BackgroundSceneLoaded();
                loadAnim.animDoneListener = null;
                loadAnim.ShutDown();
            };
            loadAnim.AllowShutting();
            loadAnim.FadeOut();
        } else {
            BackgroundSceneLoaded();
        }
    }
    /// <summary>
    /// By default starts the instructions and then the first trial; subclasses may override how
    /// play begins.
    /// </summary>
    protected virtual void BackgroundSceneLoaded() {
        PlayLevelInstructionsAndStartTrial();
    }
    void LoadPosition(Transform trans, Transform position) {
        trans.position = position.position;
        trans.rotation = position.rotation;
    }

	/// <summary>
	/// Runs once, after StartLevel, because the component stayed disabled until then.
	/// </summary>
	protected virtual void Start () {
        // Time scale is reset to 1 only when the test robot is off.
        if (!Ekapeli.EkapeliInstance.testRobotActive) {
            Time.timeScale = 1f;
        }
		scoreMeterType = adaptation.ScoreMeterType;
		CreateIngameGUI();

		// A trial-timeout hourglass takes precedence. A level-timeout hourglass is made only when
		// none exists and is started with the full level timeout. Both start hidden.
		if (adaptation.levelSettings.trialSettings.hourglassVisible) {
			if (adaptation.levelSettings.trialSettings.trialTimeout > 0) {
				hourGlass = new HourGlass(HourGlass.HourGlassType.TrialTimeout);
				hourGlass.visible = false;
			}
			if (hourGlass == null && adaptation.levelSettings.passSettings.levelTimeOut > 0) {
				hourGlass = new HourGlass(HourGlass.HourGlassType.LevelTimeout);
				hourGlass.StartHourglass(adaptation.levelSettings.passSettings.levelTimeOut);
				hourGlass.visible = false;
			}
		}
        //General level options from module params
        audioIndicatorResourcePath = GetModuleParam<string>(BaseModuleParams.AudioIndicatorResourcePath, audioIndicatorResourcePath);
        // The indicator is created hidden; the level instructions show it while their audio plays.
        if (!string.IsNullOrEmpty(audioIndicatorResourcePath)) {
            UnityEngine.Object indicatorPrefab = Resources.Load(audioIndicatorResourcePath);
            if (indicatorPrefab != null) {
                audioIndicatorObject = Instantiate(indicatorPrefab) as GameObject;
                audioIndicatorObject.SetActive(false);
                enableAudioIndicatorInteraction = GetModuleParam<bool>(BaseModuleParams.EnableAudioIndicatorInteraction, enableAudioIndicatorInteraction);
                // With interaction off, the object and all its buttons, inactive ones included,
                // are made unclickable.
                if (!enableAudioIndicatorInteraction) {
                    audioIndicatorObject.SetClickable(false);
                    Button[] buttons = audioIndicatorObject.GetComponentsInChildren<Button>(true);
                    if (buttons != null) {
                        foreach (Button button in buttons) {
                            button.interactable = false;
                            button.enabled = false;
                        }
                    }
                }
            }
        }
        // Parameters left empty keep the sounds already in levelSounds.
        SetItemSound(GetModuleParam<string>(BaseModuleParams.ItemClickedSound, string.Empty), ref levelSounds.itemClickedSound);
        SetItemSound(GetModuleParam<string>(BaseModuleParams.CorrectOnFirstItemSound, string.Empty), ref levelSounds.correctOnFirstSound);

        SetItemSound(GetModuleParam<string>(BaseModuleParams.CorrectItemSound, string.Empty), ref levelSounds.correctItemSound);
        SetItemSound(GetModuleParam<string>(BaseModuleParams.WrongItemSound, string.Empty), ref levelSounds.wrongItemSound);
        
        if (highlightPool == null) {
            GameObject highlight = Resources.Load("highlight/HighlightPool") as GameObject;
            highlightPool = UnityEngine.Object.Instantiate(highlight).GetComponent<HighlightPool>();
        }
        if (itemParticles == null) {
            GameObject particles = Resources.Load("ItemParticles") as GameObject;
            itemParticles = UnityEngine.Object.Instantiate(particles).GetComponent<ItemParticles>();
        }
        // A TrialSkipBehaviour is added only if a trial timeout or a skip-button time is set; for
        // example TrialTimeOut 20 alone still adds it.
        float trialTimeOutSetting = GetModuleParam<int>(BaseModuleParams.TrialTimeOut, 0);
        float skipButtonTime = GetModuleParam<int>(BaseModuleParams.TrialSkipButtonTime, 0);
        if (trialTimeOutSetting > 0 || skipButtonTime > 0) {
            gameObject.AddComponent<TrialSkipBehaviour>().Init(trialTimeOutSetting, skipButtonTime);
        }
        
        // Order: the existing exit button, then a scene object by name, then a new one from
        // resources.
        if (exitButton == null) {
            exitButton = GameObject.Find("LevelExitButton");
            if (exitButton == null) {
                GameObject exitButtonPrefab = Resources.Load<GameObject>("GUI/LevelExitButton");
                exitButton = Instantiate(exitButtonPrefab);
            }
        }
        // A score bar that doubles as the replay button is used directly, and TrialActiveListener
        // then leaves it alone.
        if (scoreBar != null && scoreBar.scoreBarActsAsReplayButton) {
            replayButton = scoreBarObj;
        }
        // Lookup order: a child of the UGUI holder, then any scene object, then a new instance
        // named so later lookups find it.
        if (replayButton == null) {
            GameObject uguiholder = GUIHandler.FindUGUIHolder();
            if (uguiholder != null) {
                Transform replayTransform = uguiholder.transform.FindTransformInChildren("ReplayButton");
                replayButton = replayTransform != null ? replayTransform.gameObject : null;
            }
            if (replayButton == null) {
                replayButton = GameObject.Find("ReplayButton");
            }
            if (replayButton == null) {
                replayButton = Instantiate(Resources.Load("GUI/ReplayButton")) as GameObject;
                replayButton.name = "ReplayButton";
            }
        }

        // Start runs once per level, so the listener is added once.
        replayButton.GetComponent<Button>().onClick.AddListener(ReplayStimuli);
        InitCardHolderPanel();
        GameHandler.Instance.CallLevelStartedEvent();
        // With full logs, the predicted trial count is attached to the level start event, and
        // assessment levels also log their adaptation parameters.
        if (GameSettings.logging.fullLogs) {
            if (adaptation.predictedTrialCount > 0) {
                LogEventParameter param = new LogEventParameter("predictedTrialCount", adaptation.predictedTrialCount);
                GameLogger.instance.AddLevelEventParameter(GameLogEventType.LevelStart, param);
            }
            if (adaptation.levelSettings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL) {
                List<LogEventParameter> assessmentParams = adaptation.levelSettings.adaptationSettings.GetLoggableAdaptationParams();
                if (assessmentParams != null && assessmentParams.Count > 0)
                    GameLogger.instance.LogLevelEvent(GameLogEventType.AdaptationParams, assessmentParams);
            }
        }
    }

    /// <summary>
    /// Order: the inspector field, then a component on the object, then a new plain
    /// BaseTrialBehaviour. The four listeners subscribed here carry out the per-trial bookkeeping.
    /// </summary>
    private void SetTrialBehaviour() {
        if (_trialBehaviour == null) {
            _trialBehaviour = GetComponent<BaseTrialBehaviour>();
        }
        if (_trialBehaviour == null) {
            if (Game.IsDebugBuild) {
                Debug.LogWarning("No trial behaviour in " + GetModuleName() + ", using BaseTrialBehaviour.");
            }
            _trialBehaviour = gameObject.AddComponent<BaseTrialBehaviour>();
        }
        _trialBehaviour.Initialize(currentLevel.settings.moduleSettings);
        trialBehaviour.trialEvents.TrialActiveEvent += TrialActiveListener;
        trialBehaviour.trialEvents.TrialEndingEvent += TrialEndingListener;
        trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinishedListener;
        trialBehaviour.trialEvents.PostTrialFinishedEvent += PostTrialFinishedListener;
    }

    /// <summary>
    /// Same fallback order as SetTrialBehaviour, ending with a new plain BaseItemBehaviour.
    /// </summary>
    private void SetItemBehaviour() {
        if (_itemBehaviour == null) {
            _itemBehaviour = GetComponent<BaseItemBehaviour>();
        }
        if (_itemBehaviour == null) {
            if (Game.IsDebugBuild) {
                Debug.LogWarning("No item behaviour in " + GetModuleName() + ", using BaseTrialBehaviour.");
            }
            _itemBehaviour = gameObject.AddComponent<BaseItemBehaviour>();
        }
    }

    /// <summary>
    /// The panel is made only in practice levels when in-game cards are enabled and the player owns
    /// some. A prefab without CardHolderPanel is logged and left as it is.
    /// </summary>
    protected virtual void InitCardHolderPanel(CardHolderPanel.PanelOrientation panelOrientation = CardHolderPanel.PanelOrientation.HORIZONTAL) {
        if (adaptation.levelSettings.analysisSettings.levelIntention == LevelIntention.PRACTICE_LEVEL && (GameSettings.cardSettings.availableCardCategories & CardCategory.INGAME) != 0) {
            List<CardInfo> categoryCards = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).GetCardsOfCategory(CardCategory.INGAME);
            if (categoryCards != null && categoryCards.Count > 0) {
                if (levelCards.cardHolderPanelPrefab == null) {
                    levelCards.cardHolderPanelPrefab = Resources.Load("CardHolderPanel") as GameObject;
                }
                if (levelCards.cardHolderPanelPrefab != null) {
                    GameObject cardPanelObject = Instantiate(levelCards.cardHolderPanelPrefab);
                    levelCards.cardHolderPanel = cardPanelObject.GetComponent<CardHolderPanel>();
                    if (levelCards.cardHolderPanel == null) {
                        Debug.LogError("CardHolderPanel not found!");
                        return;
                    }
                    SetAllowedCardTypes(levelCards.cardHolderPanel);
                    levelCards.cardHolderPanel.orientation = panelOrientation;
                    cardPanelObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Copies the level-settings blacklist, then the inspector blacklist and whitelist, into the
    /// panel.
    /// </summary>
    private void SetAllowedCardTypes(CardHolderPanel panel) {
        if (currentLevel.settings.moduleSettings.blacklistedCardIDs != null) {
            for (int i = 0; i < currentLevel.settings.moduleSettings.blacklistedCardIDs.Count; i++) {
                int id = currentLevel.settings.moduleSettings.blacklistedCardIDs[i];
                panel.BlacklistedCardIDs.Add(id);
            }
        }
        for (int i = 0; i < levelCards.blacklistedCardIDs.Count; i++) {
            int id = levelCards.blacklistedCardIDs[i];
            panel.BlacklistedCardIDs.Add(id);
        }
        for (int i = 0; i < levelCards.whitelistedCardIDs.Count; i++) {
            int id = levelCards.whitelistedCardIDs[i];
            panel.WhitelistedCardIDs.Add(id);
        }
        //If adaptive level without timeout, do not allow autoskip card to be used.
        if (adaptation.levelSettings.passSettings.levelTimeOut <= 0) {
            // The fixed card ID is blacklisted when the level has no timeout, that is levelTimeOut
            // 0 or less.
            panel.BlacklistedCardIDs.Add(-1673905632);
        } else if (panel.WhitelistedCardIDs.Count > 0) {
            // With a level timeout and a non-empty whitelist, the same ID is also whitelisted;
            // with an empty whitelist nothing is added.
            panel.WhitelistedCardIDs.Add(-1673905632);
        }
    }

    /// <summary>
    /// A named background template from the level settings is selected; with none, a background is
    /// generated.
    /// </summary>
    protected void UseTemplateBackground() {
        string template = this.adaptation.levelSettings.background;
        if (template != null) {
            BackgroundSelector.SelectBackground(template);
        } else {
            BackgroundSelector.GenerateBackground();
        }
    }

    /// <summary>
    /// Applies a FeedbackTestSettings component to the level when one is present.
    /// </summary>
    protected void ApplyFeedbackTestSettings(GameLevel level) {
        FeedbackTestSettings fts = GetComponent<FeedbackTestSettings>();
        if (fts != null) {
            fts.ApplySettings(level);
        }
    }

    /// <summary>
    /// Nothing runs while the game exits, while the next module is loading, or after the level has
    /// ended.
    /// </summary>
    protected virtual void Update () {
		if (Game.Exited || Game.Instance.IsLoadingNextModule)
			return;
        
		if (levelEnded) {
			return;
		}

        HandleKeyboardInput();
        HandleAutomatedRepeat();

        //clicked outside trial detection
        if (!Game.Paused) {
            // A mouse press while no trial can be answered (no trial, or starting, ending or
            // finished) adds a 10-second timer. These feed the outside-click part of the
            // speed-clicking check.
            if (activeTrial == null || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Starting || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished) {
                if (Input.GetMouseButtonDown(0)) {
                    clickedOutsideTrialCount.Add(10);
                }
            }
        }
        // Counts down backwards so that RemoveAt does not skip entries; for example a timer at
        // 0.01 with a deltaTime of 0.02 goes negative and is removed.
        for (int i = clickedOutsideTrialCount.Count - 1; i >= 0; i--) {
            clickedOutsideTrialCount[i] -= Time.deltaTime;
            if (clickedOutsideTrialCount[i] < 0) {
                clickedOutsideTrialCount.RemoveAt(i);
            }
        }


        // Level time grows only during non-practice trials, outside pause and instructions, and
        // uses unscaled time so time-scale changes do not affect it.
        if (!Game.Paused && !pauseTimeOutTimer) {
            if (activeTrial != null && !activeTrial.practiceTrial) {
                TimeOutTime += Time.unscaledDeltaTime;
            }
        }
		// A trial-timeout hourglass shows TimeOutTime directly.
		if (hourGlass != null) {
			if (hourGlass.Type == HourGlass.HourGlassType.TrialTimeout) {
				hourGlass.CurrentTime = TimeOutTime;
			}
		}

        // The flag is cleared even when the cancel cannot run, for example during an animation, so
        // a pending cancel is dropped and not retried.
        if (delayedAutoTrialCancel) {
            if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished) {
                Debug.Log("Trial already ending/finished - canceling delayed cancel");
            } else if (CanCancelTrial()) {
                CancelTrial();
            }
            delayedAutoTrialCancel = false;
        }
    }

    /// <summary>
    /// A trial can be canceled only while it is active and neither the level nor the trial
    /// animation is playing.
    /// </summary>
    protected bool CanCancelTrial() {
        return !levelAnimPlaying && !trialBehaviour.trialAnimPlaying && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;
    }

    /// <summary>
    /// Used when leaving the module after the level has already ended: it stops coroutines, sounds
    /// and tweens and goes straight to the reward. Before the end it only logs.
    /// </summary>
    protected internal void ForceLevelEnd() {
        if (levelEnded) {
            Debug.Log("Forcing level end");
            StopAllCoroutines();
            trialSoundEngine.StopAllSounds(false);
            SoundEngine.Instance.StopAllSounds(false);
            if (GoKitLite.HasInstance) {
                GoKitLite.instance.stopAllTweens(false);
            }
            if (levelState == LevelState.Running) {
                levelState = LevelState.Ending;
            }
            StartReward();
        } else {
            Debug.LogError("Level not ended, cannot force yet");
        }
    }

    /// <summary>
    /// Forces a failed result: menus are closed and the pass criteria are skipped.
    /// </summary>
    protected internal void EndAndFailLevel() {
        levelNeedsToFail = true;
        MenuManager.Instance.CloseAllMenus();
        EndLevel(0.5f);
    }

    /// <summary>
    /// A call after the end only logs. A normal ending continues with the animation, summary and
    /// reward in EndLevelInternal, while a skipped level reaches the reward inside
    /// ProcessLevelEnding.
    /// </summary>
    protected internal virtual void EndLevel(float waitTime = 0.5f) {
        ErrorLog.LogWithoutConsole("End level");
        if (levelEnded) {
            Debug.LogError("Level already ended");
            return;
        }
        levelState = LevelState.Ending;
        resultStats.levelPassed = false;
        if (ProcessLevelEnding()) {
            StartCoroutine(EndLevelInternal(waitTime));
        }
    }
    /// <returns>True if automatic level end should continue</returns>
    private bool ProcessLevelEnding() {
        // Handles both normal and skipped endings. It returns false only for a skip, after the
        // reward has already started.
        ErrorLog.LogWithoutConsole("Level took " + (Time.realtimeSinceStartup - levelStartedTime) + " seconds.");
        // An active trial is ended first so its end listeners still run; because the state is
        // already Ending, TrialEndingListener no longer adjusts the timeout.
        if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active) {
            trialBehaviour.EndTrial();
        }
        float levelTrialTime = 0f;
        // Trial time, median answer time and the log come from the mini log when one exists;
        // otherwise these stats keep their defaults.
        if (minilogger != null) {
            levelTrialTime = minilogger.miniLog.GetLevelTrialTime();
            resultStats.medianAnswerTime = minilogger.miniLog.GetMedianAnswerTime();
            resultStats.log = minilogger.miniLog.GetMiniLog();
            ErrorLog.LogWithoutConsole("Minilog time " + levelTrialTime);
        }
        if (hourGlass != null) {
            hourGlass.visible = false;
        }
        if (scoreBarObj != null) {
            scoreBar.LevelFinished();
        }
        PlayerHandler.CurrentPlayer.ChangeGraphoPointsCount(5000);
        // A skip goes straight to the reward in ProcessSkipping, and false tells EndLevel not to
        // start the ending routine.
        if (levelWasSkipped) {
            ProcessSkipping();
            return false;
        } else {
            levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Finished));
            // Order: pass criteria or forced fail, then a training requirement that may turn a
            // pass into a fail, all before anything is recorded.
            if (!levelNeedsToFail) {
                CheckPassCriteria();
            } else {
                resultStats.levelPassed = false;
            }
            if (NeedTrainingLevel(resultStats.levelPassed)) {
                resultStats.levelPassed = false;
            }
            ErrorLog.LogWithoutConsole("Passed: " + resultStats.levelPassed + ", Correct answers: " + correctTrialsInLevel + " Wrong answers: " + wrongTrialsInLevel);
            // The per-level answer history is stored only if at least one trial counted.
            if (correctTrialsInLevel + wrongTrialsInLevel > 0) {
                PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed(currentLevel.FullName, correctTrialsInLevel, wrongTrialsInLevel, ModuleTime.instance.currentModuleStartTimeUnix);
            }

            // A try is counted either way; the second count is added only for a pass.
            if (resultStats.levelPassed) {
                PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
            } else {
                PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 0);
            }

            string levelName = currentLevel.FullName;
            if (resultStats.levelPassed) {
                Debug.Log("Passed level " + levelName);
            } else {
                Debug.Log("Did not pass level " + levelName);
                // A failed level may still be recorded as passed by HandleSkipping after enough
                // tries.
                HandleSkipping();
            }
            if (resultStats.levelPassed) {
                levelResult = LevelResult.Passed;
            }
            // Adaptation receives the mini log when there is one, plus the final result; listeners
            // are notified after that.
            if (minilogger != null && minilogger.miniLog != null) {
                adaptation.EndAdaptation(minilogger.miniLog.GetMiniLog(), levelResult);
            } else {
                adaptation.EndAdaptation(null, levelResult);
            }
            CallLevelEndedEvent();
            return true;
        }
    }

    /// <summary>
    /// Skip path: every running coroutine and tween stops, the level counts as passed with result
    /// Cheated, adaptation ends, coins are computed, and the reward starts without an ending
    /// animation or summary.
    /// </summary>
    private void ProcessSkipping() {
        StopAllCoroutines();
        trialBehaviour.StopAllCoroutines();
        itemBehaviour.StopAllCoroutines();
        if (GoKitLite.HasInstance) {
            GoKitLite.instance.stopAllTweens(false);
        }
        levelResult = LevelResult.Cheated;
        levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Cheated));
        CallLevelEndedEvent();
        resultStats.levelPassed = true;
        PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
        if (superSkip) {
            PlayerHandler.CurrentPlayer.playedLevels.LevelPlayed(currentLevel.FullName, 10, 0, ModuleTime.instance.currentModuleStartTimeUnix);
        }
        if (minilogger != null && minilogger.miniLog != null) {
            adaptation.EndAdaptation(minilogger.miniLog.GetMiniLog(), levelResult);
        } else {
            adaptation.EndAdaptation(null, levelResult);
        }
        resultStats.rewardCoins = CalculateCoinScore(resultStats.levelPassed);
        StartReward();
    }

    /// <summary>
    /// Result listeners are called before plain end listeners.
    /// </summary>
    private void CallLevelEndedEvent() {
        if (_levelResultEvent != null) {
            _levelResultEvent(levelResult, levelResultParams);
        }
        if (_levelEndedEvent != null) {
            _levelEndedEvent();
        }
    }

    /// <summary>
    /// Order: ending animation, player data processing, summary, then waiting for global sounds to
    /// finish, checked every 0.2 s, before everything is stopped and the reward starts.
    /// </summary>
    private IEnumerator EndLevelInternal(float waitTime) {
        yield return StartCoroutine(PlayEndingAnimationRoutine());
        GameSettings.PlayerDataProcessor.ProcessPlayerData(PlayerHandler.CurrentPlayer);
        yield return StartCoroutine(ShowLevelSummaryRoutine());
        SoundEngine.Instance.SetPaused(false);
        if (SoundEngine.Instance.IsPlaying()) {
            WaitForSeconds waitFor = new WaitForSeconds(0.2f);
            while (SoundEngine.Instance.IsPlaying()) {
                yield return waitFor;
            }
        }
        SoundEngine.Instance.StopAllSounds(false);
        if (GoKitLite.HasInstance) {
            GoKitLite.instance.stopAllTweens(false);
        }
        StartReward();
    }
    /// <summary>
    /// A skipped level has no animation. Otherwise the avatar dances, victory music plays and the
    /// routine waits 3 s; without an avatar it waits one frame.
    /// </summary>
    protected virtual IEnumerator PlayEndingAnimationRoutine() {
        if (levelWasSkipped) {
            yield break;
        }
        if (playerAvatar != null) {
            PlayVictorySequence(true, playerAvatar.GetComponentInChildren<Animator>(), "Dance");
            yield return new WaitForSeconds(3f);
        } else {
            yield return null;
        }
    }

    protected internal virtual void HandleKeyboardInput() {
        if (GInput.inputEnabled && GInput.GetKeyDown(KeyCode.Space)) {
            trialSoundEngine.StopAllSounds(true);
        }
        if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl)) {
            if (GInput.GetKeyDown(KeyCode.T)) {
                DoLevelSkip(GInput.GetKey(KeyCode.LeftAlt));
            } if (GInput.GetKeyDown(KeyCode.I)) {
                ToggleTrialInfo(!showTrialInfo);
            }
        }
    }
    /// <summary>
    /// The robot is instantiated once, from resources if no prefab is set, and after that only
    /// enabled or disabled; turning it on also shows the dimension adaptation debug state.
    /// </summary>
    internal override void SetTestRobotActive(bool testRobotActive) {
        Debug.Log("Test Robot " + testRobotActive);
        if (testRobotActive) {
            if (testRobotInstance == null) {
                if (testRobotPrefab == null) {
                    testRobotPrefab = Resources.Load<TestRobot>("Prefabs/TestRobot");
                }
                testRobotInstance = Instantiate(testRobotPrefab);
            }
            Graphogame.debug.DebugCommands.ShowDimensionAdaptationState(true);
        }
        if (testRobotInstance != null) {
            testRobotInstance.enabled = testRobotActive;
        }
        HandleAudioSpeed();
    }
    /// <summary>
    /// With the robot on and robotTimeScale above 1, trial audio goes to the robot mixer and
    /// robotPitch is set to that scale, for example 2. With the robot off it returns to the trial
    /// mixer, but only when the scale is above 1.
    /// </summary>
    protected void HandleAudioSpeed() {
        if (Ekapeli.EkapeliInstance.testRobotActive) {
            if (Ekapeli.EkapeliInstance.robotTimeScale > 1f) {
                trialSoundEngine.SetAudioMixerGroup("RobotMixer", "Master");
                trialSoundEngine.defaultAudioMixerGroup.audioMixer.SetFloat("robotPitch", Ekapeli.EkapeliInstance.robotTimeScale);
            }
        } else {
            if (Ekapeli.EkapeliInstance.robotTimeScale > 1f) {
                trialSoundEngine.SetAudioMixerGroup("TrialAudioMixer", "Master");
            }
        }
    }
    
    /// <summary>
    /// Ignored once the level is marked skipped. The pause is lifted so the ending can go on. A
    /// normal skip plays the usual ending with the result set to Cheated, while a super skip passes
    /// playAnimations false and takes the ProcessSkipping path.
    /// </summary>
    public void DoLevelSkip(bool super = false) {
        Debug.Log("Skip level cheat");
        if (!levelWasSkipped) {
            superSkip = super;
            Game.SetPaused(false, PauseCause.game);
            SoundEngine.Instance.SetPaused(false);
            SkipLevel(!super);
        }
    }

    /// <summary>
    /// The module cheat is a normal, non-super skip.
    /// </summary>
    public override void ProcessModuleCheat() {
		DoLevelSkip();
	}

    /// <summary>
    /// The trial info and the wisp are found or created on first show and only toggled after that;
    /// the text is refreshed each time it is shown.
    /// </summary>
    internal void ToggleTrialInfo(bool visible) {
        showTrialInfo = visible;
        if (showTrialInfo) {
            if (trialInfo == null) {
                trialInfo = GameObject.Find("TrialInfo");
                if (trialInfo == null) {
                    trialInfo = Instantiate(Resources.Load("GUI/TrialInfo")) as GameObject;
                }
            } else {
                trialInfo.SetActive(true);
            }
            UpdateTrialInfo();
            if (trialInfoWisp == null) {
                if (wispPrefab != null) {
                    trialInfoWisp = Instantiate(wispPrefab);
                }
            } else {
                trialInfoWisp.SetActive(true);
            }
        } else {
            if (trialInfoWisp != null) {
                trialInfoWisp.SetActive(false);
            }
            if (trialInfo != null) {
                trialInfo.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Shows empty text when there is no active trial.
    /// </summary>
    internal void UpdateTrialInfo() {
        if (trialInfo != null) {
            TMPro.TextMeshProUGUI textMesh = trialInfo.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            if (textMesh == null)
                return;

            if (activeTrial == null) {
                textMesh.text = string.Empty;
                return;
            }

            textMesh.text = GetTrialInfoString();
        }
    }

    /// <summary>
    /// One line per target: its rich text, or "-" for a null entry.
    /// </summary>
    protected virtual string GetTrialInfoString() {
        List<TrialItem> targets = activeTrial.GetTargets();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < targets.Count; i++) {
            if (i > 0) {
                sb.Append("\n");
            }
            TrialItem target = targets[i];
            sb.Append(target != null ? target.RichText : "-");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Ignored once aborted or starting the reward; during Ending it only opens the level selector
    /// if asked to. Otherwise it stops sounds, tweens and coroutines, sets Aborted, disables input
    /// and the test robot, removes the score bar, records Quit, ends adaptation and cancels the
    /// level in GameHandler.
    /// </summary>
    internal void AbortLevel(bool startLevelSelector = true) {
        Debug.Log("Aborting level");
        if (levelState == LevelState.Aborted) {
            Debug.Log("Level already aborted!");
            return;
        } else if (levelState == LevelState.StartingReward) {
            Debug.Log("Level already ending!");
            return;
        } else if (levelState == LevelState.Ending) {
            if (startLevelSelector) {
                Debug.Log("Level already ending on abort, starting level selector");
                BaseLevelSelector.StartLevelSelector();
            } else {
                Debug.Log("Level already ending, ignoring abort");
            }
            return;
        }
        trialSoundEngine.StopAllSounds(false);
        
        SoundEngine.Instance.StopAllSounds(false);
        if (GoKitLite.HasInstance) {
            GoKitLite.instance.stopAllTweens(false);
        }
        StopAllCoroutines();
        // From here on any levelState assignment throws, so nothing after the abort can start the
        // reward.
        levelState = LevelState.Aborted;
        enabled = false;
        if (trialBehaviour != null) {
            trialBehaviour.AbortLevel();
        }
        if (itemBehaviour != null) {
            itemBehaviour.StopAllCoroutines();
        }
        GInput.inputEnabled = false;
        Ekapeli.EkapeliInstance.SetTestRobotActive(false);
        BaseLevelSelector.LevelCanceled();
        if (scoreBarObj != null) {
            DestroyScoreBar();
        }
        Game.SetPaused(false, PauseCause.game);
        levelResult = LevelResult.Quit;
        levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelEndType, LevelResultParams.LevelEndType.Aborted));
        CallLevelEndedEvent();
        if (minilogger != null && minilogger.miniLog != null) {
            adaptation.EndAdaptation(minilogger.miniLog.GetMiniLog(), levelResult);
        } else {
            adaptation.EndAdaptation(null, levelResult);
        }
        activeTrial = null;
        GameHandler.Instance.CancelLevel();
        DisableGUIButtons();
        if (startLevelSelector) {
            Debug.Log("Level aborted, starting level selector");
            BaseLevelSelector.StartLevelSelector();
        } else {
            Debug.Log("Level aborted, waiting for module change");
        }
    }

    /// <summary>
    /// playAnimations false marks the level skipped, so ProcessLevelEnding goes to ProcessSkipping.
    /// An active trial gets Skipped. The Cheated result set here stays unless the ending finds the
    /// level passed.
    /// </summary>
    protected internal virtual void SkipLevel(bool playAnimations) {
        if (!playAnimations) {
            levelWasSkipped = true;
        }
        trialSoundEngine.StopAllSounds(false);
        SoundEngine.Instance.StopAllSounds(false);
        if (activeTrial != null) {
            trialResult = TrialResult.Skipped;
        }
        levelResult = LevelResult.Cheated;
        EndLevel();
    }
    /// <summary>
    /// Called only for failed endings that were not skipped. After enough tries the level is
    /// recorded as passed in the player's history, while this ending's result stays failed; for
    /// example skipLevelAfterTries 3 with 3 recorded tries triggers it, and 0 turns it off.
    /// </summary>
    private void HandleSkipping() {
        if (PlayerHandler.CurrentPlayer.playedLevels.IsPassed(currentLevel)) {
            return;
        }
        int times = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName);
        int skip = adaptation.levelSettings.passSettings.skipLevelAfterTries;
        if (skip > 0 && times >= skip && GameSettings.levelSelection.levelChooser.CanSkipLevelsAfterTries()) {
            levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.SkipLimit, skip));
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes(currentLevel.FullName, 1, 1);
            Debug.Log("Skipped level " + currentLevel.FullName + " after " + times + " tries.");
        }
    }

    /// <summary>
    /// Empty here; a subclass decides whether a trial can be skipped.
    /// </summary>
    internal virtual void SkipTrial() {
        //Virtual so that the games, which want to disable skipping, only need to override this.
    }

    /// <summary>
    /// The fields are cleared so later null checks treat the bar as gone.
    /// </summary>
    private void DestroyScoreBar() {
        Destroy(scoreBarObj);
        scoreBarObj = null;
        scoreBar = null;
    }

    /// <summary>
    /// A training level scheduled by adaptation wins: the string "NULL" means none and returns
    /// false, and anything else is queued for the player and forces a fail. Without a schedule,
    /// only a failed level with training enabled and listed training levels returns true, which
    /// keeps it failed.
    /// </summary>
    private bool NeedTrainingLevel(bool passedLevel) {
        string trainingLevel = adaptation.GetScheduleTrainingLevel();
        if (trainingLevel != null) {
            if (trainingLevel.Equals("NULL"))
                return false;

            PlayerHandler.CurrentPlayer.progress.AddToList<string>(ProgressID.levelQueue, trainingLevel, false);
            if (Game.IsDebugBuild) {
                Debug.Log("Queued training level " + trainingLevel + ".");
            }
            return true;
        } else {
            if (!trainingEnabled) {
                return false;
            }
            string trainingLevelString = currentLevel.settings.trainingLevels;
            if (trainingLevelString == null || trainingLevelString.Length == 0) {
                return false;
            }
            return !passedLevel;
        }
    }

    /// <summary>
    /// Reached from the ending routine, the skip path or ForceLevelEnd. It disables the component,
    /// resets the extra-activity allowance, stores the total try count after an assessment level,
    /// pays coins, queues optional screens, and hands over to GameHandler with the reward scene,
    /// which is None except for sticker books.
    /// </summary>
    protected virtual void StartReward() {
        if (levelState != LevelState.StartingReward) {
            levelState = LevelState.StartingReward;
        } else {
            Debug.Log("LevelState is already StartingReward");
        }
        enabled = false;
        if (GameSettings.generalSettings.limitExtraActivitySecondsPerLevel > 0) {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.extraActivityTimeRemaining, GameSettings.generalSettings.limitExtraActivitySecondsPerLevel, DataChangeImportance.DoesNotTriggerSaveToServer);
        }
        if (GameSettings.levelSelection.assessmentStreamName != null && GameSettings.levelSelection.assessmentStreamName.Equals(currentLevel.StreamName)) {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.lastAssessment, PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels(), DataChangeImportance.Normal);
        }
        
        Reward.RewardType rewardType = adaptation.RewardType;
        SceneName endingScene = SceneName.None;
        switch (rewardType) {
            // Coin types move the coins computed at the level end into the pending counter; zero
            // coins leave everything untouched, BonusCoins included.
            case Reward.RewardType.Coins:
            case Reward.RewardType.CollectCoins:
            case Reward.RewardType.ConstantCoins: {
                if (resultStats.rewardCoins > 0) {
                    PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, resultStats.rewardCoins);
                    BonusCoins = 0;
                }
                break;
            }
            // Sticker books compute coins again here and go to the reward screen with the pass
            // flag and answer counts.
            case Reward.RewardType.StickerBook: {
                endingScene = SceneName.RewardScreen;
                RewardScreen.coins = 0;
                RewardScreen.levelWasPassed = resultStats.levelPassed;
                RewardScreen.correctCount = correctTrialsInLevel;
                RewardScreen.wrongCount = wrongTrialsInLevel;
                int coins = CalculateCoinScore(resultStats.levelPassed);
                if (coins > 0) {
                    RewardScreen.coins = coins;
                    PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.pendingCoins, coins);
                    BonusCoins = 0;
                }
                break;
            }
            case Reward.RewardType.None: {
                break;
            }
            case Reward.RewardType.Story: {
                break;
            }
        }

        if (currentLevel.settings.moduleSettings.showSpeedFeedback && SpeedFeedbackScreen.CanShow()) {
            GameHandler.Instance.QueueModule(SceneName.SpeedRewardScreen);
        }
        // Fireworks and credits are queued only the first time every level is passed; the
        // gameFinished setting keeps this from repeating.
        if (GameSettings.rewardSettings.showFireworksReward && PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance) >= 1 && PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.gameFinished, 0) <= 0) {
            Debug.Log("Game finished for the first time!");
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.gameFinished, 1, DataChangeImportance.Normal);
            GameHandler.Instance.QueueModule(SceneName.RewardFireworks);
            Credits.PreviousModuleType = BaseLevelSelector.DefaultLevelSelectorType;
            GameHandler.Instance.QueueModule(SceneName.CreditsScene);
        }
        GameHandler.Instance.LevelFinished(endingScene);
    }

    /// <summary>
    /// When failed levels have their own reward, the failed reward type picks the branch. Plain
    /// coins and sticker books fall through to the default branch.
    /// </summary>
    private int CalculateCoinScore(bool levelPassed) {
        bool forceFailed = GameSettings.rewardSettings.separatePassedAndFailedRewards && !levelPassed;
        Reward.RewardType rewardType = adaptation.RewardType;
        if (forceFailed) {
            rewardType = adaptation.FailedLevelRewardType;
        }

        switch (rewardType) {
            case Reward.RewardType.CollectCoins:
                // Returns the current value of resultStats.rewardCoins, the same stats object
                // given to the coin collector in InitLevel.
                return resultStats.rewardCoins;
            case Reward.RewardType.None:
            case Reward.RewardType.Story:
                return 0;
            case Reward.RewardType.ConstantCoins:
                // A failed level uses the failed reward parameter when it is set. A value that
                // does not parse as an integer falls back to the global constant; for example "5"
                // gives 5 and an empty value gives the default.
                string rewardParameter = currentLevel.settings.rewardSettings.rewardParameter;
                if (forceFailed && !string.IsNullOrEmpty(currentLevel.settings.rewardSettings.failedRewardParameter)) {
                    rewardParameter = currentLevel.settings.rewardSettings.failedRewardParameter;
                }
                int coinCount;
                if (!string.IsNullOrEmpty(rewardParameter) && int.TryParse(rewardParameter, out coinCount)) {
                    return coinCount;
                } else {
                    return GameSettings.rewardSettings.constantCoinsRewardAmount;
                }
            default:
                // Zero first-try coins stay zero. Otherwise a coin bar's value plus BonusCoins is
                // turned into a score by CoinBonus, and the result is scaled by the reward
                // multiplier.
                int scoreBarCoins = coinsGiven;
                if (scoreBarCoins > 0) {
                    if (scoreBar is BaseCoinBar) {
                        BaseCoinBar bcb = (BaseCoinBar)scoreBar;
                        scoreBarCoins = CoinBonus.GetCoinScore(bcb.CurrentValue + BonusCoins, bcb.BonusLimit);
                    }
                    scoreBarCoins = ConvertRewardCoins(scoreBarCoins);
                }
                return scoreBarCoins;
        }
    }

    /// <summary>
    /// Scales by the global multiplier, rounds halves away from zero and never returns less than 1;
    /// for example 3 × 1.5 = 4.5 gives 5, and 2 × 0.1 = 0.2 gives 1.
    /// </summary>
    public static int ConvertRewardCoins(int originalReward) {
        return Math.Max(1, (int)Math.Round(originalReward * GameSettings.rewardSettings.rewardCoinMultiplier, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Counts only trial objects whose GameObjects are themselves active.
    /// </summary>
    public bool HasIngameItems() {
        return trialItemFactory != null && GetActiveIngameObjectsCount() > 0;
    }
    
    public int GetActiveIngameObjectsCount() {
        int total = trialItemFactory.activeTrialObjects.Count;
        int count = 0;
        for (int i = 0; i < total; i++) {
            if (trialItemFactory.activeTrialObjects[i].gameObject.activeSelf) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Replays the trial instruction; a subclass can override it to replay something else.
    /// </summary>
    protected internal virtual void ReplayStimuliInternal() {
        PlayTrialInstruction();
    }
    /// <summary>
    /// Ignored without an active trial or while trial sounds are still queued. For example, with
    /// allowedSoundReplays 2 the second replay still plays and then makes the button unclickable;
    /// with 0 nothing plays.
    /// </summary>
    protected internal virtual void ReplayStimuli() {
        if (activeTrial != null && !trialSoundEngine.HasQueuedSounds()) {
            if (replayedStimuliWithSpeakerButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays) {
                return;
            }
            replayedStimuliWithSpeakerButtonCount++;
            ReplayStimuliInternal();
            if (replayedStimuliWithSpeakerButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays) {
                replayButton.SetClickable(false);
            }
        }
    }
    /// <summary>
    /// Decides whether the level instruction plays before the trial instruction. With
    /// repeatInstructionsEveryTrial it does on every trial except an unreplayed first one, which
    /// already follows the level instruction; otherwise it does only after a wrong previous trial,
    /// when repeatInstructionsAfterWrong is set.
    /// </summary>
    public virtual void PlayTrialInstruction(float delay = 0f, SoundListener soundListener = null, bool automaticRepeat = false) {
        if (adaptation.levelSettings.instructionSettings.repeatInstructionsEveryTrial) {
            if (trialNumber > 0 || replayedStimuliWithSpeakerButtonCount > 0) {
                PlayLevelInstructions(delegate () {
                    PlayTrialInstructionsInternal(delay, soundListener, automaticRepeat);
                });
                return;
            }
        }
        if (adaptation.levelSettings.instructionSettings.repeatInstructionsAfterWrong && PreviousTrialWasWrong()) {
            PlayLevelInstructions(delegate () {
                PlayTrialInstructionsInternal(delay, soundListener, automaticRepeat);
            });
        } else {
            PlayTrialInstructionsInternal(delay, soundListener, automaticRepeat);
        }
    }

    /// <summary>
    /// Looks at the last trial in the mini log; with no logger or no logged trials the answer is
    /// false.
    /// </summary>
    private bool PreviousTrialWasWrong() {
        if (minilogger == null || minilogger.miniLog == null || minilogger.miniLog.GetMiniLog() == null) {
            return false;
        }
        List<QuateVia.Protobuf.Logging.ProtoMiniLogTrial> trials = minilogger.miniLog.GetMiniLog().trials;
        if (trials.Count == 0) {
            return false;
        }
        return !trials[trials.Count - 1].answerWasCorrect;
    }

    /// <summary>
    /// With full logs the listener is wrapped so a sound-end event is logged after it runs. Without
    /// instructions the listener still gets null, so callers waiting on it continue.
    /// </summary>
    private void PlayTrialInstructionsInternal(float delay = 0f, SoundListener soundListener = null, bool automaticRepeat = false) {
        if (activeTrial != null && activeTrial.HasInstructions()) {
            SoundListener callback = null;
            if (GameSettings.logging.fullLogs) {
                if (automaticRepeat) {
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart, new  LogEventParameter("automaticRepeat", true));
                } else {
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
                }
                callback = delegate (QueuedSound queuedSound) {
                    if (soundListener != null) {
                        soundListener(queuedSound);
                    }
                    GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
                };
            } else {
                callback = soundListener;
            }
            List<AudioClip> instructionAudio = BaseSoundEngine.LoadClips(activeTrial.GetInstructions());
            int direction = 0;
            trialSoundEngine.QueueSounds(instructionAudio, callback, null, delay, timeBetweenItemSounds, direction);
        } else {
            if (soundListener != null) {
                soundListener(null); //Call listeners if there are no instructions (so that things will go on).
            }
        }
    }
    
    /// <summary>
    /// Runs only on normal endings that are not forced to fail. The percentage is 0 with no
    /// answers; for example 7 correct and 3 wrong give 70. Each branch logs its pass type, most
    /// also log the parameter and the compared value, and the coin score is computed from the
    /// outcome.
    /// </summary>
    void CheckPassCriteria() {
        resultStats.answersCorrect = correctTrialsInLevel;
        resultStats.answersWrong = wrongTrialsInLevel;

        int totalAnswers = correctTrialsInLevel + wrongTrialsInLevel;
        float answerCorrectPercentage = totalAnswers > 0 ? 100f * correctTrialsInLevel / totalAnswers : 0f;
        
        int maxErrorsPerItem = currentLevel.settings.passSettings.maxMistakesPerItem;

        LevelPassType passType = adaptation.levelSettings.passSettings.levelPassType;
        switch (passType) {
            case LevelPassType.AdaptationDetermines: {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                resultStats.levelPassed = adaptation.IsLevelPassed();
                break;
            }
            case LevelPassType.Always: {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                resultStats.levelPassed = true;
                break;
            }
            case LevelPassType.NeverPass: {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                resultStats.levelPassed = false;
                break;
            }
            case LevelPassType.AfterTries: {
                int tries = PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName);
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, tries));
                // Passes once the recorded tries reach the parameter minus one; for example a
                // parameter of 3 passes from 2 tries.
                if (tries >= (adaptation.levelSettings.passSettings.levelPassParameter - 1)) {
                    resultStats.levelPassed = true;
                } else {
                    resultStats.levelPassed = false;
                }
                break;
            }
            case LevelPassType.CorrectPercentage: {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, answerCorrectPercentage));
                // Below the parameter fails, for example 70 against 80; otherwise the per-item
                // mistake limit decides.
                if (answerCorrectPercentage < adaptation.levelSettings.passSettings.levelPassParameter) {
                    resultStats.levelPassed = false;
                    resultStats.failReason = Language.Get("failedCorrectPercentage");
                } else {
                    resultStats.levelPassed = !CheckMaxMistakesPerItem(maxErrorsPerItem);
                }
                break;
            }
            case LevelPassType.CorrectAnswersCount:
            case LevelPassType.CorrectAnswersCountAtEnd : {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, correctTrialsInLevel));
                // Fewer correct answers than the parameter fail; enough correct answers must still
                // meet the per-item limit.
                if (correctTrialsInLevel < adaptation.levelSettings.passSettings.levelPassParameter) {
                    resultStats.levelPassed = false;
                    resultStats.failReason = Language.Get("failedCorrectAnswers");
                }
                else {
                    resultStats.levelPassed = !CheckMaxMistakesPerItem(maxErrorsPerItem);
                }
                break;
            }
            case LevelPassType.MaxMistakes: {
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.LevelPassType, passType));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassParameter, adaptation.levelSettings.passSettings.levelPassParameter));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PassValue, wrongTrialsInLevel));
                levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PerItemLimit, maxErrorsPerItem));
                // More wrong answers than the parameter fail, so an equal count passes, for
                // example 2 wrong with a parameter of 2; otherwise the per-item limit decides.
                if (wrongTrialsInLevel > adaptation.levelSettings.passSettings.levelPassParameter) {
                    resultStats.levelPassed = false;
                    resultStats.failReason = Language.Get("failedWrongAnswers");
                } else {
                    resultStats.levelPassed = !CheckMaxMistakesPerItem(maxErrorsPerItem);
                }
                break;
            }
            // Pass types not listed above always pass.
            default: {
                resultStats.levelPassed = true;
                break;
            }
        }
        resultStats.rewardCoins = CalculateCoinScore(resultStats.levelPassed);
    }

    /// <summary>
    /// True only with a positive per-item limit and a MaxMistakes or CorrectPercentage pass type.
    /// </summary>
    private bool ShouldRecordMistakes() {
        return currentLevel.settings.passSettings.maxMistakesPerItem > 0 &&
            (currentLevel.settings.passSettings.levelPassType == LevelPassType.MaxMistakes ||
            currentLevel.settings.passSettings.levelPassType == LevelPassType.CorrectPercentage);
    }
    /// <summary>
    /// A limit of 0 or less never fails. Every item with more mistakes than the limit logs its
    /// count and adds a localized line naming it; for example a limit of 2 fails an item with 3.
    /// failReason is replaced only when at least one item fails.
    /// </summary>
    private bool CheckMaxMistakesPerItem(int maxErrorsPerItem) {
        bool failed = false;
        if (maxErrorsPerItem > 0) {
            StringBuilder pairSB = new StringBuilder();
            foreach (string key in itemMistakes.Keys) {
                int mistakeCount = itemMistakes[key];
                if (mistakeCount > maxErrorsPerItem) {
                    levelResultParams.Add(new LogEventParameter(LevelResultParams.ParamKey.PerItemValue, mistakeCount));
                    failed = true;
                    if (pairSB.Length > 0) {
                        pairSB.Append("\n");
                    }
                    pairSB.Append(string.Format(Language.Get("failedMistakesOnItem"), key));
                }
            }
            if (pairSB.Length > 0) {
                resultStats.failReason = pairSB.ToString();
            }
        }
        return failed;
    }

    /// <summary>
    /// At most one automatic repeat per trial, since replayedStimuli stays true until
    /// ResetTrialValues. The timer uses scaled time and runs only during an active trial that has
    /// instructions and a positive repeat time.
    /// </summary>
    protected internal virtual void HandleAutomatedRepeat() {
        if (replayedStimuli || activeTrial == null || levelEnded || trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active || adaptation.levelSettings.trialSettings.automatedReplayStimuliTime <= 0) {
            return;
        }
        if (activeTrial.HasInstructions()) {
            autoRepeatTimer += Time.deltaTime;
            //1 automatic repeat
            if (autoRepeatTimer > adaptation.levelSettings.trialSettings.automatedReplayStimuliTime) {
                PlayTrialInstruction(0f, null, true);
                replayedStimuli = true;
            }
        }
    }

    void SkipInstructions() {
        trialSoundEngine.StopAllSounds(true);
    }
    
    /// <summary>
    /// Level time is held until the instructions end. The instructions start after the delay
    /// through EventScheduler; when they finish, their end is logged if they started, the timer
    /// resumes and the first trial starts after 0.5 s.
    /// </summary>
    protected internal virtual void PlayLevelInstructionsAndStartTrial(float delay = 0.2f) {
        pauseTimeOutTimer = true;
        EventScheduler.Instance.ScheduleEvent(() => {
            PlayLevelInstructions(delegate () {
                if (playingLevelInstructions && GameSettings.logging.fullLogs) {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                }
                playingLevelInstructions = false;
                pauseTimeOutTimer = false;
                trialBehaviour.StartTrial(0.5f);
            });
        }, delay);
    }

    /// <summary>
    /// The instructor type falls back from the level setting to the global one, then to SoundOnly.
    /// The listener runs when the instructions are done, or at once when there is nothing to
    /// present.
    /// </summary>
    protected void PlayLevelInstructions(DefaultDelegate listener) {
        InstructorType instructorType = currentLevel.settings.instructionSettings.instructorType;
        if (instructorType == InstructorType.Default) {
            instructorType = GameSettings.uiSettings.instructorType;
            if (instructorType == InstructorType.Default) {
                instructorType = InstructorType.SoundOnly;
            }
        }
        List<AudioClip> instructionAudio = null;
        string instructionSound = adaptation.GetInstructionSound();
        string instructionsText = GetInstructionsText();
        // The Starling type shows both text and audio in the LevelInstructions menu, which calls
        // the listener when it finishes.
        if (instructorType == InstructorType.Starling) {
            if (instructionSound != null && instructionSound.Length > 0) {
                instructionAudio = BaseSoundEngine.LoadRandomClips(instructionSound.Split(' '));
            }
            if ((instructionAudio == null || instructionAudio.Count <= 0) && string.IsNullOrEmpty(instructionsText)) {
                listener();
            } else {
                playingLevelInstructions = true;
                if (GameSettings.logging.fullLogs) {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                }
                LevelInstructions instructions = MenuManager.Instance.SwitchMenu("LevelInstructions").GetComponent<LevelInstructions>();
                instructions.ShowInstructions(instructionsText, instructionAudio);
                instructions.finishedListener = listener;
            }
        } else {
            // Other types play audio through the trial sound engine and put text in a bubble; the
            // trial waits for whichever of the two exists.
            InstructionsBubble instructionBubble = null;
            bool startTrialImmediately = true;
            if (instructionSound != null && instructionSound.Length > 0) {
                try {
                    instructionAudio = BaseSoundEngine.LoadRandomClips(instructionSound.Split(' '));
                    if (instructionAudio != null && instructionAudio.Count > 0) {
                        playingLevelInstructions = true;
                        if (GameSettings.logging.fullLogs) {
                            GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                        }
                        if (audioIndicatorObject != null) {
                            audioIndicatorObject.SetActive(true);
                        }
                        // The lambda captures the instructionBubble variable, so it sees the
                        // bubble assigned further down. With a bubble, the audio end only reveals
                        // the bubble's button, whose listener continues; without one, the audio
                        // end calls the listener directly.
                        SoundListener callback = delegate (QueuedSound sound) {
                            if (instructionBubble != null) {
                                instructionBubble.ShowButton = true;
                            } else {
                                listener();
                            }
                            if (audioIndicatorObject != null) {
                                audioIndicatorObject.SetActive(false);
                            }
                        };
                        int direction = 0;
                        trialSoundEngine.QueueSounds(instructionAudio, callback, null, 0f, 0.2f, direction);
                        startTrialImmediately = false;
                    }
                } catch (Exception ex) {
                    // A clip that fails to load is logged, and the flow continues with the text or
                    // starts at once.
                    Debug.LogError("Could not play instruction " + instructionSound + " in level " + this.currentLevel.FullName);
                    Debug.LogException(ex);
                }
            }
            if (instructionsText != null && instructionsText.Length > 0) {
                playingLevelInstructions = true;
                if (GameSettings.logging.fullLogs) {
                    GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionStart);
                }
                if (levelInstructionsText == null) {
                    if (levelInstructionsTextPrefab == null) {
                        levelInstructionsTextPrefab = Resources.Load<GameObject>("GUI/LevelInstructionsBubble");
                    }
                    levelInstructionsText = Instantiate(levelInstructionsTextPrefab);
                }
                levelInstructionsText.SetActive(true);
                instructionBubble = levelInstructionsText.GetComponent<InstructionsBubble>();
                instructionBubble.text = instructionsText;
                instructionBubble.listener = listener;
                // The button shows at once only if there was no audio; otherwise the audio
                // callback reveals it.
                instructionBubble.ShowButton = (instructionAudio == null || instructionAudio.Count == 0);
                startTrialImmediately = false;
            }
            if (startTrialImmediately) {
                listener();
            }
        }
    }

    protected internal virtual string GetInstructionsText() {
        return adaptation.GetInstructionsText();
    }

    /// <summary>
    /// Has the SoundListener shape so it can be passed as a sound callback; it starts the trial
    /// with no delay.
    /// </summary>
    public void StartTrialWhenPlayed(QueuedSound gameObject) {
        trialBehaviour.StartTrial(0f);
    }

    /// <summary>
    /// Sound-callback form of ResetAllTrialItems.
    /// </summary>
    public void ResetTrialItemsWhenPlayed(QueuedSound gameObject) {
        ResetAllTrialItems();
    }
    /// <summary>
    /// Schedules a reset for every entry in activeTrialObjects, whether or not its GameObject is
    /// active.
    /// </summary>
    internal void ResetAllTrialItems(float delay = 0f) {
        for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++) {
            ResetTrialItemAfterDelay(trialItemFactory.activeTrialObjects[i].gameObject, delay);
        }
    }

    /// <summary>
    /// The reset is scheduled 0.2 s after the fade ends; for example a wait of 0.66 and a fade of
    /// 0.6 reset at 1.46 s.
    /// </summary>
    protected internal virtual void FadeAndResetTrialItem(GameObject gameObject, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0) {
        FadeItem(gameObject, destroy, fadeTime, waitTime);
        float delay = waitTime + fadeTime + 0.2f;
        ResetTrialItemAfterDelay(gameObject, delay);
    }

    /// <summary>
    /// The item becomes unclickable even without an ItemFadeOut, and a fade that is already enabled
    /// is not restarted.
    /// </summary>
    public virtual void FadeItem(GameObject gameObject, bool destroy, float time, float wait) {
        gameObject.SetClickable(false);
        ItemFadeOut itemFadeOut = gameObject.GetComponent<ItemFadeOut>();
        if (itemFadeOut == null)
            return;
        if (!itemFadeOut.enabled) {
            itemFadeOut.Fade(time, destroy, wait);
        }
    }

    /// <summary>
    /// Any old bar is destroyed first. The bar's total excludes practice trials, and scoreBarObj is
    /// the parent of the bar component, so destroying it removes the whole bar.
    /// </summary>
    protected internal virtual void CreateIngameGUI() {
        if (scoreBarObj != null) {
            DestroyScoreBar();
        }
        if (!scoreMeterType.Equals(ScoreMeterType.NONE)) {
            scoreBarIgnoresPracticeTrials = GetModuleParam<bool>(BaseModuleParams.ScoreBarIgnoresPracticeTrials, scoreBarIgnoresPracticeTrials);
            int totalRequiredCount = trialCountBehaviour.GetTrialsLeft(includePracticeTrials: false);
            ScoreBarSystem bar = BaseScoreBar.Create(scoreMeterType, totalRequiredCount, adaptation.ScoreMeterProgressType, rightLowerLayout);
            scoreBar = bar;
            scoreBarObj = ((MonoBehaviour)bar).transform.parent.gameObject;
        }
    }
    /// <summary>
    /// Scores only non-practice trials on the first try, or on every try with
    /// CountOnlyCorrectTrialsForLevelEnding; the click-time score calls follow the same rule.
    /// </summary>
    protected internal virtual void UpdateScoreBar() {
        if (!activeTrial.practiceTrial) {
            if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                if (scoreBar != null) {
                    scoreBar.EndTrial(trialResult, activeTrial.IsMultipleChoice, trialBehaviour.feedback.correct, trialBehaviour.feedback.wrong, trialCountBehaviour.GetTrialsLeft());
                }
            }
        }
    }

    /// <summary>
    /// Uses a strict greater-than, while HasTimeLeft already reports no time at equality.
    /// Subscribers hear about the timeout before the level ends.
    /// </summary>
    protected internal virtual bool CheckLevelTimeOut() {
        if (!levelEnded && adaptation.levelSettings.passSettings.levelTimeOut > 0 && TimeOutTime > adaptation.levelSettings.passSettings.levelTimeOut) {
            Debug.Log("Level timeout");
            if (_levelTimeOutEvent != null) {
                _levelTimeOutEvent();
            }
            LevelTimeOut();
            return true;
        }
        return false;
    }

    void LevelTimeOut() {
        if (hourGlass != null) {
            hourGlass.EndTrial();
        }
        EndLevel();
    }

    /// <summary>
    /// Coins count only when no answer was given earlier in the trial, so trialResultBefore is
    /// Undetermined, and only if coins or sticker books are the reward for passed or failed levels.
    /// </summary>
    protected void GiveCoinsForCoinsReward(int coinCount = 1) {
        if (adaptation.RewardType == Reward.RewardType.Coins || adaptation.RewardType == Reward.RewardType.StickerBook || adaptation.FailedLevelRewardType == Reward.RewardType.Coins || adaptation.FailedLevelRewardType == Reward.RewardType.StickerBook) {
            //Count coins only for first tries
            if (trialResultBefore == TrialResult.Undetermined) {
                coinsGiven += coinCount;
            }
        }
    }
    
    /// <summary>
    /// Counts the click, checks speed clicking for logging only, and adds coins. It then gives full
    /// correct feedback, or a neutral click when the trial has no correct feedback.
    /// </summary>
    protected internal void CorrectClicked(GameObject gameObject, int coinCount = 1, bool highlight = true, Vector3 highlightOffset = default(Vector3), bool changeExpression = true) {
        correctAnswerClickedTimesOnTrial++;

        // Checked only for the first answer of a trial with more than one item; on a correct click
        // it is logged and never penalised.
        if (activeTrial != null && activeTrial.Items.Count > 1 && trialResultBefore == TrialResult.Undetermined) {
            float speedClicking = DetermineSpeedClicking(true);

            if (speedClicking > 1f) {
                Debug.LogWarning("Speedclicking");
                LogEventParameter logValue = new LogEventParameter("probability", speedClicking);
                GameLogger.instance?.LogLevelEvent(GameLogEventType.ClickThrough, logValue);
            }
        }

        GiveCoinsForCoinsReward(coinCount);
        if (trialBehaviour.feedback.HasCorrectTrialFeedback) {
            // The first-try sound plays unless the previous answer was wrong or the sound is
            // missing; in that case the plain correct sound plays, if set.
            if (trialResultBefore != TrialResult.Wrong && levelSounds.correctOnFirstSound != null) {
                SoundEngine.Instance.Play(levelSounds.correctOnFirstSound, 1f, 1f);
            } else if (levelSounds.correctItemSound != null) {
                SoundEngine.Instance.Play(levelSounds.correctItemSound, 1f, 1f);
            }
            if (highlight) {
                HighlightPoint(gameObject, true, false, highlightOffset);
            }
            if (scoreBar != null && !activeTrial.practiceTrial) {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                    // Score-bar exceptions are logged so the rest of the feedback still runs.
                    try {
                        scoreBar.CorrectClick(trialResultBefore, trialResult, activeTrial.IsMultipleChoice);
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
            // The collector and the happy expression react only to a first answer.
            if (coinCollector != null && trialResultBefore == TrialResult.Undetermined) {
                coinCollector.CorrectClick();
            }
            if (playerAvatar != null && changeExpression && trialResultBefore == TrialResult.Undetermined) {
                PlayerAvatarExpressions.SetRandomHappyExpression(1.5f);
            }
        } else {
            if (levelSounds.itemClickedSound != null) {
                SoundEngine.Instance.Play(levelSounds.itemClickedSound, 1f, 1f);
            }
            if (scoreBar != null && !activeTrial.practiceTrial) {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                    // Without correct feedback, only single-choice trials are marked undetermined.
                    if (!activeTrial.IsMultipleChoice) {
                        try {
                            scoreBar.UndeterminedTrial();
                        } catch (Exception e) {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// The mistake is recorded before any feedback. With wrong feedback, speed-clicking penalties
    /// may apply, then the highlight, sound, score bar, collector and sad expression follow;
    /// without it there is a neutral click and an undetermined score-bar entry.
    /// </summary>
    protected internal void WrongClicked(GameObject gameObject, bool highlight = true, Vector3 highlightOffset = default(Vector3), bool changeExpression = true) {
        wrongAnswerClickedTimesOnTrial++;

        RecordItemMistake();
        if (trialBehaviour.feedback.HasWrongTrialFeedback) {
            float speedClicking = DetermineSpeedClicking(false);
            //Do some extra penalty if speedclicking was detected
            if (speedClicking > 1f) {
                // Above 1 counts as a speed click; above 1.2 it adds 2 extra trials while fewer
                // than 15 have been given, so at most 16 in all.
                resultStats.speedClickedCount++;
                Debug.LogWarning("Speedclicking");
                if (speedClicking > 1.2f && extraTrialsForSpeedClickersGiven < 15) {
                    trialCountBehaviour.GiveExtraTrial(2);
                    extraTrialsForSpeedClickersGiven += 2;
                }
                LogEventParameter logValue = new LogEventParameter("probability", speedClicking);
                GameLogger.instance?.LogLevelEvent(GameLogEventType.ClickThrough, logValue);
            }
            if (highlight) {
                HighlightPoint(gameObject, false, true, highlightOffset);
            }
            SoundEngine.Instance.Play(levelSounds.wrongItemSound, 1f, 1f);
            
            if (scoreBar != null && !activeTrial.practiceTrial) {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                    try {
                        scoreBar.WrongClick(trialResultBefore, trialResult, activeTrial.IsMultipleChoice);
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
            // The collector's wrong click happens only for a detected speed click.
            if (coinCollector != null && speedClicking > 1f) {
                coinCollector.WrongClick();
            }
            if (playerAvatar != null && changeExpression) {
                PlayerAvatarExpressions.SetRandomSadExpression(1.5f);
            }
        } else {
            if (levelSounds.itemClickedSound != null) {
                SoundEngine.Instance.Play(levelSounds.itemClickedSound, 1f, 1f);
            }
            // Unlike the correct path, multiple-choice trials are marked undetermined here too.
            if (scoreBar != null && !activeTrial.practiceTrial) {
                if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                    try {
                        scoreBar.UndeterminedTrial();
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }


    /// <returns>Probability of speedclicking.</returns>
    private float DetermineSpeedClicking(bool trialCorrect) {
        // Returns 0 without a mini log, during robot play, or on any exception. Three penalties
        // add up: a fast wrong answer, more than 7 recent outside clicks, and a low median answer
        // time once more than 3 trials are logged. The average of the last seven penalties or
        // fewer is divided by 0.55, so a result above 1 means that average was above 0.55.
        try {
            if (minilogger == null || minilogger.miniLog == null || minilogger.miniLog.GetMiniLog() == null) {
                return 0;
            }

            if (Ekapeli.EkapeliInstance.testRobotActive) {
                return 0;
            }
            //init values
            float penaltyAmount = 0;
            float penalty = 0;

            // For example, 3 correct and 1 wrong before this wrong click give 2 mistakes, 5
            // answers and a ratio of 0.4.
            int mistakes = wrongTrialsInLevel + 1; //because this is called before updating it
            int allAnswers = correctTrialsInLevel + mistakes;
            float mistakeToCorrectRatio = (float)mistakes / (correctTrialsInLevel + mistakes);
            float trialSelectableTime = (float)trialTimeCounter.trialSelectableTime.TotalSeconds;

            // With that ratio, a wrong click after 0.5 s of selectable time adds 1.5 − 0.5 = 1.0.
            if (mistakeToCorrectRatio > 0.25f && !trialCorrect && allAnswers > 2) {
                float fastAnswerLimit = 1.5f;
                penalty = Mathf.Max(0, (fastAnswerLimit - trialSelectableTime) * 1f);
                penaltyAmount += penalty;
            }

            int outsideClickLimit = 7;
            // For example, 9 recent outside clicks add (9 − 7) × 0.05 = 0.1.
            if (clickedOutsideTrialCount.Count > outsideClickLimit && mistakeToCorrectRatio > 0.25f) {
                penalty = Mathf.Max(0, (clickedOutsideTrialCount.Count - outsideClickLimit) * 0.05f);
                penaltyAmount += penalty;
            }
            
            // For example, a median of 1.1 s adds (1.5 − 1.1) × 0.5 = 0.2, giving 1.3 in total.
            if (minilogger.miniLog.GetMiniLog().trials.Count > 3 && trialSelectableTime < 2.3f && mistakeToCorrectRatio > 0.2f) {
                float medianAnswerTime = minilogger.miniLog.GetMedianAnswerTime();
                float medianAnswerLimit = 1.5f;
                penalty = Mathf.Max(0, (medianAnswerLimit - medianAnswerTime) * 0.5f);
                penaltyAmount += penalty;
            }
            
            speedClickingCollector.Add(penaltyAmount);

            //get average speed clicking value of last seven clicks
            float averageClickingValue = 0f;
            int count = 0;
            // For example, two earlier zeros and 1.3 now average 1.3 / 3 ≈ 0.43, so about 0.79 is
            // returned, below the threshold of 1. count is at least 1 because a value was just
            // added.
            for (int i = speedClickingCollector.Count - 1; i >= Mathf.Max(0, speedClickingCollector.Count - 7); i--) {
                averageClickingValue += speedClickingCollector[i];
                count++;
            }

            float average = averageClickingValue / count;

            float sensitivity = 0.55f; 
            return average / sensitivity;
        } catch (System.Exception e) {
            Debug.LogWarning("Exception in speed clicking detection!");
            Debug.LogException(e);
            return 0;
        }
    }

    /// <summary>
    /// The radius is the trial object's override if positive, else 51% of the bounds' width; for
    /// example a width of 2 gives 1.02. Particles appear at the offset position moved by −0.2 on z.
    /// </summary>
    protected internal virtual void CreateHighlightParticles(GameObject gameObject, Vector3 positionOffset) {
        float particleRadius = 0f;
        BaseTrialObject trialObject = gameObject.GetComponentInParent<BaseTrialObject>();
        if (trialObject != null) {
            particleRadius = trialObject.particleRadiusOverride;
        }
        if (particleRadius <= 0) {
            particleRadius = gameObject.GetBounds(true, true).size.x * 0.51f;
        }
        CreateItemHighlightParticles(gameObject.transform.position + positionOffset + new Vector3(0, 0, -0.2f), particleRadius);
    }
    /// <summary>
    /// Turns the shared particle object and component on before each emission.
    /// </summary>
    void CreateItemHighlightParticles(Vector3 position, float r = 0) {
        itemParticles.gameObject.SetActive(true);
        itemParticles.enabled = true;
        itemParticles.EmitParticles(position, r);
    }

    public void HighlightPoint(GameObject gameObject, bool particleSpray = true, bool red = false) {
        HighlightPoint(gameObject, particleSpray, red, Vector3.zero);
    }

    /// <summary>
    /// Particles also get the pool's global offset, while the highlight itself gets only
    /// positionOffset. A null object still gets a highlight with a null transform.
    /// </summary>
    public virtual void HighlightPoint(GameObject gameObject, bool particleSpray, bool red, Vector3 positionOffset) {
        if (particleSpray && gameObject != null) {
            CreateHighlightParticles(gameObject, positionOffset + (highlightPool != null ? highlightPool.globalOffset : Vector3.zero));
        }
        Highlight.HighlightType highlightType;
        if (red) {
            highlightType = Highlight.HighlightType.WRONG;
        } else {
            highlightType = Highlight.HighlightType.CORRECT;
        }
        if (gameObject != null) {
            highlightPool.Highlight(gameObject.transform, positionOffset, highlightType);
        } else {
            highlightPool.Highlight(null, positionOffset, highlightType);
        }
    }
    
    /// <summary>
    /// Fills only trials that have no instructions, using the first target's item sounds; the
    /// search stops at that first target even when it has no sound.
    /// </summary>
    protected internal virtual void SetTrialInstruction() {
        if (activeTrial == null) {
            Debug.LogError("Trial is null for some reason!");
            return;
        }
        if (activeTrial.GetInstructionCount() == 0) {
            //If trial doesn't have manually set instruction, find one from target object
            for (int i = 0; i < activeTrial.Items.Count; i++) {
                TrialItem currentTarget = activeTrial.Items[i];
                if (currentTarget.isTarget) {
                    if (currentTarget.HasItemSound) {
                        activeTrial.AddSoundInstruction(currentTarget.ItemSounds);
                        return;
                    } else {
                        Debug.LogWarning("No sound for trial target " + currentTarget.name);
                        return;
                    }
                }
            }
            Debug.LogWarning("No sound for trial");
        }
    }

    /// <summary>
    /// Reads from the current level's module settings; defaultValue covers missing keys.
    /// </summary>
    protected internal T GetModuleParam<T>(Enum key, T defaultValue) {
        return currentLevel.settings.moduleSettings.GetModuleParam<T>(key, defaultValue);
    }

    /// <summary>
    /// Invoke finds PlayChooseCorrectInstructionInternal by its name, so renaming that method
    /// breaks the delayed call without a compile error.
    /// </summary>
    internal void PlayChooseCorrectInstruction(float delay = 0f) {
        if (delay > 0) {
            Invoke("PlayChooseCorrectInstructionInternal", delay);
        } else {
            PlayChooseCorrectInstructionInternal();
        }
    }
    void PlayChooseCorrectInstructionInternal() {
        trialSoundEngine.QueueSound(SoundInstructor.CreateInstructionClip(InstructionSound.choosecorrect));
    }

    /// <summary>
    /// The delay doubles after any result other than CorrectOnFirst when wrong feedback exists; for
    /// example 0.66 becomes 1.32. With showCorrect, targets fade only after that delay so the
    /// correct answer stays in view, while other items fade at once. POSTVIEW items are left alone,
    /// and the routine then waits out the delay.
    /// </summary>
    internal virtual IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f) {
        float startDelay = delay;
        if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback) {
            startDelay = startDelay * 2;
        }
        if (trialItemFactory != null) {
            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--) {
                BaseTrialObject trialObject = trialItemFactory.activeTrialObjects[i];
                GameObject itemObject = trialObject.gameObject;
                if (itemObject.activeSelf) {
                    if ((trialObject.Item == null || trialObject.Item.itemType != ItemType.POSTVIEW)) {
                        if (showCorrect && trialObject.Item != null && trialObject.Item.isTarget) {
                            FadeAndResetTrialItem(itemObject, false, 0.6f, startDelay);
                        } else {
                            FadeAndResetTrialItem(itemObject, false, 0.6f, 0f);
                        }
                    }
                }
            }
        }
        yield return new WaitForSeconds(startDelay);
    }

    /// <summary>
    /// Hands the reset to DelayedTrialItemResetter together with the factory.
    /// </summary>
    internal virtual void ResetTrialItemAfterDelay(GameObject o, float delay = 0) {
        DelayedTrialItemResetter.AddDelayedResetToTarget(o, trialItemFactory, delay);
    }

    /// <summary>
    /// Clears the per-trial counters and both results. The backing field is set directly so the
    /// setter does not copy the old result into trialResultBefore.
    /// </summary>
    internal void ResetTrialValues() {
        replayedStimuli = false;
        replayedStimuliWithSpeakerButtonCount = 0;
        correctAnswerClickedTimesOnTrial = 0;
        wrongAnswerClickedTimesOnTrial = 0;
        autoRepeatTimer = 0;
        trialResultBefore = TrialResult.Undetermined;
        _trialResult = TrialResult.Undetermined;
    }

    /// <summary>
    /// Aborted or Ending: nothing to do. Paused with an exit pending: unpause. StartingReward:
    /// force the end. Running: abort if a menu is open, otherwise pause and show the pause menu.
    /// Every path returns true.
    /// </summary>
    public override bool ExitModule() {
        //Return true, if no unwanted exit behavior will occur.
        if (levelState == LevelState.Aborted || levelState == LevelState.Ending) {
            return true;
        } else if (Game.Paused && Ekapeli.EkapeliInstance.ShouldExitAfterCurrentPause()) {
            Game.SetPaused(false, PauseCause.LevelExit);
            return true;
        } else if (levelEnded) {
            Debug.Log("Force level end");
            ForceLevelEnd();
            return true;
        } else {
            if (MenuManager.Instance.InMenus()) {
                AbortLevel();
            } else {
                Game.SetPaused(true, PauseCause.LevelExit);
                MenuManager.Instance.SwitchMenu("Pause Menu");
            }
            return true;
        }
    }

    /// <summary>
    /// False once the level has ended or the limit is reached, for example 60 s against a limit of
    /// 60.
    /// </summary>
    internal bool HasTimeLeft() {
        if (levelEnded) {
            return false;
        }
        if (adaptation.levelSettings.passSettings.levelTimeOut > 0 && TimeOutTime >= adaptation.levelSettings.passSettings.levelTimeOut) {
            return false;
        }
        return true;
    }

	/// <summary>
	/// Practice trials are skipped on their first try, or always when
	/// CountOnlyCorrectTrialsForLevelEnding is set. Only the first wrong answer in a trial counts,
	/// and multiple-choice trials count only when their target texts are identical. A missing key
	/// starts at 0 through TryGetValue.
	/// </summary>
	protected virtual void RecordItemMistake() {
        if (activeTrial == null) {
            Debug.LogError("activeTrial is null");
            return;
        }
        if (activeTrial.practiceTrial) {
            if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                return;
            }
        }
        if (trialResultBefore == TrialResult.Wrong) {
            return;
        }
        if (activeTrial.IsMultipleChoice && !activeTrial.IdenticalTargetTexts) {
            return;
        }
		if (activeTrial.firstTarget != null) {
            string key = activeTrial.firstTarget.loggingName;
            int mistakeCount;
            itemMistakes.TryGetValue(key, out mistakeCount);
            mistakeCount++;
            itemMistakes[key] = mistakeCount;
		} else {
			Debug.LogWarning("No target in trial, can't record mistake!");
		}
	}
    /// <summary>
    /// The replay button is shown only if it is hidden, replays are allowed, and the trial has
    /// instructions or the level instructions repeat every trial; a score bar acting as the button
    /// is not touched.
    /// </summary>
    private void TrialActiveListener() {
        if (replayButton != null && replayButton != scoreBarObj) {
            if (activeTrial == null) {
                Debug.LogWarning("Active trial was null on TrialActiveListener");
                return;
            }
            if (!replayButton.activeSelf) {
                if (activeTrial.GetInstructionCount() > 0 || (adaptation.levelSettings.instructionSettings.repeatInstructionsEveryTrial && !string.IsNullOrEmpty(adaptation.GetInstructionSound()))) {
                    if (adaptation.levelSettings.trialSettings.allowedSoundReplays > 0) {
                        replayButton.SetActive(true);
                        replayButton.SetClickable(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// In practice levels with a non-strict level timeout, a non-practice trial that takes more
    /// than three times the expected selectable time is charged only the expected time. For
    /// example, expected 4 s, taken 20 s and a previous total of 30 s give 34 s.
    /// </summary>
    private void TrialEndingListener() {
        //Should be done before adjusting timeouts, so that the count cap can be overridden in the method.
        adaptation.TrialFinished(trialResult, correctAnswerClickedTimesOnTrial);
        if (!levelEnded && adaptation.levelSettings.passSettings.levelTimeOut > 0 && !adaptation.levelSettings.passSettings.strictLevelTimeOut && !activeTrial.practiceTrial && currentLevel.analysisSettings.levelIntention == LevelIntention.PRACTICE_LEVEL) {
            float estimatedTrialTime = trialCountBehaviour.GetExpectedAverageTrialSelectableTime();
            if (trialTimeCounter.trialSelectableTime.TotalSeconds > estimatedTrialTime * 3) {
                TimeOutTime = previousTimeOutTime + estimatedTrialTime;
            }
        }
        // Stored after any adjustment so the next trial is measured from here.
        previousTimeOutTime = TimeOutTime;
        UpdateScoreBar();
        UpdateTrialInfo();
    }

    /// <summary>
    /// Adds the trial's total time and selectable time, rounded to milliseconds, to the player's
    /// analysis data.
    /// </summary>
    private void TrialFinishedListener() {
        AnalysisData analysisData = PlayerHandler.CurrentPlayer.analysisData;
        analysisData.IncreaseTrialTime(Mathf.RoundToInt((float)trialTimeCounter.trialTime.TotalMilliseconds));
        analysisData.IncreaseTrialSelectableTime(Mathf.RoundToInt((float)trialTimeCounter.trialSelectableTime.TotalMilliseconds));
    }

    /// <summary>
    /// Runs last in a trial: clears the trial, advances the number, and may end the level on
    /// timeout.
    /// </summary>
    private void PostTrialFinishedListener() {
        activeTrial = null;
        trialNumber++;
        CheckLevelTimeOut();
    }

    /// <summary>
    /// A correct answer with no earlier answer gives CorrectOnFirst; after an earlier answer the
    /// result stays as it is and trialResultBefore copies it. A wrong answer sets Wrong, and the
    /// setter moves the old result into trialResultBefore.
    /// </summary>
    internal void UpdateTrialResult(bool answerWasCorrect) {
        if (answerWasCorrect) {
            if (trialResult == TrialResult.Undetermined) {
                trialResult = TrialResult.CorrectOnFirst;
            } else {
                trialResultBefore = trialResult;
            }
        } else {
            trialResult = TrialResult.Wrong;
        }
    }

    /// <summary>
    /// Uses the same first-try rule as the score bar, and any result other than CorrectOnFirst
    /// counts as wrong.
    /// </summary>
    internal void UpdateTrialCounters() {
        if (!activeTrial.practiceTrial) {
            if (activeTrial.tryCount <= 1 || currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding) {
                if (trialResult == TrialResult.CorrectOnFirst) {
                    correctTrialsInLevel++;
                } else {
                    wrongTrialsInLevel++;
                }
            }
        }
    }

    /// <summary>
    /// Plays the victory music if one is set, resets and then sets the avatar's trigger, and lets
    /// the score bar play its own sequence.
    /// </summary>
    public virtual void PlayVictorySequence(bool playMusic, Animator avatarAnimator = null, string animationTriggerName = "Dance", bool showLevelSummary = true) {
        if (playMusic && levelSounds.victoryMusic != null) {
            SoundEngine.Instance.Play(levelSounds.victoryMusic, 0.3f, 1.0f);
        }
        if (avatarAnimator != null && !string.IsNullOrEmpty(animationTriggerName)) {
            avatarAnimator.ResetTrigger(animationTriggerName);
            avatarAnimator.SetTrigger(animationTriggerName);
        }
        if (scoreBar != null) {
            scoreBar.PlayVictorySequence();
        }
    }

    /// <summary>
    /// Skipped for demos and when summaries are off. The wait relies on the load started in
    /// InitLevel under the same summary checks, which ends with either the summary or the error
    /// flag.
    /// </summary>
    private IEnumerator ShowLevelSummaryRoutine() {
        if (showLevelSummary && GameSettings.rewardSettings.levelSummary != Reward.LevelSummaryType.None && currentLevel.analysisSettings.levelIntention != LevelIntention.DEMO) {
            while (!IsLevelSummaryReady()) {
                yield return null;
            }
            if (levelSummary != null) {
                levelSummaryObj.SetActive(true);
                yield return levelSummary.ShowSummaryRoutine(currentLevel, resultStats);
            }
        }
    }

    private bool IsLevelSummaryReady() {
        return levelSummary != null || levelSummaryError;
    }

    /// <summary>
    /// Each summary type maps to a prefab name, and a type not listed leaves the name null. Every
    /// failure sets levelSummaryError so the wait stops; on success the summary stays hidden until
    /// it is shown.
    /// </summary>
    private IEnumerator LoadLevelSummaryRoutine() {
        levelSummaryError = false;
        string resourcePathName = null;
        switch (GameSettings.rewardSettings.levelSummary) {
            case Reward.LevelSummaryType.Stars: {
                resourcePathName = "LevelSummary";
                break;
            }
            case Reward.LevelSummaryType.CorrectAndWrong: {
                resourcePathName = "LevelSummaryCorrectAndWrong";
                break;
            }
            case Reward.LevelSummaryType.StarsWithAvatar: {
                resourcePathName = "LevelSummaryAvatar";
                break;
            }
        }
        levelSummaryAsyncLoad = Resources.LoadAsync<GameObject>(resourcePathName);
        if (levelSummaryAsyncLoad == null) {
            Debug.LogError("Failed to make async load request for level summary prefab!");
            levelSummaryError = true;
            yield break;
        }
        yield return levelSummaryAsyncLoad;
        if (!levelSummaryAsyncLoad.isDone || levelSummaryAsyncLoad.asset == null) {
            Debug.LogError("Failed to load level summary prefab!");
            levelSummaryError = true;
            yield break;
        }
        // On the level's canvas, whose height the summaries slide in from.
        levelSummaryObj = Instantiate(levelSummaryAsyncLoad.asset as GameObject, rightLowerLayout.GetComponentInParent<Canvas>().transform);
        if (levelSummaryObj == null) {
            Debug.LogError("Failed to instantiate level summary!");
            levelSummaryError = true;
            yield break;
        }
        levelSummary = levelSummaryObj.GetComponent<LevelSummaryBase>();
        if (levelSummary == null) {
            Debug.LogError("LevelSummary script not found in the summary prefab!");
            levelSummaryError = true;
            yield break;
        }
        levelSummaryObj.SetActive(false);
    }

    /// <summary>
    /// Ends the level when no trials remain, or early under CorrectAnswersCount once enough answers
    /// are correct; for example a parameter of 10 ends it at the tenth. The levelEnded checks keep
    /// EndLevel from running twice.
    /// </summary>
    public virtual void CheckToEndLevel() {
        if (!levelEnded && trialCountBehaviour.GetTrialsLeft() <= 0) {
            Debug.Log("Ran out of trials.");
            EndLevel();
        }
        if (!levelEnded && adaptation.levelSettings.passSettings.levelPassType.Equals(LevelPassType.CorrectAnswersCount) && correctTrialsInLevel >= adaptation.levelSettings.passSettings.levelPassParameter) {
            EndLevel();
        }
    }
    /// <summary>
    /// Does nothing until the trial-info wisp exists.
    /// </summary>
    public void UpdateWisp() {
        Wisp wi = WispInstance;
        if (wi != null) {
            wi.UpdateWispTarget();
        }
    }
    /// <summary>
    /// Stores the feedback on the result stats that the level summary receives.
    /// </summary>
    public void AddLevelFeedback(LevelFeedback feedback) {
        resultStats.feedback.Add(feedback);
    }

    public bool HasFeedback(LevelFeedback.LevelFeedbackID type) {
        return resultStats.HasFeedback(type);
    }

    /// <summary>
    /// Subclasses return false to opt out of custom fonts.
    /// </summary>
    public virtual bool SupportsCustomFonts() {
        return true;
    }
}

}
