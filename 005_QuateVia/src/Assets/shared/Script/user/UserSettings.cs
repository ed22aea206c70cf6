/*
 * Keeps one user's settings as a map from short setting IDs to values, saves it to a per-user
 * binary file on every change, and reconciles it with the server copy. A change counter decides
 * which side wins: a server copy with an equal or higher count replaces the local one, otherwise
 * the local one is pushed. loadLocal must run before Get or Set, because currentSettings is null
 * until it or a successful server fetch fills it. Server fetches run on a background thread and
 * retry with growing delays through Loom on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.user;
using QuateVia.GraphoTools.serialization;
using QuateVia.ZalnenorTools.serialization;
using UnityEngine;

namespace Assets.shared.Script.user {
    /// <summary>
    /// Class UserSettings. Contains settings that are speciphic to users. The setting data is being saved localy and on the server 
    /// as a serialized byte array. Settings can contain all types that can be serialized by ZalnenorSerializer.
    /// Settings are defined by setting ID i.e the defined UserSetting enum values.
    /// </summary>
    public class UserSettings {
        /// <summary>
        /// Written as the first byte of every serialized blob; DeSerialize reads it and ignores it.
        /// </summary>
        private const byte format = 1;
        private User user;
        /// <summary>
        /// Marks changes the server has not yet accepted; without force, SendToServer only sends
        /// when this is set and the server copy has been fetched.
        /// </summary>
        private bool changedLocally;
        public UserSettings(User user) {
            this.user = user;
        }
        private ServerSettingsFetchResult serverSettingsFetchResult;

        #region user setting ids

        /// <summary>
        /// In Grapho Player. If should ask for password before showing the player manager
        /// </summary>
        public bool askForPlayerManagerPassword {
            get {
                return Get<bool>(UserSetting.AskForPasswordInPlayerManager, false);
            }
            internal set {
                Set(UserSetting.AskForPasswordInPlayerManager, value);
            }
        }

        #endregion
        #region public stuff

        /// <summary>
        /// Stores only when the value differs from the current one, so repeating an identical Set
        /// neither bumps changeCount nor rewrites the file. Each real change increments changeCount
        /// and is saved to disk at once, while uploading waits for SendToServer.
        /// </summary>
        public void Set<T>(UserSetting setting, T value) {
            object oldVal = null;
            currentSettings.settings.TryGetValue((short)setting, out oldVal);
            if (oldVal == null || !oldVal.Equals(value)) {
                currentSettings.settings[(short)setting] = value;
                currentSettings.changeCount++;
                SaveLocally();
                changedLocally = true;
            }
        }

        /// <summary>
        /// Casts the stored object to T, so T must match the stored type exactly; a boxed int read
        /// as long throws InvalidCastException.
        /// </summary>
        public T Get<T>(UserSetting setting, T defaultValue) {
            object val;
            if (currentSettings.settings.TryGetValue((short)setting, out val)) {
                return (T)val;
            }
            return defaultValue;
        }
        #endregion

        #region locale
        private FileInfo GetSettingsFile() {
            return DataStorage.Instance.GetUserGameFile(user.UserID, "usersettings.dat");
        }

        private void SaveLocally() {
            FileOperations.WriteBinaryFileAuto(Serialize(), GetSettingsFile());
        }
        /// <summary>
        /// An IOException or an undecodable file leaves an empty settings set with changeCount 0,
        /// so any server copy wins the first comparison.
        /// </summary>
        internal void loadLocal() {
            try {
                currentSettings = DeSerialize(FileOperations.ReadBinaryFileBytesAuto(GetSettingsFile()));
                if (currentSettings == null) {
                    currentSettings = new UserSettingsInternal();
                }
            } catch (IOException) {
                currentSettings = new UserSettingsInternal();
            }
        }
        #endregion
        #region online
        private float retryTimer;
        public void LoadFromServer() {
            // After one successful fetch, later calls do nothing. Calls for a user with no token
            // at all, or for a user who is no longer current, are dropped without a retry.
            if (serverSettingsFetchResult == ServerSettingsFetchResult.found) {
                return;
            }

            if (user.RefreshToken == null && string.IsNullOrEmpty(user.AuthToken)) {
                return;
            }
            if (UserHandler.Instance.CurrentUser != user) {
                return;
            }
            // Without a connection or an auth token, the attempt is marked notfound and retried
            // after 2 seconds on the main thread.
            if (!GameServer.ConnectionAvailable || string.IsNullOrEmpty(user.AuthToken)) {
                serverSettingsFetchResult = ServerSettingsFetchResult.notfound;

                Loom.QueueOnMainThread(delegate () {
                    LoadFromServer();
                }, 2f);
                return;
            }
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate () {
                GameServer.Instance.getUserSettings(user, delegate (GraphoStatusCode result, byte[] data) {
                    if (result == GraphoStatusCode.OK) {
                        retryTimer = 0;
                        Debug.Log("Got user settings from server");
                        serverSettingsFetchResult = ServerSettingsFetchResult.found;
                        var serverSettings = DeSerialize(data);
                        // Server data replaces the local settings when its changeCount is equal or
                        // higher. Otherwise the local data is uploaded with force, which sends it
                        // even when changedLocally is false.
                        if (serverSettings != null && (currentSettings == null || serverSettings.changeCount >= currentSettings.changeCount)) {
                            currentSettings = serverSettings;
                            SaveLocally();
                        } else if (currentSettings != null) {
                            SendToServer(true);
                        }
                    } else {
                        // Each failed fetch more than doubles the wait, giving 2, 6, 14 and then
                        // 30 seconds; a success resets it to 0.
                        retryTimer = retryTimer * 2 + 2;
                        serverSettingsFetchResult = ServerSettingsFetchResult.notfound;
                        Loom.QueueOnMainThread(delegate () {
                            LoadFromServer();
                        }, retryTimer);
                    }
                });
            })).Start();
        }
        public void SendToServer(bool force) {
            // && binds tighter than ||, so force always sends; without it, both a local change and
            // a completed server fetch are required.
            if (changedLocally && serverSettingsFetchResult == ServerSettingsFetchResult.found || force) {
                // Serialized now, so Sets made after this call are not part of this upload;
                // changedLocally is cleared only when the server answers OK.
                var data = Serialize();
                Action networkCall = delegate () {
                    GameServer.Instance.setUserSettings(user, data, delegate (GraphoStatusCode result) {
                        if (result == GraphoStatusCode.OK) {
                            changedLocally = false;
                        }
                    });
                };
                GameServer.Instance.QueueNetworkCall(networkCall, 10d);
            }
        }
        #endregion

        #region serialization stuff
        private UserSettingsInternal currentSettings;
        /// <summary>
        /// Layout: the format byte, an Int32 changeCount, an Int32 entry count, then for each entry
        /// an Int16 ID, a DataType byte and the value as ZalnenorSerializer writes that type.
        /// DeSerialize reads in the same order.
        /// </summary>
        private byte[] Serialize() {
            using (var memoryStream = new MemoryStream()) {
                using (var writer = new BinaryWriter(memoryStream)) {
                    writer.Write(format);
                    writer.Write(currentSettings.changeCount);
                    writer.Write(currentSettings.settings.Count);
                    foreach (var pair in currentSettings.settings) {
                        writer.Write(pair.Key);
                        var val = pair.Value;
                        DataType dataType = val.GetDataType();
                        writer.Write((byte)dataType);
                        ZalnenorSerializer.Write(writer, dataType, val);
                    }
                }
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Any failure, including null or truncated data, is logged and returns null, which
        /// loadLocal turns into empty settings and the server callback treats as no usable server
        /// copy.
        /// </summary>
        private static UserSettingsInternal DeSerialize(byte[] data) {
            try {
                using (var memoryStream = new MemoryStream(data, 0, data.Length)) {
                    using (var reader = new BinaryReader(memoryStream)) {
                        var s = new UserSettingsInternal();
                        reader.ReadByte(); //format discarded for now
                        s.changeCount = reader.ReadInt32();
                        var cnt = reader.ReadInt32();
                        s.settings = new Dictionary<short, object>(cnt + 10);
                        for (int i = 0; i < cnt; i++) {
                            var id = reader.ReadInt16();
                            var dataType = (DataType)reader.ReadByte();
                            var val = ZalnenorSerializer.Read(reader, dataType);
                            s.settings[id] = val;
                        }
                        return s;
                    }
                }
            } catch (Exception e) {
                Debug.Log(e);
                return null;
            }
        }

        /// <summary>
        /// A container class for the settings serialization purpose
        /// </summary>
        public class UserSettingsInternal {
            public int changeCount;
            public Dictionary<short, object> settings = new Dictionary<short, object>();
        }
        #endregion

        /// <summary>
        /// notTriedYet is the default; found stops further fetches and allows uploads without
        /// force.
        /// </summary>
        private enum ServerSettingsFetchResult {
            notTriedYet,
            found,
            notfound
        }

    }
}
