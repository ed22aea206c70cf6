/*
 * Fills and sorts a two-table stats screen for one level stream of the current player. SetStream
 * stores the stream and then refills the level table and the item table. Both tables reuse the
 * child rows already under their holders, create new rows from the prefabs when there are too few,
 * and hide the rows left over, so the active rows always come first among the children. Item rows
 * come from trial logs grouped by target item. The public Sort methods switch a column between
 * ascending and descending order and reorder the active rows by setting their sibling indices.
 */
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.statistics;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class StreamStats : MonoBehaviour
    {
        public GameObject            levelRowPrefab;
        public RectTransform         levelStatsHolder;

        public GameObject            itemRowPrefab;
        public RectTransform         itemStatsHolder;

        public ItemStatsTooltip      tooltip;

        /// <summary>
        /// Handed unchanged to every item row through SetItem; level rows never receive it.
        /// </summary>
        public Gradient              percentageGradient;

        /// <summary>
        /// Last chosen level column and direction. Each click compares against it, so a second
        /// click on the same column flips to the reversed order. It is kept across SetStream calls.
        /// </summary>
        private StreamStatsSorting   levelSorting;
        /// <summary>
        /// Same toggle state as levelSorting, for the item table.
        /// </summary>
        private ItemStatsSorting     itemSorting;
        
        /// <summary>
        /// Set only by SetStream, which must run before either Update method reads it.
        /// </summary>
        private GameLevelStream      stream;

        /// <summary>
        /// Both tables are refilled in their natural order, stream order for levels and key order
        /// for items, whatever sort state is remembered from earlier clicks.
        /// </summary>
        public void SetStream(GameLevelStream stream)
        {
            this.stream = stream;
            UpdateStreamStats();
            UpdateItemStats();
            // Sets the first Scrollbar found under this object to 1, the top end for Unity's
            // default bottom-to-top direction, so a newly shown stream starts scrolled to the top.
            GetComponentInChildren<Scrollbar>().value = 1;
        }

        private void OnEnable()
        {
            // Subscribed only while the screen is active; OnDisable removes the handler again.
            GInput.OnEscapePressedEvent += OnEscPressed;
        }

        private void OnDisable()
        {
            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        private bool OnEscPressed()
        {
            // Deactivating the object also runs OnDisable, so closing by escape unsubscribes this
            // handler.
            gameObject.SetActive(false);
            return true;
        }

        /// <summary>
        /// Row i shows stream level i. Rows beyond the stream's length stay under the holder but
        /// are hidden, so a longer stream shown later can reuse them.
        /// </summary>
        private void UpdateStreamStats()
        {
            Player player = PlayerHandler.CurrentPlayer;
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                GameLevel level = stream.streamLevels[i];
                LevelStats row = GetLevelRow(i);
                row.SetLevel(player, level);
            }
            // Starts at the level count. For example, with 3 levels and 5 existing rows, children
            // 3 and 4 are hidden.
            for (int i = stream.streamLevels.Count; i < levelStatsHolder.childCount; ++i)
            {
                levelStatsHolder.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fills one row per distinct target item. For example, trials on targets "b", "a", "b"
        /// give two rows, "a" with one trial and "b" with two.
        /// </summary>
        private void UpdateItemStats()
        {
            Player player = PlayerHandler.CurrentPlayer;
            var streamItems = GetStreamItemData(player, stream);

            int index = 0;
            // Visits keys in SortedDictionary order, so the item table starts out in the default
            // string order of target names.
            foreach (var item in streamItems)
            {
                string itemName = item.Key;
                var    itemData = item.Value;

                ItemStats row = GetItemRow(index);
                row.SetItem(player, itemName, itemData, tooltip, percentageGradient);
                index += 1;
            }
            // index is now the number of filled rows. Every child from there on is hidden, so
            // GetItemObjects sees exactly the filled rows.
            for (int i = index; i < itemStatsHolder.childCount; ++i)
            {
                itemStatsHolder.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Gathers logs from the stream's qualifying levels into one list, then splits every trial
        /// into a list keyed by its target string.
        /// </summary>
        private static SortedDictionary<string, List<ProtoMiniLogTrial>> GetStreamItemData(Player player, GameLevelStream stream)
        {
            // Collect and sort all trial data for all levels in the stream, target item is the key, trials are the values
            SortedDictionary<string, List<ProtoMiniLogTrial>> streamItemData = new SortedDictionary<string, List<ProtoMiniLogTrial>>();
            List<ProtoMiniLog> levelLogs = new List<ProtoMiniLog>();
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                GameLevel level = stream.streamLevels[i];
                // Only plain levels count, and of those, the three writing and forming modules are
                // left out.
                if (level.settings.analysisSettings.levelIntention == LevelIntention.LEVEL 
                    && level.moduleSettings.gameModule != ingame.IngameModule.BaseWritingGame 
                    && level.moduleSettings.gameModule != ingame.IngameModule.WordFormingGame 
                    && level.moduleSettings.gameModule != ingame.IngameModule.SentenceForming)
                {
                    // The same list is passed by ref for every level. Trials are read only after
                    // all levels have been visited.
                    player.MiniLogs.FindLogsForLevel(level.FullName, ref levelLogs);
                }
            }
            for (int i = 0; i < levelLogs.Count; ++i)
            {
                ProtoMiniLog log = levelLogs[i];
                for (int j = 0; j < log.trials.Count; ++j)
                {
                    ProtoMiniLogTrial trial = log.trials[j];
                    // The first trial for a target creates its list; later trials with the same
                    // target are appended in log order.
                    if (!streamItemData.ContainsKey(trial.target))
                    {
                        streamItemData[trial.target] = new List<ProtoMiniLogTrial>();
                    }
                    streamItemData[trial.target].Add(trial);
                }
            }
            return streamItemData;
        }


        /// <summary>
        /// Reuses child index when it exists and re-activates it; otherwise creates a new row and
        /// appends it as the last child.
        /// </summary>
        private ItemStats GetItemRow(int index)
        {
            RectTransform row = null;
            if (index >= itemStatsHolder.childCount)
            {
                row = Instantiate(itemRowPrefab).transform as RectTransform;
                // Passing false keeps the prefab's local position, scale and rotation instead of
                // preserving its world placement under the layout holder.
                row.SetParent(itemStatsHolder, false);
            }
            else
            {
                row = itemStatsHolder.GetChild(index) as RectTransform;
                row.gameObject.SetActive(true);
            }
            return row.GetComponent<ItemStats>();
        }

        private LevelStats GetLevelRow(int index)
        {
            RectTransform row = null;
            if (index >= levelStatsHolder.childCount)
            {
                row = Instantiate(levelRowPrefab).transform as RectTransform;
                row.SetParent(levelStatsHolder, false);
            }
            else
            {
                row = levelStatsHolder.GetChild(index) as RectTransform;
                row.gameObject.SetActive(true);
            }
            // index is written whenever a row is filled, and it equals the stream position of the
            // level it shows. The index comparer sorts by that value.
            LevelStats levelStats = row.GetComponent<LevelStats>();
            levelStats.index = index;
            return levelStats;
        }

        /// <summary>
        /// Opens the screen on the first entry returned by GetStreamsReference.
        /// </summary>
        public void TestShow()
        {
            gameObject.SetActive(true);
            SetStream(GameLevels.Instance.GetStreamsReference()[0]);
        }

        /// <summary>
        /// Each level sort method works the same way. A click on a new column sets ascending order,
        /// a click on the same column flips to reversed, and a third click goes back to ascending.
        /// </summary>
        public void SortLevelsByIndex()
        {
            if (levelSorting == StreamStatsSorting.index)
            {
                levelSorting = StreamStatsSorting.indexReversed;
            }
            else
            {
                levelSorting = StreamStatsSorting.index;
            }

            List<LevelStats> rows = GetLevelObjects();
            // The sort state has already been flipped above, even when there is nothing to
            // reorder.
            if (rows.Count < 2)
            {
                return;
            }
            rows.Sort(new LevelStatsOriginalIndexComparer(levelSorting == StreamStatsSorting.indexReversed));

            // Setting sibling indices 0 to n-1 in sorted order places the active rows first. The
            // hidden rows stay after them, which GetLevelObjects relies on.
            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Same toggle and reorder as SortLevelsByIndex, keyed on the row's time value.
        /// </summary>
        public void SortLevelsByTime()
        {
            if (levelSorting == StreamStatsSorting.time)
            {
                levelSorting = StreamStatsSorting.timeReversed;
            }
            else
            {
                levelSorting = StreamStatsSorting.time;
            }

            List<LevelStats> rows = GetLevelObjects();
            if (rows.Count < 2)
            {
                return;
            }
            rows.Sort(new LevelStatsTimeComparer(levelSorting == StreamStatsSorting.timeReversed));

            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Same toggle and reorder, keyed on the row's percentage value.
        /// </summary>
        public void SortLevelsByPercentage()
        {
            if (levelSorting == StreamStatsSorting.percentage)
            {
                levelSorting = StreamStatsSorting.percentageReversed;
            }
            else
            {
                levelSorting = StreamStatsSorting.percentage;
            }

            List<LevelStats> rows = GetLevelObjects();
            if (rows.Count < 2)
            {
                return;
            }
            rows.Sort(new LevelStatsPercentageComparer(levelSorting == StreamStatsSorting.percentageReversed));

            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Same toggle and reorder, keyed on the played count.
        /// </summary>
        public void SortLevelsByTimes()
        {
            if (levelSorting == StreamStatsSorting.timesPlayed)
            {
                levelSorting = StreamStatsSorting.timesPlayedReversed;
            }
            else
            {
                levelSorting = StreamStatsSorting.timesPlayed;
            }

            List<LevelStats> rows = GetLevelObjects();
            if (rows.Count < 2)
            {
                return;
            }
            rows.Sort(new LevelStatsTimesPlayedComparer(levelSorting == StreamStatsSorting.timesPlayedReversed));

            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Sorts by the displayed text of each row, not by the dictionary key.
        /// </summary>
        public void SortItemsByName()
        {
            if (itemSorting == ItemStatsSorting.name)
            {
                itemSorting = ItemStatsSorting.nameReversed;
            }
            else
            {
                itemSorting = ItemStatsSorting.name;
            }

            List<ItemStats> rows = GetItemObjects();
            if (rows.Count < 2)
            {
                return;
            }
            
            // Every name is left-padded to the longest length, so names are compared
            // right-aligned. With a longest length of 2, "c" is compared as " c" against "ab".
            int maxLength = rows.Max(x => x.itemNameObj.text.Length);
            if (itemSorting == ItemStatsSorting.name)
            {
                rows = rows.OrderBy(x => x.itemNameObj.text.PadLeft(maxLength)).ToList();
            }
            else
            {
                // Descending order uses the same padded keys, so the reversed order mirrors the
                // ascending one exactly.
                rows = rows.OrderByDescending(x => x.itemNameObj.text.PadLeft(maxLength)).ToList();
            }

            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        public void SortItemsByPercentage()
        {
            if (itemSorting == ItemStatsSorting.percentage)
            {
                itemSorting = ItemStatsSorting.percentageReversed;
            }
            else
            {
                itemSorting = ItemStatsSorting.percentage;
            }

            List<ItemStats> rows = GetItemObjects();
            if (rows.Count < 2)
            {
                return;
            }
            // This comparer has no tie-breaker, and List.Sort is not stable, so rows with equal
            // percentages may come out in any order.
            rows.Sort(new ItemStatsPercentageComparer(itemSorting == ItemStatsSorting.percentageReversed));

            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        public void SortItemsByTimes()
        {
            if (itemSorting == ItemStatsSorting.times)
            {
                itemSorting = ItemStatsSorting.timesReversed;
            }
            else
            {
                itemSorting = ItemStatsSorting.times;
            }

            List<ItemStats> rows = GetItemObjects();
            if (rows.Count < 2)
            {
                return;
            }
            // Same toggle as the percentage sort. Rows with equal timesShown may change their
            // relative order between clicks.
            rows.Sort(new ItemStatsTimesComparer(itemSorting == ItemStatsSorting.timesReversed));

            for (int i = 0; i < rows.Count; ++i)
            {
                rows[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Stops at the first inactive child. The Update methods and the sort methods keep every
        /// active row ahead of the hidden ones, so this returns exactly the displayed rows.
        /// </summary>
        private List<LevelStats> GetLevelObjects()
        {
            List<LevelStats> objects = new List<LevelStats>();
            for (int i = 0; i < levelStatsHolder.childCount; ++i)
            {
                Transform t = levelStatsHolder.GetChild(i);
                if (!t.gameObject.activeSelf)
                {
                    break;
                }
                objects.Add(t.GetComponent<LevelStats>());
            }
            return objects;
        }

        /// <summary>
        /// Same prefix walk as GetLevelObjects, for the item holder.
        /// </summary>
        private List<ItemStats> GetItemObjects()
        {
            List<ItemStats> objects = new List<ItemStats>();
            for (int i = 0; i < itemStatsHolder.childCount; ++i)
            {
                Transform t = itemStatsHolder.GetChild(i);
                if (!t.gameObject.activeSelf)
                {
                    break;
                }
                objects.Add(t.GetComponent<ItemStats>());
            }
            return objects;
        }

        /// <summary>
        /// Orders rows by the index stored when the row is filled. It is also the tie-breaker that
        /// keeps the other level comparers' results deterministic.
        /// </summary>
        private struct LevelStatsOriginalIndexComparer : IComparer<LevelStats>
        {
            private bool reversed;
            public LevelStatsOriginalIndexComparer(bool reversed)
            {
                this.reversed = reversed;
            }

            public int Compare(LevelStats o1, LevelStats o2)
            {
                if (reversed)
                {
                    return o2.index.CompareTo(o1.index);
                }
                else
                {
                    return o1.index.CompareTo(o2.index);
                }
            }
        }

        private struct LevelStatsTimeComparer : IComparer<LevelStats>
        {
            private bool reversed;
            public LevelStatsTimeComparer(bool reversed)
            {
                this.reversed = reversed;
            }

            public int Compare(LevelStats o1, LevelStats o2)
            {
                // Equal values fall back to index in the same direction. For example, two rows
                // with equal time and indices 2 and 5 sort as 2, 5 ascending and as 5, 2 reversed.
                if (o1.time == o2.time)
                {
                    return new LevelStatsOriginalIndexComparer(reversed).Compare(o1, o2);
                }

                if (reversed)
                {
                    return o2.time.CompareTo(o1.time);
                }
                else
                {
                    return o1.time.CompareTo(o2.time);
                }
            }
        }


        private struct LevelStatsPercentageComparer : IComparer<LevelStats>
        {
            private bool reversed;
            public LevelStatsPercentageComparer(bool reversed)
            {
                this.reversed = reversed;
            }

            public int Compare(LevelStats o1, LevelStats o2)
            {
                // Uses == on percentage, so only exact equality falls through to the index
                // tie-break.
                if (o1.percentage == o2.percentage)
                {
                    return new LevelStatsOriginalIndexComparer(reversed).Compare(o1, o2);
                }

                if (reversed)
                {
                    return o2.percentage.CompareTo(o1.percentage);
                }
                else
                {
                    return o1.percentage.CompareTo(o2.percentage);
                }
            }
        }

        private struct LevelStatsTimesPlayedComparer : IComparer<LevelStats>
        {
            private bool reversed;
            public LevelStatsTimesPlayedComparer(bool reversed)
            {
                this.reversed = reversed;
            }

            public int Compare(LevelStats o1, LevelStats o2)
            {
                // Equal played counts fall back to the index order in the same direction.
                if (o1.played == o2.played)
                {
                    return new LevelStatsOriginalIndexComparer(reversed).Compare(o1, o2);
                }

                if (reversed)
                {
                    return o2.played.CompareTo(o1.played);
                }
                else
                {
                    return o1.played.CompareTo(o2.played);
                }
            }
        }

        /// <summary>
        /// Compares only percentage, with no secondary key.
        /// </summary>
        private struct ItemStatsPercentageComparer : IComparer<ItemStats>
        {
            private bool reversed;
            public ItemStatsPercentageComparer(bool reversed)
            {
                this.reversed = reversed;
            }

            public int Compare(ItemStats o1, ItemStats o2)
            {
                if (reversed)
                {
                    return o2.percentage.CompareTo(o1.percentage);
                }
                else
                {
                    return o1.percentage.CompareTo(o2.percentage);
                }

            }
        }

        /// <summary>
        /// Compares only timesShown, with no secondary key.
        /// </summary>
        private struct ItemStatsTimesComparer : IComparer<ItemStats>
        {
            private bool reversed;
            public ItemStatsTimesComparer(bool reversed)
            {
                this.reversed = reversed;
            }

            public int Compare(ItemStats o1, ItemStats o2)
            {
                if (reversed)
                {
                    return o2.timesShown.CompareTo(o1.timesShown);
                }
                else
                {
                    return o1.timesShown.CompareTo(o2.timesShown);
                }
            }
        }
    }
}
