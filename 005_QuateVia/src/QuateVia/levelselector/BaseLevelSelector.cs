/*
 * Holds the shared logic behind every level selector screen: choosing the next level, consuming
 * the player's level queue, crediting pending coins and converting old colour unlocks when a
 * selector starts, picking which selector scene to open, and ending the session when its time runs
 * out. Start runs that startup work in order, and HandleLevelQueue runs last. Choosing a level
 * from the queue only marks its name for removal through RemoveFromLevelQueue, which also writes
 * it to the player's progress. The next Start then drops that name from the stored queue, unless
 * LevelCanceled cleared the mark first. The static fields keep queue and level-history state
 * across selector instances within one run.
 */
using QuateVia.adventuremap;
using QuateVia.game;
using System;

using UnityEngine;

using QuateVia.player;
using System.Collections.Generic;
using QuateVia.levels;

namespace QuateVia.levelselector
{
    public abstract class BaseLevelSelector : GameModule
    {
        /// <summary>
        /// Stays default(SceneName) until OverrideLevelSelector sets it; any other value wins over
        /// every rule in DefaultLevelSelectorType.
        /// </summary>
        static SceneName overrideSelector;
        
        public LevelIconCollection levelIcons;

        GameObject timeOutDialogue;

        /// <summary>
        /// Holds the queued level name waiting to be removed; it is static so the mark outlives the
        /// selector instance that set it.
        /// </summary>
        internal static string _removeFromLevelQueue = null;
        /// <summary>
        /// The setter mirrors every value, null included, into the player's progress so
        /// HandleLevelQueue can recover the mark after the static field has been lost; the getter
        /// reads only the field.
        /// </summary>
        internal static string RemoveFromLevelQueue
        {
            get { return _removeFromLevelQueue; }
            set 
            { 
                _removeFromLevelQueue = value;

                Player player = PlayerHandler.CurrentPlayer;
                if (player != null && player.progress != null)
                {
                    player.progress.SetSetting(ProgressID.LevelToBeRemovedFromQueue, value);
                }
            }
        }

        /// <summary>
        /// Both maps are keyed by player ID; they live only in memory, so a restart empties them.
        /// </summary>
        protected internal static Dictionary<long, string> nextLevels;
        protected internal static Dictionary<long, List<string>> previousLevels;

        protected IGenericModuleChooser _genericModuleChooser;

        /// <summary>
        /// Created on first access when no subclass supplied one.
        /// </summary>
        internal virtual IGenericModuleChooser genericModuleChooser
        {
            get
            {
                if (_genericModuleChooser == null)
                {
                    _genericModuleChooser = new DefaultGenericModuleChooser();
                }
                return _genericModuleChooser;
            }
        }

        protected virtual void Start()
        {
            // The time scale is left alone while the test robot is active.
            if (!Ekapeli.EkapeliInstance.testRobotActive)
            {
                Time.timeScale = 1f;
            }
            // The level set is loaded first so the level data used by the queue handling below
            // belongs to the player's set.
            LoadLevelSet(PlayerHandler.CurrentPlayer);

            if (PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.hasPlayed, false) == false)
            {
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.hasPlayed, true);
            }

            // Any stored pending amount is cleared and added to the coin count; zero skips both
            // writes.
            int pendingCoins = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.pendingCoins, 0);
            if (pendingCoins != 0)
            {
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.pendingCoins, 0);
                PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(+pendingCoins);
            }

            //convert color unlocks inti persistent color shop items
            #pragma warning disable CS0618 // Type or member is obsolete
            if(!PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.ColorUnlocksConverted, false))
            {
                // Both lists may be absent (null), so each is added only when present, giving one
                // combined list of old colour keys.
                List<int> clothes = PlayerHandler.CurrentPlayer.progress.GetSetting<List<int>>(ProgressID.unlockedClothesColors, null);
                List<int> hair = PlayerHandler.CurrentPlayer.progress.GetSetting<List<int>>(ProgressID.unlockedHairColors, null);

                List<int> unlockedColors = new List<int>();
                if(clothes != null)
                {
                    unlockedColors.AddRange(clothes);
                }
                if(hair != null)
                {
                    unlockedColors.AddRange(hair);
                }

                bool changed = false;
                // A missing inventory starts as an empty one, so the conversion can still add
                // cards.
                PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
                List<ColorCardInfo> colorCardInfo = ColorsMap.Instance.GetColors(ColorType.ComboColor,true);

                foreach(int key in unlockedColors)
                {
                    if(ColorsMap.Instance.ColorExists(key))
                    {
                        Color color = ColorsMap.Instance.GetColor(key);
                        // Each old colour is matched to the nearest combo colour card; a nearest
                        // key of 0 adds nothing.
                        int nearestKey = ColorsMap.Instance.FindNearestColor(colorCardInfo, color);
                        
                        if(nearestKey != 0)
                        {
                            CardInfo cardInfo = CardsMap.Instance.GetCardInfo(nearestKey);
                            
                            //add color card to inventory
                            inventory.AddCard(cardInfo);
                            changed = true;
                        }
                    }
                }

                // The conversion flag is set only when at least one card was added, so a player
                // with nothing to convert is checked again on the next Start.
                if(changed)
                {
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.DoesNotTriggerSaveToServer);
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.ColorUnlocksConverted, true);
                    AvatarButtonManager.UpdateButtonsAvailability();
                }
            }
            #pragma warning restore CS0618 // Type or member is obsolete

            HandleLevelQueue();
        }

        /// <summary>
        /// Runs at the end of Start and removes the level that was taken from the queue last time.
        /// For example, a queue of ["A","B"] with "A" marked becomes ["B"] and is saved, and a
        /// queue of ["A"] becomes empty, so the setting is removed entirely.
        /// </summary>
        protected void HandleLevelQueue()
        {
            // After a restart the static field is null, so the mark is restored from progress
            // without writing it back.
            if (_removeFromLevelQueue == null)
            {
                _removeFromLevelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.LevelToBeRemovedFromQueue, null);
            }

            if (RemoveFromLevelQueue != null)
            {
                if (Game.IsDebugBuild) Debug.Log(" REMOVE FROM LEVEL QUEUE: " + RemoveFromLevelQueue);

                List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
                if (levelQueue == null || levelQueue.Count <= 0)
                {
                    Debug.LogError("Trying to remove level (" + RemoveFromLevelQueue + ") from empty queue");
                }
                else
                {
                    if (!levelQueue.Remove(RemoveFromLevelQueue))
                    {
                        Debug.LogError(RemoveFromLevelQueue + " did not exist in queue!");
                    }

                    if (levelQueue.Count > 0)
                    {
                        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.levelQueue, levelQueue);
                    }
                    else
                    {
                        PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.levelQueue);
                    }
                }
                // Clearing through the property also clears the stored copy, so the same name is
                // not removed twice.
                RemoveFromLevelQueue = null;
            }
        }

        /// <summary>
        /// The head of the stored queue overrides the given level unless ignoreQueue is true. The
        /// queued level is deep-copied and flagged as queued, and its name is marked for removal
        /// rather than removed at once, so the queue keeps it until the next HandleLevelQueue.
        /// </summary>
        protected internal virtual void StartLevel(GameLevel level, bool ignoreQueue)
        {
            List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
            GameLevel selectedLevel;

            if (!ignoreQueue && levelQueue != null && levelQueue.Count != 0)
            {
                string levelName = levelQueue[0];

                GameLevel newLevel = GameLevels.Instance.GetLevel(levelName).DeepCopy();
                newLevel.IsFromLevelQueue = true;

                selectedLevel = newLevel;
                RemoveFromLevelQueue = levelName;
            }
            else
            {
                selectedLevel = level;
            }

            QuateVia.ingame.GameHandler.Instance.StartLevel(selectedLevel);
        }

        public void StartNextLevel()
        {
            // If the queue has a head, FindNextPlayLevels returns it, and StartLevel then picks
            // that same head again, so the queue wins either way.
            GameLevel nextLevel = FindNextPlayLevels()[0];
            StartLevel(nextLevel);
        }

        /// <summary>
        /// Passing false means a queued level always takes priority over the given one.
        /// </summary>
        public virtual void StartLevel(GameLevel level)
        {
            StartLevel(level, false);
        }

        //##################### CHEATS ############################

        public void HandleLevelCheat()
        {
            //Ignore cheat when paused
            if (!Game.Paused && AllowLevelsCheat())
            {
                ProcessLevelCheat();
            }
        }

        public override void ProcessModuleCheat()
        {
            ProcessLevelCheat();
        }

        /// <summary>
        /// By default the cheat opens the list selector.
        /// </summary>
        protected internal virtual void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.ListLevelSelection);
        }

        protected internal virtual bool AllowExit()
        {
            return true;
        }

        protected internal virtual bool AllowLevelsCheat()
        {
            return true;
        }

        /// <summary>
        /// Always returns true. If the game is paused and should exit after this pause, it only
        /// unpauses. Otherwise it saves the overview times and disables the buttons, then goes to
        /// the nagging screen for real players when that screen is enabled, or to the player
        /// selector.
        /// </summary>
        public override bool ExitModule()
        {
            if (Game.Paused && Ekapeli.EkapeliInstance.ShouldExitAfterCurrentPause())
            {
                Game.SetPaused(false, PauseCause.MODULE);
                return true;
            }

            PlayerHandler.CurrentPlayer.UpdateProgressOverviewTimes();
            DisableGUIButtons();

            if (QuateVia.game.GameSettings.uiSettings.showNaggingScreen && PlayerHandler.CurrentPlayer != null && !PlayerHandler.CurrentPlayer.IsTestPlayer)
            {
                Debug.Log("Show nagging screen");
                Game.Instance.ActivateModule(SceneName.NaggingScreen);
                return true;
            }

            QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
            return true;
        }

        /// <summary>
        /// A queued level is returned alone, ignoring preferredCount; otherwise the configured
        /// level chooser picks up to preferredCount levels and can use genericModuleChooser for
        /// generic levels.
        /// </summary>
        protected internal List<GameLevel> FindNextPlayLevels(int preferredCount = 1)
        {
            GameLevel queuedLevel = GetQueuedLevel();
            if (queuedLevel != null)
            {
                List<GameLevel> queued = new List<GameLevel>();
                queued.Add(queuedLevel);
                return queued;
            }
            else
            {
                return QuateVia.game.GameSettings.levelSelection.levelChooser.FindNextPlayLevels(preferredCount, genericModuleChooser);
            }
        }

        /// <summary>
        /// Called when a setting that changes the choice (such as the reading level) changes while
        /// the selector is open. Selectors that keep their chosen levels on screen override it;
        /// the others choose again each time they show levels, so nothing is kept here.
        /// </summary>
        internal virtual void RecreateNextPlayLevels(bool forceRecreate = false)
        {
        }

        /// <summary>
        /// Returns a deep copy of the queue's first level, flagged as queued, or null when the
        /// queue is missing or empty. Calling it also marks that level for removal, so merely
        /// asking commits the queue head unless LevelCanceled is called.
        /// </summary>
        public static GameLevel GetQueuedLevel()
        {
            if (PlayerHandler.CurrentPlayer.progress.Contains(ProgressID.levelQueue))
            {
                List<string> levelQueue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
                {
                    if (levelQueue != null && levelQueue.Count > 0)
                    {
                        string nextLevel = levelQueue[0];  //FIFO - take the first level on the list
                        if (nextLevel != null)
                        {
                            Debug.Log("Next level is " + nextLevel + " (from queue)");

                            // set for removal from queue
                            RemoveFromLevelQueue = nextLevel;

                            GameLevel newLevel = GameLevels.Instance.GetLevel(nextLevel).DeepCopy();
                            newLevel.IsFromLevelQueue = true;

                            return newLevel;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// An override set through OverrideLevelSelector wins. For the Grapho game IDs, the
        /// adventure map is used when the player has no map progress yet or has its setting
        /// enabled; every other case uses the configured selector type.
        /// </summary>
        public static SceneName DefaultLevelSelectorType
        {
            get
            {
                if (overrideSelector != default(SceneName))
                {
                    return overrideSelector;
                }
                else
                {
                    //Adventure map - if not checked then go to the configured selector
                    if (LaunchConfig.Instance.gameID == GameID.Grapho || LaunchConfig.Instance.gameID == GameID.Grapho_Primary)
                    {
                        Player player = PlayerHandler.CurrentPlayer;
                        if (player != null)
                        {
                            bool hasAdventureProgress = player.progress.Contains(ProgressID.mapScreenProgress);
                            bool checkBoxEnabled = player.progress.GetSetting(ProgressID.adventureMapEnabledSetting, false);

                            if (!hasAdventureProgress || checkBoxEnabled)
                            {
                                return SceneName.AdventureMapLevelSelection;
                            }
                        }
                    }

                    return ResolveLevelSelector(QuateVia.game.GameSettings.levelSelection.levelSelector);
                }
            }
        }

        public static void StartLevelSelector()
        {
            SceneName chosenSelector = DefaultLevelSelectorType;
            Game.Instance.ActivateModule(chosenSelector);
        }

        /// <summary>
        /// Any type without a case falls back to the list selector with a warning instead of
        /// failing.
        /// </summary>
        public static SceneName ResolveLevelSelector(LevelSelectorType selector)
        {
            switch (selector)
            {
                case LevelSelectorType.LIST: return SceneName.ListLevelSelection;
                case LevelSelectorType.MAP: return SceneName.MapLevelSelection;
                case LevelSelectorType.STARS: return SceneName.StarsLevelSelection;
                case LevelSelectorType.DESK: return SceneName.DeskLevelSelection;
                case LevelSelectorType.ADVENTURE_MAP: return SceneName.AdventureMapLevelSelection;
                default:
                    Debug.LogWarning("Level selector type " + selector + " not implemented, defaulting to ListLevelSelector");
                    return SceneName.ListLevelSelection;
            }
        }

        /// <summary>
        /// Module goes to this scene module when started next time
        /// </summary>
        public static void OverrideLevelSelector(SceneName overrideScene)
        {
            overrideSelector = overrideScene;
        }

        /// <summary>
        /// Moves the current player's entry from nextLevels into that player's previousLevels list.
        /// A name already in the list is not added again, so the list keeps each level once, in
        /// first-played order.
        /// </summary>
        protected internal virtual void UpdateLastLevel()
        {
            string lastLevel = null;
            if (nextLevels != null)
            {
                lastLevel = nextLevels[PlayerHandler.CurrentPlayer.playerID];
                nextLevels.Remove(PlayerHandler.CurrentPlayer.playerID);
            }

            if (lastLevel != null)
            {
                List<string> previousLevelList = null;
                // The map is created on demand because it is static and starts empty in each run.
                if (previousLevels == null)
                {
                    // The level start before this has been lost
                    // since the game has been closed / opened since
                    previousLevels = new Dictionary<long, List<string>>();
                }

                if (previousLevels.ContainsKey(PlayerHandler.CurrentPlayer.playerID))
                {
                    previousLevelList = previousLevels[PlayerHandler.CurrentPlayer.playerID];
                }
                else
                {
                    previousLevelList = new List<string>();
                    previousLevels[PlayerHandler.CurrentPlayer.playerID] = previousLevelList;
                }

                if (!previousLevelList.Contains(lastLevel))
                {
                    previousLevelList.Add(lastLevel);
                }
            }
        }

        /// <summary>
        /// Clearing the mark keeps a queued level in the queue when it was not finished, so it is
        /// offered again.
        /// </summary>
        public static void LevelCanceled()
        {
            RemoveFromLevelQueue = null;
        }

        /// <summary>
        /// Does nothing unless level sets are enabled. The player's saved set name is used, or the
        /// default name, which is then stored without triggering a server save. For example, set
        /// "basic" gives "levels/basic.txt". The levels are reloaded and the chooser is told only
        /// when that path differs from the current one, so reopening a selector with the same set
        /// reloads nothing.
        /// </summary>
        private static void LoadLevelSet(Player selectedPlayer)
        {
            if (QuateVia.game.GameSettings.levelSelection.UseLevelSets)
            {
                string setName = null;
                if (selectedPlayer != null && selectedPlayer.progress != null)
                {
                    setName = selectedPlayer.progress.GetSetting<string>(ProgressID.LevelSetName, string.Empty);
                }

                if (string.IsNullOrEmpty(setName))
                {
                    setName = LevelSetAsset.GetDefaultLevelSetName();
                    if (setName == null)
                    {
                        Debug.LogError("Failed to get default level set!");
                        return;
                    }
                    if (selectedPlayer != null && selectedPlayer.progress != null)
                    {
                        selectedPlayer.progress.SetSetting(ProgressID.LevelSetName, setName, DataChangeImportance.DoesNotTriggerSaveToServer);
                    }
                }

                string path = "levels/" + setName + ".txt";
                if (!path.Equals(GameLevels.LevelsResourcePath))
                {
                    Debug.Log("Using level set " + path + "..");
                    GameLevels.LevelsResourcePath = path;
                    GameLevels.CreateInstance();
                    QuateVia.game.GameSettings.levelSelection.levelChooser.OnLevelSetChanged();
                }
            }
        }

        #region SessionTime

        /// <summary>
        /// Checked every frame. A limit applies only when maxSessionTime is positive. Once the
        /// remaining time goes negative, the timeout dialogue is created a single time, because the
        /// stored reference is then non-null.
        /// </summary>
        public void Update()
        {
            if (PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining < 0 &&
                QuateVia.game.GameSettings.generalSettings.maxSessionTime > 0 &&
                timeOutDialogue == null)
            {
                Debug.Log("Maximum session time reached, exiting game.");
                timeOutDialogue = Instantiate(Resources.Load<GameObject>("SessionTimeout"));
                timeOutDialogue.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    //AdventureMap level selector saves its state before exiting
                    if (Game.Instance.CurrentModuleIs(SceneName.AdventureMapLevelSelection))
                    {
                        ((AdventureMapLevelSelector)this).Save();
                    }
                    // The adventure map selector saves its state first, then the player is exited.
                    Ekapeli.EkapeliInstance.ExitPlayer();
                });
            }
        }

        #endregion
    }
}
