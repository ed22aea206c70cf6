/*
 * Builds one log per session or per level as a list of timestamped events, checks their order with
 * a stack, and saves the result as a zip holding one JSON entry. Callers create a log with
 * StartLog, then log scenes or a level. In a level, each trial is a Trial event whose own nested
 * list receives the TrialStart, selection, TrialEnd and TrialFinished events. The stack only
 * checks order and is never saved; an event in the wrong order is reported but still recorded.
 * ToJSON and SaveLog turn the events into the file, while ChangePlayerID and DeserializeToJSON
 * read and rewrite logs already stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.compression;
using QuateVia.files;
using QuateVia.ingame;
using QuateVia.levels;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace QuateVia.game.Logging {

    public class GameLog {
        
        public const char ITEM_CONCAT_CHAR = '|';

        public const string EVENTS_STR = "events";
        public const string EVENT_TYPE_STR = "eventType";
        public const string TIMESTAMP_STR = "timeStamp";

        public const string FAKED = "faked";

        public const string PAUSE_CAUSE = "cause";
        public const string TRIAL_SELECTION = "selection";

        /// <summary>
        /// Written as the root logVersion field of every saved log.
        /// </summary>
        private const int LOG_VERSION = 14;
        
        /// <summary>
        /// Selects which order rules CheckExpectedEventType applies and prefixes the file name;
        /// StartLevel switches it to Level after construction.
        /// </summary>
        private GameLogType logType;

        public long playerID { get; set; }
        /// <summary>
        /// Milliseconds since the Unix epoch at construction; it serves as the date field and as
        /// the varying part of the file name.
        /// </summary>
        private long startTime;

        /// <summary>
        /// Top-level events in logging order; trial-level events live inside the GameLogTrial
        /// entries instead.
        /// </summary>
        public List<GameLogEvent> events = new List<GameLogEvent>();
        /// <summary>
        /// Holds the begin events still open, such as LevelStart or TrialStart, so each new event
        /// can be checked against the top; it is never serialized.
        /// </summary>
        private readonly Stack<GameLogEventType> eventStack = new Stack<GameLogEventType>();

        /// <summary>
        /// Set by StartTrial and cleared by TrialFinished; InTrial and all trial logging depend on
        /// it being non-null.
        /// </summary>
        private GameLogTrial currentTrial;

        private long userID;
        private GameID gameID;
        private string researchCode;
        /// <summary>
        /// Created on the first AddExtraFile call; these files are packed into the saved zip and
        /// deleted once the zip exists.
        /// </summary>
        private List<FileInfo> extraFiles;

        /// <summary>
        /// Kept from StartLevel and handed to each GameLogTrial, which uses it to decide whether a
        /// trial must have a target item.
        /// </summary>
        private GameLevel level;

        private GameLog() {
        }

        private GameLog(GameLogType logType, GameID gameID, long userID, long playerID, string researchCode) {
            this.logType = logType;
            this.userID = userID;
            this.gameID = gameID;
            this.playerID = playerID;
            this.researchCode = researchCode;
            startTime = DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }

        /// <summary>
        /// The only way to create a log; the start time is fixed here, so the file name is known
        /// before any event is logged.
        /// </summary>
        public static GameLog StartLog(GameLogType logType, GameID gameID, long userID, long playerID, string researchCode) {
            return new GameLog(logType, gameID, userID, playerID, researchCode);
        }

        /// <summary>
        /// In a session log the stack must be empty at SceneStart, so scenes cannot nest; the scene
        /// name goes in the scene parameter.
        /// </summary>
        public void StartScene(string sceneName) {
            var e = new GameLogEvent(GameLogEventType.SceneStart, new LogEventParameter("scene", sceneName));
            LogEvent(e);
        }

        public void EndScene() {
            LogEvent(GameLogEventType.SceneEnd);
        }

        /// <summary>
        /// Starts the level log based on the GameLevel
        /// </summary>
        /// <param name="level"></param> level object
        public void StartLevel(GameLevel level) {
            // Switching the type here makes the following LevelStart go through the level rules,
            // which need an empty stack, rather than the session rules.
            logType = GameLogType.Level;
            this.level = level;

            List<LogEventParameter> eventParams = new List<LogEventParameter>();

            // Get level parameters

            // Basic information
            eventParams.Add(new LogEventParameter("levelName", level.FullName));
            if (string.IsNullOrEmpty(level.templateName)) {
                Debug.LogError("HOW THE HELL IS THE TEMPLATE NULL?");
            }
            eventParams.Add(new LogEventParameter("template", level.templateName));
            eventParams.Add(new LogEventParameter("module", level.moduleSettings.gameModule.ToString()));

            // Feedback settings
            TrialWrongFeedback trialWrongFeedback = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
            TrialCorrectFeedback trialCorrectFeedback = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
            bool repeatSoundAfterWrong = level.moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
            // Each feedback setting is written even when the module leaves it at its default:
            // ForceCorrect, ShowCorrect and true.
            eventParams.Add(new LogEventParameter("trialWrongFeedback", trialWrongFeedback.ToString()));
            eventParams.Add(new LogEventParameter("trialCorrectFeedback", trialCorrectFeedback.ToString()));
            eventParams.Add(new LogEventParameter("repeatSoundAfterWrong", repeatSoundAfterWrong.ToString()));

            // Optional analysis settings
            if (level.analysisSettings.levelIntention != LevelIntention.NONE) {
                // The analysis and content fields are only written when they differ from their
                // NONE or UNKNOWN value, so a missing key means the setting is unset.
                eventParams.Add(new LogEventParameter("levelIntention", level.analysisSettings.levelIntention.ToString()));
            }

            if (!string.IsNullOrEmpty(level.settings.analysisSettings.analysisType)) {
                eventParams.Add(new LogEventParameter("analysisType", level.analysisSettings.analysisType));
            }

            if (level.analysisSettings.analysisMethod != AnalysisMethod.NONE) {
                eventParams.Add(new LogEventParameter("analysisMethod", level.analysisSettings.analysisMethod.ToString()));
            }

            // trial settings
            if (level.analysisSettings.contentType != ContentType.UNKNOWN) {
                eventParams.Add(new LogEventParameter("contentType", level.analysisSettings.contentType.ToString()));
            }

            // All settings go into the single LevelStart event, which is the first event of a
            // level log.
            var e = new GameLogEvent(GameLogEventType.LevelStart, eventParams);
            LogEvent(e);
        }

        /// <summary>
        /// Searches only the top-level events, in logging order, and changes the first one of the
        /// given type. With timeStamp zero or below any timestamp matches; otherwise the timestamp
        /// must be equal. Returns false when nothing matched, leaving the log unchanged.
        /// </summary>
        public bool AddParameterToExistingEvent(GameLogEventType eventType, LogEventParameter levelParameter, long timeStamp = -1) {
            for (int i = 0; i < events.Count; i++) {
                var e = events[i];
                if (e.eventType == eventType) {

                    if (timeStamp <= 0 || e.timeStamp == timeStamp) {
                        e.parameters.Add(levelParameter);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Ends the level log
        /// </summary>
        /// <param name="resultParams">result data like game score etc</param>
        public void EndLevel(List<LogEventParameter> resultParams) {
            // Only a level log has the LevelStart that LevelEnd must close.
            if (logType != GameLogType.Level) {
                throw new InvalidOperationException("Log type not Level");
            }

            // Closes a trial that is still open by recording it as Canceled with the replay count
            // from the trial game, which leaves TrialEnd on top of the stack.
            if (GetStackState() == GameLogEventType.TrialStart) {
                int replayStimuliCount = 0;
                var trialGame = GameModule.FindModule<BaseTrialGame>();
                if (trialGame != null) {
                    replayStimuliCount = trialGame.ReplayedStimuliCountWithButtonClicks;
                }

                EndTrial(TrialResult.Canceled, replayStimuliCount);
            }

            // Finishing the trial pops TrialEnd and clears currentTrial, leaving LevelStart on top
            // as LevelEnd requires.
            if (GetStackState() == GameLogEventType.TrialEnd) {
                TrialFinished();
            }

            // Pushes LevelEnd, after which only Quit is accepted.
            LogEvent(GameLogEventType.LevelEnd, resultParams);
        }

        internal void AddExtraFile(FileInfo file) {
            if (extraFiles == null) {
                extraFiles = new List<FileInfo>();
            }
            extraFiles.Add(file);
        }

        public void LogEvent(GameLogEventType eventType, IList<LogEventParameter> parameters) {
            GameLogEvent e = new GameLogEvent(eventType, parameters);
            LogEvent(e);
        }

        public void LogEvent(GameLogEventType eventType, LogEventParameter singleParam) {
            GameLogEvent e = new GameLogEvent(eventType, singleParam);
            LogEvent(e);
        }

        public void LogEvent(GameLogEventType eventType) {
            GameLogEvent e = new GameLogEvent(eventType);
            LogEvent(e);
        }

        /// <summary>
        /// Applies the order rules as a stack machine. In a level log, LevelStart needs an empty
        /// stack and pushes; TrialStart needs LevelStart and pushes; TrialEnd replaces TrialStart;
        /// TrialFinished pops TrialEnd; LevelEnd pops LevelStart, must leave the stack empty and
        /// pushes LevelEnd; Quit pops it. In a session log, SceneStart and Quit need an empty stack
        /// and push, SceneEnd pops a SceneStart (or finds the stack empty, as in a session opened
        /// mid-scene), and LevelStart only needs SceneStart on top. Event types not listed are
        /// never checked.
        /// </summary>
        private void CheckExpectedEventType(GameLogEventType eventType) {
            try {
                if (logType == GameLogType.Session) {
                    switch (eventType) {
                        case GameLogEventType.SceneStart:
                            ConfirmExpectedEventType(GameLogEventType.SceneStart, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.SceneStart);
                            break;

                        case GameLogEventType.SceneEnd:
                            ConfirmExpectedEventType(GameLogEventType.SceneEnd, GameLogEventType.SceneStart, true);
                            if (eventStack.Count > 0) {
                                eventStack.Pop();
                            }
                            break;

                        case GameLogEventType.Quit:
                            ConfirmExpectedEventType(GameLogEventType.Quit, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.Quit);
                            break;

                        case GameLogEventType.LevelStart:
                            // No push here, so the scene stays on top and a later SceneEnd still
                            // matches.
                            ConfirmExpectedEventType(GameLogEventType.LevelStart, GameLogEventType.SceneStart);
                            break;
                    }
                } else if (logType == GameLogType.Level) {
                    switch (eventType) {
                        case GameLogEventType.LevelStart:
                            ConfirmExpectedEventType(GameLogEventType.LevelStart, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.LevelStart);
                            break;

                        case GameLogEventType.LevelEnd:
                            ConfirmExpectedEventType(GameLogEventType.LevelEnd, GameLogEventType.LevelStart);
                            eventStack.Pop();
                            // After LevelStart is popped the stack must be empty; anything still
                            // open below it fails this second check.
                            ConfirmExpectedEventType(GameLogEventType.None, GameLogEventType.None);
                            eventStack.Push(GameLogEventType.LevelEnd);
                            break;

                        case GameLogEventType.TrialStart:
                            ConfirmExpectedEventType(GameLogEventType.TrialStart, GameLogEventType.LevelStart);
                            eventStack.Push(GameLogEventType.TrialStart);
                            break;

                        case GameLogEventType.TrialEnd:
                            ConfirmExpectedEventType(GameLogEventType.TrialEnd, GameLogEventType.TrialStart);
                            eventStack.Pop();
                            eventStack.Push(GameLogEventType.TrialEnd);
                            break;

                        case GameLogEventType.TrialFinished:
                            ConfirmExpectedEventType(GameLogEventType.TrialFinished, GameLogEventType.TrialEnd);
                            eventStack.Pop();
                            break;

                        case GameLogEventType.Quit:
                            ConfirmExpectedEventType(GameLogEventType.Quit, GameLogEventType.LevelEnd);
                            eventStack.Pop();
                            break;
                    }
                }
            } catch (InvalidOperationException e) {
                // A failed check is only reported. The caller still records the event, and the
                // stack has already been cleared, so later checks start from empty.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Compares the top of the stack, or None when it is empty, with expected; with
        /// allowEmptyStack an empty stack passes without comparison. On a mismatch the whole stack
        /// is cleared before the throw. Example: TrialStart with LevelEnd on top throws, and the
        /// stack becomes empty.
        /// </summary>
        private void ConfirmExpectedEventType(GameLogEventType current, GameLogEventType expected, bool allowEmptyStack = false) {
            GameLogEventType stackState = GameLogEventType.None;
            if (eventStack.Count > 0) {
                stackState = eventStack.Peek();
            } else if (allowEmptyStack) {
                return;
            }
            if (stackState != expected) {
                // Mainly for callbacks to other modules returned after the new scene has loaded, but still expecting logging
                eventStack.Clear();
                throw new InvalidOperationException($"Invalid log state, expecting {expected} but got {stackState} when calling {current} in log type {logType}");
            }
        }

        /// <summary>
        /// The order check runs first but cannot block the event: the event is appended even when
        /// the check failed.
        /// </summary>
        public void LogEvent(GameLogEvent logEvent) {
            CheckExpectedEventType(logEvent.eventType);
            events.Add(logEvent);
        }

        /// <summary>
        /// The Trial container is added to the top-level list before currentTrial is set, and only
        /// then is TrialStart logged into its nested list; in the other order LogTrialEvent would
        /// see no trial and drop TrialStart.
        /// </summary>
        public void StartTrial() {
            if (logType != GameLogType.Level) {
                throw new InvalidOperationException("Log type is not Level");
            }

            var e = new GameLogTrial(level);
            LogEvent(e);
            currentTrial = e;
            LogTrialEvent(GameLogEventType.TrialStart);
        }

        /// <summary>
        /// Unlike LogTrialEvent, this throws rather than dropping the values when no trial is open
        /// or no trial is given.
        /// </summary>
        public void LogTrialValues(Trial trial, List<TrialItem> items) {
            if (!InTrial()) {
                throw new InvalidOperationException("Not in trial");
            }
            if (trial == null) {
                throw new ArgumentException("No trial");
            }
            currentTrial.LogTrialValues(trial, items);
        }

        public void LogTrialParameters(IList<LogEventParameter> parameters) {
            if (!InTrial()) {
                throw new InvalidOperationException("Not in trial");
            }
            if (parameters == null || parameters.Count <= 0) {
                throw new ArgumentException("No parameters");
            }
            currentTrial.AddParameters(parameters);
        }

        public bool InTrial() {
            // True from StartTrial until TrialFinished; TrialEnd alone does not close the trial,
            // so events can still be added after its result.
            return logType == GameLogType.Level && currentTrial != null;
        }

        public void ItemSelected(string itemLoggingName, bool correct) {
            // The correct flag is stored as the bool's string form, True or False.
            var ge = new GameLogEvent(GameLogEventType.TrialSelection, new LogEventParameter[] { new LogEventParameter(TRIAL_SELECTION, itemLoggingName), new LogEventParameter("correct", correct.ToString()) });
            LogTrialEvent(ge);
        }

        public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
            var e = new GameLogEvent(eventType, parameters);
            LogTrialEvent(e);
        }

        public void LogTrialEvent(GameLogEventType eventType, List<LogEventParameter> parameters) {
            var e = new GameLogEvent(eventType, parameters);
            LogTrialEvent(e);
        }

        /// <summary>
        /// Outside a trial the event is reported and dropped, not stored anywhere. Inside a trial
        /// it goes into the nested trial list and then through the same order check as top-level
        /// events.
        /// </summary>
        public void LogTrialEvent(GameLogEvent logEvent) {
            if (!InTrial()) {
                Debug.LogError($"Trying to log trial event {logEvent.eventType} while not in trial! Scene: {SceneManager.GetActiveScene().name}");
                return;
            }

            currentTrial.trialEvents.Add(logEvent);
            CheckExpectedEventType(logEvent.eventType);
        }

        /// <summary>
        /// The replay count is only written when it is positive; a Canceled trial with zero replays
        /// gets only trialResult=Canceled.
        /// </summary>
        public void EndTrial(TrialResult trialResult, int replayStimuliCount) {
            List<LogEventParameter> parameters = new List<LogEventParameter>(2);
            parameters.Add(new LogEventParameter("trialResult", trialResult.ToString()));
            if (replayStimuliCount > 0) {
                parameters.Add(new LogEventParameter("replayStimuliCount", replayStimuliCount));
            }
            LogTrialEvent(GameLogEventType.TrialEnd, parameters);
        }

        /// <summary>
        /// Other trial processing can be done after the original trial work is done (after the trial is assumed to have finished)
        /// </summary>
        public void TrialFinished() {
            // Logged before currentTrial is cleared, because LogTrialEvent needs an open trial to
            // store the event.
            LogTrialEvent(GameLogEventType.TrialFinished);
            currentTrial = null;
        }

        #region STORING TO DISK

        /// <summary>
        /// Saving does not clear events, so a later save writes the whole log again.
        /// </summary>
        public void EndLog() {
            SaveLocally(false /* temporary*/);
        }

        public void SaveLocally(bool temporarySave) {
            // The file path is derived from playerID at save time, so changing playerID beforehand
            // changes where the log goes.
            var json = ToJSON();
            var file = GetLogFile();

            SaveLog(new LogSaveParams(json, file), extraFiles);
        }

        /// <summary>
        /// Writes the pretty-printed JSON into the zip under the zip's base name with a .log
        /// extension, together with any extra files. Example: Level_1234.zip gets an entry
        /// Level_1234.log. Extra files are deleted only when the zip exists afterwards, and
        /// failures to delete them are ignored.
        /// </summary>
        private static void SaveLog(LogSaveParams logSave, List<FileInfo> extraFiles) {
            string logJson = logSave.json.ToString(true);
            var fileNameNoExt = Path.GetFileNameWithoutExtension(logSave.file.FullName) + ".log";
            ZipFileCreator.CreateZip(logSave.file, logJson, fileNameNoExt, extraFiles);
            try {
                if (extraFiles != null && extraFiles.Count > 0) {
                    if (logSave.file.Exists) {
                        foreach (var extraFile in extraFiles) {
                            extraFile.Delete();
                        }
                    }
                }
            } catch (Exception) {
                // We don't care that much if the delete fails afterwards
            }
            ErrorLog.LogWithoutConsole("Log saved to " + logSave.file.FullName);
        }

        private FileInfo GetLogFile() {
            // Placed in the unsynched logs directory of the current player.
            return new FileInfo(Path.Combine(DataStorage.Instance.GetUnsynchedLogsDir(playerID).FullName, GetLogFileName() + ".zip"));
        }

        public string GetLogFileName() {
            // The enum name plus the start milliseconds, such as Session_1234.
            return logType + "_" + startTime;
        }

        /// <summary>
        /// Bundles the JSON and its destination for the static SaveLog, which both SaveLocally and
        /// ChangePlayerID call.
        /// </summary>
        private class LogSaveParams {
            public JSONObject json;
            public FileInfo file;

            public LogSaveParams(JSONObject json, FileInfo file) {
                this.json = json;
                this.file = file;
            }
        }

        #endregion

        #region JSON

        /// <summary>
        /// Writes the type and the timestamp (as a string), then each parameter as its own field. A
        /// GameLogTrial also gets a trialItems array and a trialEvents array, and this same method
        /// converts each nested event; empty lists are left out.
        /// </summary>
        private static JSONObject EventToJSON(GameLogEvent logEvent) {
            JSONObject jsonEvent = new JSONObject(JSONObject.Type.ARRAY);
            jsonEvent.AddField(EVENT_TYPE_STR, logEvent.eventType.ToString());
            jsonEvent.AddField(TIMESTAMP_STR, logEvent.timeStamp.ToString());
            if (logEvent.parameters != null && logEvent.parameters.Count > 0) {
                foreach (var item in logEvent.parameters) {
                    jsonEvent.AddField(item.key, item.value);
                }
            }
            if (logEvent is GameLogTrial log) {
                if (log.trialLogItems != null && log.trialLogItems.Count > 0) {
                    JSONObject items = new JSONObject(JSONObject.Type.ARRAY);
                    for (int i = 0; i < log.trialLogItems.Count; i++) {
                        GameLogTrial.TrialLogItem item = log.trialLogItems[i];
                        items.Add(GetJSONItem(item));
                    }

                    jsonEvent.AddField("trialItems", items);
                }
                if (log.trialEvents != null && log.trialEvents.Count > 0) {
                    JSONObject events = new JSONObject(JSONObject.Type.ARRAY);
                    for (int iii = 0; iii < log.trialEvents.Count; iii++) {
                        GameLogEvent evnt = log.trialEvents[iii];
                        events.Add(EventToJSON(evnt));
                    }

                    jsonEvent.AddField("trialEvents", events);
                }
            }

            return jsonEvent;
        }

        /// <summary>
        /// Optional values are left out when they are null, and target only appears when true, so a
        /// missing target means a non-target item.
        /// </summary>
        private static JSONObject GetJSONItem(GameLogTrial.TrialLogItem item) {
            JSONObject jsonItem = new JSONObject(JSONObject.Type.OBJECT);
            jsonItem.AddField("name", item.name);
            if (item.text != null) {
                jsonItem.AddField("text", item.text);
            }
            if (item.image != null) {
                jsonItem.AddField("image", item.image);
            }
            if (item.type != null) {
                jsonItem.AddField("type", item.type);
            }
            if (item.target) {
                jsonItem.AddField("target", true);
            }
            return jsonItem;
        }

        /// <summary>
        /// A non-empty research code takes precedence; otherwise the numeric player ID is returned
        /// as text.
        /// </summary>
        public string GetPlayerLogServerIdentifier() {
            if (researchCode != null && researchCode.Length > 0) {
                return researchCode;
            }
            return playerID.ToString();
        }

        /// <summary>
        /// Header fields come first and are followed by the events array; user and player IDs are
        /// written as strings, and the date as the start milliseconds.
        /// </summary>
        public JSONObject ToJSON() {
            // Generate top level json object
            JSONObject root = new JSONObject(JSONObject.Type.OBJECT);

            root.AddField("logVersion", LOG_VERSION);
            root.AddField("logType", (int)logType);
            root.AddField("date", startTime.ToString(CultureInfo.InvariantCulture));
            root.AddField("gameID", gameID.ToString());
            root.AddField("versionCode", VersionInfo.Instance.versionCode);
            root.AddField("user", userID.ToString());
            root.AddField("player", playerID.ToString());
            if (researchCode != null) {
                root.AddField("researchCode", researchCode);
            }

            // Device information is written only for session logs, not for each level log.
            if (logType == GameLogType.Session) {
                JSONObject systemInfo = new JSONObject(JSONObject.Type.OBJECT);
                LogFields(systemInfo, GameLog.GetSystemInfo());
                root.AddField("System Info", systemInfo);
            }

            // Create log events and add all to events array
            JSONObject logEvents = new JSONObject(JSONObject.Type.ARRAY);
            root.AddField(EVENTS_STR, logEvents);

            // Filled in logging order; each top-level event expands its own nested trial data.
            for (int i = 0; i < events.Count; i++) {
                JSONObject eventObject = EventToJSON(events[i]);
                logEvents.Add(eventObject);
            }
            return root;
        }

        #endregion

        #region GET LOGGING INFO

        private void LogFields(JSONObject logRoot, IList<LogEventParameter> fields) {
            for (int i = 0; i < fields.Count; i++) {
                logRoot.AddField(fields[i].key, fields[i].value);
            }
        }

        /// <summary>
        /// Device, OS, memory and GPU values for the session header; memory sizes are written as
        /// plain numbers.
        /// </summary>
        public static LogEventParameter[] GetSystemInfo() {
            LogEventParameter[] fields = new LogEventParameter[] {
                new LogEventParameter("devicePlatform", Application.platform.ToString()),
                new LogEventParameter("buildPlatform", VersionInfo.Instance.platform.ToString()),
                new LogEventParameter("deviceModel", SystemInfo.deviceModel),
                new LogEventParameter("OS", SystemInfo.operatingSystem),
                new LogEventParameter("OS RAM", SystemInfo.systemMemorySize.ToString()),
                new LogEventParameter("CPU", SystemInfo.processorType),
                new LogEventParameter("GPU", SystemInfo.graphicsDeviceName),
                new LogEventParameter("GPU RAM", SystemInfo.graphicsMemorySize.ToString()),
                                                                  };
            return fields;
        }

        #endregion

        /// <summary>
        /// Returns the open event on top, or None when nothing is open; EndLevel uses it to decide
        /// which trial steps to close.
        /// </summary>
        public GameLogEventType GetStackState() {
            if (eventStack.Count > 0) {
                return eventStack.Peek();
            }
            return GameLogEventType.None;
        }

        /// <summary>
        /// Rewrites a stored log for another player or research code, and leaves missing or empty
        /// files alone. The player field changes only when newPlayerID is non-zero and the field
        /// currently equals oldPlayerID. A non-null newResearchCode is added when oldResearchCode
        /// is null and otherwise replaces a matching value; in both cases the file is rewritten.
        /// </summary>
        public static void ChangePlayerID(FileInfo logFile, long oldPlayerID, long newPlayerID, string oldResearchCode, string newResearchCode) {
            if (!logFile.Exists || logFile.Length <= 0) {
                return;
            }

            List<FileInfo> extraFiles;
            var json = DeserializeToJSON(logFile, out extraFiles);

            bool changed = false;
            if (newPlayerID != 0) {
                var player = json.GetField("player");
                if (long.Parse(player.str) == oldPlayerID) {
                    player.str = newPlayerID.ToString();
                    changed = true;
                }
            }

            if (newResearchCode != null) {
                if (oldResearchCode == null) {
                    json.AddField("researchCode", newResearchCode);
                } else {
                    var code = json.GetField("researchCode");
                    if (code.str == oldResearchCode) {
                        code.str = newResearchCode;
                    }
                }
                changed = true;
            }

            if (changed) {
                // This is bit of a hack cause SaveLog is a static function which replaces old file with new
                // log content. Since it has to delete the file and ReadZip closes it when the first log is
                // read, there is a need to create deep a copy of the file and work on that.
                if (".zip".Equals(logFile.Extension, StringComparison.InvariantCultureIgnoreCase)) {
                    // Zip logs are edited in place: the whole file is copied into memory, the JSON
                    // entry is written there, and the result is copied back, so the other entries
                    // stay in the zip.
                    byte[] buffer = new byte[4096]; // 4K copy buffer
                    try {
                        var fs = new FileStream(logFile.FullName, FileMode.Open);
                        using (Stream memStream = new MemoryStream()) {
                            try {
                                StreamUtils.Copy(fs, memStream, buffer);
                            } finally {
                                fs.Close();
                            }

                            // Opened over the memory copy, so the update never touches the file on
                            // disk directly.
                            ZipFile zipFile = new ZipFile(memStream);

                            var jsonStr = json.ToString(true);
                            // Convert the string to an byte array.
                            var bytes = Encoding.UTF8.GetBytes(jsonStr);
                            using (var ms = new MemoryStream(bytes, 0, bytes.Length)) {

                                // BeginUpdate and CommitUpdate bracket the change; the entry name
                                // matches the one that SaveLog and DeserializeToJSON use.
                                zipFile.BeginUpdate();

                                var fileNameNoExt = Path.GetFileNameWithoutExtension(logFile.FullName) + ".log";
                                CustomStaticDataSource customStaticDataSource = new CustomStaticDataSource(ms);
                                zipFile.Add(customStaticDataSource, fileNameNoExt);
                                zipFile.CommitUpdate();
                                // Keeps memStream open after Close, so it can be rewound and
                                // copied back to disk.
                                zipFile.IsStreamOwner = false;
                                zipFile.Close();
                                memStream.Position = 0;
                            }

                            // FileMode.Create truncates the file before the updated bytes are
                            // written.
                            using (fs = new FileStream(logFile.FullName, FileMode.Create)) {
                                Array.Clear(buffer, 0, buffer.Length);
                                StreamUtils.Copy(memStream, fs, buffer);
                            }
                        }

                    } catch (Exception e) {
                        Debug.LogError("Exception while updating log zip: " + e);
                    } finally {
                        buffer = null;
                    }
                } else {
                    // Files with other extensions are deleted and saved anew through SaveLog;
                    // extraFiles comes back null from DeserializeToJSON, so nothing extra is
                    // packed.
                    logFile.Delete();
                    logFile.Refresh();
                    SaveLog(new LogSaveParams(json, logFile), extraFiles);
                }
            }
        }

        /// <summary>
        /// Reads a zip log from the entry named like the zip with .log, and a plain .log file as
        /// UTF-8 text; any other extension throws. extraFiles is always set to null.
        /// </summary>
        public static JSONObject DeserializeToJSON(FileInfo logFile, out List<FileInfo> extraFiles) {
            string contents = null;
            extraFiles = null;
            if (".zip".Equals(logFile.Extension, StringComparison.InvariantCultureIgnoreCase)) {
                var fileNameNoExt = Path.GetFileNameWithoutExtension(logFile.FullName) + ".log";
                contents = ZipFileExtractor.ReadZipAsString(logFile, fileNameNoExt);
            } else if (".log".Equals(logFile.Extension, StringComparison.InvariantCultureIgnoreCase)) {
                using (var streamReader = new StreamReader(logFile.OpenRead(), Encoding.UTF8)) {
                    contents = streamReader.ReadToEnd();
                }
            } else {
                throw new InvalidOperationException("Invalid file extension, " + logFile.FullName);
            }

            return new JSONObject(contents, false);
        }

        /// <summary>
        /// Hands an already filled stream to ZipFile.Add as the content of an entry.
        /// </summary>
        public class CustomStaticDataSource : IStaticDataSource {
            private Stream _stream;

            /// <summary>
            /// Rewinds the given stream so its content is read from the first byte.
            /// </summary>
            public CustomStaticDataSource(Stream inputStream) {
                this._stream = inputStream;
                this._stream.Position = 0; // important
            }

            // Implement method from IStaticDataSource
            public Stream GetSource() {
                return _stream;
            }
        }
    }
}
