/*
 * Two protobuf-net records: one sets a timed scale change for one avatar body part, with a start
 * timestamp, a duration in minutes and a ProtoVector3 target multiplier; the other keeps a named
 * shop's progress count and a list of card prefab IDs.
 */
using System.Collections.Generic;
using ProtoBuf;
using QuateVia.Protobuf.GameObject;

namespace QuateVia.Protobuf
{
    #region Misc

    [ProtoContract]
    public class ProtoTimedAvatarScaler
    {
        [ProtoMember(1, IsRequired = true)]
        public float startTimeStamp;
        [ProtoMember(2, IsRequired = true)]
        public float durationInMinutes;
        [ProtoMember(3, IsRequired = true)]
        public ProtoVector3 targetScaleMul;
        [ProtoMember(4, IsRequired = true)]
        public byte avatarBodyPart;
    }

    [ProtoContract]
    public class ProtoShopProgress
    {
        [ProtoMember(1, IsRequired = true)]
        public string shopName;
        [ProtoMember(2, IsRequired = true)]
        public int shopProgress;
        [ProtoMember(3, IsRequired = true)]
        public List<int> cardPrefabIDs;
    }
    #endregion
}
