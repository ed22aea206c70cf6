/*
 * Runs the adventure map screen. On start it restores the avatar's grid position and the saved
 * level batches from the player's progress, scrolls to the newest batch, builds a new batch when
 * the last one is finished or missing, and plays its appearance. A click on the scrolling map
 * becomes a grid coordinate, a path is built through the newest batch, and the avatar is moved
 * along it in fixed-update steps; clicks on pawns go to level, shop, sticker book or treasure
 * chest handling. EnableInputs is the shared gate that every long coroutine turns off and
 * restores, and SaveLevels writes the last two batches and the avatar position back to progress
 * after walks, card use and batch creation. Scaling the avatar's head up switches GiantMode, which
 * slows walking, makes it walk straight lines, shakes the camera and loosens heavy decorators.
 */
namespace QuateVia.levelselector.map
{
    using QuateVia.avatar;
    using QuateVia.avatar.items;
    using QuateVia.game;
    using QuateVia.player;
    using QuateVia.treasure;
    using QuateVia.sound;
    using QuateVia.ui.menus;
    using Prime31.GoKitLite;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Assertions;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using TMPro;

    using Hash = System.Collections.Hashtable;
    using QuateVia.ingame;

    /// <summary>
    /// Receives grid change callbacks through Notify once Start registers it with the grid; the one
    /// live instance is published through the static Instance.
    /// </summary>
    public class MapScreen : BaseLevelSelector, IObserver, ILevelSelectorInput
    {

        #region Variables

        /// <summary>
        /// Closes the inventory when a map card is activated; when left unassigned in the
        /// inspector, Start takes it from the InventoryButton object.
        /// </summary>
        [Header("MapLevelSelector")]
        [SerializeField]
        internal InventoryActivator inventoryActivator = null;

        public InventoryHandler inventory;
        public Transform playerPawn = null;
        public Camera scrollCamera = null;
        public ZoomFill zoom = null;
        public Scroll scroll = null;
        public MapScreenGrid grid = null;
        public static bool LinePathsToLevels = false;
        public AudioClip levelShowAudioClip;
        public MapCard spinningMapCard;
        public MapLevelCreator levelCreator;
        public CoinCounterNew coinCounter;
        public GameObject coinCountChangeIndicator;
        private GameObject menuButton;
        internal GameObject inventoryButton;
        internal GameObject avatarButton;
        internal GameObject colorsButton;
        public Transform coinCounterPosition;
        public AudioClip cardUseAudio;
        public GameObject footstepParticlePrefab;
        /// <summary>
        /// clickEffectEmitter emits one tinted particle per map click; appearEffect is cloned as
        /// the smoke shown where a treasure chest pawn is removed.
        /// </summary>
        public ParticleSystem clickEffectEmitter, appearEffect;
        /// <summary>
        /// Made visible while avatar scaling is active, with its sprite chosen from the body part
        /// and multiplier; hidden again in OnAvatarScaleFinished, and its button follows
        /// EnableInputs.
        /// </summary>
        public GameObject revertAvatarScaleButton;
        /// <summary>
        /// Coin balance recorded when the received-coins marker last ran or a level pawn was
        /// activated; being static, it outlives this component, so the marker compares against the
        /// balance from before the level was played. PlayerChanged resets it to zero.
        /// </summary>
        protected static int lastCoinCount = 0;

        /// <summary>
        /// Seconds DelayedSaveLevels waits before calling SaveLevels.
        /// </summary>
        private const float DEFAULT_SAVE_LEVEL_DELAY = 3.0f;
        /// <summary>
        /// Column the map first scrolls to in InitializeGame, before saved batches are known.
        /// </summary>
        private const int SCROLL_EXTRA_COLUMNS = 10;
        /// <summary>
        /// World distance over which a decorator's Alpha goes from 0 to 1 as it passes left of the
        /// scroll bar's left edge while scrolling.
        /// </summary>
        private const float SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS = 1.0f;
        /// <summary>
        /// Decorators whose rigidbody mass is above this stay kinematic outside GiantMode; lighter
        /// ones are not touched by UpdateDecoratorColliders.
        /// </summary>
        private const float MASS_LIMIT_OF_HEAVY_DECORATOR = 1f;
        /// <summary>
        /// Handle of the pending delayed-save coroutine so it can be stopped; null when no save is
        /// pending.
        /// </summary>
        private IEnumerator delayedSaveLevelRoutine;
        private bool _giantMode = false;

        /// <summary>
        /// Foot bones of the player avatar; MovePlayerAlong copies their positions onto the
        /// footstep particle objects every fixed step.
        /// </summary>
        private Transform leftFoot, rightFoot;
        private GameObject leftFootParticles, rightFootParticles;
        /// <summary>
        /// True for the whole of MovePlayerAlong; while set, map clicks don't start another walk
        /// and Esc is recorded as a cancel for level selection.
        /// </summary>
        private bool avatarIsMoving = false;
        /// <summary>
        /// Set by OnEscPressed during a walk and cleared when SelectLevelPawn starts; a set flag
        /// makes SelectLevelPawn skip the zoom and restore the map.
        /// </summary>
        private bool isEscapePressed = false;
        /// <summary>
        /// Prefab name of a new player's first treasure chest, filled only in Start for a player
        /// without the hasPlayed setting; a non-empty value makes InitializeGame add an empty batch
        /// and put the chest into it.
        /// </summary>
        private string treasureChestName;


        public static MapScreen Instance { get; private set; }
        /// <summary>
        /// Card to play once InitializeGame has built the map; InitializeGame clears it before
        /// starting UseCard, so it is played once.
        /// </summary>
        public static Card UseCardQueue { get; set; }

        /// <summary>
        /// The setter only acts on a real change: it updates the avatar animation audio flag and
        /// the decorator rigidbodies, so assigning the same value again does nothing.
        /// </summary>
        public bool GiantMode
        {
            get
            {
                return _giantMode;
            }
            private set
            {
                if (_giantMode != value)
                {
                    _giantMode = value;
                    AvatarAnimationAudio.GiantMode = value;
                    UpdateDecoratorColliders();
                }
            }
        }

        /// <summary>
        /// Zeroing the static balance means the next marker compares against zero instead of the
        /// previous player's coins.
        /// </summary>
        internal static void PlayerChanged()
        {
            lastCoinCount = 0;
        }

        /// <summary>
        /// True from the first step of UseCard until its animation and follow-up work are done.
        /// </summary>
        public bool AnimatingCard { get; private set; }

        /// <summary>
        /// Only decorators that are saved and heavier than MASS_LIMIT_OF_HEAVY_DECORATOR are
        /// changed: kinematic bodies ignore physics forces, so these react to collisions only in
        /// GiantMode. Example: mass 2 gets isKinematic = !GiantMode, mass 0.5 keeps whatever it
        /// had. Pawns without a child Rigidbody are skipped.
        /// </summary>
        private void UpdateDecoratorColliders()
        {
            foreach( MapPawn pawn in levelCreator.AllDecoratorPawns)
            {
                if (pawn.ShouldSave) {
                    Rigidbody body = pawn.GetComponentInChildren<Rigidbody>();
                    if (body != null && body.mass > MASS_LIMIT_OF_HEAVY_DECORATOR)
                    {
                        body.isKinematic = !GiantMode;
                    }
                }
            }
        }

        private bool enableInputs = true;
        /// <summary>
        /// Setting it switches all map interaction at once: scroll area clicks, the menu button's
        /// click, OpenMenu and Esc handling, the inventory, avatar and colors buttons, the
        /// revert-scale button and the pawns of the newest batch. Every button looked up in Awake
        /// must exist, since each is dereferenced without a check.
        /// </summary>
        public bool EnableInputs
        {
            get
            {
                return enableInputs;
            }
            set
            {
                // these are the areas that are clickable during game play on the map path (clouds, swamp etc.)
                scroll.gameObject.SetClickable(value);
                enableInputs = value;
                menuButton.GetComponent<Button>().interactable = value;
                menuButton.GetComponent<QuateVia.ui.menus.OpenMenu>().enabled = value;                
                menuButton.GetComponent<ClickOnEsc>().enabled = value;
                inventoryButton.GetComponent<CanvasGroup>().interactable = value;
                avatarButton.GetComponent<CanvasGroup>().interactable = value;
                colorsButton.GetComponent<CanvasGroup>().interactable = value;
                revertAvatarScaleButton.GetComponent<Button>().interactable = value;

                // Only the newest batch's level and misc pawns follow the flag; pawns of earlier
                // batches keep their own clickable state.
                if (levelCreator.LastLevel != null)
                {
                    foreach (MapPawn pawn in levelCreator.LastLevel.levels.Pawns)
                    {
                        pawn.gameObject.SetClickable(value);
                    }
                    foreach (MapPawn pawn in levelCreator.LastLevel.misc.Pawns)
                    {
                        pawn.gameObject.SetClickable(value);
                    }
                }
            }
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Reverses what Awake and Start set up: grid registration, the Esc handler and the static
        /// Instance; it also stops all running GoKitLite tweens, including the coin marker's, and
        /// leaves the game unpaused.
        /// </summary>
        private void OnDestroy()
        {
            if (grid != null)
            {
                grid.Unregister(this);
            }
            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopAllTweens(false);
            }
            // always reset paused state when we leave:
            Game.SetPaused(false, PauseCause.GamePaused);

            Instance = null;

            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        /// <summary>
        /// Looks up the HUD buttons before Start or EnableInputs need them, resets the giant-mode
        /// audio flag, holds the coin counter animation and claims Instance; a second live instance
        /// only logs a warning and then takes the slot.
        /// </summary>
        private void Awake()
        {
            AnimatingCard = false;
            AvatarAnimationAudio.GiantMode = false;
            menuButton = FindButton("MenuButton");
            inventoryButton = FindButton("InventoryButton");
            avatarButton = FindButton("AvatarButton");
            colorsButton = FindButton("ColorsButton");

            // Stays false until the coin marker's move tween completes, so the counter's own
            // animation starts just as the marker arrives.
            coinCounter.CanAnimate = false;

            if (Instance != null)
            {
                Debug.LogWarning("Two MapScreen instances alive!");
            }
            Instance = this;

            GInput.OnEscapePressedEvent += OnEscPressed;
        }

        /// <summary>
        /// Gives new-player coins and remembers the starting chest before anything reads the
        /// balance, registers for grid changes, subscribes to pawn and card events, then hands over
        /// to the InitializeGame coroutine, which builds the map over several frames.
        /// </summary>
        protected override void Start()
        {
            // if new player, give initial coins:
            if (!PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.hasPlayed, false))
            {
                // Zero or negative initial coins are not applied; the chest prefab name is stored
                // either way.
                if (GameSettings.newPlayerReward.initialCoins > 0)
                {
                    PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(GameSettings.newPlayerReward.initialCoins);
                }
                this.treasureChestName = GameSettings.newPlayerReward.initialTreasureChestPrefab;
            }

            // always start unpaused:
            Game.SetPaused(false, PauseCause.GamePaused);

            base.Start();

            // From here on, grid changes call Notify, which recomputes the cell size and rebuilds
            // the pathfinding graph.
            grid.Register(this);
            grid.anchorOffset += new Vector3(0.0f, 0.0f, 0.0f);

            // The cell size must match the scroll bar height before LoadLevels places the avatar
            // and batches on the grid.
            UpdateGridCellSize();

            levelCreator.LevelSelectedListeners += HandlePawnSelected;

            inventory.CardChangedListeners += HandleCardChanged;
            inventory.CardActivatedListeners += HandleCardActivated;

            // Fallback when the inspector field was left empty.
            if (inventoryActivator == null)
            {
                inventoryActivator = inventoryButton.GetComponent<InventoryActivator>();
            }

            // All clicks on the map surface arrive through this event and go to
            // HandleScrollClicked.
            scroll.gameObject.AddEventListener<MouseClickedEvent>(HandleScrollClicked);

            StartCoroutine(InitializeGame());
        }

        /// <summary>
        /// Uses Transform.Find on the scene object named Buttons, so the button must be its direct
        /// child with that exact name; returns null when either is missing, but logs an error only
        /// when the container itself is missing.
        /// </summary>
        private GameObject FindButton(string name)
        {
            GameObject menuButtons = GameObject.Find("Buttons");
            if (!menuButtons)
            {
                Debug.LogError("Expecting to find Buttons-game object containing the Exit etc. buttons!");
                return null;
            }
            Transform button = menuButtons.transform.Find(name);
            if (button)
            {
                return button.gameObject;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Replaces the level pawns of the newest batch with a fresh FindNextPlayLevels result.
        /// Without force it does nothing while progress has the MapHasQueuedLevel flag; with force
        /// the flag is removed first. LastLevel must exist.
        /// </summary>
        internal override void RecreateNextPlayLevels(bool forceRecreate=false)
        {
            if (!forceRecreate && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.MapHasQueuedLevel, false))
            {
                return; // prevent recreating the same queued level even if "Play next level" button is spammed
            }

            if (forceRecreate)
            {
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel);
            }

            // Only the levels container is emptied, so misc pawns such as a treasure chest stay in
            // the batch.
            levelCreator.LastLevel.levels.Clear();
            List<QuateVia.levels.GameLevel> levels = FindNextPlayLevels();
            levelCreator.LastLevel.AddLevels(levels);
        }

        #region BaseLevelSelector

        /// <summary>
        /// The map state is saved and the shop queue reset before the base class leaves the module.
        /// </summary>
        public override bool ExitModule()
        {
            SaveLevels();
            MapLevelCreator.ResetShopQueue();
            return base.ExitModule();
        }

        /// <summary>
        /// Each call subscribes MenusClosed once; MenusClosed unsubscribes itself, so one open
        /// pairs with exactly one restore of input and one MenuOpen unpause.
        /// </summary>
        public void OpenMenu()
        {
            MenuManager.Instance.OnLeavingMenusListener += MenusClosed;
            EnableInputs = false;
            Game.SetPaused(true, PauseCause.MenuOpen);
        }

        private void MenusClosed(GameObject lastMenu)
        {
            MenuManager.Instance.OnLeavingMenusListener -= MenusClosed;
            EnableInputs = true;
            Game.SetPaused(false, PauseCause.MenuOpen);
        }

        /// <summary>
        /// Only one spinning card exists at a time: an earlier clone on spinningMapCard is
        /// destroyed first. A pending delayed save is cancelled so nothing is written
        /// mid-animation, inputs are off for the animation, and afterwards avatar buttons are
        /// refreshed and a save is scheduled DEFAULT_SAVE_LEVEL_DELAY seconds later.
        /// </summary>
        private IEnumerator UseCard(Card card)
        {
            AnimatingCard = true;

            StopDelayedSaveLevels();

            if (Game.IsDebugBuild)
                Debug.Log("Card \"" + card.name + "\" is selected");
            if (spinningMapCard.Card != null)
            {
                Destroy(spinningMapCard.Card.gameObject);
                spinningMapCard.Card = null;
            }
            spinningMapCard.gameObject.SetActive(true);

            // The animation plays on a clone made with Instantiate, parented without keeping world
            // position so it sits at the spinning card's local origin.
            spinningMapCard.Card = Instantiate(card);
            spinningMapCard.Card.transform.SetParent(spinningMapCard.transform, false);
            if (cardUseAudio != null)
            {
                SoundEngine.Instance.Play(cardUseAudio);
            }

            EnableInputs = false;
            yield return StartCoroutine(spinningMapCard.PlayCard());
            EnableInputs = true;
            
            AvatarButtonManager.UpdateButtonsAvailability();
            DelayedSaveLevels();
            AnimatingCard = false;
        }

        /// <summary>
        /// Only MAP cards are played by the map screen; activations of other categories are ignored
        /// here.
        /// </summary>
        private void HandleCardActivated(Card card)
        {
            if (card.Category == CardCategory.MAP)
            {
                inventoryActivator.CloseInventory();
                StartCoroutine(UseCard(card));
            }
        }

        /// <summary>
        /// Selecting is enabled only for a usable MAP or INVENTORY card; a null card, an unusable
        /// card or a usable card of another category disables it.
        /// </summary>
        private void HandleCardChanged(Card card)
        {
            bool enabling = false;
            if (card != null && card.CanUse())
            {
                enabling = card.Category == CardCategory.MAP || card.Category == CardCategory.INVENTORY;
            }
            inventory.selectedCard.EnableSelecting = enabling;
        }

        #endregion

        #region Load & Save

        /// <summary>
        /// Puts the avatar at its saved coordinate or, on a first visit, at the middle row of
        /// column 0 (7 rows gives row 3). If the last saved batch has a selected level pawn whose
        /// id equals the level just finished in gameplay, that batch is marked finished before
        /// loading, which later makes InitializeGame create the next batch.
        /// </summary>
        private void LoadLevels()
        {
            MapScreenGrid.Coordinate startPos = new MapScreenGrid.Coordinate(Mathf.FloorToInt(grid.rows / 2), 0);
            CoordinateReader.SetCoordinates(playerPawn, PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.mapScreenPlayerPosition, startPos));

            // Give player avatar a reason to face camera:
            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().ResetMonitor();

            // A first visit yields an empty list, and levelCreator then has no batches.
            List<MapLevelProgress> progress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.mapScreenProgress, new List<MapLevelProgress>());

            // check if map progress says last level is finished but we get level info
            if (progress.Count > 0) 
            { 
                MapLevelProgress lastLevelProgress = progress.Last();
                if (lastLevelProgress.SelectedLevelPawn.HasValue)
                {
                    // Without a finished-level record, or with a different level name, the batch
                    // keeps its saved finished state.
                    LastFinishedLevelInfo lastFinishedLevel = GameHandler.Instance.UseLastFinishedLevelInfo();
                    if (lastFinishedLevel != null)
                    {
                        if (lastLevelProgress.SelectedLevelPawn.Value.id == lastFinishedLevel.levelName)
                        {
                            lastLevelProgress.IsFinished = true; // mark LevelPawn as isFinished
                        }
                    }
                }
            }

            // next, we load levels
            levelCreator.LoadLevels(progress);

        }

        /// <summary>
        /// Stores only the last two batches plus the avatar coordinate, both with
        /// DoesNotTriggerSaveToServer importance. Called after every walk, before leaving for a
        /// level, after batch creation and on exit.
        /// </summary>
        public void SaveLevels()
        {

            MapScreenGrid.Coordinate newPlayerPos = CoordinateReader.GetCoordinates(playerPawn);
            
            int numRelevantLevelProgress = 2;
            // Skip uses levelBatches.Count while skipping through GetProgress, so both are
            // expected to list the same batches in the same order. With 5 batches it skips 3 and
            // keeps the last two; with 1 it skips 0 and keeps that one.
            List<MapLevelProgress> progressList = levelCreator.GetProgress()
                .Skip(Math.Max(0, levelCreator.levelBatches.Count-numRelevantLevelProgress))
                .Take(numRelevantLevelProgress)
                .ToList();

            // When the first kept batch starts at column 1000 or later, every saved column is
            // shifted so that batch starts at 0. Example: first column 1040, a pawn at 1047 is
            // stored at 7 and the avatar at 1045 at 5. Below 1000 absolute columns are stored
            // unchanged.
            if (progressList.Count > 0 && progressList[0].areaFirstColumn >= 1000)
            {
                // make relative columns, we don't need to save absolute values:
                int colOffset = progressList[0].areaFirstColumn;
                foreach (MapLevelProgress progress in progressList)
                {
                    progress.areaFirstColumn -= colOffset;
                    progress.areaLastColumn -= colOffset;

                    // The list holds the progress objects' own arrays, so writing into pawns[j]
                    // changes the saved data directly.
                    var pawnArrays = new List<MapLevelProgress.Pawn[]>() { progress.levelPawns, progress.decoratorPawns };
                    for (int i = 0; i < pawnArrays.Count; ++i)
                    {
                        MapLevelProgress.Pawn[] pawns = pawnArrays[i];
                        for (int j = 0; j < pawns.Length; ++j)
                        {
                            MapLevelProgress.Pawn pawn = pawns[j];
                            // A new Pawn is written back into the array slot with the shifted
                            // column; only id, row, column and module are carried over.
                            pawns[j] = new MapLevelProgress.Pawn()
                            {
                                id = pawn.id,
                                row = pawn.row,
                                column = pawn.column - colOffset,
                                module = pawn.module
                            };
                        }
                    }
                }

                // The avatar is shifted by the same offset so it stays in the same place relative
                // to the pawns.
                newPlayerPos.Column -= colOffset;
            }

            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenProgress, progressList, DataChangeImportance.DoesNotTriggerSaveToServer);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenPlayerPosition, newPlayerPos, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The cell size is derived from the scroll bar height so the grid rows fill the visible
        /// strip.
        /// </summary>
        private void UpdateGridCellSize()
        {
            grid.cellSize = grid.CellSizeForHeight(scroll.BarBounds.size.y);
        }

        /// <summary>
        /// Rebuilds the A* grid graph to match the map grid, capped at 50 columns and aligned to
        /// the grid's right edge. Example: 80 columns of width 2 with the right edge at x 200 give
        /// width 50 and center x 200 - 50 = 150, so the graph covers x 100 to 200, the newest
        /// columns. A full Scan follows, so the graph reflects colliders present at that moment.
        /// </summary>
        private void UpdatePathFinder()
        {
            Bounds gridRowBounds = grid.GetBoundsWithoutMargins();

            Pathfinding.GridGraph graph = AstarPath.active.astarData.gridGraph;
            graph.width = Mathf.Min(grid.columns, 50);
            graph.depth = grid.rows;
            graph.nodeSize = grid.cellSize.x;
            graph.center = new Vector3(gridRowBounds.center.x + gridRowBounds.extents.x - graph.width * graph.nodeSize * 0.5f, gridRowBounds.center.y, gridRowBounds.center.z);
            graph.UpdateSizeFromWidthDepth();
            graph.active.Scan();
        }

        /// <summary>
        /// Only grid changes are handled; other senders are ignored.
        /// </summary>
        public void Notify(UnityEngine.Object sender)
        {
            if (sender == grid)
            {
                UpdateGridCellSize();
                UpdatePathFinder();
            }
        }

        /// <summary>
        /// GiantMode is on only when the head is scaled up on all three axes; any other body part
        /// or any axis at 1 or below turns it off. Example: head (1.5, 1.5, 1.5) gives true, head
        /// (1.5, 1, 1.5) gives false.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("OnAvatarScale: " + scaleMul + ", body part: " + bodyPart);
            }

            GiantMode = bodyPart == AvatarBodyPart.Head && scaleMul.x > 1f && scaleMul.y > 1f && scaleMul.z > 1f;
            // set scaler image according to scale multiplier and become visible:
            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.GetComponent<RevertAvatarScale>().SelectScalerSprite(bodyPart, scaleMul);
                revertAvatarScaleButton.SetActive(true);
            }
            return true;
        }

        /// <summary>
        /// Called when scaling ends; clearing GiantMode also restores the heavy decorators to
        /// kinematic.
        /// </summary>
        public override void OnAvatarScaleFinished()
        {
            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("OnAvatarScaleFinished");
            }

            GiantMode = false;

            // hide revert button when scaling is over:
            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.SetActive(false);
            }
        }

        /// <summary>
        /// A null batch ends at once; otherwise the map scrolls to the batch's last column.
        /// </summary>
        private IEnumerator ScrollTo(MapLevelBatch level, bool animate = false)
        {
            if (level == null)
            {
                yield break;
            }
            yield return StartCoroutine(ScrollTo(level.lastColumn, animate));
        }

        /// <summary>
        /// Targets the center of the column, (column + 0.5) * cell width; column 10 with cell width
        /// 2 gives distance 21. It waits frame by frame until the current distance is within 0.0001
        /// of the target, updating decorator alpha each pass, and gives up with an error after 10
        /// seconds. Inputs are put back to their value on entry, so a caller that had turned them
        /// off keeps them off.
        /// </summary>
        private IEnumerator ScrollTo(int column, bool animate = false)
        {
            bool previousEnableInputs = EnableInputs;
            EnableInputs = false;

            float distance = (column + 0.5f) * grid.cellSize.x;
            scroll.animateRolling = animate;
            scroll.TargetDistance = distance;

            IList<MapPawn> decoratorPawns = levelCreator.AllDecoratorPawns;
            float loopTimeout = Time.time + 10.0f; // seconds
            bool scrollingActive = true;
            do
            {
                // Milestone shadow alpha update:
                Bounds bounds = scroll.BarBounds;
                float scrollingLeftSide = bounds.center.x - bounds.extents.x;
                // Example with fade distance 1: a pawn 0.5 left of the bar's left edge gets alpha
                // 0.5, one at or right of the edge gets 0, one 1 or more to the left gets 1.
                for (int i = 0; i < decoratorPawns.Count(); ++i)
                {
                    MapPawn pawn = decoratorPawns[i];
                    float xDelta = scrollingLeftSide - pawn.transform.position.x;
                    float alpha = Mathf.Min(SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS, Mathf.Max(0, xDelta) / SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS);
                    pawn.Alpha = alpha;
                }
                
                // When the target is already reached, the loop ends in the same frame without
                // yielding.
                scrollingActive = Math.Abs(scroll.CurrentDistance - scroll.TargetDistance) > 0.0001f;
                if (scrollingActive)
                {
                    yield return null;
                }
                if (Time.time > loopTimeout)
                {
                    Debug.LogError("MapScreen.ScrollTo timed out!");
                    break; // bail out
                }
            } while(scrollingActive);

            // Runs after scrolling ends, including after a timeout.
            grid.columns = column;

            EnableInputs = previousEnableInputs;
        }

        /// <summary>
        /// Finds the object tagged Player, which must carry BaseAvatar, and spawns one inactive
        /// footstep particle object per foot bone found. MovePlayerAlong uses both objects and both
        /// bones, so each foot bone is expected to exist. The pair is grouped under a new parent
        /// only when both were created.
        /// </summary>
        private void InitializeFootstepEffects()
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            BaseAvatar playerAvatar = player.GetComponent<BaseAvatar>();
            Transform foot = playerAvatar.GetLeftFootBone().transform;
            if (foot)
            {
                leftFootParticles = Instantiate(footstepParticlePrefab, foot.position, Quaternion.identity);
                leftFootParticles.SetActive(false);
                leftFootParticles.name = "Left Foot Particles";
                leftFoot = foot;
            }
            foot = playerAvatar.GetRightFootBone().transform;
            if (foot)
            {
                rightFootParticles = Instantiate(footstepParticlePrefab, foot.position, Quaternion.identity);
                rightFootParticles.SetActive(false);
                rightFootParticles.name = "Right Foot Particles";
                rightFoot = foot;
            }
            if (leftFootParticles && rightFootParticles)
            {
                // hierarchy cleanup:
                GameObject parent = new GameObject("Footstep Particles");
                leftFootParticles.transform.parent = parent.transform;
                rightFootParticles.transform.parent = parent.transform;
            }           
        }

        /// <summary>
        /// Startup sequence: restore saved state, repair or rebuild the newest batch when needed,
        /// create a new batch when there is none or the last is finished, play its creation, then
        /// handle the chest, coin marker, save, queued card and an off-screen avatar. Input stays
        /// off from the repair checks until the end, including the early exit when no levels
        /// remain.
        /// </summary>
        IEnumerator InitializeGame()
        {
            // Decorators ignore each other while the avatar stands still; MovePlayerAlong turns
            // that off during walks.
            IgnoreTerrainCollisions(true);

            // Started without waiting, so it runs alongside loading.
            StartCoroutine(ScrollTo(SCROLL_EXTRA_COLUMNS));
            LoadLevels();
            InitializeFootstepEffects();

            bool isSaveLevelsRequired = false;

            MapLevelBatch lastLevel = levelCreator.LastLevel;
            // A card clone already on the spinning card means a card animation is showing, which
            // suppresses the spawn animation.
            bool showingCardAnimation = spinningMapCard.Card != null;
            bool hasNoLevels = levelCreator.levelBatches.Count == 0;
            bool isLastLevelFinished = (!hasNoLevels && lastLevel.isFinished);
            // Example: a finished last batch with no card showing animates; a returning player
            // with an unfinished batch does not, and its paths are drawn at once.
            bool animateSpawning = (hasNoLevels || isLastLevelFinished) && !showingCardAnimation;
            bool showTreasureChest = !String.IsNullOrEmpty(treasureChestName);
            // Counts pawns in the levels container that are not MapLevelPawn, such as shop or
            // sticker book pawns.
            int lastLevelNonLevels = lastLevel != null ? lastLevel.levels.Pawns.Count((pawn) => { return !(pawn is MapLevelPawn); }) : 0;

            // check if level was left incomplete (pawns always spawned at animation events)
            if (lastLevel != null &&
                (lastLevel.levels.Count == 0 || (lastLevel.levels.Count - lastLevelNonLevels <= 0)) &&
                !lastLevel.ContainsTreasure())
            {
                // Reached when the newest batch has no real level pawn and no treasure, for
                // example two pawns that are both shops (2 - 2 = 0); its level pawns are rebuilt
                // by force.
                Debug.LogWarning("Broken level batch without level pawns! (non-level pawns: " + lastLevelNonLevels + ")");
                RecreateNextPlayLevels(forceRecreate: true);
                isSaveLevelsRequired = true;
            }
            else if (lastLevel != null && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.LevelSelectorShouldResetLevels, false))
            {
                // A reset requested through progress is honoured once: the setting is removed
                // after the rebuild.
                Debug.Log("<color=orange> Recreating levels as requested.. </color>");
                RecreateNextPlayLevels(forceRecreate: true);
                isSaveLevelsRequired = true;
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.LevelSelectorShouldResetLevels);
            }

            EnableInputs = false;

            if (!hasNoLevels)
            {
                // Scrolling to the existing newest batch is started without waiting for it.
                StartCoroutine(ScrollTo(lastLevel));
            }

            if (hasNoLevels || isLastLevelFinished)
            {
                if (showTreasureChest)
                {
                    // For the new-player chest an empty batch is added; its level pawns only
                    // appear after the chest closes, through CreateLevelAfterTreasureChest.
                    lastLevel = levelCreator.AddNewLevel(new List<QuateVia.levels.GameLevel>());
                }
                else
                {
                    lastLevel = CreateNextLevel();
                    // Null means FindNextPlayLevels returned no more levels: the coin marker and
                    // save still run, then the end-of-game check, and the coroutine stops here.
                    if (lastLevel == null) // no more levels
                    {
                        UpdatePathFinder();
                        // The marker is only shown when the last batch was finished, that is after
                        // returning from a level.
                        UpdateReceivedCoinCount(isLastLevelFinished);
                        SaveLevels();
                        HandleNoMoreLevels();
                        EnableInputs = true;
                        yield break;
                    }
                }
                isSaveLevelsRequired = true;
            }

            // Waits for scrolling, the path graph rebuild and either the fade-in or the instant
            // path drawing.
            yield return StartCoroutine(PlayLevelCreation(lastLevel, animateSpawning));

            if (showTreasureChest)
            {
                CreateTreasureChest(treasureChestName);
            }
            UpdateReceivedCoinCount(isLastLevelFinished);
            // Saves only when a batch was rebuilt or added; otherwise the stored progress is
            // already current.
            if (isSaveLevelsRequired)
            {
                SaveLevels();
            }

            // The queued card is cleared before it is played so it can't run twice.
            if (UseCardQueue != null)
            {
                Card cardToUse = UseCardQueue;
                UseCardQueue = null;
                yield return StartCoroutine(UseCard(cardToUse));
            }

            // When using card to skip a level to the end, the player pawn might be off-screen...
            if (!playerPawn.GetComponentInChildren<Renderer>().isVisible)
            {
                // ... reset the position to the first pawn that is currently visible (in fixed update)
                MapScreenGrid.Coordinate playerPosition = MapScreenGrid.Coordinate.Invalid;
                // Takes the first pawn in the returned array whose renderer is visible and uses
                // its player position; if none is visible the avatar stays where it is.
                MapPawn[] pawns = FindObjectsOfType<MapPawn>();
                for (int i = 0; i < pawns.Length; ++i)
                {
                    MapPawn pawn = pawns[i];
                    if (pawn.GetComponentInChildren<Renderer>().isVisible)
                    {
                        playerPosition = pawn.PlayersPosition;
                        break;
                    }
                }
                if (playerPosition.IsValid())
                {
                    playerPawn.GetComponent<GridPositioner>().SetPosition(playerPosition);
                }
            }

            EnableInputs = true;

            // Reapplies decorator physics for the current GiantMode once all batches and
            // decorators exist, since the GiantMode setter only does so on a change.
            UpdateDecoratorColliders();
        }

        /// <summary>
        /// Returns null when FindNextPlayLevels returns null. Otherwise it adds a batch whose level
        /// pawns start at alpha 0 for the fade-in and whose pawns copy the current EnableInputs,
        /// and records whether the batch came from the level queue: exactly one level flagged
        /// IsFromLevelQueue sets MapHasQueuedLevel, anything else removes it.
        /// </summary>
        private MapLevelBatch CreateNextLevel()
        {
            var levels = FindNextPlayLevels();
            MapLevelBatch lastLevel = null;
            // still some levels to go
            if (levels != null)
            {
                lastLevel = levelCreator.AddNewLevel(levels);
                lastLevel.levels.Alpha = 0.0f;
                foreach ( MapPawn pawn in lastLevel.levels.Pawns)
                {
                    pawn.gameObject.SetClickable(EnableInputs);
                }
                foreach ( MapPawn pawn in lastLevel.misc.Pawns)
                {
                    pawn.gameObject.SetClickable(EnableInputs);
                }

                // Tag level queue as the source of the newly fetched level:
                if (levels.Count == 1 && levels[0].IsFromLevelQueue)
                {
                    // While this flag is set, a non-forced RecreateNextPlayLevels does nothing.
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.MapHasQueuedLevel, true, DataChangeImportance.Normal);
                    HandleLevelQueue();
                }
                else
                {
                    PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
                }
            }
            return lastLevel;
        }

        /// <summary>
        /// Scrolls to the batch, waits one frame for scene positioning, rebuilds the path graph,
        /// then either plays the fade-in cinematic and waits for it, or starts drawing all paths to
        /// full progress without waiting.
        /// </summary>
        private IEnumerator PlayLevelCreation(MapLevelBatch level, bool useAnimations = true)
        {
            yield return StartCoroutine(ScrollTo(level, animate: useAnimations));
            yield return null; // allow scene positioning before creating path
            UpdatePathFinder();

            if (useAnimations)
            {
                yield return StartCoroutine(PlayLevelAppearCinematics(level));                
            }
            else
            {
                StartCoroutine(level.pathCreator.ProgressTo(1.0f, level.pathCreator.Paths, 0));
            }
        }

        /// <summary>
        /// A batch without level pawns, such as the empty chest batch, ends at once; otherwise the
        /// sound plays, the fade-in starts and the coroutine waits Mathf.Max(0.75, 1) = 1 second.
        /// </summary>
        public IEnumerator PlayLevelAppearCinematics(MapLevelBatch level)
        {
            if (level.levels.Pawns.Count > 0)
            {
                const float delayForCorrectSoundTimingAfterMovement = 0.75f;
                SoundEngine.Instance.Play(levelShowAudioClip);
                StartCoroutine(level.levels.FadeInAll(1));
                yield return new WaitForSeconds(Mathf.Max(delayForCorrectSoundTimingAfterMovement, 1));
            }
            else {
                yield break;
            }
        }

        /// <summary>
        /// The chest goes into the misc container of the newest batch, so LastLevel must exist;
        /// InitializeGame adds an empty batch first for this case.
        /// </summary>
        private void CreateTreasureChest(string prefabName)
        {
            MapLevelBatch nextLevel = levelCreator.LastLevel;
            nextLevel.AddMiscPawns(new List<String>() { prefabName });
        }

        /// <summary>
        /// The smoke clone is positioned while inactive, then activated and played; its
        /// clickability copies EnableInputs, and it is destroyed on the first frame after it stops
        /// playing.
        /// </summary>
        private IEnumerator PlaySmokeEffect(MapPawn targetPawn)
        {
            ParticleSystem effect = Instantiate(appearEffect);
            effect.gameObject.SetActive(false);
            effect.transform.position = targetPawn.transform.position;
            effect.gameObject.SetActive(true);
            effect.Play();
            effect.gameObject.SetClickable(EnableInputs);
            while (effect.isPlaying)
            {
                yield return null;
            }
            Destroy(effect.gameObject);
        }

        /// <summary>
        /// Shows the difference between the current balance and lastCoinCount: going from 40 to 55
        /// shows 15, and a drop shows a negative number. lastCoinCount is updated at the end even
        /// when no marker is shown, so coins gained then are never shown later.
        /// </summary>
        private void UpdateReceivedCoinCount(bool showCoinMarker)
        {
            if (showCoinMarker)
            {
                int receivedCoins = PlayerHandler.CurrentPlayer.progress.CoinCount - lastCoinCount;
                if (receivedCoins != 0)
                {
                    Canvas canvas = coinCountChangeIndicator.GetComponentInParent<Canvas>();
                    // The marker starts 1.25 units right of and 2 units above the avatar,
                    // converted to screen pixels with the main camera.
                    Vector2 localPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, playerPawn.position + new Vector3(1.25f, 2.0f, 0.0f));
                    // scale screen space position with current canvas scaling:
                    localPoint.x /= canvas.scaleFactor;
                    // Dividing by the canvas scale factor turns pixels into canvas units: screen
                    // point (800, 600) with scale factor 2 becomes (400, 300).
                    localPoint.y /= canvas.scaleFactor;
                    coinCountChangeIndicator.SetActive(true);
                    (coinCountChangeIndicator.transform as RectTransform).anchoredPosition = localPoint;
                    coinCountChangeIndicator.GetComponentInChildren<TextMeshProUGUI>().SetText("{0}", receivedCoins);
                    // Pops in from a tiny scale over 1 second with an elastic ease.
                    GoKitLite.Tween scaleTween = GoKitLite.instance.scaleFrom(coinCountChangeIndicator.transform, 1f, new Vector3(0.01f, 0.01f, 0.01f), false)
                        .setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);
                    CanvasGroup group = coinCountChangeIndicator.GetComponent<CanvasGroup>();
                    // The fly to the coin counter starts at 0.9 seconds and ends at 1.9; the fade
                    // starts at 1.4 and also ends at 1.9.
                    var moveTween = GoKitLite.instance.positionTo(coinCountChangeIndicator.transform, 1.0f, coinCounterPosition.position, false)
                        .setDelay(0.9f).setEaseFunction(GoKitLiteEasing.Quintic.EaseInOut);
                    // fade out:
                    var alphaTween = GoKitLite.instance.propertyTween(new FloatTweenProperty(group, "alpha", 0, false), 0.5f)
                        .setDelay(1.4f).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);
                    // disable when finished, sligthly overlap with coin counter text increment:
                    moveTween.setCompletionHandler((Transform targetTr) => {
                        // Lets the coin counter animate its new value and hides the marker once it
                        // has reached the counter.
                        coinCounter.CanAnimate = true;
                        coinCountChangeIndicator.SetActive(false);
                    });
                }
            }
            lastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        /// <summary>
        /// Walks the avatar along the curve with a duration from its length: 10 units per second,
        /// or 7.5 in GiantMode, so a 15-unit path takes 1.5 or 2 seconds. The grid positioner is
        /// off during the walk and the final coordinate is applied at the end. Afterwards it saves,
        /// restores inputs only if they were on before, and destroys the path object.
        /// </summary>
        private IEnumerator MovePlayerAlong(MapPath path)
        {
            bool wereInputsEnabled = EnableInputs;
            EnableInputs = false;

            avatarIsMoving = true;

            const float moveSpeed = 10f; // units per second
            const float giantMoveSpeed = 7.5f;
            float duration = path.Curve.Length / (GiantMode ? giantMoveSpeed : moveSpeed);
            float endTime = Time.fixedTime + duration;
            GridPositioner playerPositioner = playerPawn.GetComponent<GridPositioner>();
            playerPositioner.enabled = false;
            CameraShake camShake = null;
            IList<MapPawn> decoratorPawns = null;
            
            // A pending delayed save is cancelled because the walk ends with a full save.
            StopDelayedSaveLevels();

            // In GiantMode both foot particle systems play, the main camera's CameraShake (when
            // present) is started and decorators near the path are weakened; otherwise the foot
            // particles are hidden.
            if (GiantMode)
            {
                leftFootParticles.SetActive(true);
                leftFootParticles.GetComponent<ParticleSystem>().Play();
                rightFootParticles.SetActive(true);
                rightFootParticles.GetComponent<ParticleSystem>().Play();
                camShake = Camera.main.GetComponent<CameraShake>();
                if (camShake)
                {
                    camShake.Shake(0.0f, true);
                }
                decoratorPawns = levelCreator.AllDecoratorPawns;
            }
            else
            {
                leftFootParticles.SetActive(false);
                rightFootParticles.SetActive(false);
            }

            // Decorators collide with each other only while the avatar walks.
            IgnoreTerrainCollisions(false);

            WaitForFixedUpdate updateDelay = new WaitForFixedUpdate();
            while (Time.fixedTime <= endTime)
            {
                float timeLeft = endTime - Time.fixedTime;
                // Fraction of the walk done: duration 2 with 0.5 seconds left gives 0.75.
                float progression = 1.0f - timeLeft / duration;
                playerPawn.position = path.Curve.PointAt(progression);

                leftFootParticles.transform.position = leftFoot.position;
                rightFootParticles.transform.position = rightFoot.position;

                // The shake timer grows by 0.05 per fixed step during the first 20% of the walk,
                // is held at 1.0 up to 70%, and is left alone for the rest.
                if (progression < 0.2f && camShake)
                {
                    camShake.ShakeTimer += 0.05f;
                }
                else if (progression < 0.7f && camShake)
                {
                    camShake.ShakeTimer = 1.0f;
                }
                if (decoratorPawns != null)
                {
                    for (int i = 0; i < decoratorPawns.Count; ++i)
                    {
                        MapPawn pawn = decoratorPawns[i];
                        // Each decorator is weakened at most once; inactive ones and those without
                        // an enabled MeshRenderer are skipped.
                        if (!pawn.Weakened && pawn.gameObject.activeSelf)
                        {
                            MeshRenderer renderer = pawn.GetComponentInChildren<MeshRenderer>();
                            // only decorators that are roughly in the center of the avatar path are weakened:
                            if (renderer && renderer.enabled)
                            {
                                // Height is removed so only horizontal distance to the avatar
                                // counts, compared in squared form against weakenDistanceSqr.
                                Vector3 xzDelta = pawn.transform.position - playerPawn.transform.position;
                                xzDelta.y = 0;
                                const float weakenDistanceSqr = 8.31875f;
                                // using sqr mag for performace, avoid sqrt
                                if (xzDelta.sqrMagnitude < weakenDistanceSqr)
                                {
                                    Rigidbody body = pawn.GetComponentInChildren<Rigidbody>();
                                    if (body)
                                    {
                                        Joint joint = body.GetComponent<Joint>();
                                        if (joint)
                                        {
                                            // Unity breaks a joint once the force on it exceeds
                                            // breakForce, so a low value lets a weakened decorator
                                            // come apart easily.
                                            joint.breakForce = 2.5f;
                                        }
                                    }
                                    pawn.Weakened = true;
                                }
                            }
                        }
                    }
                }
                yield return updateDelay;
            }

            IgnoreTerrainCollisions(true);

            leftFootParticles.GetComponent<ParticleSystem>().Stop();
            rightFootParticles.GetComponent<ParticleSystem>().Stop();

            // Snaps the grid position to the last path coordinate before the positioner is enabled
            // again.
            playerPositioner.SetPosition(path.PathCoordinates[path.PathCoordinates.Count - 1]);
            playerPositioner.enabled = true;
            SaveLevels();

            if (wereInputsEnabled)
            {
                EnableInputs = true;
            }

            avatarIsMoving = false;
            Destroy(path.gameObject);

        }

        /// <summary>
        /// Cancels a pending delayed save; does nothing when none is pending.
        /// </summary>
        public void StopDelayedSaveLevels()
        {
            if (delayedSaveLevelRoutine != null)
            {
                StopCoroutine(delayedSaveLevelRoutine);
                delayedSaveLevelRoutine = null;
            }
        }

        /// <summary>
        /// Restarts the timer: two calls one second apart give a single save three seconds after
        /// the second call.
        /// </summary>
        public void DelayedSaveLevels(float delay = DEFAULT_SAVE_LEVEL_DELAY)
        {
            StopDelayedSaveLevels();
            delayedSaveLevelRoutine = DelayedSaveLevelsRoutine(delay);
            StartCoroutine(delayedSaveLevelRoutine);
        }

        private IEnumerator DelayedSaveLevelsRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            SaveLevels();
            delayedSaveLevelRoutine = null;
        }

        /// <summary>
        /// Collisions between the Player and Map Decorators layers are always enabled; collisions
        /// among decorators are ignored when the argument is true. InitializeGame and the end of a
        /// walk pass true, the start of a walk passes false.
        /// </summary>
        private static void IgnoreTerrainCollisions(bool ignore)
        {
            // When avatar is in GiantMode, character controller collides with the map collider needed for input.
            // Ignore collisions between pawns and characters while moving, time restored when stopping.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Map Decorators"), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Map Decorators"), LayerMask.NameToLayer("Map Decorators"), ignore);
        }

        /// <summary>
        /// Select a generic map pawn (not level or shop), returns true if target reached
        /// </summary>
        private IEnumerator SelectPawn(MapPawn pawn, Action<MapPawn> targetReachedHandler)
        {
            // The avatar looks at the pawn from the start of the walk.
            playerPawn.GetComponentInChildren<EyeFollower>().lookAt = pawn.transform;
            GridPositioner playerPositioner = playerPawn.GetComponent<GridPositioner>();
            MapScreenGrid.Coordinate originalPlayerPosition = playerPositioner.GetPosition();
            MapScreenGrid.Coordinate playerInPawnPosition = pawn.PlayersPosition;
            playerPositioner.enabled = false;
            // The destination is saved before walking, with the avatar temporarily placed on it,
            // so stored progress already holds the pawn position during the walk; the avatar is
            // then put back for the walk to start from its real place.
            playerPositioner.SetPosition(playerInPawnPosition);
            SaveLevels();
            playerPositioner.SetPosition(originalPlayerPosition);

            // Walks a straight line only in GiantMode, otherwise a searched path. When no path is
            // found the avatar doesn't move, yet the handler below still runs.
            yield return StartCoroutine(MovePlayerTo(playerInPawnPosition, GiantMode));

            playerPawn.GetComponentInChildren<EyeFollower>().lookAt = pawn.transform;
            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().faceTargetWhenIdling = true;

            if (targetReachedHandler != null)
                targetReachedHandler(pawn);
        }

        /// <summary>
        /// Fades out the newest batch's other level pawns and all non-footstep paths, walks to the
        /// pawn and zooms in on it unless Esc was pressed during the walk. On Esc the zoom is reset
        /// and the level pawns fade in and become clickable again, but the faded paths were
        /// destroyed and don't come back. On success inputs stay off and the handler is called.
        /// </summary>
        private IEnumerator SelectLevelPawn(MapPawn pawn, MapLevelBatch levelBatch, Action<MapPawn> targetReachedHandler)
        {
            EnableInputs = false;

            MapPawnContainer lastLevelBatchLevels = levelCreator.LastLevel.levels;
            StartCoroutine(lastLevelBatchLevels.FadeOutExcept(new List<MapPawn>() { pawn }, 1f, false)); // except for selected level
            StartCoroutine(FadeOutNonFootstepPaths(levelCreator.LastLevel, 1f, true));

            // Cleared before the walk so an Esc from an earlier walk doesn't cancel this
            // selection.
            isEscapePressed = false;
            yield return StartCoroutine(SelectPawn(pawn, null));

            if (!isEscapePressed)
            {
                yield return StartCoroutine(ZoomToTarget(pawn));
            }

            if (isEscapePressed)
            {
                zoom.zoom = 1.0f;
                zoom.gameObject.SetActive(false);
                StartCoroutine(levelCreator.LastLevel.levels.FadeInAll(0));
                SetLevelPawnsActive(levelBatch, true);
                EnableInputs = true;
            }
            else if (targetReachedHandler != null)
            {
                targetReachedHandler(pawn);
            }
        }

        /// <summary>
        /// Claims the Esc press only while the avatar walks; returning false leaves it unhandled
        /// here.
        /// </summary>
        private bool OnEscPressed()
        {
            if (avatarIsMoving)
            {
                isEscapePressed = true;
                return true;
            }
            return false;
        }

        /// <summary>
        ///  fade all paths except footstep paths
        /// </summary>
        private IEnumerator FadeOutNonFootstepPaths(MapLevelBatch levelBatch, float duration, bool destroyAfter)
        {
            // Footstep paths are kept visible; the coroutine waits until the other paths have
            // faded.
            List<StepPath> nonFootstepPaths = levelBatch.pathCreator.Paths
                .Where(x => !(x is FootstepPath))
                .ToList();
            yield return StartCoroutine(levelBatch.pathCreator.FadeOutOnly(nonFootstepPaths, duration, destroyAfter));
        }

        /// <summary>
        /// Moves the zoom wrapper to where the ray from the camera to the pawn's center crosses the
        /// wrapper's plane, then tweens Zoom to 0 over 0.75 seconds with a linear ease and waits
        /// until the tween is no longer active.
        /// </summary>
        private IEnumerator ZoomToTarget(MapPawn targetPawn)
        {
            zoom.gameObject.SetActive(true);
            zoom.Wrapper.gameObject.SetActive(true);

            Vector3 center = targetPawn.PawnBounds.WorldBounds.center;
            Ray cameraRay = new Ray(scrollCamera.transform.position, center - scrollCamera.transform.position);
            Plane zoomPlane = new Plane(zoom.Wrapper.forward, zoom.Wrapper.position);
            float hitDistance;
            // When the ray is parallel to the plane, Raycast returns false with a distance of 0
            // and the wrapper is placed at the camera position.
            zoomPlane.Raycast(cameraRay, out hitDistance);
            zoom.Wrapper.position = cameraRay.origin + cameraRay.direction.normalized * hitDistance;

            // Focus on target:
            GoKitLite.Tween zoomTween = GoKitLite.instance.propertyTween(
                new FloatTweenProperty(zoom, "Zoom", 0.0f, false),
                    0.75f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            
            while (GoKitLite.instance.isTweenActive(zoomTween.getId()))
            {
                yield return null;
            }
        }

        /// <summary>
        /// Stops every coroutine on this component, including a pending delayed save and any fades,
        /// records the balance so the marker shown after the level covers only coins earned in it,
        /// saves, then activates the pawn.
        /// </summary>
        private void ActivateLevelPawn(MapPawn selectedPawn)
        {
            StopAllCoroutines();
            lastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
            // update level index for intermediate "Next" levels..
            SaveLevels();
            
            if (selectedPawn != null) {
                selectedPawn.Activate();
            }
        }

        /// <summary>
        /// Subscribed once per chest click in HandlePawnSelected; starts removing the chest and
        /// creating the next batch.
        /// </summary>
        private void HandleTreasureChestClosing(TreasureChest chest)
        {
            // The chest pawn must be found and smoke effect played before unlocking new play levels (next play level)
            StartCoroutine(CreateLevelAfterTreasureChest(chest));
        }

        /// <summary>
        /// Finds the misc pawn whose child TreasureChest is this chest, removes it from the list,
        /// starts the smoke at its position and destroys it, then rebuilds the path graph without
        /// it. The next batch is then created, saved and shown with animations.
        /// </summary>
        private IEnumerator CreateLevelAfterTreasureChest(TreasureChest chest)
        {
            // remove treasure chest pawn from misc.Pawns and play smoke effect
            for (int i = 0; i < levelCreator.LastLevel.misc.Pawns.Count; ++i)
            {
                // PlaySmokeEffect reads the pawn position in its first step, before Destroy
                // removes the pawn at the end of the frame.
                MapPawn pawn = levelCreator.LastLevel.misc.Pawns[i];
                if (pawn.gameObject.GetComponentInChildren<TreasureChest>() == chest) // chest pawn found?
                {
                    // play smoke effect on chest pawn and destroy it
                    StartCoroutine(PlaySmokeEffect(pawn));
                    levelCreator.LastLevel.misc.Pawns.RemoveAt(i);
                    Destroy(pawn.gameObject);
                    UpdatePathFinder();
                    break;
                }
            }

            // create next level after smoke effect has been played
            MapLevelBatch lastLevel = CreateNextLevel();
            // Saving right after creation means an exit during the appearance animation still
            // keeps the new batch.
            SaveLevels(); // avoid bug with exit before anything stored
            if (lastLevel == null) // no more levels
            {
                HandleNoMoreLevels();
                yield break;
            }
            yield return StartCoroutine(PlayLevelCreation(lastLevel, useAnimations: true));
        }

        /// <summary>
        /// Runs when the avatar reaches the chest; the chest's closing later triggers
        /// HandleTreasureChestClosing.
        /// </summary>
        private void ActivateTreasureChest(MapPawn treasureChestPawn)
        {
            TreasureChest tchest = treasureChestPawn.gameObject.GetComponentInChildren<TreasureChest>();
            tchest.GiveCards();
        }

        /// <summary>
        /// Level, shop and sticker book pawns respond only in the newest batch; the others act only
        /// when they contain a TreasureChest.
        /// </summary>
        private void HandlePawnSelected(MapPawn pawn, MapLevelBatch levelBatch)
        {
            ErrorLog.LogInfo(pawn.name + " clicked");

            // LEVEL or SHOP
            if (pawn is MapLevelPawn || pawn is MapShopPawn || pawn is StickerBookPawn)
            {
                MapLevelBatch lastLevel = levelCreator.LastLevel;
                if (pawn != null && levelBatch == lastLevel)
                {
                    // Non-level pawns first go through
                    // LimitExtraActivitiesHandler.HandleRestriction; when it returns true the
                    // click is dropped.
                    if (!(pawn is MapLevelPawn) && LimitExtraActivitiesHandler.HandleRestriction())
                    {
                        return;
                    }

                    // Recorded on the batch for every kind of pawn, level or not.
                    lastLevel.selectedLevel = pawn; // also MapLevelPawn

                    // The batch's pawns stop responding before the walk so no second pawn can be
                    // selected meanwhile.
                    SetLevelPawnsActive(lastLevel, false);
                    StartCoroutine(SelectLevelPawn(pawn, levelBatch, ActivateLevelPawn));
                }
            }
            // ANY OTHER PAWN
            else
            {
                // TREASURE CHEST?
                TreasureChest chest = pawn.GetComponentInChildren<TreasureChest>();
                if (chest != null)
                {
                    // disable and don't allow opening multiple times:
                    pawn.gameObject.SetClickable(false);
                    // The pawn is unclickable from the first click, so the chest can't be opened
                    // twice.
                    chest.ClosedListeners += HandleTreasureChestClosing;
                    
                    StartCoroutine(SelectPawn(pawn, ActivateTreasureChest));
                }
            }
        }

        /// <summary>
        /// Sets clickability of every pawn in the batch's levels container; deactivating also turns
        /// off HoverPulse and PulseAnimation, which every pawn must have, while activating only
        /// restores clickability and leaves those components as they are.
        /// </summary>
        private static void SetLevelPawnsActive(MapLevelBatch lastLevelBatch, bool active)
        {
            foreach (MapPawn pawn in lastLevelBatch.levels.Pawns)
            {
                pawn.gameObject.SetClickable(active);
                // While pawn is selected, prevent it from doing anything else (annoying button anims):
                if (!active)
                {
                    pawn.GetComponent<HoverPulse>().enabled = active;
                    pawn.GetComponent<PulseAnimation>().enabled = active;
                }
            }
        }

        private void HandleScrollClicked(MouseClickedEvent e)
        {
            // The && binds tighter than ||, so a click counts as over UI when the mouse is over
            // UI, or when there is a touch and the first touch is over UI.
            if (EventSystem.current.IsPointerOverGameObject() || Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
            {
                // UI light -field
                return;
            }

            MapScreenGrid.Coordinate targetCoordinate = MapScreenGrid.Coordinate.Invalid;
            RaycastHit hitInfo;
            // Casts against the clicked object's own collider up to 100 units; the hit point gives
            // the grid cell, and a point outside the grid ends handling quietly.
            if (e.sender.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(e.position), out hitInfo, 100.0f))
            {
                targetCoordinate = grid.GetCoordinatesOnWorldPosition(hitInfo.point);
                if (!targetCoordinate.IsValid())
                {
                    return;
                }
            }
            else
            { // something wrong, the click should always happen on a collider part
                Debug.LogError("Unable to determine click point (" + e.position + ") on a grid plane.");
                return;
            }
            // The avatar is told about the click and stops its idle facing even when a walk is
            // already running; only the walk below is skipped then.
            MapAvatar mapAvatar = playerPawn.GetComponentInChildren<MapAvatar>();
            if (mapAvatar != null)
            {
                mapAvatar.PlayerMoved();
            }

            // Stop doing the face-the-camera idle animation:
            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().faceTargetWhenIdling = false;

            // A click during a walk starts nothing new: no path, no walk and no click effect.
            if (!avatarIsMoving)
            {
                // Earlier non-footstep paths fade and are destroyed as soon as the player walks on
                // their own.
                StartCoroutine(FadeOutNonFootstepPaths(levelCreator.LastLevel, 1f, true));
                bool isTargetWalkable = false;
                // Straight line in GiantMode, otherwise a searched path through the newest batch.
                MapPath path = GetPathBetween(
                    CoordinateReader.GetCoordinates(playerPawn),
                    targetCoordinate,
                    useStraightLine: GiantMode);
                // A null or zero-length path means the target is unreachable; the click effect is
                // still shown, in the non-walkable color.
                if (path != null && path.Curve.Length > 0)
                { 
                    isTargetWalkable = true;
                    StartCoroutine(MovePlayerAlong(path));
                }

                // Spawn footstep effect;
                // default effect uses green colored sprite, tint it to red if its not walkable
                if (clickEffectEmitter != null)
                {
                    Color color =  isTargetWalkable ? walkableEffectColor : nonWalkableEffectColor;
                    // The effect sits at the cell's world position, not the exact hit point.
                    Vector3 position = grid.GetWorldPositionOnCoordinates(targetCoordinate); 
                    var emitParams = new ParticleSystem.EmitParams {
                                    position = position,
                                    velocity = Vector3.zero,
                                    startSize = clickEffectEmitter.main.startSize.constant,
                                    startLifetime = clickEffectEmitter.main.startLifetime.constant,
                                    startColor = color
                                }; 
                    clickEffectEmitter.Emit(emitParams, 1);
                }
            }
        }

        /// <summary>
        /// Tints for the click particle: walkable when a walk started, non-walkable otherwise.
        /// </summary>
        [SerializeField]
        private Color walkableEffectColor = Color.green;
        [SerializeField]
        private Color nonWalkableEffectColor = Color.red;

        /// <summary>
        /// Straight mode adds a footstep path from a to b with no route search; otherwise the
        /// newest batch's path search gives the points, and null or an empty result returns null.
        /// Either way the path belongs to the newest batch, and MovePlayerAlong destroys it after
        /// the walk.
        /// </summary>
        private MapPath GetPathBetween(MapScreenGrid.Coordinate a, MapScreenGrid.Coordinate b, bool useStraightLine = true)
        {
            if (useStraightLine)
            {
                return levelCreator.LastLevel.AddFootstepPath(a, b);
            }
            else
            {
                IList<MapScreenGrid.Coordinate> points = levelCreator.LastLevel.FindPathPoints(a, b);
                if (points == null || points.Count == 0)
                {
                    return null;
                }
                return levelCreator.LastLevel.AddFootstepPath(points);
            }
        }

        /// <summary>
        /// Without a path it returns at once and the avatar stays put.
        /// </summary>
        private IEnumerator MovePlayerTo( MapScreenGrid.Coordinate targetCoordinate, bool useStraightLine=true)
        {
            MapScreenGrid.Coordinate playerCoordinate = CoordinateReader.GetCoordinates(playerPawn);
            MapScreenGrid.Coordinate target = targetCoordinate;
            MapPath path = GetPathBetween(playerCoordinate, target, useStraightLine);
            if (path != null && path.Curve.Length > 0)
            {
                yield return StartCoroutine(MovePlayerAlong(path));
            }
        }

        /// <summary>
        /// Shows the GameEnd resource only the first time: a stored gameFinished of 0 or missing
        /// becomes 1, and later visits skip it. A missing resource still sets the flag.
        /// </summary>
        private void HandleNoMoreLevels()
        {
            int gameFinished = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.gameFinished, 0);
            if (gameFinished <= 0)
            {
                Debug.Log("Game finished for the first time!");
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.gameFinished, 1);
                UnityEngine.Object gameEndPrefab = Resources.Load("GameEnd");
                if (gameEndPrefab != null)
                {
                    Instantiate(gameEndPrefab);
                }
            }
        }

        #endregion
        /// <summary>
        /// Turns on the adventure map setting before the level selector starts.
        /// </summary>
        public void PlayOnNewMapClicked()
        {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.adventureMapEnabledSetting, true);
            StartLevelSelector();
        }
    }
}
