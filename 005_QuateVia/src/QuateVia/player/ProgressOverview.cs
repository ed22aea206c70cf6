/*
 * Keeps a learner's summary results in one protobuf message: play times, a stats version, an
 * optional picture, a string map and a map of raw byte values. Typed getters and setters store
 * ints, floats, longs and bools in that byte map in little-endian order, so the bytes are the same
 * on any host. Serialize and Deserialize convert the whole message, and SaveToDisk and
 * LoadFromDisk move it to and from the player's overview file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Player;
using UnityEngine;
using QuateVia.game;

namespace QuateVia.player {
public class ProgressOverview : IGraphoSerializable {
    public const string OVERVIEW_FILE_NAME = "overview.proto";
    public const string KEY_TOTAL_TRIALS = "totalTrials";
    public const string KEY_CORRECT_TRIALS = "correctTrials";

    /// <summary>
    /// Every property reads and writes straight through to this message; Deserialize always leaves
    /// a non-null one in place.
    /// </summary>
    private ProtoProgressOverview protoData = new ProtoProgressOverview();

    public DateTime lastPlayedTimeStamp {
        get {
            // Only the ticks are stored as a long, so the DateTime kind isn't kept.
            return new DateTime(protoData.timeStamp);
        }
        set {
            protoData.timeStamp = value.Ticks;
        }
    }

    public float totalCorrectPercentage {
        get {
            int totalTrials = GetVaryingInt(KEY_TOTAL_TRIALS, 0);
            // A fraction from 0 to 1, not a percent: with 40 total trials and 30 correct it
            // returns 0.75, and with no trials it returns 0.
            if (totalTrials > 0) {
                return GetVaryingInt(KEY_CORRECT_TRIALS, 0) / (float)totalTrials;
            }
            return 0;
        }
    }

    public long totalPlayTime {
        get { return protoData.totalPlayTime; }
        set { protoData.totalPlayTime = value; }
    }

    public long totalLevelTime {
        get { return protoData.totalLevelTime; }
        set { protoData.totalLevelTime = value; }
    }

    public int PlayerStatsVersion {
        get { return protoData.playerStatsDataVersion; }
        set { protoData.playerStatsDataVersion = value; }
    }

    #region picture
    public bool hasPicture {
        get { return (protoData.playerPicture != null && protoData.playerPicture.Length > 0); }
    }
    public byte[] pictureData {
        get { return protoData.playerPicture; }
        set { protoData.playerPicture = value; }
    }

    public Texture2D picture {
        get {
            if(protoData.playerPicture != null && protoData.playerPicture.Length > 0) {
                try {
                    // The 2x2 size is only a placeholder, and LoadImage resizes the texture to the
                    // decoded image. Each read decodes again into a new texture, and data that
                    // can't be decoded gives null.
                    Texture2D tex = new Texture2D(2, 2);
                    if (tex.LoadImage(protoData.playerPicture)) {
                        return tex;
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }

            }
            return null;
        }
        set {
            // Note: only accepts null picture
            if (value != null) throw new Exception("This is deprecated");
            protoData.playerPicture = null;
        }
    }
    #endregion picture

    public void Deserialize(byte[] bytes) {
        if(bytes != null && bytes.Length > 0) {
            try {
                lock (protoData) {
                    // On success the whole message is replaced; unreadable, null or empty bytes
                    // give an empty message, so earlier values never survive a call.
                    protoData = ProtoSerializer.DeserializeProtoObject<ProtoProgressOverview>(bytes);
                }
            } catch (Exception e) {
                Debug.LogException(e);
                protoData = new ProtoProgressOverview();
            }
        } else {
            protoData = new ProtoProgressOverview();
        }
    }

    #region IGraphoSerializable

    public GraphoSerializableID GetSerializableID() {
        return GraphoSerializableID.PlayerProgressOverview;
    }

    public byte[] Serialize() {
        byte[] data;
        if (protoData != null) {
            lock (protoData) {
                data = ProtoSerializer.SerializeProtoObject(protoData);
            }
        } else return null;
        return data;
    }

    #endregion IGraphoSerializable

    #region save and load
    public void SaveToDisk(long playerID) {
        FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, OVERVIEW_FILE_NAME);

        byte[] data = Serialize();
        // Empty serialised data deletes an existing file rather than writing zero bytes.
        if (data != null && data.Length > 0) {
            FileOperations.WriteBinaryFileAuto(data, file);
        } else {
            if (file.Exists) {
                file.Delete();
            }
        }
    }

    public void LoadFromDisk(long playerID) {
        FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, OVERVIEW_FILE_NAME);
        // A missing or empty file leaves the current values untouched, so a reused instance keeps
        // its old data.
        if (file != null && file.Exists && file.Length > 0) {
            byte[] data = FileOperations.ReadBinaryFileBytesAuto(file);
            if (data != null && data.Length > 0) {
                Deserialize(data);
            }
        }
    }
    #endregion save and load

    #region values
    /// <summary>
    /// Reads strings map value, with the given default (missing key or data)
    /// </summary>
    public string GetString(string key, string defaultValue = null) {
        string retData = defaultValue;
        // Both maps may be null in loaded data, so readers check for null and writers create the
        // map on first use.
        if (protoData.stringsMap != null && protoData.stringsMap.ContainsKey(key)) {
            retData = protoData.stringsMap[key];
        }
        return retData;
    }

    public void SetString(string key, string value) {
        if(protoData.stringsMap == null) {
            protoData.stringsMap = new Dictionary<string, string>();
        }

        protoData.stringsMap[key] = value;
    }

    /// <summary>
    /// Reads varying data map value, with null as default (missing key or data)
    /// </summary>
    public byte[] GetVaryingData(string key) {
        byte[] retData = null;
        if (protoData.varyingData != null && protoData.varyingData.ContainsKey(key)) {
            retData = protoData.varyingData[key];
        }
        return retData;
    }

    public void SetVaryingData(string key, byte[] data) {
        if(protoData.varyingData == null) {
            protoData.varyingData = new Dictionary<string, byte[]>();
        }

        protoData.varyingData[key] = data;
    }

    public int GetVaryingInt(string key, int defaultValue = 0) {
        var data = GetVaryingData(key);
        // Missing or empty data gives the default; fewer than four bytes makes BitConverter throw.
        if (data == null || data.Length == 0) return defaultValue;

        // Stored bytes are little-endian; on a big-endian host they are reversed before
        // conversion.
        if (!BitConverter.IsLittleEndian)
            Array.Reverse(data = (byte[])data.Clone());

        return BitConverter.ToInt32(data, 0);
    }

    public float GetVaryingFloat(string key, float defaultValue = 0) {
        var data = GetVaryingData(key);
        if (data == null || data.Length == 0) return defaultValue;

        if (!BitConverter.IsLittleEndian)
            Array.Reverse(data = (byte[])data.Clone());

        // Same layout as ints, read as a four-byte float.
        return BitConverter.ToSingle(data, 0);
    }
    public long GetVaryingLong(string key, long defaultValue = 0) {
        var data = GetVaryingData(key);
        if (data == null || data.Length == 0) return defaultValue;

        if (!BitConverter.IsLittleEndian)
            Array.Reverse(data = (byte[])data.Clone());

        // Same layout, read as eight bytes.
        return BitConverter.ToInt64(data, 0);
    }
    public bool GetVaryingBool(string key, bool defaultValue = false) {
        var data = GetVaryingData(key);
        if (data == null || data.Length == 0) return defaultValue;

        // Any non-zero first byte counts as true, matching the single 0 or 1 byte that
        // SetVaryingBool writes.
        return data[0] != 0;
    }

    public void SetVaryingInt(string key, int value) {
        var data = BitConverter.GetBytes(value);
        SetLittleEndianBytes(key, data);
    }

    public void SetVaryingFloat(string key, float value) {
        var data = BitConverter.GetBytes(value);
        SetLittleEndianBytes(key, data);
    }

    public void SetVaryingLong(string key, long value) {
        var data = BitConverter.GetBytes(value);
        SetLittleEndianBytes(key, data);
    }

    public void SetVaryingBool(string key, bool value) {
        SetVaryingData(key, new byte[] { (byte)(value ? 1 : 0) });
    }

    private void SetLittleEndianBytes(string key, byte[] bytes) {
        // BitConverter uses host order, so big-endian hosts reverse the bytes before storing; int
        // 1 is stored as 01 00 00 00 everywhere.
        if (!BitConverter.IsLittleEndian)
            Array.Reverse(bytes);

        SetVaryingData(key, bytes);
    }
    #endregion
}
}
