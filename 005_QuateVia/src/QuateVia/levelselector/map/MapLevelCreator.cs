/*
 * Lays out the level-selection map as an ordered list of MapLevelBatch strips placed side by side
 * across grid columns. LoadLevels rebuilds the list from saved history. AddNewLevel appends a
 * strip and fills it with shuffled game levels, optional sticker book and shop pawns, and random
 * decorators, and GetProgress serializes every strip for saving. Selection events from each batch
 * are raised again through LevelSelectedListeners.
 */
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.levelselector.map {

    public class MapLevelCreator : MonoBehaviour {

        public MapLevelBatch mapLevelBatchPrefab;
        public MapScreenGrid grid;

        [System.NonSerialized]
        public List<MapLevelBatch> levelBatches = new List<MapLevelBatch>();

        public event MapLevelBatch.LevelSelectedHandler LevelSelectedListeners;

        public MapPositionRandomizer positionRandomizer;

        public MapPawnFactory shopPawnFactory;

        /// <summary>
        /// The first batch begins at column 2, and every batch spans 10 columns.
        /// </summary>
        private const int COLUMNS_TO_FIRST_LEVEL = 2;
        private const int COLUMNS_PER_LEVEL_BATCH = 10;

        /// <summary>
        /// Static, so one shop queue is shared by every instance until ResetShopQueue clears it.
        /// </summary>
        private static List<string> shopPawnQueue = null;
        private static int shopsLeft;

        /// <summary>
        /// Builds a new list on each read, adding the level pawns batch by batch.
        /// </summary>
        public IList<MapPawn> AllLevelPawns {
            get {
                var allLevels = new List<MapPawn>();
                foreach (var levelBatch in levelBatches) {
                    allLevels.AddRange(levelBatch.levels.Pawns);
                }
                return allLevels;
            }
        }

        /// <summary>
        /// Covers only each batch's decorator container; misc pawns are not included.
        /// </summary>
        public IList<MapPawn> AllDecoratorPawns {
            get {
                var allLevels = new List<MapPawn>();
                foreach (var levelBatch in levelBatches) {
                    allLevels.AddRange(levelBatch.decorators.Pawns);
                }
                return allLevels;
            }
        }

        public IList<MapPawn> GetAllPawns() {
            var list = new List<MapPawn>();
            list.AddRange(AllLevelPawns);
            list.AddRange(AllDecoratorPawns);
            return list;
        }

        public MapLevelBatch LastLevel {
            get {
                if (levelBatches.Count <= 0) { return null; }
                return levelBatches[levelBatches.Count - 1];
            }
        }

        private void HandleLevelSelected(MapPawn levelPawn, MapLevelBatch levelBatch) {
            if (LevelSelectedListeners != null) {
                LevelSelectedListeners(levelPawn, levelBatch);
            }
        }

        /// <summary>
        /// Replaces the batch list outright and creates batches in history order, so indices and
        /// column ranges come from the saved data.
        /// </summary>
        public void LoadLevels(List<MapLevelProgress> history) {
            levelBatches = new List<MapLevelBatch>(history.Count);
            foreach (var progress in history) {
                MapLevelBatch levelBatch = Instantiate(mapLevelBatchPrefab);
                levelBatch.CreateFrom(progress, this);
                levelBatch.LevelSelectedListeners += HandleLevelSelected;
                levelBatches.Add(levelBatch);
            }
        }

        public MapLevelBatch AddNewLevel(IList<GameLevel> gameLevels) {
            // The new index continues from the last batch's index rather than from the count, and
            // columns follow straight on: 2 to 11, then 12 to 21, then 22 to 31.
            int index = levelBatches.Count > 0 ? LastLevel.index + 1 : 0;
            MapLevelBatch batch = Instantiate(mapLevelBatchPrefab);
            batch.Initialize(index, this);
            batch.LevelSelectedListeners += HandleLevelSelected;

            batch.firstColumn = levelBatches.Count > 0 ? LastLevel.lastColumn + 1 : COLUMNS_TO_FIRST_LEVEL;
            batch.lastColumn = batch.firstColumn + COLUMNS_PER_LEVEL_BATCH - 1;

            levelBatches.Add(batch);

            if (gameLevels != null && gameLevels.Count > 0) {
                gameLevels.Shuffle();
                batch.AddLevels(gameLevels);

                var player = PlayerHandler.CurrentPlayer;
                int timesLevelsPassed = player.playedLevels.GetTimesPassed();

                // When extra-activity time is limited, the sticker book and the next shop are
                // added together whenever the session still has extras available. The pass-count
                // rules below apply only otherwise.
                if (GameSettings.researchSettings.limitExtraActivitySeconds > 0f) {
                    if (PlayerHandler.CurrentPlayerSessionTimes.extrasAvailable) {
                        batch.AddLevels(new List<string>() { "StickerBook Pawn" });

                        var shopToAdd = GetNextShop();
                        batch.AddLevels(new List<string>() { shopToAdd });
                    }                    
                } else {
                    // The sticker book appears when the pass count is 1, 4, 7 and so on.
                    if (timesLevelsPassed % 3 == 1 && GameSettings.rewardSettings.useStickerBook) {
                        batch.AddLevels(new List<string>() { "StickerBook Pawn" });
                    }

                    if (GameSettings.shopSettings.shopSystem !=
                        game.ShopSettings.ShopSystemType.NoShops) {
                        int nextShopPawnLevelCount = player.progress.GetSetting(ProgressID.levelsPlayedBeforeShowingNextShopScreen, 0);
                        // A stored threshold four or more passes ahead is reset to 0, so the check
                        // below schedules a shop at once.
                        if (nextShopPawnLevelCount >= timesLevelsPassed + 4) {
                            //This should happen only should the game setting change to fixed intervals when 
                            //there are VERY long distances to be moved before the next shop pawn due to 
                            //the difference in interval length. The user can under no other circumstances 
                            //get stuck in a limbo stage to repeat the levels again and again.
                            player.progress.SetSetting(ProgressID.levelsPlayedBeforeShowingNextShopScreen, 0, DataChangeImportance.DoesNotTriggerSaveToServer);
                            nextShopPawnLevelCount = 0;
                        }

                        // Once the pass count reaches the threshold, a new threshold is set: 1 at
                        // zero passes, otherwise passes plus RandRange.RandInt(2, 4). At 5 passes
                        // with threshold 5, a shop is added and the next threshold becomes 5 plus
                        // that step. At zero passes only the threshold is set and no shop is
                        // added.
                        if (timesLevelsPassed >= nextShopPawnLevelCount) {
                            if (timesLevelsPassed == 0) {
                                nextShopPawnLevelCount = 1;
                            }
                            else {
                                nextShopPawnLevelCount = timesLevelsPassed + RandRange.RandInt(2, 4);
                            }
                            player.progress.SetSetting(ProgressID.levelsPlayedBeforeShowingNextShopScreen, nextShopPawnLevelCount, DataChangeImportance.DoesNotTriggerSaveToServer);

                            if (timesLevelsPassed > 0) { //No shop pawn at the beginning of the map.
                                var shopToAdd = GetNextShop();
                                batch.AddLevels(new List<string> { shopToAdd });
                            }
                        }

                        // In dynamic mode, every shop pawn in this batch that has an inventory
                        // prefab advances that shop's progress, keyed by the prefab name.
                        if (GameSettings.shopSettings.progressType == game.ShopSettings.ProgressType.Dynamic) {
                            for (int i = 0; i < batch.levels.Pawns.Count; i++) {
                                MapShopPawn shopPawn = batch.levels.Pawns[i] as MapShopPawn;
                                if (shopPawn != null && shopPawn.shopInventoryPrefab != null) {
                                    ShopInventory.AdvanceShopProgress(shopPawn.shopInventoryPrefab.name);
                                }
                            }
                        }
                    }
                }
            }

            // Every batch, with or without levels, gets a random number of decorators from
            // RandRange.RandInt(8, 13).
            int numDecorators = RandRange.RandInt(8, 13);
            batch.AddDecorators(numDecorators);
            return batch;
        }

        /// <summary>
        /// Makes the next GetNextShop call reload the ids from the factory and start a new round.
        /// </summary>
        public static void ResetShopQueue() {
            shopPawnQueue = null;
        }

        /// <summary>
        /// Works as a shuffled bag. The ids load once from shopPawnFactory with "Shop Pawn - Shoes"
        /// removed, the list is reshuffled whenever shopsLeft runs out, and shops are taken from
        /// the end backward. With three ids, the calls return entries 2, 1, 0 of one shuffle and
        /// then reshuffle.
        /// </summary>
        private string GetNextShop() {
            if (shopPawnQueue == null) {
                shopPawnQueue = shopPawnFactory.GetIds();              
                shopsLeft = 0;

                shopPawnQueue.Remove("Shop Pawn - Shoes");
            }
            if (shopsLeft <= 0) {
                shopPawnQueue.Shuffle();
                shopsLeft = shopPawnQueue.Count;
            }
            shopsLeft -= 1;
            return shopPawnQueue[shopsLeft];
        }

        public List<MapLevelProgress> GetProgress() {
            var history = new List<MapLevelProgress>(levelBatches.Count);
            for (int i = 0; i < levelBatches.Count; i++) {
                history.Add(levelBatches[i].GetProgress());
            }
            return history;
        }
    }
}
