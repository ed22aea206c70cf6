/*
 * Stores one learner's progress as a dictionary of typed values keyed by ProgressID, plus a coin
 * count, played levels and a last-changed time, and turns all of it into protobuf bytes and back.
 * Most mutations end in Changed, which passes the importance on to the base class and stamps
 * lastPlayedTimeStamp with the current UTC time. Serialize writes each dictionary entry as a type
 * byte plus the bytes from ZalnenorSerializer, and Deserialize reads them back the same way.
 * LoadFromFile and SaveToDisk move those bytes to and from the player's file. All of that file
 * access goes through one static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.ZalnenorTools.serialization;
using QuateVia.Protobuf.Player;
using QuateVia.game;
using Graphogame.levels;
using UnityEngine;

namespace QuateVia.player {
public class PlayerProgress : ChangeablePlayerData, IGraphoSerializable {
    public const string PROGRESS_FILE_NAME = "playerprogress.proto";
    public const int VERSION = 4;
    public delegate void CoinCountChangeDelegate(int change);
    public event CoinCountChangeDelegate CoinCountChangeListener;

    /// <summary>
    /// Values are boxed objects whose runtime type must match what readers cast to; the comparer
    /// hashes each key by its ushort value.
    /// </summary>
    private Dictionary<ProgressID, object> progressData = new Dictionary<ProgressID, object>(new ProgressIDComparer());
    /// <summary>
    /// Stays null when the parameterless constructor is used until Deserialize fills it; Serialize
    /// skips it while null.
    /// </summary>
    private Analysis.PlayedLevels _playedLevels;
    public int CoinCount { get; private set; }
    public Analysis.PlayedLevels playedLevels {
        get { return _playedLevels; }
    }
    public DateTime lastPlayedTimeStamp { get; private set; }

    /// <summary>
    /// LoadFromFile uses this and fills every field through Deserialize right after.
    /// </summary>
    public PlayerProgress() {
    }
    public PlayerProgress(long playerID) {
        PlayerID = playerID;
        _playedLevels = new Analysis.PlayedLevels(PlayerID);
        Debug.Log("Using progress version " + VERSION);
    }
    /// <summary>
    /// Counts only dictionary entries; coins and played levels don't make it non-empty.
    /// </summary>
    public bool isEmpty() {
        return progressData.Count == 0;
    }

    /// <summary>
    /// Deserialize all data. All missing is interpreted as uninitialized (bool default false), so remember to write everything to be saved
    /// </summary>
    public void Deserialize(byte[] bytes) {
        // Empty input leaves the object as it was, so a parameterless instance keeps its defaults
        // and no played levels.
        if (bytes == null || bytes.Length == 0) return;// no data found

        // reset everything
        progressData = new Dictionary<ProgressID, object>(new ProgressIDComparer());

        ProtoPlayerProgress proto = ProtoSerializer.DeserializeProtoObject<ProtoPlayerProgress>(bytes);

        PlayerID = proto.playerID;
        CoinCount = proto.coinCount;
        lastPlayedTimeStamp = new DateTime(proto.timeStamp);

        _playedLevels = new Analysis.PlayedLevels(PlayerID);
        _playedLevels.Deserialize(proto.playedLevels);
        // Level changes are forwarded to Changed, so they also refresh the timestamp.
        _playedLevels.changedListener += () => Changed( DataChangeImportance.Normal );
        
        // Data:
        if (proto.progressData != null) {
            foreach (var entry in proto.progressData) {
                // Entries under this ID never reach progressData, so the next Serialize leaves
                // them out of the file.
                if (entry.progressID == (ushort)ProgressID.shownLevelFeedbackBroken) {
                    Debug.Log(" - skipping broken data: shownLevelFeedbackBroken");
                    continue;
                }
                            
                LoadData(entry);
            }
        }
    }

    private void LoadData(ProtoPlayerProgressData data) {
        // An entry that fails to parse is logged and skipped while the others still load; a null
        // result isn't stored either, so the key reads as missing.
        using (MemoryStream stream = new MemoryStream(data.bytes, 0, data.bytes.Length)) {
            using (var reader = new BinaryReader(stream)) {
                try {
                    object value = ZalnenorSerializer.Read(reader, (DataType)data.dataType);
                    if (value != null) {
                        progressData[(ProgressID)data.progressID] = value;
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }

    public override byte[] Serialize() {
        ProtoPlayerProgress proto = new ProtoPlayerProgress();
        proto.playerID = PlayerID;
        proto.coinCount = CoinCount;
        if (_playedLevels != null) {
            proto.playedLevels = _playedLevels.Serialize();
        }

        // save data
        if (progressData != null && progressData.Count > 0) {
            // The list is created only when there are entries; otherwise it stays null and the
            // loop below doesn't run.
            proto.progressData = new List<ProtoPlayerProgressData>();
        }

        proto.timeStamp = lastPlayedTimeStamp.Ticks;

        foreach (var entry in progressData) {
            ProgressID key = entry.Key;
            object value = entry.Value;

            ProtoPlayerProgressData item = new ProtoPlayerProgressData();
            item.progressID = (ushort)key;

            using (MemoryStream stream = new MemoryStream()) {
                using (var writer = new BinaryWriter(stream)) {
                    try {
                        // The type byte saved beside the bytes tells LoadData which reader to use;
                        // an entry that can't be written is logged and left out of the file, so it
                        // is gone after the next load.
                        DataType dataType = value.GetDataType();
                        item.dataType = (byte)dataType;

                        ZalnenorSerializer.Write(writer, dataType, value);
                    } catch (Exception e) {
                        Debug.LogError("Failed to serialize " + key);
                        Debug.LogException(e);
                        continue;
                    }
                }

                item.bytes = stream.ToArray();
            }

            proto.progressData.Add(item);
        }

        return ProtoSerializer.SerializeProtoObject(proto);
    }

    #region connivence functions

    public bool GetDimensionOn(ContentType contentType) {
        if (progressData.ContainsKey(ProgressID.DimensionOn)) {
            var dimensionOn = (Dictionary<ContentType, bool>)progressData[ProgressID.DimensionOn];
            if (dimensionOn.ContainsKey(contentType))
                return dimensionOn[contentType];
        }
        // A content type never set, or no map at all, counts as on.
        return true; // default ON
    }

    public void SetDimensionOn(ContentType contentType, bool value) {
        Dictionary<ContentType, bool> map = null;
        if (progressData.ContainsKey(ProgressID.DimensionOn)) {
            map = (Dictionary<ContentType, bool>)progressData[ProgressID.DimensionOn];
        }
        if (map == null) {
            map = new Dictionary<ContentType, bool>();
        }
        // The map is edited in place, then stored again so Changed fires.
        map[contentType] = value;
        SetSetting(ProgressID.DimensionOn, map);
        
    }

    #endregion connivence functions

    public bool Contains(ProgressID key) {
        return progressData.ContainsKey(key);
    }

    public T GetSetting<T>(ProgressID key, T defaultValue = default) {
        if (progressData.ContainsKey(key)) {
            try {
                // Boxed values unbox only to their exact type, so a stored int read as long fails
                // here; the error is logged and the default returned, and the stored value stays
                // as it was.
                return (T)progressData[key];
            } catch (InvalidCastException e) {
                Debug.LogError($"Type of {key.ToString()} changed? Expecting {typeof(T)}, got {progressData[key].GetType()}");
                Debug.LogException(e);
            }
        }
        return defaultValue;
    }

    public void SetSetting(ProgressID key, object value, DataChangeImportance importance = DataChangeImportance.Normal) {
        // Null means remove, so SetSetting(key, null) does the same as RemoveSetting.
        if (value == null) {
            RemoveSetting(key, importance);
        } else {
            progressData[key] = value;
            Changed(importance);
        }
    }

    protected override void Changed(DataChangeImportance importance = DataChangeImportance.Normal) {
        base.Changed(importance);
        // Every change, even removing a key that wasn't there, moves the timestamp to the current
        // UTC time.
        lastPlayedTimeStamp = DateTime.UtcNow;
    }

    public void RemoveSetting(ProgressID key, DataChangeImportance importance = DataChangeImportance.Normal) {
        progressData.Remove(key);
        Changed(importance);
    }

    public bool IsHelpPlayed(string helpText) {
        var shownHelpTexts = GetSetting<Dictionary<string, bool>>(ProgressID.helpPlayed, null);
        return shownHelpTexts != null && shownHelpTexts.ContainsKey(helpText) && shownHelpTexts[helpText];
    }

    internal void ChangeCounter(ProgressID key, int change) {
        // A missing counter starts at 0: with 3 stored and a change of -1 the result is 2, and
        // there is no lower bound.
        int counter = GetSetting<int>(key, 0);

        counter += change;
        SetSetting(key, counter);
    }


    /// <summary>
    /// Static, so reads and writes of every player's progress file in this process are serialised
    /// across threads.
    /// </summary>
    static object fileLockObject = new object();


    public void ChangeCoinCount(int deltaCoins) {
        // No lower bound; listeners receive the delta, not the new total, and hear it before
        // Changed runs.
        CoinCount += deltaCoins;
        if (CoinCountChangeListener != null) CoinCountChangeListener(deltaCoins);
        Changed();
    }

    #region save and load

    private static FileInfo GetPlayerProgressFile(long playerID) {
        return (DataStorage.Instance.GetPlayerGameFile(playerID, PROGRESS_FILE_NAME));
    }
    public static PlayerProgress LoadFromFile(long playerID) {
        FileInfo file = GetPlayerProgressFile(playerID);

        ErrorLog.LogWithoutConsole(string.Format("Loading local player progress ({0})", playerID));
        PlayerProgress progress = LoadFromFile(file);
        // A missing, empty or unreadable file yields a fresh progress for this player instead of
        // null.
        if (progress == null) progress = new PlayerProgress(playerID);

        return progress;
    }

    public static PlayerProgress LoadFromFile(FileInfo file, int tryCount = 0) {
        try {
            // A missing or empty file returns null without retrying.
            if(file.Exists && file.Length > 0) {
                byte[] data = null;
                lock (fileLockObject) {
                    data = FileOperations.ReadBinaryFileBytesAuto(file);
                }

                PlayerProgress playerProgress = new PlayerProgress();
                playerProgress.Deserialize(data);

                return playerProgress;
            }
        } catch (Exception e) {
            // fix for some weird errors with num goals: error loading
            // retry three times 
            if (tryCount < 3) {
                // Up to three retries 100 ms apart, four attempts in all; Sleep blocks the calling
                // thread, and after the last failure the exception is logged and null returned.
                Debug.Log("Error loading " + file.FullName + ". Retry " + tryCount);
                Thread.Sleep(100);
                return LoadFromFile(file, tryCount + 1);
            } else {
                Debug.LogException(e);
            }
        }

        return null;
    }

    public override void SaveToDisk(byte[] data) {
        try {
            ErrorLog.LogWithoutConsole(string.Format("Saving player progress locally ({0})", PlayerID));

            FileInfo file = GetPlayerProgressFile(PlayerID);

            lock (fileLockObject) {
                FileOperations.WriteBinaryFileAuto(data, file, FileOperations.DefaultFileFlags);
            }
        } catch (DiskFullException e) {
            // A disk-full error already handled elsewhere only logs a warning; otherwise it is
            // logged and the disk space warning is shown. Nothing is rethrown, so callers don't
            // learn that the save failed.
            if (e.handled) {
                Debug.LogWarning("Disk full - failed to save player progress");
            } else {
                Debug.LogException(e);
                Ekapeli.EkapeliInstance.DiskSpaceWarning();
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }

    #endregion save and load

    public void AddAdaptationTrigger(string triggerName) {
        List<string> triggers = null;

        if (progressData.ContainsKey(ProgressID.adaptationFeedbackTriggers)) {
            triggers = (List<string>)progressData[ProgressID.adaptationFeedbackTriggers];
        }
        if (triggers == null) {
            triggers = new List<string>();
        }

        // A duplicate returns early without raising Changed.
        if (triggers.Contains(triggerName)) return; // already exists

        triggers.Add(triggerName);
        progressData[ProgressID.adaptationFeedbackTriggers] = triggers;
        Changed(DataChangeImportance.Critical);
    }

    public bool CheckAdaptationTriggers(params string[] triggerNames) {
        // True only when every given name is stored; with no names given, any non-empty list gives
        // true.
        if (progressData.ContainsKey(ProgressID.adaptationFeedbackTriggers) == false) return false;

        List<string> triggers = (List<string>)progressData[ProgressID.adaptationFeedbackTriggers];
        if (triggers == null || triggers.Count == 0) return false;

        foreach (string name in triggerNames) {
            // one missings
            if (triggers.Contains(name) == false) return false;
        }

        // all exist
        return true;
    }

    #region IGraphoSerializable

    public GraphoSerializableID GetSerializableID() {
        return GraphoSerializableID.PlayerProgress;
    }

    public byte[] GetOldPictureData() {
        object data;
        progressData.TryGetValue(ProgressID.playerPicture, out data);
        // Null when no picture entry is stored.
        return (byte[])data;
    }

    public ItemCase GetLetterCase() {
        var letterCase = GetSetting(ProgressID.letterCase, default(ItemCase));
        // default(ItemCase) counts as unset: the game-wide letter case is copied in and stored,
        // which raises Changed; if that value is also the default, it is stored again on every
        // call.
        if (letterCase == default(ItemCase)) {
            letterCase = GameSettings.textSettings.letterCase;
            SetSetting(ProgressID.letterCase, letterCase);
        }
        return letterCase;
    }
    
    public ReadingLevelSetting GetReadingLevelSetting() {
        var letterCase = GetSetting(ProgressID.readingLevelSetting, ReadingLevelSetting.Undefined);
        // Falls back to the first reading level option the game offers and stores it; without an
        // options list, Undefined is returned and nothing is stored.
        if (letterCase == ReadingLevelSetting.Undefined && GameSettings.generalSettings.ReadingLevelSettingsAvailable != null) {
            letterCase = GameSettings.generalSettings.ReadingLevelSettingsAvailable[0];
            SetSetting(ProgressID.readingLevelSetting, letterCase);
        }
        return letterCase;
    }
    #endregion IGraphoSerializable

    #region generic lists and dictionaries
    public bool ListContains<T>(ProgressID progressID, T value) {
        List<T> list = null;
        list = GetSetting<List<T>>(progressID, list);

        if (list == null) return false;

        return list.Contains(value);
    }

    public void AddToList<T>(ProgressID progressID, T value, bool unique) {
        List<T> list = null;
        list = GetSetting<List<T>>(progressID, list);

        if (list == null) {
            list = new List<T>();
            // The new list is put into progressData and every add edits it in place; no Changed
            // call is made in this method.
            progressData[progressID] = list;
        } else if (unique && list.Contains(value)) {
            return; // already in list
        }

        list.Add(value);
    }

    public void AddRangeToList<T>(ProgressID progressID, IList<T> values) {
        List<T> list = null;
        list = GetSetting<List<T>>(progressID, list);

        if(list == null){
            list = new List<T>();
        }

        // values must not be null, and duplicates are kept; SetSetting then stores the list and
        // raises Changed.
        list.AddRange(values);
        SetSetting(progressID, list, DataChangeImportance.Normal);
    }

    public VALUE GetFromDictionary<KEY, VALUE>(ProgressID progressID, KEY key, VALUE defaultValue) {
        Dictionary<KEY, VALUE> map = null;
        map = GetSetting<Dictionary<KEY, VALUE>>(progressID, map);

        if (map == null) return defaultValue;

        VALUE value;
        if (map.TryGetValue(key, out value)) {
            return value;
        }

        return defaultValue;
    }

    public void PutToDictionary<KEY, VALUE>(ProgressID progressID, KEY key, VALUE value, DataChangeImportance importance=DataChangeImportance.Normal) {
        Dictionary<KEY, VALUE> map = null;
        map = GetSetting<Dictionary<KEY, VALUE>>(progressID, map);

        if (map == null) {
            map = new Dictionary<KEY, VALUE>();
        }

        // A null value removes the key instead of storing it. The map is stored and Changed raised
        // even when the map was just created and is still empty.
        if (value != null) {
            map[key] = value;
        } else if (map.ContainsKey(key)) {
            map.Remove(key);
        }

        SetSetting(progressID, map, importance);
    }
    public void RemoveFromDictionary<KEY, VALUE>(ProgressID progressID, KEY key, DataChangeImportance importance=DataChangeImportance.Normal) {
        Dictionary<KEY, VALUE> map = null;
        map = GetSetting<Dictionary<KEY, VALUE>>(progressID, map);
        // Changed is raised only when a key was actually removed.
        if (map != null && map.ContainsKey(key)) {
            map.Remove(key);
            SetSetting(progressID, map, importance);
        }
    }

    #endregion generic lists and dictionaries

}
}
