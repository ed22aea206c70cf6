/*
 * Protobuf-net carriers for a 3D vector and a quaternion, used elsewhere for sticker positions and
 * avatar scale multipliers. Members carry no IsRequired flag, so zero components are left off the
 * wire and read back as 0. Each type keeps a parameterless constructor for protobuf-net.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
        [ProtoContract]
        public class ProtoVector3
        {
            [ProtoMember(1)]
            public float x;
            [ProtoMember(2)]
            public float y;
            [ProtoMember(3)]
            public float z;

            public ProtoVector3()
            {
            }

            public ProtoVector3(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public override string ToString()
            {
                // string.Format uses the current culture, so where the decimal separator is a
                // comma, the values 1.5, 2, 0 print as (1,5,2,0), which is ambiguous.
                return string.Format("({0},{1},{2})", x, y, z);
            }
        }

        [ProtoContract]
        public class ProtoQuaternion
        {
            [ProtoMember(1)]
            public float x;
            [ProtoMember(2)]
            public float y;
            [ProtoMember(3)]
            public float z;
            [ProtoMember(4)]
            public float w;

            public ProtoQuaternion()
            {
            }

            public ProtoQuaternion(float x, float y, float z, float w)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.w = w;
            }

            public override string ToString()
            {
                return string.Format("({0},{1},{2},{3})", x, y, z, w);
            }
        }
}
