/*
 * Runs a two-screen level selector: a horizontal row of learning-path buttons, and for one chosen
 * path a row of level buttons with stars, locks and reward chests. Start picks the screen from the
 * static currentStreamName, so when this component starts again it reopens the path last shown.
 * InitStreamView and InitLevelView each hide the other screen and rebuild their own, reusing
 * existing child buttons by index before instantiating new ones. AddLevelButtons must run before
 * the chest and next-path checks, because it sets currentStreamPassed and the star totals those
 * checks read. latestStreamButton and latestLevelButton hold the suggested next click that the
 * robot presses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using QuateVia.treasure;
using QuateVia.sound;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Analysis;
using QuateVia.Protobuf.Player;
using TMPro;
using QuateVia.statistics;
using QuateVia.avatar;
using QuateVia.ui;
using QuateVia.encryption;
using QuateVia.pets;
using QuateVia.user;

namespace QuateVia.levelselector.stars
{
    /// <summary>
    /// Level selector for the stars mode; exitButton, levelIcons and _genericModuleChooser are used
    /// here without being declared, so they come from BaseLevelSelector.
    /// </summary>
    public class StarsLevelSelector : BaseLevelSelector
    {
        [Header("StarsLevelSelector")]
        [SerializeField] GameObject backButton = null;
        /// <summary>
        /// Stats panel for one path; while it is open, ExitModule only closes it.
        /// </summary>
        [SerializeField] StreamStats streamStats = null;

        /// <summary>
        /// Inspector groups: one holds the references for the path screen, the other those for the
        /// level screen.
        /// </summary>
        [SerializeField] StreamMembersHolder streamMembers = null;
        [SerializeField] LevelMembersHolder levelMembers = null;

        [SerializeField] GameObject coinCounter = null;
        [SerializeField] GameObject shopButton = null;
        [SerializeField] GameObject stickerBookButton = null;
        /// <summary>
        /// greyOutMaterial goes on locked level icons, fullyPassedLevelMaterial on levels that can
        /// no longer be replayed.
        /// </summary>
        [SerializeField] Material greyOutMaterial = null;
        [SerializeField] Material fullyPassedLevelMaterial = null;

        [SerializeField] TextMeshProUGUI playerNameText = null;
        [SerializeField] GameObject onlinePlayerIndicator = null;
        [SerializeField] PetSpawner petHolder = null;
        [SerializeField] InventoryActivator inventoryActivator = null;

        /// <summary>
        /// Recreated in AddLevelButtons from a seed derived from the path name, then handed to
        /// genericModuleChooser.
        /// </summary>
        System.Random random;

        GameLevels levels;

        /// <summary>
        /// Which screen is showing; ExitModule and the robot branch on it.
        /// </summary>
        StarsLevelSelectorState _state;
        public StarsLevelSelectorState State { get { return _state; } }
        public enum StarsLevelSelectorState{StreamView,LevelView}

        /// <summary>
        /// Static, so its value outlives this component; null means the path screen, a name means
        /// the level screen for that path.
        /// </summary>
        public static string currentStreamName { get; private set; }

        /// <summary>
        /// Filled once in Start; the path screen is always built from this list, in its order.
        /// </summary>
        List<GameLevelStream> streamsCopy;

        // Ui management
        List<StarsLevelButton> levelButtons;

        // ROBOT
        public Button latestStreamButton { get; private set; }
        /// <summary>
        /// Both buttons are reset to null on every rebuild and then set to the button the robot
        /// should press next.
        /// </summary>
        public Button latestLevelButton { get; private set; }

        /// <summary>
        /// True only when AddLevelButtons found no unplayed level in the open path; the next-path
        /// button and every chest need it.
        /// </summary>
        public bool currentStreamPassed { get; private set; }
        /// <summary>
        /// When true, no path or level is locked and no path is picked as the current one.
        /// </summary>
        public bool showAllLevels = false;

        [Serializable]
        class StreamMembersHolder
        {
            public GameObject streamViewObject;
            public Transform streamsPanel;
            public StarsStreamButton streamButtonPrefab;
            public ScrollRect streamsScroll;
            public Gradient streamsColor;
            public PulseAnimationSynched pulse;
        }
        [Serializable]
        class LevelMembersHolder
        {
            public GameObject levelViewObject;
            public TextMeshProUGUI streamNameText;
            public TextMeshProUGUI streamDescriptionText;
            public StarsLevelButton levelButtonPrefab;
            public RectTransform levelButtonsPanel;
            public TextMeshProUGUI starsText;
            public ShopButton shopButtonPrefab;
            public LevelStarsAnimation starsAnimationPrefab;
            public GameObject starModel;
            public PulseAnimationSynched pulse;

            public TreasureChest bronzeChest;
            public TreasureChest silverChest;
            public TreasureChest goldChest;

            public Transform levelsCanvas;
            public Transform cardsParent;
            public GameObject statsButton;
            public GameObject prevStreamButton;
            public GameObject nextStreamButton;

            /// <summary>
            /// Recomputed from zero in AddLevelButtons: maxStars sums every active level,
            /// starsCount only the played and unlocked ones.
            /// </summary>
            [HideInInspector] public int starsCount = 0;
            [HideInInspector] public int maxStars = 0;

            /// <summary>
            /// The path whose levels are shown; CanOpenChest reads its level count.
            /// </summary>
            public GameLevelStream currentStream;
        }


        /// <summary>
        /// Created lazily on first read and kept in the base-class field, so every later call gets
        /// the same StarsGenericModuleChooser.
        /// </summary>
        internal override IGenericModuleChooser genericModuleChooser 
        {
            get
            {
                if (_genericModuleChooser == null)
                {
                    _genericModuleChooser = new StarsGenericModuleChooser();
                }
                return _genericModuleChooser;
            }
        }

        /// <summary>
        /// base.Start runs first, then the screen is chosen, and only after that are the shop,
        /// sticker-book and coin widgets removed according to GameSettings.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Underscores in the stored player name are shown as spaces.
            playerNameText.text = PlayerHandler.CurrentPlayer.playerName.Replace('_', ' ');

            // The online indicator is shown only for users that are not local.
            onlinePlayerIndicator.SetActive(!UserHandler.Instance.CurrentUser.isLocal);

            levels = GameLevels.Instance;
            // Must be set before either screen is built, since InitStreamView walks this list.
            streamsCopy = levels.GetStreamsCopy(false);
            // A path name left over from an earlier visit reopens that path's levels directly.
            if (currentStreamName == null)
            {
                InitStreamView();
            }
            else
            {
                GameLevelStream stream = levels.GetStream(currentStreamName);
                InitLevelView(stream);
            }
            
            // Subscribed on every Start, and the pet is reactivated each time the inventory
            // closes.
            inventoryActivator.InventoryClosedListeners += OnInventoryClosed;

            // Destroyed rather than hidden, so these buttons are gone for the life of this object.
            if (GameSettings.shopSettings.shopSystem == ShopSettings.ShopSystemType.NoShops)
            {
                Destroy(shopButton);
            }

            if (!GameSettings.rewardSettings.useStickerBook)
            {
                Destroy(stickerBookButton);
            }

            // With no default reward the coin counter is only hidden; LoadChest checks the same
            // setting and hides the chests.
            if (GameSettings.rewardSettings.defaultReward == QuateVia.game.Reward.RewardType.None)
            {
                coinCounter.SetActive(false);
            }
        }

        void OnInventoryClosed()
        {
            petHolder.ActivatePet();
        }

        /// <summary>
        /// Builds the path row: the first path not yet passed stays open and every path after it is
        /// locked, and the scroll view is centred on that open path.
        /// </summary>
        void InitStreamView()
        {
            _state = StarsLevelSelectorState.StreamView;
            // Clearing the static name makes the next Start open the path screen too.
            currentStreamName = null;


            backButton.SetActive(false);
            exitButton.SetActive(true);

            ClearLevelsView();
            // The row stays hidden while buttons are rebuilt and is shown again only at the end;
            // the shared pulse is cleared first so glows from the previous build stop pulsing.
            streamMembers.streamViewObject.SetActive(false);
            streamMembers.pulse.Clear();

            // Passed to SetStream as its locked flag before being set, so the first unpassed path
            // is still open and only the ones after it are locked.
            bool streamSelected = false;
            int streamCount = streamsCopy.Count;
            int streamButtonCount = streamMembers.streamsPanel.childCount;
            float closestStream = 0;
            float streamButtonWidth = 0;
            latestStreamButton = null;
            latestLevelButton = null;

            for (int sc = 0; sc < streamCount; sc++)
            {
                GameLevelStream stream = streamsCopy[sc];
                StarsStreamButton streamButton;

                // Existing children are reused by index; only the missing ones are instantiated
                // and parented without keeping world position.
                if (sc < streamButtonCount)
                {
                    streamButton = streamMembers.streamsPanel.GetChild(sc).GetComponent<StarsStreamButton>();
                }
                else
                {
                    streamButton = Instantiate(streamMembers.streamButtonPrefab);
                    streamButton.transform.SetParent(streamMembers.streamsPanel, false);
                }

                // The width is read once, from the first button's LayoutElement, and later used
                // for the layout padding.
                if (streamButtonWidth <= 0)
                {
                    streamButtonWidth = streamButton.GetComponent<LayoutElement>().preferredWidth;
                }

                // Colour runs along the gradient by position: with 5 paths, index 2 gets 2 / 4 =
                // 0.5, and a single path gets 0.
                float streamFraction = streamCount > 1 ? (sc / (float)(streamCount - 1)) : 0;
                streamButton.image.color = streamMembers.streamsColor.Evaluate(streamFraction);
                streamButton.SetStream(stream, streamSelected, streamMembers.pulse, out bool passed);
                // Only the first path SetStream reports as unpassed is chosen; with showAllLevels
                // nothing is chosen, so closestStream stays 0.
                if (!streamSelected && !passed && !showAllLevels)
                {
                    streamSelected = true;
                    closestStream = sc;
                    latestStreamButton = streamButton.button;
                }
            }

            // Buttons left over from a longer earlier list are hidden, not destroyed.
            for (int sc = streamCount; sc < streamButtonCount; sc++)
            {
                streamMembers.streamsPanel.GetChild(sc).gameObject.SetActive(false);
            }

            // With every path passed, or showAllLevels on, the robot gets a random path button;
            // Random.Range with int bounds excludes streamCount.
            if(latestStreamButton == null)
            {
                latestStreamButton = streamMembers.streamsPanel.GetChild(UnityEngine.Random.Range(0, streamCount)).GetComponent<StarsStreamButton>().button;
            }

            streamMembers.streamViewObject.SetActive(true);

            // Runs after the row is shown again, using the button width measured in the loop.
            HorizontalLayoutGroupExtensions.SetAutoPadding(streamMembers.streamsPanel.GetComponent<HorizontalLayoutGroup>(), streamButtonWidth);

            // Normalised scroll to the chosen path: with 4 paths and path 2 chosen, 2 / 3 ≈ 0.67.
            streamMembers.streamsScroll.horizontalNormalizedPosition = streamCount > 1 ? (closestStream) / (streamCount - 1) : 0;
        }

        /// <summary>
        /// Builds the level screen for one path, then shows the next-path button only if the path
        /// is passed and, when streamAdvanceRequirement is above 1, every star-rated level has
        /// enough stars.
        /// </summary>
        void InitLevelView(GameLevelStream stream)
        {
            // Must run before AddLevelButtons: it moves the chests out of levelButtonsPanel, whose
            // children are reused by index as level buttons.
            ClearLevelsView();
            latestStreamButton = null;
            latestLevelButton = null;

            backButton.SetActive(true);
            exitButton.SetActive(false);
            levelMembers.currentStream = stream;
            // Stored in the static name so the same path reopens after Start and so chest ids are
            // built from it.
            currentStreamName = stream.streamName;
            _state = StarsLevelSelectorState.LevelView;
            
            streamMembers.streamViewObject.SetActive(false);
            levelMembers.levelViewObject.SetActive(true);
            levelMembers.statsButton.SetActive(true);
            levelMembers.streamNameText.text = stream.streamName;

            // Sets levelButtons, the star totals and currentStreamPassed, all read by
            // LoadTreasureChests and by the check below.
            AddLevelButtons(stream);
            LoadTreasureChests();

            levelMembers.prevStreamButton.SetActive(true);
            // When the path is not passed, the next-path button stays hidden, as ClearLevelsView
            // left it.
            if (currentStreamPassed)
            {
                // to advance other sreams, all levels must be played (the default value), when the user has a sufficient number of stars
                if (GameSettings.levelSelection.streamAdvanceRequirement <=1 )
                {
                    levelMembers.nextStreamButton.GetComponent<Button>().interactable = true;
                    levelMembers.nextStreamButton.GetComponent<PulseAnimation>().enabled = true;
                    levelMembers.nextStreamButton.SetActive(true);
                }
                else
                {
                    // Levels with at most one possible star and assessment levels are skipped; for
                    // example with a requirement of 2, a level at 1 of 3 stars blocks moving on.
                    bool canContinue = true;
                    StarsLevelButton requiredLevelButton = null;
                    foreach (var levelButton in levelButtons)
                    {
                        LevelStars stars = levelButton.levelStars;
                        // DO NOT change the maximum number of stars to 1, all the simple levels will be skipped
                        if ((stars.maxStars > 1 && levelButton.level.analysisSettings.levelIntention != LevelIntention.ASSESSMENT_LEVEL) && stars.stars < GameSettings.levelSelection.streamAdvanceRequirement)
                        {
                            requiredLevelButton = levelButton;
                            canContinue = false;
                            break;
                        }
                    }
                    if (canContinue)
                    {
                        levelMembers.nextStreamButton.GetComponent<Button>().interactable = true;
                        levelMembers.nextStreamButton.GetComponent<PulseAnimation>().enabled = true;
                        levelMembers.nextStreamButton.SetActive(true);
                    }
                    else
                    {
                        // The button stays visible but cannot be pressed or pulse, and the first
                        // blocking level shows its tutorial arrow if it has one.
                        levelMembers.nextStreamButton.GetComponent<Button>().interactable = false;
                        levelMembers.nextStreamButton.GetComponent<PulseAnimation>().enabled = false;
                        levelMembers.nextStreamButton.SetActive(true);
                        if (requiredLevelButton != null && requiredLevelButton.tutorialArrow != null)
                        {
                            requiredLevelButton.tutorialArrow.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the level screen and its buttons, returns the chests to levelsCanvas and destroys
        /// everything under cardsParent.
        /// </summary>
        void ClearLevelsView()
        {
            levelMembers.statsButton.SetActive(false);
            levelMembers.levelViewObject.SetActive(false);
            levelMembers.pulse.Clear();
            levelMembers.prevStreamButton.SetActive(false);
            levelMembers.nextStreamButton.SetActive(false);

            ResetChest(levelMembers.bronzeChest);
            ResetChest(levelMembers.silverChest);
            ResetChest(levelMembers.goldChest);

            // Walks the children from the last one down to index 0.
            for (int lc = levelMembers.cardsParent.childCount - 1; lc >= 0; lc--)
            {
                Destroy(levelMembers.cardsParent.GetChild(lc).gameObject);
            }
        }

        /// <summary>
        /// Inactive chests are skipped; an active one loses its open listeners and goes back under
        /// levelsCanvas keeping its world position.
        /// </summary>
        void ResetChest(TreasureChest treasureChest)
        {
            if (treasureChest != null && treasureChest.gameObject.activeSelf)
            {
                treasureChest.ClearOpenListeners();
                treasureChest.gameObject.SetActive(false);
                treasureChest.transform.SetParent(levelMembers.levelsCanvas, true);
            }
        }

        /// <summary>
        /// Only the bronze and gold chests are loaded; the silver chest is only ever reset.
        /// </summary>
        void LoadTreasureChests()
        {
            LoadChest(levelMembers.bronzeChest, ChestLevel.bronze);
            LoadChest(levelMembers.goldChest, ChestLevel.gold);
        }

        /// <summary>
        /// Shows one chest in the level row as locked, openable or already opened, and wires up the
        /// save for an openable one.
        /// </summary>
        void LoadChest(TreasureChest treasureChest, ChestLevel chestLevel)
        {
            if (GameSettings.rewardSettings.defaultReward == Reward.RewardType.None)
            {
                treasureChest.gameObject.SetActive(false);
                return;
            }

            bool opened = IsChestOpened(chestLevel);
            // Reparenting appends the chest as the last child of the level row, after the level
            // buttons.
            treasureChest.transform.SetParent(levelMembers.levelButtonsPanel, true);
            treasureChest.gameObject.SetActive(true);
            if (!opened)
            {
                bool availableChest = CanOpenChest(chestLevel);
                treasureChest.SetAlreadyOpened(false, availableChest);
                if (availableChest)
                {
                    // The id is built from the static currentStreamName when the chest is clicked,
                    // e.g. a path named P gives "P_1" for bronze, matching the form IsChestOpened
                    // looks for.
                    treasureChest.openListener += () => {
                        string chestId = currentStreamName + "_" + (byte)chestLevel;
                        ChestOpened(chestId);
                    };
                }
            }
            else
            {
                treasureChest.SetAlreadyOpened(true, false);
            }
        }

        /// <summary>
        /// The byte values 1 to 3 of bronze, silver and gold make up the suffix of saved chest ids.
        /// </summary>
        enum ChestLevel : byte { none, bronze, silver, gold }
        bool CanOpenChest(ChestLevel chestLevel)
        {
            switch (chestLevel)
            {
                case ChestLevel.bronze:
                    return currentStreamPassed;
                case ChestLevel.silver:
                    int streamLength = levelMembers.currentStream.streamLevels.Count;
                    // Half the stars above one per level, rounded down: 10 levels with 30 max
                    // gives 10 + 10 = 20; 7 levels with 20 max gives 7 + (int)6.5 = 13.
                    int silverStars = streamLength + (int)((levelMembers.maxStars - streamLength) / 2f);
                    return currentStreamPassed && levelMembers.starsCount >= silverStars;
                case ChestLevel.gold:
                    return currentStreamPassed && levelMembers.starsCount >= levelMembers.maxStars;
            }
            return false;
        }

        /// <summary>
        /// Checks the same two chests LoadTreasureChests shows; the robot calls this to decide
        /// whether to keep clicking in the level screen.
        /// </summary>
        public bool HasOpenableChests()
        {
            if (CanOpenChest(ChestLevel.bronze) && !IsChestOpened(ChestLevel.bronze))
                return true;
            if (CanOpenChest(ChestLevel.gold) && !IsChestOpened(ChestLevel.gold))
                return true;

            return false;
        }

        bool IsChestOpened(ChestLevel chestLevel)
        {
            List<string> openedChests = new List<string>();
            // An empty list is passed as the default, so a player with no saved chests gets false.
            openedChests = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.treasureChest, openedChests);

            string chestIdentifier = currentStreamName + "_" + (byte)chestLevel;

            return openedChests.Contains(chestIdentifier);
        }

        /// <summary>
        /// Appends the id and saves the whole list back; a stored null list is replaced by a new
        /// one.
        /// </summary>
        void ChestOpened(string chestIdentifier)
        {
            List<string> openedChests = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.treasureChest, null);
            if (openedChests == null)
            {
                openedChests = new List<string>();
            }
            openedChests.Add(chestIdentifier);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.treasureChest, openedChests, DataChangeImportance.Normal);
        }

        void ShowStarsAnim(StarsLevelButton levelButton, LevelStars levelStars)
        {
            // A new animation object is spawned for each call.
            Instantiate(levelMembers.starsAnimationPrefab).ShowStarsAnimation(levelButton, levelStars);
        }

        /// <summary>
        /// Builds one button per active level, in order: levels up to and including the first
        /// unplayed one are open and the rest are locked.
        /// </summary>
        void AddLevelButtons(GameLevelStream stream)
        {
            List<GameLevel> levels = new List<GameLevel>(stream.streamLevels.Count);
            for (int ls = 0; ls < stream.streamLevels.Count; ls++)
            {
                // Levels whose settings mark them inactive get no button and add nothing to the
                // star totals.
                if (!stream.streamLevels[ls].settings.inactive)
                    levels.Add(stream.streamLevels[ls].DeepCopy());
            }
            int levelCount = levels.Count;

            currentStreamPassed = false;
            // The module choice for these levels uses a Random seeded from the path name.
            random = new System.Random(EncryptionTool.GetRandomSeed(stream.streamName));
            genericModuleChooser.ChooseGenericModules(levels, random);

            levelMembers.maxStars = 0;
            levelMembers.starsCount = 0;

            // Fetched once and passed to every button, so only the matching level can play the
            // new-stars animation.
            LastFinishedLevelInfo lastLevelInfo = GameHandler.Instance.UseLastFinishedLevelInfo();
            levelButtons = new List<StarsLevelButton>();
            // Passed by reference; CreateLevelButton sets it at the first unplayed open level and
            // every later level is then locked. With levels 1 to 3 played, level 4 is open and
            // suggested, and 5 onward are locked.
            bool locked = false;
            for (int ls = 0; ls < levelCount; ls++)
            {
                GameLevel level = levels[ls];

                levelButtons.Add(CreateLevelButton(level, ls, ref locked, levelMembers.levelButtonPrefab, lastLevelInfo));
            }

            // Reused buttons past the current level count are hidden.
            for (int lc = levelCount; lc < levelMembers.levelButtonsPanel.childCount; lc++)
            {
                levelMembers.levelButtonsPanel.GetChild(lc).gameObject.SetActive(false);
            }

            // Still null only when no open level was unplayed, so the path counts as passed and
            // the robot gets the first level short of full stars, or a random one if all have full
            // stars.
            if (latestLevelButton == null)
            {
                currentStreamPassed = true;
                for (int i = 0; i < levelButtons.Count; ++i)
                {
                    StarsLevelButton levelButton = levelButtons[i];
                    if (levelButton.levelStars.stars < levelButton.levelStars.maxStars)
                    {
                        latestLevelButton = levelButton.button;
                        break;
                    }
                }

                if (latestLevelButton == null)
                {
                    latestLevelButton = levelButtons[UnityEngine.Random.Range(0, levelButtons.Count)].button;
                }
            }

            // Shows earned against possible stars, e.g. "7 / 12"; locked levels count toward the
            // second number only.
            levelMembers.starsText.text = string.Format("{0} / {1}", levelMembers.starsCount, levelMembers.maxStars);

            // The star icon pulses only when every possible star is earned, including when the
            // path has no stars at all.
            levelMembers.starModel.GetComponent<PulseAnimation>().enabled = (levelMembers.starsCount >= levelMembers.maxStars);
        }

        /// <summary>
        /// Sets up one level button and returns it; it may change locked, latestLevelButton and the
        /// star totals as side effects.
        /// </summary>
        StarsLevelButton CreateLevelButton(GameLevel level, int levelIndex, ref bool locked, StarsLevelButton levelButtonPrefab, LastFinishedLevelInfo lastLevelInfo)
        {
            StarsLevelButton levelButton;
            // A reused child is made active again, since an earlier build may have hidden it.
            if (levelIndex < levelMembers.levelButtonsPanel.childCount)
            {
                levelButton = levelMembers.levelButtonsPanel.GetChild(levelIndex).GetComponent<StarsLevelButton>();
                levelButton.gameObject.SetActive(true);
            }
            else
            {
                levelButton = Instantiate(levelButtonPrefab);
                levelButton.transform.SetParent(levelMembers.levelButtonsPanel, false);
            }
            levelButton.name = "LevelButton " + level.LevelName;
            levelButton.level = level;

            // The arrow may still be on from an earlier next-path check, so it is always turned
            // off here.
            if (levelButton.tutorialArrow != null)
            {
                levelButton.tutorialArrow.SetActive(false);
            }

            levelButton.levelNumber.SetText("{0}", levelIndex + 1);

            // Only the first picture returned for the level is used.
            Sprite levelIcon = level.GetLevelPicture(levelIcons)[0];

            levelButton.levelIcon.sprite = levelIcon;
            ColorBlock colorBlock = levelButton.button.colors;

            ProtoPlayedLevelResult bestResult = PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName);
            LevelStars stars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, bestResult);

            // Added before the lock check, so locked levels still count toward the maximum.
            levelMembers.maxStars += stars.maxStars;

            // Locked buttons return early: no stars are shown, levelStars is not assigned and the
            // play count text is not updated.
            if (locked && !showAllLevels)
            {
                levelButton.button.interactable = false;
                levelButton.levelIcon.material = greyOutMaterial;
                colorBlock.disabledColor = new Color(0.6f, 0.6f, 0.6f);
                levelButton.button.colors = colorBlock;
                levelButton.lockIcon.SetActive(true);
                levelButton.starsPanel.SetActive(false);
                levelButton.levelNumber.color = Color.gray;
                return levelButton;
            }
            else
            {
                // A reused button may still carry locked visuals, so every one of them is reset
                // here.
                levelButton.button.interactable = true;
                levelButton.levelIcon.material = null;
                levelButton.lockIcon.SetActive(false);
                levelButton.levelNumber.color = Color.white;
                colorBlock = levelButton.button.colors;
                colorBlock.disabledColor = new Color(1, 1, 1, 1);
                levelButton.button.colors = colorBlock;

                int timesPlayed = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(level.FullName);

                if (timesPlayed > 0)
                {
                    if (stars.maxStars > 0)
                    {
                        levelButton.starsPanel.SetActive(true);

                        // Animate only when this is the level just finished and its best
                        // percentage rose, e.g. from 60 to 80; with no last-level info the
                        // previous best counts as 0.
                        float prevPercentage = (lastLevelInfo != null && lastLevelInfo.previousBestResult != null) ? lastLevelInfo.previousBestResult.Percentage : 0;
                        float newPercentage = bestResult != null ? bestResult.Percentage : 0;
                        if (lastLevelInfo != null && level.FullName == lastLevelInfo.levelName && newPercentage > prevPercentage)
                        {
                            levelButton.levelStars = stars;
                            ShowStarsAnim(levelButton, stars);
                        }
                        else
                        {
                            levelButton.levelStars = stars;
                            levelButton.ShowStars(stars);
                        }

                        // Only played levels with at least one possible star add to the earned
                        // total.
                        levelMembers.starsCount += stars.stars;
                    }
                    else
                    {
                        levelButton.levelStars = stars;
                        levelButton.starsPanel.SetActive(false);
                    }

                    // A level set to be unplayable after a pass, or after full stars once it has
                    // them, stays visible but cannot be pressed.
                    if (level.settings.passSettings.unplayableAfterPassed || (level.settings.passSettings.unplayableAfterMaxStars && stars.HasAllStars))
                    {
                        levelButton.button.interactable = false;
                        levelButton.levelIcon.material = fullyPassedLevelMaterial;

                    }
                }
                else
                {
                    // The first unplayed level is left open, becomes the robot's target and locks
                    // every level after it.
                    latestLevelButton = levelButton.button;
                    levelButton.ShowStars(stars);
                    locked = true;
                }

                // Shown as "x" followed by the number of passes.
                levelButton.timesPlayedText.SetText("x{0}", timesPlayed);
            }

            return levelButton;
        }

        protected internal override void ProcessLevelCheat()
        {
            // The level cheat opens the scene-selection module.
            Game.Instance.ActivateModule(SceneName.SceneSelectionModule, false);
        }

        /// <summary>
        /// A level that already has all its stars is started with its reward type set to None on
        /// the level's own settings.
        /// </summary>
        public override void StartLevel(GameLevel level)
        {
            LevelStars stars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level);
            if (stars.stars >= stars.maxStars)
            {
                level.settings.rewardSettings.rewardType = Reward.RewardType.None;
            }
            base.StartLevel(level);
        }

        /// <summary>
        /// An open stats panel is closed first, returning false; in the level screen it goes back
        /// to the path screen and returns true; only the path screen defers to the base exit.
        /// </summary>
        public override bool ExitModule()
        {
            if (streamStats.gameObject.activeInHierarchy)
            {
                streamStats.gameObject.SetActive(false);
                return false;
            }

            if (_state == StarsLevelSelectorState.LevelView)
            {
                InitStreamView();
                return true;
            }

            return base.ExitModule();
        }

        /// <summary>
        /// Called from StarsStreamButton.SelectStream.
        /// </summary>
        public void ShowStreamLevels(GameLevelStream streamCopy)
        {
            InitLevelView(streamCopy);
        }

        public void ShowCurrentStreamStats()
        {
            // Looks the path up by the static name rather than using currentStream.
            ShowStreamStats(levels.GetStream(currentStreamName));
        }

        public void ShowStreamStats(GameLevelStream stream)
        {
            // A null path leaves the stats panel closed.
            if (stream != null)
            {
                streamStats.gameObject.SetActive(true);
                streamStats.SetStream(stream);
            }
        }

        /// <summary>
        /// Cheat: records one pass for every level of the open path that has none, then rebuilds
        /// the level screen so it shows as passed.
        /// </summary>
        internal void SkipStream()
        {
            // Does nothing outside the level screen, on an already passed path, or with cheats
            // off.
            if (State == StarsLevelSelectorState.LevelView && !currentStreamPassed && Ekapeli.CheatsEnabled)
            {
                GameLevelStream stream = levels.GetStream(currentStreamName);
                PlayedLevels levelResults = PlayerHandler.CurrentPlayer.playedLevels;
                // Walks the path as stored in GameLevels, inactive levels included.
                foreach (GameLevel level in stream.streamLevels)
                {
                    if (levelResults.GetTimesPassed(level.FullName) <= 0)
                    {
                        levelResults.AddTimes(level.FullName, 1, 1);
                    }
                }
                InitLevelView(stream);
            }
        }
    }
}
