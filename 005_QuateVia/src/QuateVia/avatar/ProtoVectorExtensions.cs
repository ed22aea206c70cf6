/*
 * Turns the saved protobuf vector into an engine vector and back (the timed avatar scaler saves its
 * scale multiplier so).
 */
using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.avatar
{
    public static class ProtoVectorExtensions
    {
        public static Vector3 ProtoToVec3(this ProtoVector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static ProtoVector3 Vec3ToProto(this Vector3 v)
        {
            return new ProtoVector3(v.x, v.y, v.z);
        }
    }
}
