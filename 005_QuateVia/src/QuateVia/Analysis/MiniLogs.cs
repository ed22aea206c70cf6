/*
 * Stores each play session log, a ProtoMiniLog, as its own protobuf file named by its startDate in
 * a per-player unsynched directory. Logs from both the unsynched and the synched directory are
 * loaded into one in-memory list. Construction first unpacks any .mla archives in the unsynched
 * directory into single .minilog files. The list loads lazily on the first read of miniLogs, drops
 * duplicates by startDate and stays sorted oldest first via MiniLogComparer, which GetLastDate and
 * GetAverageCorrectAnswers rely on when they read from the end. SaveMiniLog adds a log and writes
 * its file, and NewLogsLoaded merges a given list of files.
 */
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Logging;
using QuateVia.player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.Analysis
{
    /// <summary>
    /// Two logs count as the same session when their startDate values are equal; a null on either
    /// side is never equal, even to another null. LoadMiniLog uses this to skip files whose session
    /// is already in the list.
    /// </summary>
    public struct MiniLogEqualityComparer : IEqualityComparer<ProtoMiniLog>
    {
        public bool Equals(ProtoMiniLog x, ProtoMiniLog y)
        {
            if (x == null || y == null)
                return false;

            return x.startDate == y.startDate;
        }

        public int GetHashCode(ProtoMiniLog obj)
        {
            return obj.startDate.GetHashCode();         
        }
    }

    /// <summary>
    /// Orders logs by start time, oldest first, with nulls placed after all real logs.
    /// </summary>
    public struct MiniLogComparer : IComparer<ProtoMiniLog>
    {
        public int Compare(ProtoMiniLog x, ProtoMiniLog y)
        {
            if (y == null)
                return -1;
            if (x == null)
                return 1;

            // Both startDate values go through the same DateTimeExtensions helper, so the order
            // follows the converted dates rather than the raw numbers.
            DateTime first = DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(x.startDate);
            DateTime second = DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(y.startDate);

            return first.CompareTo(second);
        }
    }

    public class MiniLogs
    {
        public const string MINILOGS_CURSOR_FILE = "minilogscursor";

        public const string UNSYNCHED_MINILOGS_DIR = "minilogs";
        public const string SYNCHED_MINILOGS_DIR = "minilogs_synched";
        private const string MINILOG_EXTENSION = ".minilog";
        private const string MINILOG_ARCHIVE_EXTENSION = ".mla";

        private long playerID;
        public long PlayerID
        {
            get
            {
                return playerID;
            }
            set
            {
                if (value != playerID)
                {
                    playerID = value;
                    // Do not reload automatically, because this can be CPU intensive thread - do it only when needed
                }
            }
        }

        /// <summary>
        /// Stays false until the first read of miniLogs. After that, only SaveMiniLog and
        /// NewLogsLoaded change the list, and a later PlayerID change does not clear it.
        /// </summary>
        bool initialLoadComplete;

        /// <summary>
        /// Loaded minilogs
        /// </summary>
        private List<ProtoMiniLog> _miniLogs = new List<ProtoMiniLog>();

        /// <summary>
        /// The first read loads from disk for the current playerID; later reads return the same
        /// list object, so callers see later additions.
        /// </summary>
        public List<ProtoMiniLog> miniLogs
        {
            get
            {
                if (!initialLoadComplete)
                {
                    LoadMiniLogs();
                    initialLoadComplete = true;
                }

                return _miniLogs;
            }
        }

        /// <summary>
        /// Load all existing minilogs for a given player.
        /// </summary>
        /// <param name="playerID">Player ID</param>
        public MiniLogs(long playerID)
        {
            this.playerID = playerID;

            DirectoryInfo unsynched = DataStorage.Instance.GetPlayerGameDir(playerID, MiniLogs.UNSYNCHED_MINILOGS_DIR);
            // Archives are unpacked here, before any load, so the lazy load only has to read
            // .minilog files.
            ConvertLogArchives(unsynched);
        }

        private void LoadMiniLogs()
        {
            DirectoryInfo unsynched = DataStorage.Instance.GetPlayerGameDir(playerID, UNSYNCHED_MINILOGS_DIR);
            DirectoryInfo synched = DataStorage.Instance.GetPlayerGameDir(playerID, SYNCHED_MINILOGS_DIR);

            // Unsynched logs load first, so when the same startDate exists in both directories the
            // unsynched copy is kept and the synched one is skipped as a duplicate.
            LoadMiniLogs(unsynched);
            LoadMiniLogs(synched);

            SortMiniLogs();
        }

        private void SortMiniLogs()
        {
            _miniLogs.Sort(new MiniLogComparer());
        }

        /// <summary>
        /// Turn all .mla archives into individual .minilog files
        /// </summary>
        /// <param name="dir"></param>
        private void ConvertLogArchives(DirectoryInfo dir)
        {
            if (!dir.Exists)
            {
                return;
            }

            // Each archive has its own try block, so a broken archive is logged and skipped while
            // the rest are still converted; an archive is deleted only after all its logs were
            // written by SaveMiniLog.
            FileInfo[] files = dir.GetFiles("*" + MINILOG_ARCHIVE_EXTENSION);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    FileInfo file = files[i];

                    List<ProtoMiniLog> logs = LoadMiniLogArchive(file);
                    bool allSaved = logs != null && PlayerHandler.IsPlayerSelected;
                    if (logs != null)
                    {
                        for (int j = 0; j < logs.Count; j++)
                        {
                            ProtoMiniLog log = logs[j];
                            // addToLogsList is false because the list is filled from disk later by
                            // the lazy load.
                            allSaved &= SaveMiniLog(log, false);
                        }
                    }

                    if (allSaved)
                    {
                        file.Delete();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal DateTime GetLastDate()
        {
            List<ProtoMiniLog> miniLogList = miniLogs;
            if (miniLogList != null && miniLogList.Count > 0)
            {
                // The list is sorted oldest first, so the last entry is the newest session.
                return DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(miniLogList[miniLogList.Count - 1].startDate);
            }

            // With no logs the result is a DateTime of zero ticks, the earliest value DateTime can
            // hold.
            return new DateTime(0);
        }

        public long GetTotalPlayTimeMS()
        {
            List<ProtoMiniLog> miniLogList = miniLogs;
            if (miniLogList == null || miniLogList.Count <= 0)
            {
                return 0;
            }

            long playTime = 0;
            for (int i = 0; i < miniLogList.Count; i++)
            {
                // Each log's level time is multiplied by 1000 and truncated before summing, so 2.5
                // becomes 2500 and 0.0004 becomes 0.
                playTime += (long)(miniLogList[i].GetLevelTime() * 1000);
            }

            return playTime;
        }

        private void LoadMiniLogs(DirectoryInfo dir)
        {
            if (!dir.Exists)
            {
                return;
            }

            FileInfo[] files = dir.GetFiles("*" + MINILOG_EXTENSION);
            foreach (FileInfo file in files)
            {
                LoadMiniLog(file);
            }
        }

        private void LoadMiniLog(FileInfo miniLogFile)
        {
            try
            {
                MiniLogEqualityComparer equalityComparer = new MiniLogEqualityComparer();

                // A file whose startDate is already present is dropped, so reloading the same
                // directory adds nothing.
                ProtoMiniLog miniLog = ProtoSerializer.DeserializeProtoObject<ProtoMiniLog>(FileOperations.ReadBinaryFileBytesAuto(miniLogFile));

                if (!_miniLogs.Contains(miniLog, equalityComparer))
                {
                    _miniLogs.Add(miniLog);
                }
            }
            catch (IOException)
            {
                //ignore
            }
            catch (Exception e)
            {
                // Non-IO failures are logged and that file is skipped; the IO errors caught above
                // are swallowed without a message.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Save a minilog to own storage.
        /// </summary>
        /// <param name="miniLog">Minilog to save</param>
        /// <returns>True when the log's file was written.</returns>
        public bool SaveMiniLog(ProtoMiniLog miniLog, bool addToLogsList = true)
        {
            if (addToLogsList)
            {
                // This duplicate check uses ProtoMiniLog's own equality rather than
                // MiniLogEqualityComparer. A hit throws before anything is written.
                if (_miniLogs.Contains(miniLog))
                {
                    throw new InvalidOperationException("MiniLog with date " + miniLog.startDate + " already exists!");
                }

                _miniLogs.Add(miniLog);
                // Re-sorting after every add keeps the list oldest first for readers that take the
                // last entry.
                SortMiniLogs();
            }

            // With no player selected, the log stays only in memory and no file is written.
            if (!PlayerHandler.IsPlayerSelected)
            {
                //Unit test
                return false;
            }

            try
            {
                byte[] data = ProtoSerializer.SerializeProtoObject(miniLog);
                
                CheckForNULLData(data, miniLog);
                // The file name is the numeric startDate plus the extension under the unsynched
                // directory, for example startDate 12345 gives minilogs/12345.minilog, so saving
                // another log with the same startDate overwrites the file.
                string path = string.Format("{0}/{1}{2}", UNSYNCHED_MINILOGS_DIR, miniLog.startDate, MINILOG_EXTENSION);
                FileInfo file = QuateVia.files.DataStorage.Instance.GetPlayerGameFile(playerID, path);
                // The CreateDirectory flag lets the first save for a player create the minilogs
                // directory.
                FileOperations.WriteBinaryFileAuto(data, file, FileFlags.CreateDirectory);
                return true;
            }
            catch (DiskFullException e)
            {
                // A DiskFullException already marked handled only logs a warning; otherwise it is
                // logged and the game's disk space warning is shown. Either way the log stays in
                // memory and the method returns normally.
                if (e.handled)
                {
                    Debug.LogWarning("Disk full - failed to save minilog");
                }
                else
                {
                    Debug.LogException(e);
                    Ekapeli.EkapeliInstance.DiskSpaceWarning();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return false;
        }

        private void CheckForNULLData(byte[] data, ProtoMiniLog log)
        {
            // Returns at the first non-zero byte, so only an all-zero array, including an empty
            // one, reaches the diagnostic output. The check only logs and never stops the write.
            for(int i = 0; i < data.Length; i++)
            {
                if(data[i] != 0)
                {
                    return;
                }
            }

            Debug.LogError("All log data was zeroes! Data length " + data.Length);
            Debug.Log("log name: " + log.levelName);
            Debug.Log("log trial count: " + log.trials.Count);
            Debug.Log("log level time: " + log.levelTime);
        }

        /// <summary>
        /// Load a minilog archive from a minilog's path
        /// </summary>
        /// <param name="file">File object of the .mla file</param>
        /// <returns>List of logs</returns>
        private List<ProtoMiniLog> LoadMiniLogArchive(FileInfo file)
        {
            try
            {
                // A missing or empty archive is deleted and yields null, which the caller treats
                // as having no logs.
                if (!file.Exists || file.Length <= 0)
                {
                    file.Delete();
                    return null;
                }

                ProtoMiniLogArchive archive = ProtoSerializer.DeserializeProtoObject<ProtoMiniLogArchive>(FileOperations.ReadBinaryFileBytesAuto(file));

                // An archive saved with a negative player ID is taken over when this instance has
                // a positive ID; any other mismatch is logged, and the archive's logs are not
                // returned.
                if(archive.playerID != playerID)
                {
                    //We don't have player ID set, so the saved archive's ID was wrong - use correct ID
                    if(archive.playerID < 0 && playerID > 0)
                    {
                        archive.playerID = playerID;
                    }
                    else
                    {
                        //Archive's player ID did not match
                        Debug.LogError(string.Format("Invalid player ID in minilog archive, expecting {0}, was {1}", playerID, archive.playerID));
                        return null;
                    }
                }

                return archive.miniLogs;
            }
            catch (IOException)
            {
                //ignore
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }


        /// <summary>
        /// Find a minilog with a specific timestamp
        /// </summary>
        /// <returns>Log, null if not found</returns>
        public ProtoMiniLog FindMiniLog(long timeStamp)
        {
            // Reads the backing field rather than miniLogs, so it does not trigger the initial
            // disk load and finds only logs already loaded or saved. It searches linearly for an
            // exact startDate and returns the first match.
            if (_miniLogs == null)
            {
                return null;
            }

            for (int i = 0; i < _miniLogs.Count; i++)
            {
                ProtoMiniLog log = _miniLogs[i];
                if (log.startDate == timeStamp)
                {
                    return log;
                }
            }

            //No match found
            return null;
        }

        /// <summary>
        /// Find all logs for a specific level
        /// </summary>
        /// <param name="levelName">Name of the level</param>
        /// <param name="logList">List to fill in - results will be added in the end</param>
        public void FindLogsForLevel(string levelName, ref List<ProtoMiniLog> logList)
        {
            if (_miniLogs == null)
            {
                return;
            }

            // A null list is replaced through the ref parameter, so the caller gets the new list
            // back; otherwise matches are appended after existing entries. Level names match
            // case-sensitively, and like FindMiniLog it does not trigger the initial load.
            if (logList == null)
            {
                logList = new List<ProtoMiniLog>();
            }

            for (int i = 0; i < _miniLogs.Count; i++)
            {
                ProtoMiniLog log = _miniLogs[i];
                if (log.levelName == levelName)
                {
                    logList.Add(log);
                }
            }
        }

        public void GetUnsynchedMiniLogFiles(HashSet<FileInfo> localMiniLogs)
        {
            GetMiniLogFiles(localMiniLogs, UNSYNCHED_MINILOGS_DIR);
        }

        public void GetSynchedMiniLogFiles(HashSet<FileInfo> localMiniLogs)
        {
            GetMiniLogFiles(localMiniLogs, SYNCHED_MINILOGS_DIR);
        }

        private void GetMiniLogFiles(HashSet<FileInfo> localMiniLogs, string subdir)
        {
            DirectoryInfo dataDir = QuateVia.files.DataStorage.Instance.GetPlayerGameDir(playerID, subdir);
            if (!dataDir.Exists)
            {
                return;
            }

            // Both single logs and archives are added to the caller's set, which is not cleared
            // first.
            foreach (FileInfo miniLog in dataDir.GetFiles())
            {
                if (miniLog.Name.EndsWith(MINILOG_EXTENSION) || miniLog.Name.EndsWith(MINILOG_ARCHIVE_EXTENSION))
                {
                    localMiniLogs.Add(miniLog);
                }
            }
        }

        public void NewLogsLoaded(List<FileInfo> newLogs)
        {
            foreach(FileInfo log in newLogs)
            {
                // Each file goes through the same duplicate check as the initial load, and one
                // sort at the end restores date order.
                LoadMiniLog(log);
            }

            SortMiniLogs();
        }

        internal float GetAverageCorrectAnswers(int lastLevels)
        {
            int totalCorrect = 0;
            int totalWithData = 0;

            // Walks back from the newest log over at most lastLevels logs and stops early when
            // fewer exist. The result is the mean number of correct trials per log, not a
            // percentage: counts 4, 5 and 6 give 5. A lastLevels of zero or less returns 0.
            for (int i = 0; i < lastLevels; i++)
            {
                // Reading miniLogs here triggers the initial load if it has not yet happened.
                int index = miniLogs.Count - 1 - i;
                if(index < 0)
                {
                    break;
                }

                ProtoMiniLog log = miniLogs[index];
                totalCorrect  += log.GetCorrectTrialCount();
                totalWithData++;
            }

            if(totalWithData == 0)
            {
                return 0;
            }

            return totalCorrect / (float)totalWithData;
        }
    }
}
