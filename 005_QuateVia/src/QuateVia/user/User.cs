/*
 * Wraps a ProtoUser so that ID, name, device name, refresh token, user type and group rights read
 * and write straight through to the protobuf object. Serialize and the implicit conversions expose
 * that same object. AuthToken and playerToken live only in memory and are never serialized.
 * CurrentGroup resolves the selected player group from its stored ID on first read; if that fails
 * it falls back to the default group and saves the user. Setting CurrentGroup clears the player
 * token. Group IDs -1 and -2 stand for the per-user default and archived groups, which are found
 * by name rather than through the rights list.
 */
using System;
using System.Collections.Generic;
using Assets.shared.Script.user;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.player;
using QuateVia.Protobuf.User;
using UnityEngine;

namespace QuateVia.user
{
    public class User
    {
        private ProtoUser protoData;
        public bool isLocal { get; set; }

        public UserSettings settings;

        public DateTime lastPlayerProfileUpdateOnServer
        {
            // The timestamp is stored as DateTime ticks, so reading it back gives the same
            // DateTime that was set.
            get { return new DateTime(protoData.timeStamp); }
            set { protoData.timeStamp = value.Ticks; }
        }

        public long UserID
        {
            get { return protoData.userID; }
            set { protoData.userID = value; }
        }

        public string UserName
        {
            get { return protoData.userName; }
            set { protoData.userName = value; }
        }

        internal void UserSelected()
        {
            settings.loadLocal();
        }

        public string deviceName
        {
            get { return protoData.deviceName; }
            set { protoData.deviceName = value; }
        }

        public string RefreshToken
        {
            get { return protoData.refreshToken; }
            set { protoData.refreshToken = value; }
        }

        public string AuthToken { get; set; }

        public PlayerToken playerToken { get; set; }

        public UserType UserType
        {
            // The enum is stored in the proto as a byte and cast back on read.
            get { return (UserType) protoData.userType; }
            set { protoData.userType = (byte) value; }
        }

        [Obsolete("User playerGroupRights instead")]
        public List<string> PlayerGroupNames
        {
            get { return protoData.playerGroupNames; }

            set { protoData.playerGroupNames = value; }
        }

        public List<ProtoPlayerGroupRights> playerGroupRights
        {
            get { return protoData.playerGroupRights; }
            set { protoData.playerGroupRights = value; }
        }

        private PlayerGroup _currentGroup;

        public PlayerGroup CurrentGroup
        {
            get
            {
                // A stored non-zero ID is looked up with LoadPlayerGroup. If the ID is zero or the
                // lookup returns null, the default group is used, its ID -1 is stored, and the
                // user is saved through UserHandler. An ID missing from the rights list therefore
                // resets to the default group.
                if (_currentGroup == null)
                {
                    long currentPlayerGroupID = protoData.currentPlayerGroupID;
                    if (currentPlayerGroupID != 0)
                    {
                        _currentGroup = LoadPlayerGroup(currentPlayerGroupID);
                    }
                    if (_currentGroup == null)
                    {
                        _currentGroup = LoadDefaultGroup();
                        protoData.currentPlayerGroupID = _currentGroup.groupID;
                        UserHandler.Instance.SaveToFile();
                    }
                }

                return _currentGroup;
            }

            set
            {
                _currentGroup = value;
                if (_currentGroup != null)
                {
                    protoData.currentPlayerGroupID = _currentGroup.groupID;
                } else
                {
                    protoData.currentPlayerGroupID = 0;
                }
                // Any group change drops playerToken, including null on logout.
                playerToken = null;
            }
        }

        public User()
        {
            protoData = new ProtoUser();
            settings = new UserSettings(this);
        }

        public User(long userID, string userName) : this()
        {
            protoData = new ProtoUser();
            UserID = userID;
            UserName = userName;
            settings = new UserSettings(this);
            // The empty list lets LoadPlayerGroup loop over the rights before any are added.
            playerGroupRights = new List<ProtoPlayerGroupRights>(); // currentGroup branch uses PlayerGroupRights
        }

        public User(ProtoUser protoUser)
        {
            protoData = protoUser;

            settings = new UserSettings(this);

            // Stored data without rights gets an empty list, so group lookups can iterate it.
            if (playerGroupRights == null)
            {
                // proto file does not contain PlayerGroupRights. Initialize
                playerGroupRights = new List<ProtoPlayerGroupRights>();
            }
        }

        public byte[] Serialize()
        {
            return ProtoSerializer.SerializeProtoObject(protoData);
        }

        public void UserLoggedOut()
        {
            Debug.Log("User logged out");
            CurrentGroup = null;
        }

        public static implicit operator ProtoUser(User user)
        {
            return user.protoData;
        }

        public static implicit operator User(ProtoUser protoUser)
        {
            // This builds through the parameterless constructor and then swaps in the given proto.
            // Unlike User(ProtoUser), it leaves playerGroupRights exactly as the proto holds it.
            return new User { protoData = protoUser };
        }

        public class PlayerToken
        {
            private string token;
            private long[] validPlayerIDs;

            public PlayerToken(string token, long[] validPlayerIDs)
            {
                this.token = token;
                this.validPlayerIDs = validPlayerIDs;
            }

            public string GetToken()
            {
                return token;
            }

            public bool HasRightsForPlayer(long id)
            {
                // A token of length 1 or less grants nothing. Otherwise the IDs are searched in
                // order; for example, token "ab" with IDs {5, 9} gives true for 9 and false for 7.
                if (token.Length <= 1)
                {
                    return false;
                }

                for (int i = 0; i < validPlayerIDs.Length; i++)
                {
                    if (validPlayerIDs[i] == id)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool HasPlayerIDs { get { return validPlayerIDs != null && validPlayerIDs.Length > 0; } }
        }

        public Player GetPlayer(long playerID)
        {
            // ID 0 returns the current player only if that player is a test player, and null
            // otherwise.
            if (playerID == 0)
            {
                if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.IsTestPlayer)
                {
                    return PlayerHandler.CurrentPlayer;
                }
                else
                {
                    return null;
                }
            }
            return CurrentGroup.GetPlayer(playerID);
        }

        public Player GetPlayer(string playerName)
        {
            return CurrentGroup.GetPlayer(playerName);
        }

        public static string GetDefaultPlayerGroupName(long userID)
        {
            // A userID of 42 gives "42_default", and the archived name below gives "42_archived".
            return userID + "_default";
        }

        public static string GetArchivedPlayerGroupName(long userID)
        {
            return userID + "_archived";
        }

        public void ResetCurrentPlayerGroup()
        {
            // Only the cache is cleared; the next CurrentGroup read reloads from the stored ID.
            _currentGroup = null;
        }

        public List<PlayerGroup> GetAllPlayerGroups()
        {
            List<PlayerGroup> groups = new List<PlayerGroup>();
            
            if (playerGroupRights != null)
            {
                foreach (var playerGroupRight in playerGroupRights)
                {
                    // Rights entries whose group can't be loaded are skipped.
                    PlayerGroup group = LoadPlayerGroup(playerGroupRight.groupID);
                    if (group != null)
                    {
                        groups.Add(group);
                    }
                }
            }
            
            return groups;
        }

        public PlayerGroup LoadPlayerGroup(long groupID)
        {
            // -1 and -2 go to the default and archived groups. Any other ID loads only if it
            // appears in playerGroupRights, and returns null otherwise.
            if (groupID == -1L)
                return LoadDefaultGroup();
            if (groupID == -2L)
                return LoadArchivedGroup();
            if (playerGroupRights == null)
                return null;
            for (int i = 0; i < playerGroupRights.Count; i++)
            {
                ProtoPlayerGroupRights pgr = playerGroupRights[i];
                if (pgr.groupID == groupID)
                {
                    return PlayerGroup.LoadPlayerGroup(pgr.groupID);
                }
            }

            return null;
        }

        public PlayerGroup CreatePlayerGroup(long groupID, string groupName)
        {
            return PlayerGroup.CreatePlayerGroup(groupID, groupName);
        }

        public PlayerGroup LoadDefaultGroup()
        {
            // The group is found by name. If missing, it is created with ID -1 and saved; if
            // loaded, its ID is overwritten with -1, so either way it matches the special ID.
            PlayerGroup group = PlayerGroup.LoadPlayerGroupByName(GetDefaultPlayerGroupName(UserID));
            if (group == null)
            {
                Debug.Log("Creating local default players group.");
                group = CreatePlayerGroup(-1L, GetDefaultPlayerGroupName(UserID));
                group.SaveToFile();
            }
            else
            {
                group.groupID = -1L;
            }
            return group;
        }

        public PlayerGroup LoadArchivedGroup()
        {
            // Same scheme as the default group, using the archived name and ID -2.
            PlayerGroup group = PlayerGroup.LoadPlayerGroupByName(GetArchivedPlayerGroupName(UserID));
            if (group == null)
            {
                Debug.Log("Creating local archived players group.");
                group = CreatePlayerGroup(-2L, GetArchivedPlayerGroupName(UserID));
                group.SaveToFile();
            }
            else
            {
                group.groupID = -2L;
            }
            return group;
        }

        public static PlayerGroup LoadLocalUserPlayerGroup()
        {
            // This uses user ID 0, so the name looked up is "0_default".
            return PlayerGroup.LoadPlayerGroupByName(GetDefaultPlayerGroupName(0));
        }

        public bool HasPlayer()
        {
            // The current group is checked first, which may load or create the default group. Then
            // every group in the rights list is checked.
            if (CurrentGroup.count > 0)
            {
                return true;
            }

            foreach (PlayerGroup group in GetAllPlayerGroups())
            {
                if (group.count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
