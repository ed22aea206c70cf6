/*
 * Turns a player's logged sessions into the summary stats and mistake lists shown in the player
 * manager. The processor calls OnPlayerDataProcessBegin to reset counters, then
 * OnPlayerDataProcessLog for each log and OnPlayerDataProcessTrial for each of its trials. Last it
 * calls OnPlayerDataProcessEnd, which writes totals, level progress and the filtered mistake lists
 * into the player's progress overview. The log callback stores the current level's module in a
 * field, so the trial callback can send wrong answers to the word-forming collector or the general
 * one. The row and progress getters read only what a finished run saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player.stats {
public class GraphoLearnPlayerStatsProvider : DefaultPlayerStatsProvider {

    /// <summary>
    /// Keys under which results are stored in the progress overview's varying values; the row and
    /// progress getters read the same keys back.
    /// </summary>
    public const string KEY_LEVELS_PROGRESS = "levelsProgress";
    public const string KEY_LEVELS_PLAYED = "levelsPlayed";
    public const string KEY_WORDFORMING_MISTAKES = "wordFormMistakes";
    public const string kEY_OTHER_MISTAKES = "otherMistakes";

    // How many first trials we process for item mistakes?
    private const int NUM_TRIALS_WORDFORMING = 50;
    /// <summary>
    /// Both limits count only wrong answers: a collector is done after 50 or 100 wrong answers,
    /// however many correct ones came between.
    /// </summary>
    private const int NUM_TRIALS = 100;
    /// <summary>
    /// Prefab name given to each item row built in AddItemMistakeRows.
    /// </summary>
    private const string PREFAB_ITEM_MISTAKE = "ItemMistakeRow";

	// Version needs to be bumped for any change that requires recomputing stats.
	// If only it's UI changes, its not needed.
    private const int VERSION = 4;

    /// <summary>
    /// Running counts that OnPlayerDataProcessBegin resets; they are written out as totalTrials and
    /// correctTrials when processing ends.
    /// </summary>
    private int totalTrials;
    private int correctTrials;
    private bool collectItemMistakes;
    private bool includeAssessments;
    /// <summary>
    /// Created only when collectItemMistakes is set, and every use is guarded by that flag, so
    /// otherwise they stay null.
    /// </summary>
    private MistakeCollector wordFormingMistakes;
    private MistakeCollector otherMistakes;
    /// <summary>
    /// Module of the level in the log most recently passed to OnPlayerDataProcessLog;
    /// OnPlayerDataProcessTrial uses it to pick a collector.
    /// </summary>
    private IngameModule currentLevelModule;

    /// <summary>
    /// collectItemMistakes turns on the mistake lists and their stat rows; includeAssessments also
    /// lets trials from assessment levels into those lists.
    /// </summary>
    public GraphoLearnPlayerStatsProvider(bool collectItemMistakes = false, bool includeAssessments = false) {
        this.collectItemMistakes = collectItemMistakes;
        this.includeAssessments = includeAssessments;
    }

    protected override int CurrentStatsVersion {
        get { return VERSION; }
    }

    /// <summary>
    /// Resets the counters and clears alerts, and when mistakes are collected starts fresh
    /// collectors, so a rerun never adds to an earlier run's data.
    /// </summary>
    public override void OnPlayerDataProcessBegin(Player player) {
        totalTrials = 0;
        correctTrials = 0;
        // Clear Alerts and add them upon processing again
        if (player.Alerts != null) {
            player.Alerts.Clear();
        }
        var progressOverview = player.progressOverview;
        if (collectItemMistakes) {
            wordFormingMistakes = new MistakeCollector(NUM_TRIALS_WORDFORMING);
            otherMistakes = new MistakeCollector(NUM_TRIALS);
        }
    }

    /// <summary>
    /// Returning false tells the processor this listener wants no more log callbacks. Without item
    /// mistakes that happens on the first log, while trials keep being counted. With them it
    /// happens once both collectors are done; currentLevelModule then keeps its last value, which
    /// no longer matters because trials skip the collectors.
    /// </summary>
    public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log) {
        // Try to figure out current level module
        if (collectItemMistakes) {
            // Levels that are not found, or whose intention is neither default nor an allowed
            // assessment, map to JoinDemo, which the trial switch skips, so their answers never
            // reach a collector.
            var level = GameLevels.Instance.GetLevel(log.levelName, false);
            if (level != null &&
                (level.analysisSettings.levelIntention == LevelIntention.DEFAULT_INTENTION ||
                 (level.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL && includeAssessments))) {
                currentLevelModule = level.moduleSettings.gameModule;
            }
            else {
                currentLevelModule = IngameModule.JoinDemo; // dummy module, we wont use it anyway
            }
            // Continue processing data if either of the collections has items left to process
            return !wordFormingMistakes.done || !otherMistakes.done;
        }

        return false;
    }

    /// <summary>
    /// Always returns true, so every trial is counted in the totals even after the mistake
    /// collectors are done.
    /// </summary>
    public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log) {
        if (trial.answerWasCorrect) {
            correctTrials += 1;
        }

        totalTrials += 1;

        if (collectItemMistakes && (!wordFormingMistakes.done || !otherMistakes.done)) {
            switch (currentLevelModule) {
                // Do not analyze these
                case IngameModule.JoinDemo:
                case IngameModule.SentenceForming:
                case IngameModule.SegmentationTask:
                case IngameModule.SectionPicking:
                case IngameModule.CookingGame:
                    break;
                // Word forming
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    // Word-forming trials have their answer's separators removed by the collector,
                    // so the whole answer is counted as one mistake.
                    wordFormingMistakes.Update(trial, true);
                    break;
                // Any module not listed above goes to the general collector, which splits answers
                // at '|' into separate parts.
                default:
                    otherMistakes.Update(trial, false);
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Needs player.playedLevels; if they are not loaded, they are loaded here before the level
    /// counts are read.
    /// </summary>
    public override void OnPlayerDataProcessEnd(Player player) {
        var progressOverview = player.progressOverview;
        progressOverview.PlayerStatsVersion = VERSION; // Important: this will SAVE the overview as well!

        // Save general info
        progressOverview.SetVaryingInt("totalTrials", totalTrials);
        progressOverview.SetVaryingInt("correctTrials", correctTrials);

        // If currently does not exist (not loaded), load it.
        // Note that it may not be loaded if processing is done in background during batch processing
        if (player.playedLevels == null) {
            Debug.Log("Loading local player progress to access played levels");
            player.LoadLocalPlayerProgress();
        }

        // Save levels played information
        progressOverview.SetVaryingInt(KEY_LEVELS_PLAYED, player.playedLevels.GetTimesTriedAllLevels());
        // Stored as a fraction; the progress getters read it back and multiply it by 100 for
        // display.
        progressOverview.SetVaryingFloat(KEY_LEVELS_PROGRESS, player.playedLevels.GetPassedPercentage(GameLevels.Instance));

        // Save commonly failed items
        if (collectItemMistakes) {
            HandleItemMistakes(KEY_WORDFORMING_MISTAKES, wordFormingMistakes, progressOverview);
            HandleItemMistakes(kEY_OTHER_MISTAKES, otherMistakes, progressOverview);
        }
    }

    /// <summary>
    /// Picks the items worth showing from one collector, orders them worst first, keeps at most ten
    /// and saves them in binary form under key, or clears the key when none qualify. The predicate
    /// returns true for items to drop. Example: 2 correct and 1 wrong gives 3 rounds and a 0.33
    /// wrong rate, so that item stays only if wasSuccessfulInRow is not true.
    /// </summary>
    private void HandleItemMistakes(string key, MistakeCollector collector, ProgressOverview progress) {
        // Filter items list so that only worst things are kept
        var sortedMistakesList = collector.GetFilteredItemsList(item =>
            // Discard items that were never answered wrong
            item.wrongCount == 0 ||

            // Discard items, where number of rounds is less than minimum
            item.correctCount + item.wrongCount < 3 ||

            // Discard items, which were passed within 20 % error percentage
            item.WrongPercentage < 0.2f ||

					// Discard items which were wrong only once or twice and the player was still able to continue with enough correct answers
						item.wasSuccessfulInRow.GetValueOrDefault() == true
				);

        // Clumsy clean-up: Remove items that didn't have any mistakes, because they seem to POP up quite commonly
        if (sortedMistakesList != null) {
            // An item's mistakes stay null when every part of each wrong answer matched the target
            // itself once lowercased, so such an item has no wrong answers to list.
            for (int i = sortedMistakesList.Count - 1; i >= 0; i--) {
                if (sortedMistakesList[i].mistakes == null) {
                    sortedMistakesList.RemoveAt(i);
                }
            }
        }

        byte[] serialized = null;
        // Clearing the key stops an earlier run's list from being shown again.
        if (sortedMistakesList == null || sortedMistakesList.Count < 1) {
            // Erase value, since no items worth keeping
            progress.SetVaryingData(key, null);
            return;
        }

        // Sort list: "worst wrong percentage -> best wrong percentage"
        sortedMistakesList.Sort((a, b) => {
            // Ascending correct rate puts the worst items first, and for rates within 0.0001 the
            // item with more wrong answers comes first. Example: 1 of 4 correct (0.25) sorts
            // before 2 of 5 (0.4), and two items at 0.5 with 3 and 2 wrong sort 3 then 2.
            var aCorrectPercentage = a.CorrectPercentage;
            var bCorrectPercentage = b.CorrectPercentage;
            // Compare correct percentages. If they are too close to each other, compare wrong counts:
            if (Mathf.Abs(aCorrectPercentage - bCorrectPercentage) < 0.0001f) {
                return b.wrongCount - a.wrongCount;
            }
            // Compare realized error percentages - e.g. bigger hurdles first
            return (aCorrectPercentage.CompareTo(bCorrectPercentage));
        });

        // Limit maximum number of items to ten
        while (sortedMistakesList.Count > 10) {
            // Trimming from the end drops the best of the remaining items; ten also fits in the
            // single count byte that SerializeMistakes writes.
            sortedMistakesList.RemoveAt(sortedMistakesList.Count - 1);
        }

        // Sort mistakes
        foreach (var item in sortedMistakesList) {
            // Serialize writes only mistakesSorted, so each kept item must be sorted before
            // saving.
            item.SortMistakes();
        }

        // Save into 'varying data', which saves to server upon calling save
        serialized = SerializeMistakes(sortedMistakesList);
        progress.SetVaryingData(key, serialized);
    }

    /// <summary>
    /// A stats version of zero or less means no processing run has saved results yet, so null is
    /// returned and no rows are shown.
    /// </summary>
    public override List<PlayerManagerExpandedElement.BasicStatRow> GetBasicStatRows(Player player) {
        // If no stats, return null to signal no rows
        var progressOverview = player.progressOverview;
        if (progressOverview.PlayerStatsVersion <= 0) {
            return null;
        }

        List<PlayerManagerExpandedElement.BasicStatRow> stats = new List<PlayerManagerExpandedElement.BasicStatRow>();
        stats.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_progress"), null));

		// The fraction is shown as a percentage with one decimal; for example 0.8 becomes 80.0%.
		stats.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_totalCorrect"),
			string.Format("{0:0.0}%", progressOverview.totalCorrectPercentage * 100.0f)));

        stats.Add(new PlayerManagerExpandedElement.BasicStatRow(Language.Get("playerManager_levelsPlayed"),
            progressOverview.GetVaryingInt(KEY_LEVELS_PLAYED, 0).ToString()));
		
        // Mistake rows appear only when this provider collects them, with the general list placed
        // before the word-forming list.
        if (collectItemMistakes) {
            AddItemMistakeRows(player, kEY_OTHER_MISTAKES, Language.Get("playerManager_commonMistakesTitle"),
                Language.Get("playerManager_commonMistakesTooltip"), ref stats);
            AddItemMistakeRows(player, KEY_WORDFORMING_MISTAKES, Language.Get("playerManager_commonMistakesWordFormingTitle"),
                Language.Get("playerManager_commonMistakesWordFormingTooltip"), ref stats);
        }

        return stats;
    }

    /// <summary>
    /// Adds a header row with its tooltip, then one prefab row per saved item with that ItemInfo
    /// passed as the item parameter; nothing is added when the key holds no data.
    /// </summary>
    private static void AddItemMistakeRows(Player player, string key, string header, string tooltip, ref List<PlayerManagerExpandedElement.BasicStatRow> stats) {
        var data = player.progressOverview.GetVaryingData(key);
        if (data == null || data.Length == 0) {
            return;
        }
        var words = DeserializeMistakes(data);
        if (words == null) {
            return;
        }

        stats.Add(new PlayerManagerExpandedElement.BasicStatRow(header, null, tooltip));
        foreach (var item in words) {
            PlayerManagerExpandedElement.CustomStatRow itemRow = new PlayerManagerExpandedElement.CustomStatRow(PREFAB_ITEM_MISTAKE);
            itemRow.AddCustomParam("item", item);
            stats.Add(itemRow);
        }


    }

    /// <summary>
    /// Builds one row for each alert that is non-null and not custom. Its text comes from the
    /// localized key playerManager_alert_ plus the alert key, and the rows are then ordered by
    /// SortAlertRows.
    /// </summary>
    public override List<PlayerManagerExpandedElement.AlertRow> GetAlertRows(Player player) {
        if (!player.Alerts.HasAlerts) {
            return null;
        }

        List<PlayerManagerExpandedElement.AlertRow> alertList = new List<PlayerManagerExpandedElement.AlertRow>();
        var alerts = player.Alerts.GetAlertsAsList();
        for (int i = 0; i < alerts.Count; i++) {
            var alert = alerts[i].Value;
            if (alert != null && !alert.IsCustomAlert) {
                var text = alert.GetAlertText(Language.Get("playerManager_alert_" + alerts[i].Key));
                var tooltip = PlayerAlerts.GetAlertTooltip(alerts[i].Key, alert);
                alertList.Add(new PlayerManagerExpandedElement.AlertRow(text, alert, tooltip));
            }
        }
        SortAlertRows(alertList);
        return alertList; // Always has information
    }

    public override bool SupportsPlayerMainProgress() {
        return true;
    }

    public override float GetPlayerMainProgress(Player player) {
        return player.progressOverview.GetVaryingFloat(KEY_LEVELS_PROGRESS, 0.0f);
    }

    /// <summary>
    /// Example: a stored 0.425 shows as the localized label followed by 42.5%.
    /// </summary>
    public override string GetPlayerMainProgressText(Player player) {
        var fPercentage = player.progressOverview.GetVaryingFloat(KEY_LEVELS_PROGRESS, 0.0f);
        return string.Format("{0} {1:0.0}%", Language.Get("playerManager_levelProgress"), fPercentage * 100.0f);
    }

    /// <summary>
    /// Shared by every ItemInfo.ToString call and cleared at the start of each, so each call builds
    /// its text from scratch.
    /// </summary>
    private static StringBuilder buf = new StringBuilder();

    /// <summary>
    /// Per-target tally: correct and wrong counts, wrong answers with their counts while
    /// collecting, and mistakesSorted, which is the only mistake data saved and loaded.
    /// </summary>
    internal class ItemInfo {
        public string target;
        public int correctCount;
        public int wrongCount;
        /// <summary>
        /// Set true by a correct answer while still unset, and false by any wrong answer given
        /// while correctCount is under five; once false it stays false.
        /// </summary>
        public bool? wasSuccessfulInRow;
        public Dictionary<string, int> mistakes;
        public List<Tuple<string, int>> mistakesSorted;

        public override string ToString() {
            buf.Length = 0;
            if (mistakes != null) {
                foreach (var pair in mistakes) {
                    buf.Append(pair.Key);
                    buf.Append('=');
                    buf.Append(pair.Value);
                    buf.Append(',');
                }
            }

            // Example: 3 correct and 1 wrong with mistakes b=1 prints [p, correct:3/4 (75%),
            // mistakes: b=1, ].
            return String.Format("[{0}, correct:{1}/{2} ({4:0}%), mistakes: {3} ]", target, correctCount,
                correctCount + wrongCount, buf.ToString(), (correctCount / (float) (correctCount + wrongCount)) * 100f);
        }

        /// <summary>
        /// Copies mistakes into mistakesSorted, ordered by count descending and then by text
        /// ascending, e.g. b=2, d=1, q=1. The sum can differ from wrongCount, because one wrong
        /// answer may add several parts or none; a mismatch only logs a warning.
        /// </summary>
        internal void SortMistakes() {
            if (mistakes == null) {
                mistakesSorted = null;
                return;
            }

            mistakesSorted = new List<Tuple<string, int>>(mistakes.Count);
            int mistakesSum = 0;
            foreach (var pair in mistakes) {
                mistakesSorted.Add(new Tuple<string, int>(pair.Key, pair.Value));
                mistakesSum += pair.Value;
            }

            if (mistakesSum != wrongCount) {
                Debug.LogWarning("Mistake count " + mistakesSum + " doesn't match wrong answers " + wrongCount + "?");
            }

            mistakesSorted.Sort((a, b) => {
                // If counts are equal, compare tuple string names
                if (a.Second == b.Second) {
                    return a.First.CompareTo(b.First);
                }
                return b.Second - a.Second;
            });


        }

        /// <summary>
        /// Layout: target string, then correct count, wrong count and pair count as ushort, then
        /// each text with its count. A null mistakesSorted is written as zero pairs. Deserialize
        /// reads the fields back in exactly this order.
        /// </summary>
        internal void Serialize(BinaryWriter writer) {
            writer.Write(target);
            writer.Write((ushort) correctCount);
            writer.Write((ushort) wrongCount);
            if (mistakesSorted != null) {
                writer.Write((ushort) mistakesSorted.Count);
                if (mistakesSorted.Count > 0) {
                    foreach (var pair in mistakesSorted) {
                        writer.Write(pair.First);
                        writer.Write((ushort) pair.Second);
                    }
                }
            }
            else {
                writer.Write((ushort) 0);
            }
        }

        /// <summary>
        /// Loads the pairs straight into mistakesSorted in their saved order and leaves mistakes
        /// null.
        /// </summary>
        internal void Deserialize(BinaryReader reader, int version) {
            target = reader.ReadString();
            correctCount = reader.ReadUInt16();
            wrongCount = reader.ReadUInt16();
            mistakes = null;
            mistakesSorted = new List<Tuple<string, int>>();
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++) {
                string name = reader.ReadString();
                int value = reader.ReadUInt16();
                mistakesSorted.Add(new Tuple<string, int>(name, value));
            }
        }

        /// <summary>
        /// Returns 0 for an item with no answers, so WrongPercentage is then 1.
        /// </summary>
        public float CorrectPercentage {
            get {
                int totalItems = (wrongCount + correctCount);
                if (totalItems <= 0) return 0f;
                return correctCount / ((float)totalItems);
            }
        }

        public float WrongPercentage {
            get { return 1f - CorrectPercentage; }
        }
    }

    /// <summary>
    /// Tallies answers per target for one group of modules until numTrials wrong answers have been
    /// seen; after that Update ignores further trials.
    /// </summary>
    private class MistakeCollector {
        private int numTrials;

        public MistakeCollector(int numTrials) {
            this.numTrials = numTrials;
        }

        // A wrong answer given before this many correct answers marks the item as not successful in a row.
        private const int SUCCESS_COUNT_IN_ROW = 5;

        // target -> itemInfo
        public Dictionary<string, ItemInfo> items;

        private static readonly string[] SEPARATOR = new[] {"|"};
        private HashSet<string> uniqueParts = new HashSet<string>();

        public int trialsProcessed;
        public bool done;

        /// <summary>
        /// Trials with no answer are ignored. Targets are keyed in lowercase. A target containing
        /// '|' is kept only when all its parts are equal: ab|ab counts as ab, while ab|cd is
        /// dropped before any count changes.
        /// </summary>
        internal void Update(ProtoMiniLogTrial trial, bool isWordForming) {
            if (done || trial == null || trial.answer == null) return;

            if (items == null) {
                items = new Dictionary<string, ItemInfo>();
            }

            // Get target in lowercase
            var partLowercase = trial.target.ToLowerInvariant();

            // Discard compound parts ones
            if (partLowercase.Contains(SEPARATOR[0])) {
                var parts = partLowercase.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                foreach (var part in parts) {
                    if (!parts[0].Equals(part)) return;
                }

                // This is pure compound with same repeating same target - save simply one of those
                partLowercase = parts[0];
            }
            // Get or create item info
            ItemInfo info = null;
            items.TryGetValue(partLowercase, out info);
            if (info == null) {
                info = new ItemInfo();
                info.target = partLowercase;
                items[partLowercase] = info;
            }

            // Add count
            if (trial.answerWasCorrect) {
                info.correctCount++;
                if (!info.wasSuccessfulInRow.HasValue) {
                    info.wasSuccessfulInRow = true;
                }
            }
            else {
                // Example: two correct answers then a wrong one leaves correctCount at 2, under
                // five, so the item is marked false; a wrong answer after six correct ones leaves
                // it true.
                info.wrongCount++;
                if (info.correctCount < SUCCESS_COUNT_IN_ROW) {
                    info.wasSuccessfulInRow = false;
                }

                // Add "mistakes" if any made
                string mistakeLowerCase = trial.answer.ToLowerInvariant();

                // If word is in wordforming, word compound may be separated by vertical lines
                if (isWordForming) {
                    // After this, the split below yields the whole answer as a single part.
                    mistakeLowerCase = mistakeLowerCase.Replace("|", string.Empty);
                }

                // Each distinct part other than the target counts once per trial: the answer b|b|d
                // for target p adds 1 to b and 1 to d.
                var parts = mistakeLowerCase.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);

                // Gather unique parts
                uniqueParts.Clear();
                foreach (var part in parts) {
                    uniqueParts.Add(part);
                }

                // Add to info structure
                foreach (var part in uniqueParts) {
                    if (!part.Equals(partLowercase)) {
                        int value = 0;
                        if (info.mistakes == null) {
                            info.mistakes = new Dictionary<string, int>();
                        }
                        else {
                            info.mistakes.TryGetValue(part, out value);
                        }
                        info.mistakes[part] = value + 1;
                    }
                }

                // Only wrong answers count towards the processed trial limit
                if (++trialsProcessed >= numTrials)
                    done = true;
            }

        }

        /// <summary>
        /// Returns the items for which filterRule is false, in dictionary order, or null when
        /// nothing was collected.
        /// </summary>
        internal List<ItemInfo> GetFilteredItemsList(Predicate<ItemInfo> filterRule) {

            if (items == null || items.Count < 1)
                return null;

            List<ItemInfo> list = new List<ItemInfo>(items.Count);
            // Add all (filtered)
            foreach (var item in items) {
                var itemInfo = item.Value;
                if (!filterRule(itemInfo)) {
                    list.Add(itemInfo);
                }
            }

            return list;
        }

    }



    /// <summary>
    /// Layout is a version byte, an item count byte, then each item's own fields;
    /// DeserializeMistakes reads it back in the same order.
    /// </summary>
    private static byte[] SerializeMistakes(List<ItemInfo> mistakes) {
        using (var stream = new MemoryStream()) {
            using (var writer = new BinaryWriter(stream)) {
                writer.Write((byte) MISTAKE_BIN_VERSION);
                writer.Write((byte) mistakes.Count);
                if (mistakes.Count > 0) {
                    foreach (var item in mistakes) {
                        item.Serialize(writer);
                    }
                }
            }

            return stream.ToArray();
        }
    }

    private const int MISTAKE_BIN_VERSION = 1;
    /// <summary>
    /// Reads the version and count bytes, then that many items in order.
    /// </summary>
    private static List<ItemInfo> DeserializeMistakes(byte[] data) {

        List<ItemInfo> list = new List<ItemInfo>();
        using (var stream = new MemoryStream(data)) {
            using (var reader = new BinaryReader(stream)) {
                var version = reader.ReadByte();
                var count = reader.ReadByte();
                for (int i = 0; i < count; i++) {
                    var item = new ItemInfo();
                    item.Deserialize(reader, version);
                    list.Add(item);
                }
            }
        }

        return list;
    }
}
}
