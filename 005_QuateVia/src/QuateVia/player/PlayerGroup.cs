/*
 * Keeps named groups of player IDs as protobuf files in the player-groups directory and holds each
 * loaded group in a static cache keyed by its file's full path. The cache is filled by the load
 * and create methods. Player objects are loaded lazily: any access through the players property
 * compares the ID list with the loaded dictionary and reloads it when their counts differ. IDs
 * whose players fail to load are removed from the list, and the group file is then rewritten.
 * Static helpers also edit or scan group files directly, without going through the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using ProtoBuf;
using UnityEngine;
using QuateVia.Protobuf.Player;

namespace QuateVia.player
{
    public class PlayerGroup : IGraphoSerializable, IEquatable<PlayerGroup>
    {
        public const long DEFAULT_GROUP_ID = -1L;
        public const long ARCHIVED_GROUP_ID = -2L;
        public const string DEFAULT_GROUP_SUFFIX = "_default";
        public const string ARCHIVED_GROUP_SUFFIX = "_archived";

        /// <summary>
        /// Matches by either the reserved ID or the name suffix, so a group named "class_default"
        /// counts as default whatever its ID.
        /// </summary>
        internal bool isDefaultOrArchived { get { return isDefault || isArchived; } }
        internal bool isDefault { get { return groupID == DEFAULT_GROUP_ID || groupName.EndsWith(DEFAULT_GROUP_SUFFIX); } }
        internal bool isArchived { get { return groupID == ARCHIVED_GROUP_ID || groupName.EndsWith(ARCHIVED_GROUP_SUFFIX); } }

        /// <summary>
        /// Keyed by FileInfo.FullName, so a group reached by name and by ID shares one entry only
        /// when both resolve to the same path.
        /// </summary>
        static Dictionary<string, PlayerGroup> cachedPlayerGroups = new Dictionary<string, PlayerGroup>();

        public long groupID { get; set; }
        public string groupName { get; set; }
        public List<long> playerIDs { get; set; }
        public int count { get { return playerIDs.Count; } }

        public bool isShared { get; set; }

        Dictionary<long, Player> _players;
        /// <summary>
        /// The setter replaces the ID list with the dictionary's keys, so both stay in step after
        /// assignment, while the getter may trigger a full reload first.
        /// </summary>
        Dictionary<long, Player> players { get { EnsurePlayersLoaded(); return _players; } set { _players = value; playerIDs.Clear(); if (_players.Count > 0) { playerIDs.AddRange(_players.Keys); } } }
        public Dictionary<long, Player>.ValueCollection iterablePlayers { get { return players.Values; } }

        void EnsurePlayersLoaded()
        {
            // Differing counts are the only reload signal: with 3 IDs and 3 loaded players nothing
            // happens, but after UnloadPlayers (0 loaded) all 3 are fetched again.
            if (playerIDs.Count != this._players.Count)
            {
                _players = new Dictionary<long, Player>();
                bool badPlayerData = false;

                // Walks backwards so RemoveAt(i) only shifts entries that have already been
                // visited.
                for (int i = playerIDs.Count - 1; i >= 0; i--)
                {
                    long playerID = playerIDs[i];
                    var player = PlayerHandler.LoadPlayer(playerID, 0);
                    if (player != null)
                    {
                        _players[playerID] = player;
                    }
                    else
                    {
                        Debug.LogWarning("Could not load player " + playerID);
                        playerIDs.RemoveAt(i);
                        badPlayerData = true;
                    }
                }

                // The ID list was pruned in place, so the cleaned list is what gets written.
                if (badPlayerData)
                {
                    Debug.Log("Processed corrupt player data, saving updated player group file.");
                    SaveToFile();    
                }
            }
        }

        PlayerGroup(byte[] serializedData)
        {
            Deserialize(serializedData);
        }

        PlayerGroup(long groupID, string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                Debug.LogError("Group name cannot be empty");
                // Falls back to a fixed name so the file path and the suffix checks still get a
                // usable string.
                groupName = "A";
            }

            this.groupID = groupID;
            this.groupName = groupName;

            playerIDs = new List<long>();
            // Goes through the setter, which clears the ID list and leaves both collections empty
            // and with equal counts.
            players = new Dictionary<long, Player>();
        }

        public bool Equals(PlayerGroup other)
        {
            // Equality uses the name only; ID, sharing flag and members are ignored.
            return other != null && groupName == other.groupName;
        }

        public void Deserialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                throw new IOException("Trying to deserialize empty data");
            }

            ProtoPlayerGroup group = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);
            groupID = group.groupID;
            groupName = group.groupName;
            playerIDs = group.playerIDs;
            isShared = group.isShared;
            // A group saved with no members can come back with a null list, so it is replaced to
            // keep count and Contains usable.
            if (playerIDs == null)
            {
                playerIDs = new List<long>();
            }
            // Left empty on purpose: any non-empty ID list now mismatches, so players load on
            // first access.
            _players = new Dictionary<long, Player>();

            ErrorLog.LogWithoutConsole("Loaded " + groupName);
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerGroup;
        }

        public byte[] Serialize()
        {
            ProtoPlayerGroup group = new ProtoPlayerGroup
            {
                groupID = this.groupID,
                groupName = this.groupName,
                playerIDs = this.playerIDs,
                isShared = this.isShared
            };

            return ProtoSerializer.SerializeProtoObject(group);
        }

        public static PlayerGroup LoadPlayerGroupByName(string groupName)
        {
            return LoadPlayerGroup(GetPlayerGroupFile(groupName));
        }

        public static PlayerGroup LoadPlayerGroup(long groupID)
        {
            return LoadPlayerGroup(GetPlayerGroupFile(groupID));
        }

        static PlayerGroup LoadPlayerGroup(FileInfo groupFile)
        {
            try
            {
                PlayerGroup pg = null;

                // Try to find this group in the cache
                if (cachedPlayerGroups.TryGetValue(groupFile.FullName, out pg))
                {
                    return pg;
                }

                if (groupFile.Exists && groupFile.Length > 0)
                {
                    pg = new PlayerGroup(FileOperations.ReadBinaryFileBytesAuto(groupFile));
                    cachedPlayerGroups[groupFile.FullName] = pg;
                    return pg;
                }
                else
                {
                    Debug.Log("Player group file not found " + groupFile.FullName);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Missing or empty files and any exception during reading or parsing all end up here
            // as null.
            return null;
        }

        internal static PlayerGroup CreatePlayerGroup(long groupID, string groupName)
        {
            PlayerGroup pg = new PlayerGroup(groupID, groupName);
            // Only caches the group; nothing reaches disk until SaveToFile is called.
            cachedPlayerGroups[pg.GetFileName().FullName] = pg;
            return pg;
        }

        public static void ClearPlayerGroupCache()
        {
            cachedPlayerGroups.Clear();
        }

        internal FileInfo GetFileName()
        {
            FileInfo file = null;
            // Default and archived groups are stored by name, others by ID, e.g. ID 42 gives
            // "42.proto" in the groups directory.
            if (this.isDefault || this.isArchived)
            {
                file = GetPlayerGroupFile(groupName);
            }
            else
            {
                file = GetPlayerGroupFile(groupID);
            }

            return file;
        }

        internal void SaveToFile()
        {
            var file = GetFileName();
            FileOperations.WriteBinaryFileAuto(Serialize(), file, FileFlags.REGULAR | FileFlags.OVERWRITE);

			Debug.Log("PlayerGroup file saved to "+file.FullName);
        }

        static FileInfo GetPlayerGroupFile(long groupID)
        {
            return new FileInfo(Path.Combine(DataStorage.Instance.GetPlayerGroupsDir().FullName, groupID.ToString() + ".proto"));
        }

        static FileInfo GetPlayerGroupFile(string groupName)
        {
            return new FileInfo(Path.Combine(DataStorage.Instance.GetPlayerGroupsDir().FullName, groupName + ".proto"));
        }

        /// <summary>
        /// Checks the stored ID list only, so no players are loaded.
        /// </summary>
        public bool ContainsPlayerID(long playerID)
        {
            return playerIDs.Contains(playerID);
        }

        /// <summary>
        /// Name match is exact and case-sensitive, and archived players are skipped; enumerating
        /// iterablePlayers may load players.
        /// </summary>
        internal bool ContainsPlayerName(string playerName)
        {
            foreach (var player in iterablePlayers)
            {
                if (player.playerName == playerName && !player.IsArchived())
                {
                    return true;
                }
            }

            return false;
        }

        public Player GetPlayer(long playerID)
        {
            Player player = null;
            players.TryGetValue(playerID, out player);
            return player;
        }

        /// <summary>
        /// Case-insensitive and includes archived players; the first match in dictionary
        /// enumeration order wins.
        /// </summary>
        public Player GetPlayer(string playerName)
        {
            foreach (var player in iterablePlayers)
            {
                if (player.playerName.Equals(playerName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Merges into the caller's dictionary keyed by player ID, so calling it for several groups
        /// gathers each player once.
        /// </summary>
        internal void GetUnregisteredPlayers(ref Dictionary<long, Player> results)
        {
            if (results == null)
            {
                results = new Dictionary<long, Player>();
            }
            foreach (var player in iterablePlayers)
            {
                if (!player.IsRegistered)
                {
                    results[player.playerID] = player;
                }
            }
        }

        public bool HasUnregisteredPlayers()
        {
            foreach (var player in iterablePlayers)
            {
                if (!player.IsRegistered)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works on the raw file rather than a cached PlayerGroup, and a cached instance for the
        /// same file keeps its old list. List.Remove drops only the first occurrence, and the new
        /// ID is appended at the end unless already present, so member order changes. The file is rewritten only when
        /// oldID was present.
        /// </summary>
        public static void FixPlayerID(FileInfo file, long oldID, long newID)
        {
            if (file == null || !file.Exists || file.Length <= 0)
            {
                throw new IOException("Invalid player group file");
            }

            var bytes = FileOperations.ReadBinaryFileBytesAuto(file);

            if (bytes == null || bytes.Length == 0)
            {
                throw new Exception("Trying to deserialize empty data");
            }

            ProtoPlayerGroup group = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);
            if (group.playerIDs != null && group.playerIDs.Contains(oldID))
            {
                group.playerIDs.Remove(oldID);
                if (!group.playerIDs.Contains(newID)) group.playerIDs.Add(newID);
                FileOperations.WriteBinaryFileAuto(ProtoSerializer.SerializeProtoObject(group), file, FileFlags.REGULAR | FileFlags.OVERWRITE);
            }
        }

        /// <summary>
        /// IDs are concatenated across all group files, so a player who belongs to two groups
        /// appears twice.
        /// </summary>
        internal static List<long> GetAllPlayerIDsInGroups()
        {
            List<long> playerIDs = new List<long>();

            var dir = DataStorage.Instance.GetPlayerGroupsDir();
            if (dir.Exists)
            {
                var files = dir.GetFiles("*.proto");
                foreach (var file in files)
                {
                    if (file.Exists && file.Length > 0)
                    {
                        var bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                        try
                        {
                            ProtoPlayerGroup group = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);
                            if (group.playerIDs != null)
                            {
                                playerIDs.AddRange(group.playerIDs);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Error reading: " + file.FullName);
                            Debug.LogException(e);
                        }
                    }
                }
            }
            return playerIDs;
        }

        public bool RemovePlayer(long playerID)
        {
            // Removing from the ID list first makes the counts differ when players were loaded.
            // For example, with 5 loaded players the list drops to 4, the players getter reloads
            // those 4, and the Remove on the next line finds nothing more to remove.
            bool existed = playerIDs.Remove(playerID);
            players.Remove(playerID);
            return existed;
        }

        public void AddPlayer(Player player)
        {
            if (!playerIDs.Contains(player.playerID)) playerIDs.Add(player.playerID);
            // When players are loaded, the new one is added directly so the counts still match.
            // When none are loaded, the grown ID list alone triggers a full load on the next
            // access.
            if (this._players != null && _players.Count > 0)
            {
                _players[player.playerID] = player;
            }
        }

        internal void SetPlayers(Dictionary<long, Player> players)
        {
            this.players = players;
        }

        public void UnloadPlayers()
        {
            // Clears only the loaded objects; the ID list stays, so the next access reloads every
            // player.
            this._players.Clear();
        }
    }
}
