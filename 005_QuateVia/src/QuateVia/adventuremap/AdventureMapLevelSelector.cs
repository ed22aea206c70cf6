/*
 * Runs the adventure map as a level selector: it loads one map scene additively next to its own
 * scene, restores that map's saved state, and swaps maps through a zoom-in, save, unload, load and
 * zoom-out sequence. The zoom tween and its one-shot callback defer every scene change or level
 * start until the fill animation finishes, and Escape can cancel it only when the caller allowed
 * that. While a map is loading, inputs stay off, the loading camera renders, and
 * MapSceneIsChanging is true. Once the map is in place, the same coroutine places the pet, turns
 * coins earned since the last visit into a reward animation, and plays a card queued from
 * elsewhere. Saves happen on pause, on exit and before every scene switch, and are skipped while a
 * map quest is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.ingame;
using QuateVia.adventuremap.serialization;
using QuateVia.avatar.items;
using QuateVia.player;
using Prime31.GoKitLite;
using QuateVia.avatar;
using QuateVia.sound;
using UnityEngine.EventSystems;
using QuateVia.ui.menus;
using QuateVia.pets;
using UnityEngine.Timeline;
using QuateVia.levels;
using QuateVia.game;
using UnityEngine.SceneManagement;
using QuateVia.adventuremap.conversation;
using Graphogame.debug;

namespace QuateVia.adventuremap
{
    //Adventure mapin level selectorin joka hoitaa level-ilmoitusten vastaanottamisen ja uusien levelaarien ja sceenin palauttamisen
    public class AdventureMapLevelSelector : BaseLevelSelector, ILevelSelectorInput
    {
        /// <summary>
        /// Ordered list of map scene assets; its first entry is the fallback map when no valid
        /// saved map exists, and ChooseNextMap steps through it in order.
        /// </summary>
        [Header("Adventure Map Level Selector")]
        public MapScenes mapScenes;

        /// <summary>
        /// Empty until the first LoadMapScene finishes; Load uses it to choose between reloading
        /// this scene and restoring the saved one.
        /// </summary>
        private string currentSceneName; //the scene currently loaded (additively) in the hierarchy
        /// <summary>
        /// Null before the first map has loaded, so EnableInputs and InventoryOpenedOrClosed check
        /// it before touching the map camera.
        /// </summary>
        private AdventureMap currentMap; //the map script in the current scene

        /// <summary>
        /// VisualizeClick picks one of these three colours from the NavMesh path status of a click.
        /// </summary>
        [SerializeField] private Color walkableEffectColor = Color.green;
        [SerializeField] private Color partiallyWalkableEffectColor = Color.yellow;
        [SerializeField] private Color nonWalkableEffectColor = Color.red;

        [Header("Click effect")]
        [SerializeField] private ParticleSystem clickEffectEmitter;

        /// <summary>
        /// Used in place of clickEffectEmitter only for clicks whose path is neither complete nor
        /// partial.
        /// </summary>
        [SerializeField] private ParticleSystem unpassableClickEffectEmitter;

        //Every level of the map mentions the same radial menu
        [Header("Radial level menu")]
        public RadialLevelMenu radialLevelMenu;

        /// <summary>
        /// Its card-changed and card-activated events are subscribed in Awake.
        /// </summary>
        [Header("Inventory & Card Usage")]
        [SerializeField] private InventoryHandler inventory;
        public InventoryActivator inventoryActivator;
        /// <summary>
        /// Holds a temporary clone of the card being played while its animation runs; UseCard
        /// destroys the clone afterwards.
        /// </summary>
        [SerializeField] private MapCard spinningMapCard;
        [SerializeField] private AudioClip cardUseAudio;
        /// <summary>
        /// Only shown by UseShopCard; nothing here hides it again.
        /// </summary>
        public GameObject chooseShopDialog;
        public ShopInventory singleShopInventory;

        [Header("UI stuff")]
        [SerializeField] private Camera guiCamera;
        [SerializeField] private AudioListener audioListener;
        /// <summary>
        /// Renders in place of the main camera while a map scene unloads and loads; LoadMapScene
        /// hides it once the map's MainCamera is enabled.
        /// </summary>
        [SerializeField] private GameObject loadingCamera;
        [SerializeField] private GameObject buttonsHolder;
        [SerializeField] private GameObject menuButton;
        [SerializeField] private GameObject revertAvatarScaleButton;
        /// <summary>
        /// ZoomAndInvoke tweens its Zoom from 6 down to 0 before a scene change, and ZoomOutFrom
        /// tweens it from 0 up to 6 after a load, then hides it.
        /// </summary>
        [SerializeField] private ZoomFill zoomFill;
        /// <summary>
        /// Zero means no zoom tween is running, and any other value is the running tween's id;
        /// IsZoomInProgress, OnEscapePressed and CancelZoom all test it, and completion handlers
        /// reset it to 0.
        /// </summary>
        private int zoomTweenID = 0;
        [SerializeField] private AudioClip zoomSound;
        /// <summary>
        /// The last zoom sound started, kept so that a new zoom or a cancel can stop it while it is
        /// still playing.
        /// </summary>
        private PlayingSound zoomPlayingSound;
        /// <summary>
        /// Shown in Awake and at the start of every map change, and hidden near the end of
        /// LoadMapScene.
        /// </summary>
        [SerializeField] private GameObject loadingIcon;

        [Header("Coin counter")]
        [SerializeField] private CoinCounterNew coinCounter;
        public CollectibleRewards collectibleRewards;

        [Header("Debugging stuff")]
        [SerializeField] private GameObject debugButtons;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so HasInstance is false once the selector is
        /// gone.
        /// </summary>
        private static AdventureMapLevelSelector _instance;
        public static bool AvatarWarping { get; private set; } //Optimization: Avoid querying the AvatarController.Instance.warping every fixed update (isn't cheap)
        /// <summary>
        /// Set when a map switch is requested and cleared one frame after the new map's content is
        /// set up; MapSceneChangeRoutine clears it once more at its end.
        /// </summary>
        public static bool MapSceneIsChanging { get; private set; }

        public static AdventureMapLevelSelector Instance
        {
            get { return _instance; }
        }

        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        /// <summary>
        /// Card ids that IsCardBlacklisted rejects; the check is a linear scan, so the order of
        /// entries has no effect.
        /// </summary>
        public readonly static int[] BLACKLISTED_CARD_IDS = new int[] { 1993067076, -1482748469, -818617209, -448323733, 963091700, 900802926 };

        /// <summary>
        /// Read only when the zoom-in tween completes and then cleared, so a later ZoomAndInvoke
        /// replaces it and CancelZoom discards it before it can run.
        /// </summary>
        private DefaultDelegate zoomCallback;
        /// <summary>
        /// Only while this is true can Escape cancel a zoom: level starts pass true, map changes
        /// pass false, and ZoomOutFrom always sets false.
        /// </summary>
        private bool allowZoomCancel;
        /// <summary>
        /// Layer bitmask built in Awake and passed to the terrain placement in VisualizeClick.
        /// </summary>
        private int terrainLayer;
        private bool _enableInputs = true;
        /// <summary>
        /// Grows in FixedUpdate and is reset by a successful Save and by Load; OnDestroy logs an
        /// error when it is above 2 seconds.
        /// </summary>
        private float gameTimeSinceLastSave;
        /// <summary>
        /// Set by QueueExitAfterMapChange and consumed only at the end of MapSceneChangeRoutine.
        /// </summary>
        private bool queuedAutoExit;
        /// <summary>
        /// Buttons holder visibility captured when a conversation starts, so that its end restores
        /// the previous state instead of forcing the buttons on.
        /// </summary>
        private bool buttonsHolderWasActive;

        /// <summary>
        /// Renderers that this class itself disabled when the inventory opened; on close exactly
        /// these are re-enabled and the list is emptied.
        /// </summary>
        private List<Renderer> mapRendererList;
        /// <summary>
        /// Scratch list reused for each root object while renderers are gathered, so it does not
        /// allocate per object.
        /// </summary>
        private List<Renderer> rendererTempList;

        /// <summary>
        /// Coin reward animation prepared by UpdateCoinCounter and run by LoadMapScene one frame
        /// after map setup; it is cleared there whether or not it ran.
        /// </summary>
        private DefaultDelegate updateCoinCounterDelegate;

        /// <summary>
        /// The setter switches four things together: the menu button's click and Escape handlers,
        /// the map camera's physics raycaster that turns world clicks into events, and the
        /// interactability of the buttons canvas group.
        /// </summary>
        public bool EnableInputs
        {
            get { return _enableInputs; }
            set
            {
                _enableInputs = value;
                menuButton.GetComponent<OpenMenu>().enabled = value;
                menuButton.GetComponent<ClickOnEsc>().enabled = value;
                // Before the first map is loaded there is no map camera, so only the UI parts are
                // switched.
                if (currentMap != null && currentMap.MapCamera != null)
                {
                    PhysicsRaycaster physRaycaster = currentMap.MapCamera.GetComponent<PhysicsRaycaster>();
                    if (physRaycaster != null)
                    {
                        physRaycaster.enabled = value;
                    }
                }
                buttonsHolder.GetComponent<CanvasGroup>().interactable = value;
            }
        }

        /// <summary>
        /// Return true if the adventure map is (or should be) the level selector in the current game context
        /// </summary>
        /// <returns></returns>
        public static bool IsPlayingAdventureMap()
        {
            // The global level selector setting decides first; failing that, a per-player progress
            // setting is read with a default of false, and with no current player the result is
            // false.
            if (GameSettings.levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP)
            {
                return true;
            }
            if (PlayerHandler.CurrentPlayer != null)
            {
                if (PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.adventureMapEnabledSetting, false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Level cheats are refused while a conversation system exists and is enabled, and allowed
        /// otherwise.
        /// </summary>
        protected internal override bool AllowLevelsCheat()
        {
            if (ConversationSystem.HasInstance && ConversationSystem.Instance.enabled)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the debug commands up among the persistent object's children on every call, and
        /// does nothing when none are found.
        /// </summary>
        public void ToggleFPS()
        {
            Graphogame.debug.DebugCommands debugCommands = Game.PersistentObject.GetComponentInChildrenRecursive<Graphogame.debug.DebugCommands>();
            if (debugCommands != null)
            {
                debugCommands.ToggleFPSMeter();
            }
        }

        /// <summary>
        /// The static flags are reset here because static fields outlive the scene, so values left
        /// by an earlier selector would otherwise carry over.
        /// </summary>
        private void Awake()
        {
            _instance = this;
            AvatarWarping = false;
            AvatarAnimationAudio.GiantMode = false;
            MapSceneIsChanging = false;
            Game.Instance.PauseEvent += OnPause;
            // The layer index becomes a single-bit mask; for example, layer 8 gives 1 << 8 = 256.
            terrainLayer = 1 << LayerMask.NameToLayer("Terrain");

            if (MapQuest.IsMapQuestActive)
            {
                Debug.LogError("Map quest should not be active at this point!");
            }

            // Only logs the list of available map scenes for diagnosis; nothing below depends on
            // it.
            if (mapScenes != null)
            {
                var availableMapScenes = mapScenes.AllSceneAssets;
                if (availableMapScenes != null && availableMapScenes.Count > 0)
                {
                    System.Text.StringBuilder msg = new System.Text.StringBuilder();
                    msg.Append("<color=cyan>Available map scenes:</color> ");
                    foreach (SceneField item in availableMapScenes)
                    {
                        msg.Append((string)item);
                        msg.Append(", ");
                    }
                    Debug.Log(msg.ToString());
                }
            }

            inventory.CardChangedListeners += HandleCardChanged;
            inventory.CardActivatedListeners += HandleCardActivated;

            // Opening or closing the inventory hides or shows the 3D map through
            // InventoryOpenedOrClosed.
            inventoryActivator.InventoryOpenedListeners += () => InventoryOpenedOrClosed(true);
            inventoryActivator.InventoryClosedListeners += () => InventoryOpenedOrClosed(false);

            // The fill starts at 0, the value a zoom-in ends on and ZoomOutFrom starts from, so
            // the first load shows the same fill state that LoadMapScene later animates away.
            zoomFill.Zoom = 0;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);

            coinCounter.CanAnimate = false; // Don't animate badge
            loadingIcon.SetActive(true);

            // At Awake currentSceneName is still empty, so Load takes the restore-from-saved-state
            // branch.
            Load(); // Go to the last map scene that was active
            
            // The debug buttons follow the cheats flag now and on every later toggle.
            if (debugButtons != null)
            {
                debugButtons.SetActive(Ekapeli.CheatsEnabled);
                Ekapeli.cheatsToggledListener += OnCheatsToggled;
            }

            // OnEscapePressed reports whether it used the key press, which it does only during a
            // cancellable zoom.
            GInput.OnEscapePressedEvent += OnEscapePressed;
        }

        /// <summary>
        /// The menu, conversation and quest subscriptions are made here, after base.Start, and each
        /// is removed again in OnDestroy.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            MenuManager.Instance.OnEnteringMenusListener += OnEnterMenus;

            if (ConversationSystem.HasInstance)
            {
                ConversationSystem.Instance.conversationStartCallback += OnConversationStarted;
                ConversationSystem.Instance.conversationEndCallback += OnConversationEnded;
            }
            MapQuest.OnQuestStarted += OnQuestStarted;
            MapQuest.OnQuestEnded += OnQuestEnded;
        }

        #region Card use

        /// <summary>
        /// Only MAP cards are played here; the inventory is closed first so that the card animation
        /// plays over the visible map.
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
        /// The selected card can be chosen only when it is non-null, usable, and a MAP or INVENTORY
        /// card; any other case turns selecting off.
        /// </summary>
        private void HandleCardChanged(Card card)
        {
            var canSelect = false;
            if (card != null && card.CanUse())
            {
                canSelect = card.Category == CardCategory.MAP || card.Category == CardCategory.INVENTORY;
            }
            inventory.selectedCard.EnableSelecting = canSelect;
        }

        /// <summary>
        /// Plays a card: after an optional delay (queued cards use 1 second), a clone spins on
        /// screen while inputs are off, then inputs come back unless the card's map behaviour asks
        /// to keep them disabled, and avatar buttons are refreshed.
        /// </summary>
        private IEnumerator UseCard(Card card, float delay = 0f)
        {
            if (Game.IsDebugBuild)
            {
                Debug.Log("Card \"" + card.name + "\" is to be used");
            }

            if (delay > 0) 
            {
                yield return new WaitForSeconds(delay);
            }

            spinningMapCard.gameObject.SetActive(true);
            // A clone is animated so that the inventory's own card object is left untouched;
            // parenting with false keeps the clone's local transform under the spinning card.
            spinningMapCard.Card = Instantiate(card);
            spinningMapCard.Card.transform.SetParent(spinningMapCard.transform, false);

            if (cardUseAudio != null)
            {
                SoundEngine.Instance.Play(cardUseAudio);
            }

            EnableInputs = false;
            yield return StartCoroutine(spinningMapCard.PlayCard());
            // PlayCard may already have removed the clone, hence the null check before destroying
            // it.
            if (spinningMapCard.Card != null)
            {
                Destroy(spinningMapCard.Card.gameObject);
                spinningMapCard.Card = null;
            }
            // Cards without a BaseMapCardBehaviour always get inputs back; only a map behaviour
            // with keepInputsDisabled set leaves them off.
            BaseMapCardBehaviour behaviour = card.CardBehaviour as BaseMapCardBehaviour;
            if (behaviour != null)
            {
                if (!behaviour.keepInputsDisabled)
                {
                    EnableInputs = true;
                }
            }
            else
            {
                EnableInputs = true;
            }

            AvatarButtonManager.UpdateButtonsAvailability();
        }

        #endregion Card use

        #region Shop cards

        /// <summary>
        /// Only logs the card and opens the shop choice dialog; the card itself is not consumed
        /// here.
        /// </summary>
        public void UseShopCard(Card shopCard)
        {
            Debug.Log("Using shop card " + shopCard);
            chooseShopDialog.SetActive(true);
        }

        #endregion Shop cards

        #region Avatar scaling

        /// <summary>
        /// Giant mode turns on only when the whole body grows on all three axes: (2,2,2) on WHOLE
        /// gives true, while (2,1,2) on WHOLE or (2,2,2) on another part gives false; the method
        /// always returns true, so scaling is always allowed.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("OnAvatarScale: " + scaleMul + ", body part: " + bodyPart);
            }

            AvatarAnimationAudio.GiantMode =
                bodyPart == AvatarBodyPart.Avatar
             && scaleMul.x > 1
             && scaleMul.y > 1
             && scaleMul.z > 1;

            // The revert button shows a sprite matching the scaled part and factor, and stays
            // visible until OnAvatarScaleFinished hides it.
            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.GetComponent<RevertAvatarScale>().SelectScalerSprite(bodyPart, scaleMul);
                revertAvatarScaleButton.SetActive(true);
            }

            return true; // Allow map to scale the avatar
        }

        /// <summary>
        /// Ends giant mode whatever scale was used and hides the revert button.
        /// </summary>
        public override void OnAvatarScaleFinished()
        {
            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("OnAvatarScaleFinished");
            }

            AvatarAnimationAudio.GiantMode = false;

            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.SetActive(false);
            }
        }

        #endregion Avatar scaling

        #region Card helpers

        /// <summary>
        /// Returns true if the card should not be used by this level selector, for example map controlling cards that shouldn't work within the adventure map. The blacklisting is done usually because the card uses some AnimationController parameters which don't exists in the adventure map, or some minigame logic is used by the card.
        /// </summary>
        /// <param name="cardID"></param>
        /// <returns></returns>
        public static bool IsCardBlacklisted(int cardID)
        {
            // Returns true only for ids listed in BLACKLISTED_CARD_IDS; any other id, including 0,
            // gives false.
            foreach (var id in BLACKLISTED_CARD_IDS)
            {
                if (cardID == id)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Card helpers

        private void OnCheatsToggled(bool cheatsOn)
        {
            if (debugButtons != null)
            {
                debugButtons.SetActive(cheatsOn);
            }
        }

        /// <summary>
        /// The previous visibility is captured before hiding, so OnConversationEnded restores it
        /// instead of turning the buttons on.
        /// </summary>
        private void OnConversationStarted()
        {
            buttonsHolderWasActive = buttonsHolder.activeSelf;
            if (buttonsHolder != null)
            {
                buttonsHolder.SetActive(false);
            }
        }

        private void OnConversationEnded()
        {
            if (buttonsHolder != null)
            {
                buttonsHolder.SetActive(buttonsHolderWasActive);
            }
        }

        /// <summary>
        /// Only cutscene quests hide the buttons and coin counter; OnQuestEnded turns both on again
        /// for cutscenes without checking their earlier state.
        /// </summary>
        private void OnQuestStarted(bool isCutscene)
        {
            if (isCutscene && buttonsHolder != null)
            {
                buttonsHolder.SetActive(false);
            }
            if (isCutscene && coinCounter != null)
            {
                coinCounter.gameObject.SetActive(false);
            }
        }

        private void OnQuestEnded(bool isCutscene)
        {
            if (isCutscene && buttonsHolder != null)
            {
                buttonsHolder.SetActive(true);
            }
            if (isCutscene && coinCounter != null)
            {
                coinCounter.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Consumes Escape only while a cancellable zoom runs: the tween and its callback are
        /// dropped, so the scene change or level start never happens, and inputs that ZoomAndInvoke
        /// turned off are restored.
        /// </summary>
        private bool OnEscapePressed()
        {
            if (zoomTweenID != 0 && allowZoomCancel)
            {
                if (Game.IsDebugBuild)
                {
                    print("<color=orange>CANCEL MAP ZOOM</color>");
                }
                CancelZoom();
                EnableInputs = true;
                return true;
            }

            return false;
        }

        private void OnEnterMenus(GameObject lastMenu)
        {
        }

        /// <summary>
        /// Warns if progress went unsaved for over 2 seconds, unless the game is exiting or a map
        /// quest is active (Save skips quests anyway); it then stops the zoom and every tween so no
        /// deferred callback fires after destruction, unpauses, unsubscribes and frees the shared
        /// adventure state.
        /// </summary>
        void OnDestroy()
        {
            if (!Game.Exited && gameTimeSinceLastSave > 2f && !MapQuest.IsMapQuestActive)
            {
                Debug.LogError("Adventure state not saved when leaving level selector! Consider using Save() or SaveAndChangeScene()");
            }
            MapQuest.OnLevelSelectorExit();
            CancelZoom();
            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopAllTweens(false);
            }
            // Clears the system pause so that the next module does not start paused.
            Game.SetPaused(false, PauseCause.SYSTEM);
            if (ConversationSystem.HasInstance)
            {
                ConversationSystem.Instance.conversationStartCallback -= OnConversationStarted;
                ConversationSystem.Instance.conversationEndCallback -= OnConversationEnded;
            }
            MapQuest.OnQuestStarted -= OnQuestStarted;
            MapQuest.OnQuestEnded -= OnQuestEnded;
            _instance = null;
            AdventureState.FreeInstanceMemory();
            if (Game.Instance != null)
            {
                Game.Instance.PauseEvent -= OnPause;
            }
            GInput.OnEscapePressedEvent -= OnEscapePressed;
            MenuManager.Instance.OnEnteringMenusListener -= OnEnterMenus;
            Ekapeli.cheatsToggledListener -= OnCheatsToggled;
        }

        /// <summary>
        /// Saves only when pausing, not when resuming.
        /// </summary>
        private void OnPause(bool pauseValue, PauseCause cause)
        {
            if (pauseValue)
            {
                Save();
            }
        }

        /// <summary>
        /// Saves before the base exit runs, so map progress is written before the module goes away.
        /// </summary>
        public override bool ExitModule()
        {
            Save();
            return base.ExitModule();
        }

        /// <summary>
        /// Save the state and change scene (with zooming if zoomTransition is true)
        /// </summary>
        public void SaveAndChangeScene(SceneName scene, bool allowCancel, bool zoomTransition = false, Vector3 zoomTarget = default(Vector3))
        {
            // With a zoom, both the save and the module switch wait for the tween to finish, and a
            // cancel (when allowed) skips both; without a zoom they happen at once.
            if (zoomTransition)
            {
                ZoomAndInvoke(zoomTarget, () =>
                {
                    Save();
                    Game.Instance.ActivateModule(scene);
                },
                allowCancel);
            }
            else
            {
                Save();                
                Game.Instance.ActivateModule(scene);
            }
        }

        /// <summary>
        /// A null level throws before any zoom starts; the zoom toward the node is always
        /// cancellable with Escape.
        /// </summary>
        public void StartLevelNode(GameLevel level, MapLevelNode levelNode)
        {
            if (level == null)
            {
                throw new System.ArgumentNullException("level");
            }

            ZoomAndInvoke(levelNode.transform.position, () =>
            {
                // WillStartLevel runs before Save so that the saved state already records the
                // level being started.
                AdventureState.Instance.WillStartLevel(level, levelNode);
                Save();
                ErrorLog.LogWithoutConsole("Starting level " + level.FullName);
                if (!GameHandler.Instance.StartLevel(level))
                {
                    // If the level cannot be started, the error dialog's callback reopens the
                    // level selector instead of leaving the map covered by the zoom fill.
                    MenuManager.Instance.ShowErrorDialog("Error", "Failed to start level " + level.FullName, () =>
                    {
                        StartLevelSelector(); // Back to the map if starting the level didn't work!
                    });
                }
            },
            true);
        }

        /// <summary>
        /// Does nothing while the player's progress marks a queued map level, unless forced;
        /// forcing first removes that mark and then rebuilds the levels.
        /// </summary>
        internal override void RecreateNextPlayLevels(bool forceRecreate = false)
        {
            if (!forceRecreate && PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.MapHasQueuedLevel, false))
            {
                return;
            }
            if (forceRecreate)
            {
                // Remove the queued level setting, may be true on disc.
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
            }
            AdventureState.Instance.RecreateNextPlayLevels();
        }

        /// <summary>
        /// Ignored during a zoom; stepping forward through history is tried first, and only when it
        /// fails is the next scene in list order picked and appended to history, all before the
        /// zoom starts.
        /// </summary>
        public void GotoNextMap(Vector3 zoomTarget, AudioClip customSound = null)
        {
            if (IsZoomInProgress()) return;

            // First check if there's map in history, when previously going back (right map card)
            bool isMapHistoryMap = AdventureState.Instance.TravelMapHistory(1);
            string newMap = null;
            if (isMapHistoryMap)
            {
                newMap = AdventureState.Instance.CurrentMap;
            }
            else
            {
                newMap = ChooseNextMap();
                AdventureState.Instance.AddMapToHistory(newMap);
            }

            MapSceneIsChanging = true;
            ZoomAndInvoke(zoomTarget, () =>
            {
                Save();
                ChangeMapScene(newMap);
            },
            false, 0.75f, customSound);
        }

        /// <summary>
        /// Does nothing, not even set MapSceneIsChanging, when there is no earlier map in history.
        /// </summary>
        public void GotoPreviousMap(Vector3 zoomTarget, AudioClip customSound = null)
        {
            if (IsZoomInProgress()) return;

            bool success = AdventureState.Instance.TravelMapHistory(-1);
            if (success)
            {
                MapSceneIsChanging = true;
                ZoomAndInvoke(zoomTarget, () =>
                {
                    Save();
                    ChangeMapScene(AdventureState.Instance.CurrentMap);
                },
                false, 0.75f, customSound);
            }
        }

        /// <summary>
        /// The map override is set inside the callback, so no state changes until the zoom
        /// completes.
        /// </summary>
        public void GotoMap(string mapName, Vector3 zoomTarget, AudioClip customSound = null)
        {
            if (IsZoomInProgress()) return;
            MapSceneIsChanging = true;
            ZoomAndInvoke(zoomTarget, () =>
            {
                AdventureState.Instance.CurrentMapOverride = mapName;
                Save();
                ChangeMapScene(mapName);
            },
            false, 0.75f, customSound);
        }

        /// <summary>
        /// Skipped while a map quest is active, so quest-time changes are never written; a failure
        /// is logged and swallowed, and gameTimeSinceLastSave is then not reset.
        /// </summary>
        public void Save()
        {
            if (MapQuest.IsMapQuestActive)
            {
                return;
            }

            try
            {
                AdventureState.Instance.SaveState();
                if (currentMap != null)
                {
                    currentMap.SaveContent();
                    ErrorLog.LogWithoutConsole("Map state saved");
                }
                gameTimeSinceLastSave = 0;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Failed to save state: " + ex);
            }
        }

        /// <summary>
        /// Load the last recorded map state / scene (or a random scene)
        /// </summary>
        public void Load()
        {
            // A map already loaded is reloaded through MapSceneChangeRoutine, which unloads it
            // first; otherwise the saved state is read, and an empty saved map name or one missing
            // from mapScenes resets the state to the first listed scene.
            gameTimeSinceLastSave = 0;
            if (!string.IsNullOrEmpty(currentSceneName))
            {
                StartCoroutine(MapSceneChangeRoutine(currentSceneName));
            }
            else //Else load last state
            {
                AdventureState.LoadState();
                string mapName = AdventureState.Instance.CurrentMap;

                if (string.IsNullOrEmpty(mapName) || !mapScenes.HasScene(mapName))
                {
                    AdventureState.Instance.Init();
                    mapName = mapScenes.SceneAssets[0];
                    AdventureState.Instance.AddMapToHistory(mapName);
                }

                StartCoroutine(LoadMapScene(mapName));
            }
        }

        /// <summary>
        /// Progress is deleted only if the player confirms, after which the adventure map module is
        /// activated again from scratch.
        /// </summary>
        public void ResetMap()
        {
            MenuManager.Instance.ShowConfirmDialog("Reset map progress", "Are you sure you want to reset map progress (all maps, quests, etc.)?", (reset) =>
            {
                if (reset)
                {
                    AdventureState.Instance.DeleteState();
                    Game.Instance.ActivateModule(SceneName.AdventureMapLevelSelector, true);
                }
            });
        }

        /// <summary>
        /// Picks the scene after the current one, wrapping around: with [A, B, C], current B gives
        /// index 1 and (1 + 1) % 3 = 2, so C; current C gives A; an unmatched name leaves the index
        /// at -1, so (-1 + 1) % 3 = 0 picks A. Matching is case-insensitive and stops at the first
        /// hit, and mapScenes must list at least one scene.
        /// </summary>
        private string ChooseNextMap()
        {
            List<string> availableMapScenePath = new List<string>();
            int currentSceneIndex = -1;
            for (int i = 0; i < mapScenes.SceneAssets.Count; i++)
            {
                string mapScenePath = mapScenes.SceneAssets[i];
                availableMapScenePath.Add(mapScenePath);
                if (currentSceneIndex < 0 && mapScenePath.EqualsIgnoreCase(currentSceneName))
                {
                    currentSceneIndex = i;
                }
            }

            return availableMapScenePath[(currentSceneIndex + 1) % availableMapScenePath.Count];
        }

        /// <summary>
        /// Refuses a scene that is already loaded, which is why a map change unloads the old scene
        /// before calling this.
        /// </summary>
        private IEnumerator LoadMapScene(string mapSceneName)
        {
            if (SceneManager.GetSceneByName(mapSceneName).IsValidAndLoaded())
            {
                Debug.LogError("Map scene " + mapSceneName + " is already loaded!");
                yield break;
            }

            LightmapSettings.lightProbes = null; //Remove lighting settings from previous scene to avoid an exception

            // The selector's own audio listener is on only during the async load and is turned off
            // again once the map scene is confirmed loaded.
            audioListener.gameObject.SetActive(true);

            EnableInputs = false;
            // Additive mode keeps the selector's scene and UI alive next to the map.
            yield return SceneManager.LoadSceneAsync(mapSceneName, LoadSceneMode.Additive);

            currentSceneName = mapSceneName;

            var theMapScene = SceneManager.GetSceneByName(mapSceneName);
            // A scene that did not load is replaced by a random other map, which is added to
            // history and loaded by a fresh coroutine, and this one stops.
            if (!theMapScene.IsValidAndLoaded())
            {
                Debug.LogError("Map scene " + mapSceneName + " couldn't be loaded!");
                string randomMap = GetRandomMapName();
                AdventureState.Instance.AddMapToHistory(randomMap); // Should trigger the next load, use null to just reload the map
                StartCoroutine(LoadMapScene(randomMap));
                yield break;
            }

            audioListener.gameObject.SetActive(false);
            // Rendering moves to the loading camera until the map's MainCamera is enabled further
            // down.
            Camera.main.enabled = false;
            loadingCamera.SetActive(true);

            // Making the map the active scene means lighting comes from it and objects created
            // afterwards, such as the pet, are placed in it.
            SceneManager.SetActiveScene(theMapScene);
            EnableInputs = false;

            if (!inventoryActivator.FindModuleAvatar())
            {
                Debug.LogError("Didn't find avatar from the AdventureMap " + mapSceneName);
            }

            var map = AdventureMap.Instance;
            currentMap = map;
            // SaveName must be set before LoadContent so that the saved content of this map
            // instance is read.
            currentMap.SaveName = AdventureState.Instance.CurrentMapInstance;
            bool mapWasLoaded = false;
            try
            {
                // A false result or an exception both leave mapWasLoaded false, which makes
                // InitializeMap run below.
                bool contentWasLoaded = map.LoadContent();
                mapWasLoaded = contentWasLoaded;
                if (contentWasLoaded)
                {
                    ErrorLog.LogWithoutConsole("Map state loaded");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Failed to load map state: " + ex);
            }
            // The navigator is activated before InitializeMap, which the comment below ties to
            // keeping the avatar on the ground.
            AvatarNavigator.Instance.gameObject.SetActive(true);

            if (!mapWasLoaded)
            {
                map.InitializeMap(); //Error: Without this setting we would become warped away from the ground!
            }

            // Wait for all objects to wake up
            yield return null;

            // Cleared after one frame, once objects in the new scene have woken up.
            MapSceneIsChanging = false;

            HandlePlayerPet();

            //After new scene is loaded handle the last played level, if any
            LastFinishedLevelInfo levelPlayedInfo = GameHandler.Instance.UseLastFinishedLevelInfo();
            Transform levelPlayed;
            // The last finished level's info is taken from the game handler; if the map accepts
            // it, the coin reward is prepared and the new state is saved at once.
            if (AdventureState.Instance.HandleLevelPlayed(levelPlayedInfo, map, out levelPlayed))
            {
                UpdateCoinCounter(levelPlayed);
                Save();
            }

            // A timed avatar scaler in the new scene is pointed at the navigator's object.
            TimedAvatarScaler timedAvatarScaler = FindObjectOfType<TimedAvatarScaler>();
            if (timedAvatarScaler != null)
            {
                timedAvatarScaler.SetAvatar(AvatarNavigator.Instance.gameObject);
            }

            // The map scene must contain a camera tagged MainCamera; enabling it is what ends the
            // loading camera view.
            GameObject mainCameraObj = GameObject.FindGameObjectWithTag("MainCamera");
            if (mainCameraObj == null)
            {
                Debug.LogError("Map scene should include camera tagged with MainCamera! (Use the 'Map Camera' prefab.)");
            }
            else
            {
                // Start rendering the map camera.
                mainCameraObj.GetComponent<Camera>().enabled = true;
                // Hide the loading camera.
                loadingCamera.SetActive(false);
            }

            MapCamera mapCamera = mainCameraObj.GetComponent<MapCamera>();
            FollowTransform followTransform = mainCameraObj.GetComponent<FollowTransform>();
            // The follow position is updated now so that the camera is already placed when
            // ZoomOutFrom projects the zoom origin through it.
            if (followTransform != null)
            {
                followTransform.UpdatePosition();
            }

            loadingIcon.SetActive(false);
            // Inputs come back before the zoom-out starts, because ZoomOutFrom does not block
            // them.
            EnableInputs = true;            

            // The zoom-out starts at the avatar, unless the map camera cannot see the avatar and
            // the camera has a zoom point; only then does it start at that point.
            if (mapCamera == null)
            {
                ZoomOutFrom(AvatarNavigator.Instance.transform.position);
            }
            else
            {
                Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;
                if (!CameraFrustumPlanes.IsPointVisibleInViewPort(mapCamera.GetComponent<Camera>(), avatarPosition)
                    && mapCamera.cameraZoomPoint != null)
                {
                    ZoomOutFrom(mapCamera.cameraZoomPoint.position);
                }
                else
                {
                    ZoomOutFrom(avatarPosition);
                }
            }
            // Map events get whether saved content was loaded, so a freshly initialized map can
            // tell itself apart from a restored one.
            currentMap.CallMapEvents(mapWasLoaded);

            // An active camera volume makes the camera snap to its targets; otherwise, maps set to
            // zoom in on entry get an orbit distance of 50.
            if (mapCamera != null)
            {
                if (MapCameraVolume.ActiveCameraVolume != null)
                {
                    mapCamera.SnapToTargetValues();
                }
                else if (currentMap.zoomInWhenEntering)
                {
                    mapCamera.OverrideOrbitDistance(50f);
                }
            }

            yield return null; // Wait for all start functions

            // Outside a quest the prepared coin animation runs now; during a quest, the counter is
            // set straight to the stored count and no animation plays.
            if (!MapQuest.IsMapQuestActive && updateCoinCounterDelegate != null)
            {
                updateCoinCounterDelegate();
            }
            else if (MapQuest.IsMapQuestActive)
            {
                coinCounter.CoinCount = AdventureState.Instance.LastCoinCount;
            }
            updateCoinCounterDelegate = null;

            // The queued card is cleared before it is used so it cannot be replayed, and the wait
            // on UseCard means a map change, including its queued auto-exit, finishes only after
            // the card has played.
            if (MapScreen.UseCardQueue != null)
            {
                Card queuedCard = MapScreen.UseCardQueue;
                MapScreen.UseCardQueue = null;
                yield return StartCoroutine(UseCard(queuedCard, 1f));
            }

        }

        /// <summary>
        /// The reward is the change since the last visit: stored 40 and progress 55 give 15 coins,
        /// animated from 40 and flying from the level (or from the avatar if there is no level
        /// transform) to the avatar; a drop from 55 to 50 also animates, with -5.
        /// </summary>
        private void UpdateCoinCounter(Transform levelTransform)
        {
            int coinsReceived = PlayerHandler.CurrentPlayer.progress.CoinCount - AdventureState.Instance.LastCoinCount;
            if (coinsReceived != 0)
            {
                int startCoins = AdventureState.Instance.LastCoinCount;
                updateCoinCounterDelegate = delegate() {
                    Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;
                    Vector3 levelPosition = levelTransform == null ? avatarPosition : levelTransform.position;
                    collectibleRewards.SpawnCollectibles(startCoins, coinsReceived, levelPosition, avatarPosition, 1f);
                };
            }
            else
            {
                updateCoinCounterDelegate = null;
            }

            // The stored count is updated even when nothing changed, so the same coins are never
            // counted twice.
            AdventureState.Instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        /// <summary>
        /// Saves before switching to the level selector module so that map progress survives the
        /// cheat.
        /// </summary>
        protected internal override void ProcessLevelCheat()
        {
            Save();
            Game.Instance.ActivateModule(SceneName.LevelSelector);
        }

        /// <summary>
        /// The current scene is dropped from the options before the pick: with [A, B, C] and
        /// current B, A and C are equally likely, since the integer Random.Range excludes its upper
        /// bound.
        /// </summary>
        public string GetRandomMapName()
        {
            List<string> options = new List<string>();
            foreach (SceneField scene in mapScenes.SceneAssets)
            {
                options.Add(scene);
            }

            if (!string.IsNullOrEmpty(currentSceneName) && options.Count > 1)
            {
                options.Remove(currentSceneName); //Decrease chance of going to the same map as before (unless there's just one map)
            }

            return options[Random.Range(0, options.Count)];
        }

        /// <summary>
        /// Starts the unload and load sequence; callers normally save first, as the zoom callbacks
        /// do.
        /// </summary>
        public void ChangeMapScene(string sceneName)
        {
            Debug.Log("<color=orange>Loading map scene</color> " + sceneName);
            StartCoroutine(MapSceneChangeRoutine(sceneName));
        }

        /// <summary>
        /// The old scene handle is taken before anything loads, and the unload finishes before the
        /// load starts, so two maps never coexist and reloading the same map passes LoadMapScene's
        /// already-loaded check.
        /// </summary>
        private IEnumerator MapSceneChangeRoutine(string mapName)
        {
            Camera.main.enabled = false;
            loadingCamera.SetActive(true);

            // Any level creation still queued for the old map is cancelled before that map is torn
            // down.
            AdventureState.Instance.CancelQueuedLevelCreation();
            MapSceneIsChanging = true;
            var theMapScene = SceneManager.GetSceneByName(currentSceneName);
            loadingIcon.SetActive(true);

            // Reward collectibles from the old map are reset before its scene goes away.
            if (collectibleRewards != null)
            {
                collectibleRewards.ResetCollectibles();
            }

            yield return SceneManager.UnloadSceneAsync(theMapScene);
            yield return LoadMapScene(mapName);

            MapSceneIsChanging = false;

            // A queued auto-exit fires only here, after the new map and any queued card are done.
            CheckQueuedAutoExit();
        }

        /// <summary>
        /// Covers the screen with the zoom fill centred on the target, tweening Zoom from 6 to 0
        /// over the duration (0.75 seconds by default), and then runs the stored callback; inputs
        /// are turned off and are not restored here.
        /// </summary>
        private void ZoomAndInvoke(Vector3 zoomTarget, DefaultDelegate callback, bool allowCancel, float duration = 0.75f, AudioClip customSound = null)
        {
            allowZoomCancel = allowCancel;
            zoomCallback = callback;

            if (zoomTweenID != 0)
            {
                GoKitLite.instance.stopTween(zoomTweenID);
            }

            var sound = zoomSound;
            if (customSound != null)
            {
                sound = customSound;
            }
            if (sound != null)
            {
                if (zoomPlayingSound != null)
                {
                    if (zoomPlayingSound.isPlaying)
                    {
                        zoomPlayingSound.Stop();
                    }
                }
                // The default zoom sound is passed 0.75 as the second argument and a custom sound
                // 1.
                zoomPlayingSound = SoundEngine.Instance.Play(sound, sound == zoomSound? 0.75f : 1f);
            }

            EnableInputs = false;
            zoomFill.Zoom = 6;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);

            // The target is mapped from world space to the map camera's viewport and then into
            // GUI-camera world space, keeping the wrapper's own z; a target in the middle of the
            // map view gives viewport (0.5, 0.5) and puts the wrapper at the GUI centre.
            Vector3 wrapperPos = currentMap.MapCamera.WorldToViewportPoint(zoomTarget);
            wrapperPos = guiCamera.ViewportToWorldPoint(wrapperPos);
            zoomFill.Wrapper.position = new Vector3(wrapperPos.x, wrapperPos.y, zoomFill.Wrapper.position.z);

            GoKitLite.Tween animation = GoKitLite.instance.propertyTween(new FloatTweenProperty(zoomFill, "Zoom", 0), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            zoomTweenID = animation.getId();
            // The callback runs before zoomTweenID is cleared, so IsZoomInProgress is still true
            // inside it.
            animation.setCompletionHandler((tr) =>
            {
                if (zoomCallback != null)
                {
                    zoomCallback();
                }
                zoomTweenID = 0;
                zoomCallback = null;
            });
        }

        /// <summary>
        /// The reverse of ZoomAndInvoke: Zoom goes from 0 to 6 around the target, cannot be
        /// cancelled, runs no callback, and hides the fill when finished.
        /// </summary>
        private void ZoomOutFrom(Vector3 zoomTarget, float duration = 0.75f)
        {
            allowZoomCancel = false;
            zoomCallback = null;

            if (zoomTweenID != 0)
            {
                GoKitLite.instance.stopTween(zoomTweenID);
            }

            zoomFill.Zoom = 0;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);

            Vector3 wrapperPos = currentMap.MapCamera.WorldToViewportPoint(zoomTarget);
            wrapperPos = guiCamera.ViewportToWorldPoint(wrapperPos);
            zoomFill.Wrapper.position = new Vector3(wrapperPos.x, wrapperPos.y, zoomFill.Wrapper.position.z);
            
            GoKitLite.Tween animation = GoKitLite.instance.propertyTween(new FloatTweenProperty(zoomFill, "Zoom", 6), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            zoomTweenID = animation.getId();
            animation.setCompletionHandler((tr) =>
            {
                zoomTweenID = 0;
                zoomFill.gameObject.SetActive(false);
                zoomFill.Wrapper.gameObject.SetActive(false);
            });
        }

        public bool IsZoomInProgress()
        {
            return zoomTweenID != 0;
        }

        /// <summary>
        /// Tween state is touched only when a zoom is running, but a playing zoom sound is stopped
        /// in either case; the GoKitLite instance check matters because OnDestroy also calls this.
        /// </summary>
        private void CancelZoom()
        {
            if (zoomTweenID != 0)
            {
                if (GoKitLite.HasInstance)
                {
                    GoKitLite.instance.stopTween(zoomTweenID);
                }

                zoomTweenID = 0;
                zoomCallback = null;

                if (zoomFill != null)
                {
                    if (zoomFill.HasWrapper)
                    {
                        zoomFill.Wrapper.gameObject.SetActive(false);
                    }
                    zoomFill.gameObject.SetActive(false);
                }
            }

            if (zoomPlayingSound != null)
            {
                if (zoomPlayingSound.isPlaying)
                {
                    zoomPlayingSound.Stop();
                }
            }
        }

        /// <summary>
        /// A complete path uses the walkable colour and a partial path the partly walkable colour,
        /// both on the normal emitter; any other status uses the non-walkable colour and the
        /// unpassable emitter.
        /// </summary>
        public void VisualizeClick(Vector3 worldPos, UnityEngine.AI.NavMeshPathStatus pathStatus)
        {
            ParticleSystem ef = clickEffectEmitter;
            Color color;
            if (pathStatus == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                color = walkableEffectColor;
            else if (pathStatus == UnityEngine.AI.NavMeshPathStatus.PathPartial)
                color = partiallyWalkableEffectColor;
            else
            {
                color = nonWalkableEffectColor;
                ef = unpassableClickEffectEmitter;
            }

            if (ef != null)
            {
                Vector3 normal = Vector3.up;
                int placementInfo;
                // Placement is searched from one unit above the click and overwrites worldPos and
                // normal; the green or red debug line only shows whether terrain was found.
                if (PlaceOnTerrain.GetTerrainPlacement(worldPos + Vector3.up, out worldPos, out normal, out placementInfo, terrainLayer, 0.05f))
                {
                    Debug.DrawLine(worldPos, worldPos + normal * 3, Color.green, 1);
                }
                else
                {
                    Debug.DrawLine(worldPos, worldPos + normal * 3, Color.red, 1);
                }
                // One motionless particle is emitted half a unit along the surface normal, using
                // the emitter's constant start size and lifetime.
                ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams();
                ep.position = worldPos + normal * 0.5f;
                ep.velocity = Vector3.zero;
                ep.startSize = ef.main.startSize.constant;
                ep.startLifetime = ef.main.startLifetime.constant;
                ep.startColor = color;
                ef.Emit(ep, 1);
            }
        }

        /// <summary>
        /// Storing the flag here lets other code read AvatarWarping instead of asking the avatar
        /// controller each fixed update.
        /// </summary>
        public void SetAvatarWarping(bool enabled)
        {
            AvatarWarping = enabled;
        }

        internal void ConsumeLevelQueue()
        {
            HandleLevelQueue();
        }

        /// <summary>
        /// Makes the map pet match the player's pet card: card id 0 removes any pet, a missing pet
        /// or one with a different card id is replaced by a new one, and an existing matching pet
        /// is moved back only if it strayed far from the avatar.
        /// </summary>
        internal void HandlePlayerPet(Transform spawnPoint = null)
        {
            int playerPetCardID = PlayerPets.CurrentPlayerPetID;

            if (GlobalQuestVariables.HasInstance)
            {
                // The quest variable reflects pet ownership before any pet object is created or
                // removed.
                GlobalQuestVariables.Instance.SetVar("G_player_has_pet", playerPetCardID != 0 ? "true" : "false", true);
            }

            if (playerPetCardID == 0)
            {
                if (PlayerPet.HasInstance)
                {
                    DynamicMapObject.DestroyDynamic(PlayerPet.Instance.gameObject);
                }
                return;
            }

            // Shift binds tighter than OR, so this is (1 << Walkable area) | 16; if Walkable is
            // area 0, the mask is 1 | 16 = 17.
            int petPlaceAreaMask = 1 << NavMesh.GetAreaFromName("Walkable") | 16;
            if (playerPetCardID != 0)
            {
                if (!PlayerPet.HasInstance || PlayerPet.Instance.PetCardID != playerPetCardID)
                {
                    if (PlayerPet.HasInstance)
                    {
                        DynamicMapObject.DestroyDynamic(PlayerPet.Instance.gameObject);
                    }

                    PetAsset petAsset = PlayerPets.Instance.GetPetAsset(PlayerPets.CurrentPlayerPetAssetID);
                    if (petAsset != null && petAsset.mapPetPrefab != null)
                    {
                        // The new pet carries the card id so that later calls see a match and do
                        // not replace it again.
                        var petObj = Instantiate(petAsset.mapPetPrefab);
                        petObj.GetComponent<PlayerPet>().PetCardID = playerPetCardID;

                        var dynObj = petObj.GetComponent<DynamicMapObject>();
                        if (dynObj != null)
                        {
                            dynObj.prefabPath = "PetAssets/Prefabs/" + petAsset.mapPetPrefab.name;
                        }
                        else
                        {
                            Debug.LogError("Map pet needs to have DynamicMapObject-component!");
                        }

                        Vector3 position;
                        // Without a spawn point, a random point within 6 units of the avatar,
                        // flattened to the avatar's height, is snapped to the NavMesh within 7
                        // units; if no NavMesh point is found, the raw point is used.
                        if (spawnPoint == null)
                        {
                            Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;
                            position = avatarPosition + Random.insideUnitSphere * 6f;
                            position.y = avatarPosition.y;
                            NavMeshHit sampledPosition;
                            if (NavMesh.SamplePosition(position, out sampledPosition, 7f, petPlaceAreaMask))
                            {
                                position = sampledPosition.position;
                            }
                        }
                        else
                        {
                            position = spawnPoint.position;
                        }

                        petObj.transform.position = position;
                    }
                    // A newly spawned pet is already placed, so the distance check below is
                    // skipped.
                    return;
                }
            }
            if (playerPetCardID != 0)
            {
                // Move pet near avatar
                if (PlayerPet.HasInstance)
                {
                    Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;
                    var flatDiff = (avatarPosition - PlayerPet.Instance.transform.position).WithY(0);
                    // Only horizontal distance counts, with squares avoiding a square root: a pet
                    // 20 units away along x and 25 along z gives 400 + 625 = 1025 > 900, so it is
                    // moved.
                    if (flatDiff.sqrMagnitude > 30 * 30)
                    {
                        Vector3 position = avatarPosition + Random.insideUnitSphere * 6f;
                        position.y = avatarPosition.y;
                        NavMeshHit sampledPosition;
                        if (NavMesh.SamplePosition(position, out sampledPosition, 7f, petPlaceAreaMask))
                        {
                            position = sampledPosition.position;
                        }

                        PlayerPet.Instance.transform.position = position;

                        NavMeshAgent agent = PlayerPet.Instance.GetComponentInChildren<NavMeshAgent>();
                        if (agent != null)
                        {
                            // Warping the agent keeps its NavMesh position in step with the new
                            // transform position.
                            agent.Warp(position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the inventory is open, the map camera, avatar navigator and sun light are turned
        /// off and the map's renderers are hidden; on close these come back and the pet is moved
        /// near the avatar.
        /// </summary>
        private void InventoryOpenedOrClosed(bool open)
        {
            if (currentMap != null)
            {
                currentMap.MapCamera.gameObject.SetActive(!open);
                AvatarNavigator.Instance.gameObject.SetActive(!open);
                if (currentMap.sunLight != null)
                {
                    currentMap.sunLight.enabled = !open;
                }
                
                if (open)
                {
                    // Try to disable all visible renderers if it's not already done
                    // This is to avoid any rendering of the 3D scene behind the 2D view overlay
                    if (mapRendererList == null)
                    {
                        mapRendererList = new List<Renderer>(256);
                    }
                    if (rendererTempList == null)
                    {
                        rendererTempList = new List<Renderer>(128);
                    }
                    Scene currentScene = SceneManager.GetSceneByName(currentSceneName);
                    GameObject[] rootObjs = currentScene.GetRootGameObjects();
                    foreach (GameObject rootObject in rootObjs)
                    {
                        // Only root objects without hide flags are searched, and only active,
                        // enabled renderers are kept, so closing the inventory re-enables just
                        // what this code disabled.
                        if (rootObject.hideFlags == HideFlags.None)
                        {
                            rendererTempList.Clear();
                            rootObject.GetComponentsInChildren(false, rendererTempList);
                            for (int i = rendererTempList.Count - 1; i >= 0; i--)
                            {
                                if (!rendererTempList[i].enabled)
                                {
                                    rendererTempList.RemoveAt(i);
                                }
                            }
                            mapRendererList.AddRange(rendererTempList);
                        }
                    }
                    foreach (var renderer in mapRendererList)
                    {
                        renderer.enabled = false;
                    }
                    if (Game.IsDebugBuild)
                    {
                        print(" --- FOUND " + mapRendererList.Count + " map renderers!");
                    }
                }
                else
                {
                    foreach (var renderer in mapRendererList)
                    {
                        // Renderers destroyed while the inventory was open are skipped on close.
                        if (renderer != null && renderer.gameObject != null)
                        {
                            renderer.enabled = true;
                        }
                    }
                    mapRendererList.Clear();
                    rendererTempList.Clear();
                    HandlePlayerPet(); // Pet 'll be moved, it doesn't like the avatar moving away without it teleporting there
                }
            }
        }

        /// <summary>
        /// Counts time in fixed steps, so the OnDestroy save warning measures physics time.
        /// </summary>
        private void FixedUpdate()
        {
            gameTimeSinceLastSave += Time.fixedDeltaTime;
        }

        /// <summary>
        /// The exit waits for the next completed map change, whether it comes from a map switch or
        /// a reload through Load.
        /// </summary>
        public void QueueExitAfterMapChange()
        {
            queuedAutoExit = true;
        }

        /// <summary>
        /// The flag is cleared after ExitPlayer, so one request causes one exit.
        /// </summary>
        private void CheckQueuedAutoExit()
        {
            if (queuedAutoExit)
            {
                Debug.Log("Auto-exiting player now..");
                Ekapeli.EkapeliInstance.ExitPlayer();
                queuedAutoExit = false;
            }
        }
    }
}
