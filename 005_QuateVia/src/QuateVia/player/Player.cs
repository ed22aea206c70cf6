/*
 * Holds one learner's profile in a protobuf record whose setters lock it, and attaches per-player
 * data loaded on demand: progress, analysis data, avatar settings, mini logs and a progress
 * overview. Each of these reports changes back through ProgressChanged, which raises the local
 * point count. A small comma-separated file per player holds the local and server point counts
 * plus server and log sync timestamps; every accessor loads it once on first use, and every
 * changed setter rewrites the whole file. Sync checks compare local against server points and look
 * for unsent log and mini log files on disk. When a new ID is assigned, ChangePlayerID moves the
 * player directory, rewrites the ID inside stored files and logs, then updates the record and the
 * player groups.
 */
using QuateVia.Analysis;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.GraphoTools.serialization;
using QuateVia.player.alerts;
using static QuateVia.player.stats.CurrentPlayerKnowledge;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace QuateVia.player {
    /// <summary>
    /// Serialize and Deserialize cover only protoData; points, sync timestamps and the child data
    /// objects live in their own files and are loaded separately.
    /// </summary>
    public class Player : IGraphoSerializable, IEquatable<Player> {
        /// <summary>
        /// Name of the per-player file holding points and sync timestamps. The same constant is the
        /// lock object for reading and writing that file; a const string is interned, so every
        /// Player instance shares this one lock.
        /// </summary>
        private const string GRAPHOPOINTS_FILE = "graphopoints";
        /// <summary>
        /// PNG written by SaveThumbnail; ChangePlayerID leaves it untouched because it travels with
        /// the moved directory.
        /// </summary>
        private const string AVATAR_THUMBNAIL_FILE = "thumbnail.png";

        public const int VERSION = 1;

        /// <summary>
        /// Lower bound enforced by IsPlayerNameOK.
        /// </summary>
        public const int MIN_NAME_LENGTH = 3;
        public const int MAX_NAME_LENGTH = 64;

        /// <summary>
        /// Holds every field that Serialize writes; the setters below lock it so a concurrent
        /// Serialize sees either the old value or the new one.
        /// </summary>
        private ProtoPlayer protoData = new ProtoPlayer();

        /// <summary>
        /// When true, SaveGraphoPointsFile writes nothing and HasUnsynchedGameData always reports
        /// false.
        /// </summary>
        public bool readOnly;

        /// <summary>
        /// Falls back on a negative playerID when no local ID is stored. Example: playerID -5 and
        /// stored localPlayerID 0 give -5; after ChangePlayerID from -5 to 1234, the stored value
        /// is -5, so the old local ID stays reachable.
        /// </summary>
        public long localPlayerID {
            get {
                if (protoData.localPlayerID == 0 && protoData.playerID < 0) {
                    return protoData.playerID;
                }
                return protoData.localPlayerID;
            }
            set {
                if (value != protoData.localPlayerID) {
                    lock (protoData) {
                        protoData.localPlayerID = value;
                    }
                }
            }
        }

        /// <summary>
        /// Sign of the ID matters elsewhere: 0 marks the test player (IsTestPlayer) and a positive
        /// value a registered one (IsRegistered).
        /// </summary>
        public long playerID {
            get {
                return protoData.playerID;
            }
            private set {
                if (value != protoData.playerID) {
                    lock (protoData) {
                        protoData.playerID = value;
                    }
                    // Pushes the new ID into every loaded child object so they carry the same ID
                    // as the record.
                    if (avatarSettings != null) avatarSettings.PlayerID = value;
                    if (analysisData != null) analysisData.PlayerID = value;
                    if (_progressData != null) {
                        _progressData.PlayerID = value;
                        // Nested under the progress check because playedLevels reads through
                        // progress and would throw if progress were null.
                        if (playedLevels != null) playedLevels.PlayerID = value;
                    }
                }
            }
        }

        /// <summary>
        /// Merges the latest play time and the longest known level time from progress, mini logs
        /// and analysis data into the overview, then saves the overview. Any of the three sources
        /// not yet loaded are loaded from disk first.
        /// </summary>
        public void UpdateProgressOverviewTimes() {
            if (IsTestPlayer) {
                //Score count of guest player would otherwise grow
                return;
            }
            // These three loads must run before the lines below, which read all of them; note that
            // loading the overview also replaces Alerts.
            if (_progressOverview == null) LoadLocalProgressOverview();
            if (_progressData == null) LoadLocalPlayerProgress();
            if (_analysisData == null) LoadLocalAnalysisData();

            // Keeps the later of the progress timestamp and the newest mini log date.
            progressOverview.lastPlayedTimeStamp = progress.lastPlayedTimeStamp;
            DateTime logLast = miniLogs.GetLastDate();
            if (progressOverview.lastPlayedTimeStamp < logLast) {
                //Minilog contains more recent played time stamp than saved
                progressOverview.lastPlayedTimeStamp = logLast;
            }
            // If both sources are still at or before the Unix epoch, the server-data timestamp
            // from the points file is used instead, which loads that file if needed.
            if (progressOverview.lastPlayedTimeStamp.IsUnixZeroOrLess()) {
                //These would otherwise not be saved
                progressOverview.lastPlayedTimeStamp = LoadedServerDataTimeStamp;
            }

            //Handle different level times:
            //analysisData totallevelduration can be 0 or less than the real total duration, if the log uploading fails or is interrupted.
            //totalLevelTime should never decrease and load upon start. If logs are deleted before being handled in syncjobhandler, this could be a problem.
            //Alternative is to also save analysisData locally in case minilogs have been lost.
            progressOverview.totalLevelTime = Math.Max(analysisData.TotalLevelTimeMS, Math.Max(progressOverview.totalLevelTime, miniLogs.GetTotalPlayTimeMS()));

            // Unlike level time, total game time is copied straight from analysis data with no
            // maximum.
            progressOverview.totalPlayTime = analysisData.TotalGameTimeMS;
            progressOverview.SaveToDisk(playerID);
        }

        /// <summary>
        /// Replaces progress, analysis data (reloaded from file), avatar settings, mini logs and
        /// alerts, but leaves protoData fields such as name and ID, and the points file, as they
        /// are.
        /// </summary>
        public void ResetPlayer() {
            Init();
        }

        public string playerName {
            get {
                return protoData.playerName;
            }
            set {
                lock (protoData) {
                    protoData.playerName = value;
                }
            }
        }

        /// <summary>
        /// Stored as a single byte in protoData, so the Gender value must fit in a byte.
        /// </summary>
        public Gender gender {
            get {
                return (Gender)protoData.gender;
            }
            set {
                lock (protoData) {
                    protoData.gender = (byte)value;
                }
            }
        }

        public string passCode {
            get {
                return protoData.passCode;
            }
            set {
                lock (protoData) {
                    protoData.passCode = value;
                }
            }
        }

        public bool isShared {
            get {
                return protoData.isShared;
            }
            set {
                lock (protoData) {
                    protoData.isShared = value;
                }
            }
        }

        /// <summary>
        /// Filled from outside through SetCurrentPlayerKnowledge, normally by the game's player
        /// data processor.
        /// </summary>
        private PlayerKnowledge currentPlayerKnowledge;

        /// <summary>
        /// On the first request, runs the configured player data processor on this player, which is
        /// expected to call SetCurrentPlayerKnowledge. If the processor sets nothing, an error is
        /// logged and null is returned, and the processor runs again on the next call.
        /// </summary>
        internal PlayerKnowledge GetCurrentPlayerKnowledge() {
            if (currentPlayerKnowledge == null) {
                GameSettings.PlayerDataProcessor.ProcessPlayerData(this);
                if (currentPlayerKnowledge == null) {
                    Debug.LogError("Game didn't have a processor for CurrentPlayerKnowledge.PlayerKnowledge, yet it requires it.");                    
                }
            }
            return currentPlayerKnowledge;
        }

        internal void SetCurrentPlayerKnowledge(PlayerKnowledge value) {
            currentPlayerKnowledge = value;
        }

        /// <summary>
        /// ID 0 is the test player: its points file is never written, its overview is never read
        /// from disk and its overview times are never updated.
        /// </summary>
        public bool IsTestPlayer {
            get {
                return playerID == 0;
            }
        }

        public bool excludedFromAnalysis {
            get {
                return protoData.excludeFromAnalysis;
            }
            set {
                lock (protoData) {
                    protoData.excludeFromAnalysis = value;
                }
            }
        }

        public PlayerAlerts Alerts { get; private set; }

        /// <summary>
        /// Returns false when no log server is configured or when full logs or log sending are
        /// turned off. Otherwise it is true if the unsynched log directory holds any matching file;
        /// a missing directory yields null and so false.
        /// </summary>
        public bool HasUnSynchedLogs(bool includeSessionLogs) {
            if (LaunchConfig.Instance.LogServerSettings == null) return false;
            if (!GameSettings.logging.fullLogs || !GameSettings.logging.sendLogs) return false;

            FileInfo[] logs = GetLocalLogFiles(includeSessionLogs);

            return (logs != null && logs.Length > 0);
        }

        internal bool IsArchived() {
            return PlayerManager.IsArchived(playerID);
        }

        public FileInfo[] GetLocalLogFiles(bool includeSessionLogs) {
            DirectoryInfo logDir = DataStorage.Instance.GetUnsynchedLogsDir(playerID);
            return GetLogFiles(includeSessionLogs, logDir);
        }
        public FileInfo[] GetSynchedLogFiles(bool includeSessionLogs) {
            DirectoryInfo logDir = DataStorage.Instance.GetSynchedLogsDir(playerID);
            return GetLogFiles(includeSessionLogs, logDir);
        }
        /// <summary>
        /// Returns null when the directory is missing and every file when session logs are
        /// included. Otherwise it keeps only files whose names start with the name of
        /// GameLogType.Level, so any other log type is left out.
        /// </summary>
        private FileInfo[] GetLogFiles(bool includeSessionLogs, DirectoryInfo logDir) {
            if (logDir != null && logDir.Exists) {
                FileInfo[] logs = logDir.GetFiles();
                if (includeSessionLogs) return logs;

                string levelPrefix = GameLogType.Level.ToString();
                List<FileInfo> levelLogs = new List<FileInfo>();
                if (logs != null && logs.Length > 0) {
                    foreach (FileInfo item in logs) {
                        if (item.Name.StartsWith(levelPrefix)) levelLogs.Add(item);
                    }
                }
                return levelLogs.ToArray();
            }
            return null;
        }

        /// <summary>
        /// -1 marks values not yet read; localPointsLoaded is the real guard that makes
        /// EnsureGraphoPointsFileLoaded read the file only once per instance.
        /// </summary>
        private long _localGraphoPoints = -1;
        private long _serverGraphoPoints = -1;
        private bool localPointsLoaded;

        /// <summary>
        /// The point count last accepted by the server; HasUnsynchedGameData treats a local count
        /// above it as unsent progress.
        /// </summary>
        public long ServerGraphoPoints {
            get {
                EnsureGraphoPointsFileLoaded();
                return _serverGraphoPoints;
            }
            set {
                if (value != _serverGraphoPoints) {
                    // Loading before assigning matters in every setter of this kind: otherwise a
                    // later first load would overwrite the new value, and the save would write
                    // defaults for the other eight fields.
                    EnsureGraphoPointsFileLoaded();
                    _serverGraphoPoints = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        public long LocalGraphoPoints {
            get {
                EnsureGraphoPointsFileLoaded();
                return _localGraphoPoints;
            }
            set {
                if (value != _localGraphoPoints) {
                    EnsureGraphoPointsFileLoaded();
                    _localGraphoPoints = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        /// <summary>
        /// File format is
        /// local,server[,knownServerTicks,loadedServerTicks[,latestDownloadedMinilogTicks,latestMinilogOnServerTicks[,latestDownloadedLogTicks,latestLogOnServerTicks[,knownServerDataVersion]]]].
        /// A shorter file leaves the missing fields at their defaults; for example, "42,40" gives
        /// local 42 and server 40.
        /// </summary>
        private void EnsureGraphoPointsFileLoaded() {
            // Checked outside the lock, so an already loaded instance never waits on the shared
            // lock.
            if (localPointsLoaded) return;

            lock (GRAPHOPOINTS_FILE) {
                FileInfo graphoPointsFile = DataStorage.Instance.GetPlayerGameFile(playerID, GRAPHOPOINTS_FILE);
                // A missing or empty file starts every value at zero.
                if (graphoPointsFile.Exists && graphoPointsFile.Length > 0) {
                    string fileContents = null;
                    try {
                        fileContents = FileOperations.ReadTextFile(graphoPointsFile);
                        string[] contentsParts = fileContents.Split(',');
                        _localGraphoPoints = long.Parse(contentsParts[0]);
                        _serverGraphoPoints = long.Parse(contentsParts[1]);
                        // Fields are read in pairs, so a length check above 2, 4 or 6 also relies
                        // on the next index existing.
                        if (contentsParts.Length > 2) {
                            _CurrentKnownServerDataTimeStamp = new DateTime(long.Parse(contentsParts[2]));
                            _LoadedServerDataTimeStamp = new DateTime(long.Parse(contentsParts[3]));
                        }
                        if (contentsParts.Length > 4) {
                            _LatestDownloadedMinilog = new DateTime(long.Parse(contentsParts[4]));
                            _LatestMinilogOnServer = new DateTime(long.Parse(contentsParts[5]));
                        }
                        if (contentsParts.Length > 6) {
                            _LatestDownloadedLog = new DateTime(long.Parse(contentsParts[6]));
                            _LatestLogOnServer = new DateTime(long.Parse(contentsParts[7]));
                        }
                        if (contentsParts.Length > 8) {
                            _CurrentKnownServerDataVersion = int.Parse(contentsParts[8]);
                        }
                    } catch (Exception e) {
                        // Any parse failure resets all values to zero and deletes the file; the
                        // next save rewrites it in full. Example: "5,3,100" has three parts, so
                        // reading index 3 throws and the reset happens.
                        Debug.LogError(e);
                        Debug.Log("File contents: " + fileContents);
                        Debug.Log("File length: " + graphoPointsFile.Length);
                        InitGameSpecificPlayerData();
                        graphoPointsFile.Delete();
                    }
                } else InitGameSpecificPlayerData();
                // Set even after a failure, so a broken file is not read again and the zeroed
                // values stand.
                localPointsLoaded = true;
            }
        }

        /// <summary>
        /// Zeroes every value held in the points file; timestamps become tick zero, which
        /// ticks-based comparisons treat as never.
        /// </summary>
        private void InitGameSpecificPlayerData() {
            _localGraphoPoints = 0;
            _serverGraphoPoints = 0;
            _CurrentKnownServerDataVersion = 0;
            _CurrentKnownServerDataTimeStamp = new DateTime(0L);
            _LoadedServerDataTimeStamp = new DateTime(0L);

            _LatestDownloadedMinilog = new DateTime(0L);
            _LatestMinilogOnServer = new DateTime(0L);
            _LatestDownloadedLog = new DateTime(0L);
            _LatestLogOnServer = new DateTime(0L);
        }

        /// <summary>
        /// Writes all nine fields together; for the test player or a readOnly instance values
        /// change only in memory. Write errors are logged and not rethrown.
        /// </summary>
        private void SaveGraphoPointsFile() {
            if (IsTestPlayer) return;
            if (readOnly) return;
            lock (GRAPHOPOINTS_FILE) {
                FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, GRAPHOPOINTS_FILE);

                try {
                    // Field order must match the indices read in EnsureGraphoPointsFileLoaded;
                    // timestamps are written as raw tick counts.
                    FileOperations.WriteTextFile(file, _localGraphoPoints + "," + _serverGraphoPoints + "," + 
                        _CurrentKnownServerDataTimeStamp.Ticks + "," + _LoadedServerDataTimeStamp.Ticks + 
                       "," + _LatestDownloadedMinilog.Ticks + "," + _LatestMinilogOnServer.Ticks + 
                       "," + _LatestDownloadedLog.Ticks + "," + _LatestLogOnServer.Ticks + 
                       "," + _CurrentKnownServerDataVersion);
                } catch (Exception ex) {
                    Debug.LogError(ex);
                }
            }
        }
        /// <summary>
        /// Part of the equality check in Equals.
        /// </summary>
        public DateTime CurrentKnownServerDataTimeStamp {
            get {
                EnsureGraphoPointsFileLoaded();
                return _CurrentKnownServerDataTimeStamp;
            }
            set {
                if (value != _CurrentKnownServerDataTimeStamp) {
                    EnsureGraphoPointsFileLoaded();
                    _CurrentKnownServerDataTimeStamp = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        private DateTime _CurrentKnownServerDataTimeStamp;

        /// <summary>
        /// Stored as the ninth field of the points file; files written before that field existed
        /// read it as 0.
        /// </summary>
        public int CurrentKnownServerDataVersion {
            get {
                EnsureGraphoPointsFileLoaded();
                return _CurrentKnownServerDataVersion;
            }
            set {
                if (value != _CurrentKnownServerDataVersion) {
                    EnsureGraphoPointsFileLoaded();
                    _CurrentKnownServerDataVersion = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        private int _CurrentKnownServerDataVersion;

        /// <summary>
        /// Also used by UpdateProgressOverviewTimes as the fallback last-played time.
        /// </summary>
        public DateTime LoadedServerDataTimeStamp {
            get {
                EnsureGraphoPointsFileLoaded();
                return _LoadedServerDataTimeStamp;
            }
            set {
                if (value != _LoadedServerDataTimeStamp) {
                    EnsureGraphoPointsFileLoaded();
                    _LoadedServerDataTimeStamp = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        private DateTime _LoadedServerDataTimeStamp;

        /// <summary>
        /// Unlike the points-file timestamps, this one is kept as ticks in protoData and serialized
        /// with the player record.
        /// </summary>
        public DateTime ProfileLoadedFromServerTimeStamp {
            get {
                return new DateTime(protoData.timeStamp);
            }
            set {
                lock (protoData) {
                    protoData.timeStamp = value.Ticks;
                }
            }
        }

        /// <summary>
        /// Set to UtcNow by the ID constructor; Equals compares it to the exact tick.
        /// </summary>
        public DateTime createdTimeStamp {
            get {
                return new DateTime(protoData.created);
            }
            set {
                lock (protoData) {
                    protoData.created = value.Ticks;
                }
            }
        }

        /// <summary>
        /// This and the next three properties record, for mini logs and for full logs, the newest
        /// item on the server and the newest one downloaded; they are stored as fields five to
        /// eight of the points file.
        /// </summary>
        private DateTime _LatestMinilogOnServer;
        public DateTime LatestMinilogOnServer {
            get {
                EnsureGraphoPointsFileLoaded();
                return _LatestMinilogOnServer;
            }
            set {
                if (value != _LatestMinilogOnServer) {
                    EnsureGraphoPointsFileLoaded();
                    _LatestMinilogOnServer = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        private DateTime _LatestDownloadedMinilog;
        public DateTime LatestDownloadedMinilog {
            get {
                EnsureGraphoPointsFileLoaded();
                return _LatestDownloadedMinilog;
            }
            set {
                if (value != _LatestDownloadedMinilog) {
                    EnsureGraphoPointsFileLoaded();
                    _LatestDownloadedMinilog = value;
                    SaveGraphoPointsFile();
                }
            }
        }
        private DateTime _LatestLogOnServer;
        public DateTime LatestLogOnServer {
            get {
                EnsureGraphoPointsFileLoaded();
                return _LatestLogOnServer;
            }
            set {
                if (value != _LatestLogOnServer) {
                    EnsureGraphoPointsFileLoaded();
                    _LatestLogOnServer = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        private DateTime _LatestDownloadedLog;
        public DateTime LatestDownloadedLog {
            get {
                EnsureGraphoPointsFileLoaded();
                return _LatestDownloadedLog;
            }
            set {
                if (value != _LatestDownloadedLog) {
                    EnsureGraphoPointsFileLoaded();
                    _LatestDownloadedLog = value;
                    SaveGraphoPointsFile();
                }
            }
        }

        /// <summary>
        /// Kept in the proto's additionalText field; ChangePlayerID accepts old and new research
        /// codes to rewrite inside unsynched logs.
        /// </summary>
        public string ResearchCode {
            get {
                return protoData.additionalText;
            }
            set {
                lock (protoData) {
                    protoData.additionalText = value;
                }
            }
        }

        private PlayerProgress _progressData;
        public PlayerProgress progress {
            get {
                return _progressData;
            }
            // Unsubscribing the old object before the swap stops a replaced progress object from
            // still adding points; null is accepted, as UnloadProgressData does.
            private set {
                if (_progressData != null) {
                    _progressData.ProgressChangeEvent -= ProgressChanged;
                }
                _progressData = value;
                if (_progressData != null) {
                    _progressData.PlayerID = playerID;
                    _progressData.ProgressChangeEvent += ProgressChanged;
                }
            }
        }

        private AnalysisData _analysisData;
        public AnalysisData analysisData {
            get {
                return _analysisData;
            }
            // Same subscription handling as progress: only the current analysis data raises
            // points.
            private set {
                if (_analysisData != null) {
                    _analysisData.ProgressChangeEvent -= ProgressChanged;
                }
                _analysisData = value;
                if (_analysisData != null) {
                    _analysisData.PlayerID = playerID;
                    _analysisData.ProgressChangeEvent += ProgressChanged;
                }
            }
        }

        private MiniLogs miniLogs;
        /// <summary>
        /// Created on first access with the current ID; Init and LoadLocalAnalysisData replace it
        /// through the private setter.
        /// </summary>
        public MiniLogs MiniLogs {
            get {
                if (miniLogs == null) {
                    miniLogs = new MiniLogs(playerID);
                }
                return miniLogs;
            }
            private set {
                miniLogs = value;
            }
        }

        /// <summary>
        /// Reads through progress, so progress must be loaded before this is used.
        /// </summary>
        public PlayedLevels playedLevels {
            get {
                return progress.playedLevels;
            }
        }

        private PlayerAvatarSettings _avatarSettings;
        /// <summary>
        /// Same subscription handling as progress, but this setter is public and always stamps the
        /// player's ID onto the assigned settings.
        /// </summary>
        public PlayerAvatarSettings avatarSettings {
            get {
                return _avatarSettings;
            }
            set {
                if (_avatarSettings != null) {
                    _avatarSettings.ProgressChangeEvent -= ProgressChanged;
                }
                _avatarSettings = value;
                _avatarSettings.PlayerID = playerID;
                if (_avatarSettings != null) {
                    _avatarSettings.ProgressChangeEvent += ProgressChanged;
                }
            }
        }

        private ProgressOverview _progressOverview;
        /// <summary>
        /// First access loads the overview from disk together with alerts, which replaces Alerts.
        /// </summary>
        public ProgressOverview progressOverview {
            get {
                if (_progressOverview == null) LoadLocalProgressOverview(true);

                return _progressOverview;
            }
        }

        /// <summary>
        /// The PlayerPrefs key stores the point count at the last thumbnail save, so any change in
        /// points marks the thumbnail as stale. A missing key gives -1, which differs from any
        /// count. Example: saved "57" with 60 local points gives true.
        /// </summary>
        public bool ThumbnailNeedsUpdating {
            get {
                string key = GetThumbnailKey();
                long.TryParse(PlayerPrefs.GetString(key, "-1"), out long value);

                bool result = value != LocalGraphoPoints;
                // Counts match but the image file is gone, so the key is dropped and the next
                // check also reports true.
                if (!result && !GetThumbnailFile().Exists) {
                    //Delete prefs key if player has managed to delete thumbnail image locally
                    PlayerPrefs.DeleteKey(key);
                    result = true;
                }
                return result;
            }
        }
        private string GetThumbnailKey() {
            return "thumbpoints_" + playerID;
        }

        /// <summary>
        /// Tries three sources in turn: the PNG file, the picture in the progress overview, then
        /// picture data kept in player progress. It returns null when all three fail. The 2x2
        /// texture is only a starting size, since Unity's LoadImage resizes it to the image.
        /// </summary>
        public Texture2D LoadThumbnail() {
            Texture2D thumbnail = null;
            try {
                byte[] pictureData = File.ReadAllBytes(GetThumbnailFile().FullName);
                Texture2D texture = new Texture2D(2, 2);
                if (texture.LoadImage(pictureData)) thumbnail = texture;
            } catch (System.IO.IsolatedStorage.IsolatedStorageException) {
                //Thumbnail singleton not loaded yet
            } catch (FileNotFoundException) {
                //Thumbnail not yet created or was not downloaded
            } catch (DirectoryNotFoundException) {
                //Thumbnail not yet downloaded from server or was deleted
            } catch (Exception ex) {
                Debug.LogException(ex);
            }

            //First try to get the thumbnail from the the new oveview file
            if (thumbnail == null) {
                // Reloads the overview from disk even if one is already held, replacing both the
                // overview and Alerts.
                LoadLocalProgressOverview(true);
                if (progressOverview.picture != null) {
                    thumbnail = progressOverview.picture;
                }
            }

            //Then check for a thumbnail in the old playerprogress (still need to be able to retrieve this for backwards compatibility)
            if (thumbnail == null) {
                // Replaces the current progress object with the one on disk; the setter moves the
                // points subscription to it.
                LoadLocalPlayerProgress();
                byte[] pictureData2 = progress.GetOldPictureData();
                if (pictureData2 != null) {
                    Texture2D texture2 = new Texture2D(2, 2);
                    if (texture2.LoadImage(pictureData2)) thumbnail = texture2;
                }
            }

            return thumbnail;
        }
        /// <summary>
        /// After writing the PNG, removes the older copies kept in progress and in the overview,
        /// and records the current points so ThumbnailNeedsUpdating reports false until points
        /// change. Passing null deletes the file but leaves the prefs key, so the next check takes
        /// the missing-file branch.
        /// </summary>
        public void SaveThumbnail(Texture2D thumbnail) {
            FileInfo thumbnailFile = GetThumbnailFile();
            if (thumbnail != null) {
                FileOperations.WriteBinaryFileRaw(thumbnailFile, thumbnail.EncodeToPNG());

                //Remove thumbnail from the playerprogress, as we will no longer need that functionality
                if (progress != null && progress.Contains(ProgressID.playerPicture)) {
                    // Removing the old copy is marked as not triggering a save to the server.
                    progress.RemoveSetting(ProgressID.playerPicture, DataChangeImportance.DoesNotTriggerSaveToServer);
                }

                //Remove any reference to thumbnail in overview
                if (progressOverview != null) {
                    progressOverview.picture = null;
                }

                PlayerPrefs.SetString(GetThumbnailKey(), LocalGraphoPoints.ToString());
            } else {
                thumbnailFile.Delete();
            }
        }

        /// <summary>
        /// Only positive IDs count; 0 (test) and negative IDs do not.
        /// </summary>
        public bool IsRegistered {
            get {
                return (playerID > 0);
            }
        }

        /// <summary>
        /// Leaves progress, analysis data, avatar settings and alerts null until ResetPlayer or the
        /// Load methods fill them.
        /// </summary>
        public Player() {
        }

        /// <summary>
        /// The ID is set before Init so that every child object is created with it.
        /// </summary>
        public Player(long playerID) {
            this.playerID = playerID;
            createdTimeStamp = DateTime.UtcNow;
            Init();
        }

        /// <summary>
        /// Creates fresh progress, avatar settings, mini logs and alerts, but reads analysis data
        /// from file. Each child setter subscribes ProgressChanged.
        /// </summary>
        private void Init() {
            progress = new PlayerProgress(playerID);
            analysisData = AnalysisData.LoadFromFile(playerID);
            avatarSettings = new PlayerAvatarSettings(playerID, gender);
            MiniLogs = new MiniLogs(playerID);
            Alerts = new PlayerAlerts();
        }

        /// <summary>
        /// Normal changes add 1 point and Important changes add 10; any other importance adds
        /// nothing. Each increment rewrites the points file. Example: three Normal changes and one
        /// Important change add 13.
        /// </summary>
        public void ProgressChanged(DataChangeImportance importance) {
            if (importance == DataChangeImportance.Normal) ChangeGraphoPointsCount(1);
            else if (importance == DataChangeImportance.Important) ChangeGraphoPointsCount(10);
        }

        private FileInfo GetThumbnailFile() {
            return DataStorage.Instance.GetPlayerGameFile(playerID, AVATAR_THUMBNAIL_FILE);
        }

        //Accesing these files will be relative to last sync between server and local. Server version will return only when syncing.
        public void LoadLocalData() {
            // Progress and analysis data load first because UpdateProgressOverviewTimes reads
            // them, and the overview must be loaded before it is updated.
            LoadLocalPlayerProgress();
            LoadLocalAnalysisData();
            LoadLocalAvatarSettings();
            LoadLocalProgressOverview(true);
            UpdateProgressOverviewTimes();
        }

        /// <summary>
        /// Always starts from an empty overview and empty alerts; a test player keeps them empty.
        /// With loadAlerts false, Alerts stays empty. Exceptions are logged as warnings and leave
        /// whatever was loaded so far.
        /// </summary>
        public void LoadLocalProgressOverview(bool loadAlerts = true) {
            try {
                _progressOverview = new ProgressOverview();
                Alerts = new PlayerAlerts();
                if (!IsTestPlayer) _progressOverview.LoadFromDisk(playerID);
                if (loadAlerts) LoadAlerts();
            } catch (Exception e) {
                Debug.LogWarning(e);
            }
        }
        /// <summary>
        /// Rebuilds alerts from the overview held at that moment, so the overview must be loaded
        /// first.
        /// </summary>
        public void LoadAlerts() {
            Alerts = PlayerAlerts.DeserializeFrom(_progressOverview);
        }

        /// <summary>
        /// Recreates MiniLogs as well, so both reflect what is on disk.
        /// </summary>
        public void LoadLocalAnalysisData() {
            analysisData = AnalysisData.LoadFromFile(playerID);
            MiniLogs = new MiniLogs(playerID);
        }

        public void LoadLocalPlayerProgress() {
            progress = PlayerProgress.LoadFromFile(playerID);
        }

        /// <summary>
        /// Goes through the LocalGraphoPoints setter, so each nonzero change loads the points file
        /// if needed and then saves it; negative deltas are accepted.
        /// </summary>
        public void ChangeGraphoPointsCount(int deltaPoints) {
            LocalGraphoPoints += deltaPoints;
        }

        /// <summary>
        /// A readable file replaces the current settings. With no file and no settings held,
        /// defaults are created from ID and gender and saved. With no file but settings already
        /// held, those settings stay. Any exception falls back to saved defaults.
        /// </summary>
        public void LoadLocalAvatarSettings() {
            try {
                PlayerAvatarSettings avatarSettings = PlayerAvatarSettings.LoadFromFile(playerID);
                if (avatarSettings != null) {
                    this.avatarSettings = avatarSettings;
                } else if (this.avatarSettings == null) { //no saved avatarSettings exist or can't be read
                    if (QuateVia.Game.IsDebugBuild) {
                        Debug.LogWarning("Unable to load player (" + playerName + " - " + playerID + ") avatar settings from server/file (usually a player created in another game). Using default values.");
                    }
                    this.avatarSettings = new PlayerAvatarSettings(playerID, gender);
                    this.avatarSettings.SaveToDisk(this.avatarSettings.Serialize());
                } else if (QuateVia.Game.IsDebugBuild) {
                    Debug.LogWarning("Unable to reload player (" + playerName + " - " + playerID + ") avatar settings from server/file. Using existing values.");
                }
            } catch (Exception ex) {
                Debug.LogException(ex);
                Debug.LogError("Failed to load avatar settings, using default values");
                this.avatarSettings = new PlayerAvatarSettings(playerID, gender);
                this.avatarSettings.SaveToDisk(this.avatarSettings.Serialize());
            }
        }

        #region Serialization
        public byte[] Serialize() {
            lock (protoData) {
                return ProtoSerializer.SerializeProtoObject<ProtoPlayer>(protoData);
            }
        }

        /// <summary>
        /// Empty input throws. Otherwise protoData is replaced by the decoded record and a null or
        /// empty name becomes "". Points, timestamps and child data are not touched.
        /// </summary>
        public void Deserialize(byte[] bytes) {
            if (bytes == null || bytes.Length == 0) throw new Exception("Trying to deserialize empty data");

            ProtoPlayer loadedPlayer = ProtoSerializer.DeserializeProtoObject<ProtoPlayer>(bytes);
            lock (loadedPlayer) {
                this.protoData = loadedPlayer;
                if (string.IsNullOrEmpty(loadedPlayer.playerName)) loadedPlayer.playerName = "";
            }
        }
        #endregion

        /// <summary>
        /// Runs three passes: it removes the listed symbol characters, then every match of
        /// AvailableChars.AvailableCharsRegex, then all whitespace including inner spaces, and
        /// finally trims.
        /// </summary>
        internal static string CleanPlayerName(string name) {
            return Regex.Replace(Regex.Replace(Regex.Replace(name, @"([<>\[\]/{}\\^~¨*:;\|$¤£#§½+?])", string.Empty, RegexOptions.Singleline), AvailableChars.AvailableCharsRegex, string.Empty, RegexOptions.Singleline), @"\s+", string.Empty, RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace).Trim();
        }
        /// <summary>
        /// Needs a current user and group; a name passes when it has at least MIN_NAME_LENGTH
        /// characters and the group has no player with that name.
        /// </summary>
        internal static bool IsPlayerNameOK(string name) {
            // see also PlayerActive.RandomizePlayer() and ConfirmPlayerName()
            return name.Length >= MIN_NAME_LENGTH && !UserHandler.Instance.CurrentUser.CurrentGroup.ContainsPlayerName(name);
        }

        public GraphoSerializableID GetSerializableID() {
            return GraphoSerializableID.Player;
        }

        /// <summary>
        /// Compares identity and profile fields only: ID, name, gender, creation time, known server
        /// timestamp and research code. Points and progress are not compared.
        /// </summary>
        public bool Equals(Player other) {
            return playerID == other.playerID && playerName == other.playerName && 
                   gender == other.gender && createdTimeStamp.CompareTo(other.createdTimeStamp) == 0 && 
				   CurrentKnownServerDataTimeStamp.CompareTo(other.CurrentKnownServerDataTimeStamp) == 0 && 
                   ResearchCode == other.ResearchCode;
        }

        /// <summary>
        /// True when a game server is configured, the local point count exceeds the server count,
        /// and all data is loaded with non-empty progress. Any unsent mini log also makes it true.
        /// Example: local 45 and server 40 lead to the progress check.
        /// </summary>
        public bool HasUnsynchedGameData() {
            if (readOnly) return false;
            if (LaunchConfig.Instance.GameServerSettings != null && LocalGraphoPoints > ServerGraphoPoints) {
                // Loads everything only when a part is missing; this also runs
                // UpdateProgressOverviewTimes, which saves the overview.
                if (avatarSettings == null || analysisData == null || progress == null) LoadLocalData(); //Ok to have players with no sessions
                if (avatarSettings != null && analysisData != null && progress != null && !progress.isEmpty()) return true; //Player needs to have session played
            }
            if (HasUnSynchedMiniLogs()) return true;
            return false;
        }

        /// <summary>
        /// False when mini logs or log sending are turned off; otherwise MiniLogs fills the set
        /// with unsent files and any entry counts.
        /// </summary>
        private bool HasUnSynchedMiniLogs() {
            if (!GameSettings.logging.miniLogs || !GameSettings.logging.sendLogs) return false;
            HashSet<FileInfo> unsynchedMiniLogFiles = new HashSet<FileInfo>();
            MiniLogs.GetUnsynchedMiniLogFiles(unsynchedMiniLogFiles);
            return unsynchedMiniLogFiles.Count > 0;
        }

        /// <summary>
        /// Moves the whole player directory to the new ID, then rewrites the ID inside every
        /// per-game file that stores it. Only after that does it update the in-memory IDs, save and
        /// cache the record, and fix group files. Per-file errors are logged and the loop goes on.
        /// </summary>
        public void ChangePlayerID(long oldPlayerID, long newPlayerID, string oldResearchCode = null, string newResearchCode = null) {
            DirectoryInfo oldDir = DataStorage.Instance.GetPlayerDir(oldPlayerID);
            DirectoryInfo newDir = DataStorage.Instance.GetPlayerDir(newPlayerID);
            if (oldDir.Exists) {
                try {
                    // The move happens only when the target is absent; if it already exists, the
                    // old directory stays and only the target's contents are processed below.
                    if (!newDir.Exists) {
                        oldDir.MoveTo(newDir.FullName);
                        oldDir.Refresh();
                        newDir.Refresh();
                    }
                } catch (Exception ex) {
                    Debug.LogError("Exception when moving player dir: " + ex);
                }

                // Per-game folders are named by an integer; any other folder is logged and
                // skipped.
                foreach (var dir in newDir.GetDirectories()) {
                    if (!int.TryParse(dir.Name, out int gameID)) {
                        Debug.Log(dir.FullName + " is not a proper player game folder");
                    } else {
                        foreach (var logSubDir in dir.GetDirectories()) {
                            try {
                                switch (logSubDir.Name) {
                                // Only unsynched logs get the new player ID and research code;
                                // synched logs and mini logs are left as they are.
                                case "logs_unsynched":
                                    var logs = logSubDir.GetFiles();
                                    if (logs != null && logs.Length > 0) {
                                        foreach (var log in logs) {
                                            GameLog.ChangePlayerID(log, oldPlayerID, newPlayerID, oldResearchCode, newResearchCode);
                                        }
                                    }
                                    break;
                                case "logs_synched": case "minilogs_synched": case "minilogs": break;
                                default:
                                    Debug.LogError("Unhandled player game directory " + logSubDir.FullName);
                                    break;
                                }
                            } catch (Exception ex) {
                                Debug.LogError("Error processing player game dir " + logSubDir.FullName);
                                Debug.LogException(ex);
                            }
                        }
                        foreach (var playerFile in dir.GetFiles()) {
                            try {
                                switch (playerFile.Name) {
                                // Each of these three files is loaded, given the new ID and
                                // written back in place under the same name.
                                case "analysisdata":
                                    var analysisData = AnalysisData.LoadFromFile(playerFile, 0);
                                    analysisData.PlayerID = newPlayerID;
                                    FileOperations.WriteBinaryFileAuto(analysisData.Serialize(), playerFile, FileFlags.DoNotUploadToIOSCloud);
                                    break;
                                case "avatarsettings.proto":
                                    var avSettings = PlayerAvatarSettings.LoadFromFile(playerFile);
                                    avSettings.PlayerID = newPlayerID;
                                    FileOperations.WriteBinaryFileAuto(avSettings.Serialize(), playerFile, FileOperations.DefaultFileFlags);
                                    break;
                                case "playerprogress.proto":
                                    var progress = PlayerProgress.LoadFromFile(playerFile, 0);
                                    progress.PlayerID = newPlayerID;
                                    if (progress.playedLevels != null) progress.playedLevels.PlayerID = newPlayerID;
                                    FileOperations.WriteBinaryFileAuto(progress.Serialize(), playerFile, FileOperations.DefaultFileFlags);
                                    break;
                                // Points, thumbnail, overview and cursor files are left as they
                                // are; any other file name is logged as unhandled.
                                case GRAPHOPOINTS_FILE: break;
                                case AVATAR_THUMBNAIL_FILE: break;
                                case "overview.proto": break;
                                case "minilogscursor": break;
                                default:
                                    Debug.LogError("Unhandled player game file " + playerFile.FullName);
                                    break;
                                }
                            } catch (DiskFullException ex) {
                                //This might not be the cleanest solution for this, but most other exceptions here are halting errors
                                if (ex.handled) {
                                    // A disk-full error already handled elsewhere is only logged;
                                    // otherwise it is logged and the disk space warning is shown.
                                    // Either way the loop moves on to the next file.
                                    Debug.LogError("Disk full - player ID change failed");
                                } else {
                                    Debug.LogException(ex);
                                    Ekapeli.EkapeliInstance.DiskSpaceWarning();
                                }
                            } catch (Exception ex) {
                                Debug.LogError("Error processing player game file " + playerFile.FullName);
                                Debug.LogException(ex);
                            }
                        }
                    }
                }
            }

            // Through the getter, mini logs are created with the current ID first if none exist,
            // then given the new ID.
            MiniLogs.PlayerID = newPlayerID;

            //After all files has been moved, then update IDs and save player to disk
            localPlayerID = (oldPlayerID < 0 ? oldPlayerID : 0);
            playerID = newPlayerID;
            PlayerHandler.SavePlayerToDisk(this);
            PlayerHandler.CachePlayer(this);

            // The record file named for the old ID moved along with the directory and is removed
            // here.
            FileInfo oldPlayerFile = new FileInfo(Path.Combine(newDir.FullName, PlayerHandler.GetPlayerFileName(oldPlayerID)));
            if (oldPlayerFile.Exists) {
                oldPlayerFile.Delete();
                oldPlayerFile.Refresh();
            }

            UpdatePlayerIDInGroups(oldPlayerID, newPlayerID);
        }

        /// <summary>
        /// Rewrites the player ID in every .proto file in the groups directory, then resets the
        /// current user's current group.
        /// </summary>
        private static void UpdatePlayerIDInGroups(long oldID, long newID) {
            DirectoryInfo groupsDir = DataStorage.Instance.GetPlayerGroupsDir();

            if (groupsDir.Exists) {
                var files = groupsDir.GetFiles("*.proto");
                foreach (var file in files) {
                    PlayerGroup.FixPlayerID(file, oldID, newID);
                }
            }
            UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();
        }

        #region SaveLocalData

        /// <summary>
        /// Saves progress, analysis data and avatar settings if loaded; the overview and the points
        /// file are not written here, and points are already saved on every change.
        /// </summary>
        public void SaveLocalData() {
            if (progress != null) progress.SaveToDisk(progress.Serialize());
            if (analysisData != null) analysisData.SaveToDisk(analysisData.Serialize());
            if (avatarSettings != null) avatarSettings.SaveToDisk(avatarSettings.Serialize());
        }
        #endregion

        /// <summary>
        /// The setters unsubscribe both objects from ProgressChanged; avatar settings and the
        /// overview stay loaded. UpdateProgressOverviewTimes reloads both when it finds them null.
        /// </summary>
        internal void UnloadProgressData() {
            progress = null;
            analysisData = null;
        }
    }
}
