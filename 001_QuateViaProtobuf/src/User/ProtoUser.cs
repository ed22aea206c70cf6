/*
 * Protobuf-net contracts for stored user accounts: ProtoUsersSave holds a list of ProtoUser
 * records, and each ProtoUser carries IDs, a name, a refresh token, a type, game IDs and per-group
 * rights as ProtoPlayerGroupRights entries. ProtoUserAutoLogin pairs a game ID with a user ID.
 * Field numbers are the wire identity, so retired members stay declared under their numbers with
 * Obsolete marks, and older saves still deserialize. Optional members whose value equals their
 * DefaultValue are not written.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.ComponentModel;

namespace QuateVia.Protobuf.User
{
    /// <summary>
    /// This class is used to save users, this has information about connected games and players
    /// </summary>
    [ProtoContract]
    public class ProtoUser
    {
        [ProtoMember(1, IsRequired = true)]
        public long userID;
        [ProtoMember(2, IsRequired = true)]
        public string userName;

        /// <summary>
        /// Kept only so that saves still carrying field 3 deserialize; the number must not be
        /// reused for a new field.
        /// </summary>
        [Obsolete("Password hash is no longer saved locally!")]
        [ProtoMember(3, IsRequired = false)]
        [DefaultValue(null)]
        public string passwordHash;

        [ProtoMember(4, IsRequired = false)]
        [DefaultValue(null)]
        public string refreshToken;

        [ProtoMember(5, IsRequired = true)]
        public byte userType;

        /// <summary>
        /// The null initializer equals the DefaultValue, so a user without this list writes nothing
        /// for field 6.
        /// </summary>
        [ProtoMember(6, IsRequired = false)]
        [Obsolete("PlayerGroups are used instead now")]
        [DefaultValue(null)]
        public List<long> playerIDs = null;

        [ProtoMember(7, IsRequired = false)]
        [DefaultValue(null)]
        public List<long> gameIDs = null;

        /// <summary>
        /// Required, so it is written even when it is 0.
        /// </summary>
        [ProtoMember(8, IsRequired = true)]
        public long timeStamp = 0;

        [Obsolete("User playerGroupRights instead")]
        [ProtoMember(9, IsRequired = false)]
        [DefaultValue(null)]
        public List<string> playerGroupNames;

        [ProtoMember(10, IsRequired = false)]
        public string deviceName;

        [Obsolete("Use currentPlayerGroupID instead")]
        [ProtoMember(11, IsRequired = false)]
        [DefaultValue(null)]
        public string currentPlayerGroupName;

        /// <summary>
        /// 0 is the default and is omitted, so an unset current group reads back as 0.
        /// </summary>
        [ProtoMember(12, IsRequired = false)]
        [DefaultValue(0)]
        public long currentPlayerGroupID;

        [ProtoMember(13, IsRequired = false)]
        [DefaultValue(null)]
        public List<ProtoPlayerGroupRights> playerGroupRights;

        [Obsolete("No longer user, default group saving on the server was changed")]
        [ProtoMember(14, IsRequired = false)]
        [DefaultValue(0)]
        public long defaultGroupID;

        [Obsolete("No longer user, archived group saving on the server was changed")]
        [ProtoMember(15, IsRequired = false)]
        [DefaultValue(0)]
        public long archivedGroupID;
    }

    /// <summary>
    /// One user's right over one player group, keyed by both IDs; per the Obsolete mark on
    /// playerGroupNames, a user's list of these takes over that field's role.
    /// </summary>
    [ProtoContract]
    public class ProtoPlayerGroupRights
    {
        [ProtoMember(1, IsRequired = true)]
        public long userID;
        [ProtoMember(2, IsRequired = true)]
        public long groupID;
        [ProtoMember(3, IsRequired = true)]
        public int rightsType;
    }

    [ProtoContract]
    public class ProtoUsersSave
    {
        [Obsolete("User auto logins are now saved separately")]
        [ProtoMember(1, IsRequired = false)]
        [DefaultValue(0)]
        public long savedUserID = 0;

        /// <summary>
        /// Older map form of the user list, keyed by long and kept under field 2 so that such saves
        /// still load.
        /// </summary>
        [Obsolete]
        [ProtoMember(2, IsRequired = false)]
        [DefaultValue(null)]
        public Dictionary<long, ProtoUser> usersOld;

        [ProtoMember(3, IsRequired = false)]
        [DefaultValue(null)]
        public List<ProtoUser> users;
    }

    [ProtoContract]
    public class ProtoUserAutoLogin
    {
        [ProtoMember(1, IsRequired = true)]
        public long gameID;
        [ProtoMember(2, IsRequired = true)]
        public long userID;
    }
}
