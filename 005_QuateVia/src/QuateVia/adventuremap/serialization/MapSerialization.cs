/*
 * Shared binary helpers for map save data, writing and reading lists, byte blocks, vectors and
 * rotations with BinaryWriter and BinaryReader. Each Read method consumes exactly what the
 * matching Write produced. Callers must read fields in the order they were written, or every later
 * field is misaligned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    public static class MapSerialization
    {
        /// <summary>
        /// Layout: a ushort count, then each value as a 4-byte int, so [5, 9] takes 2 + 8 = 10
        /// bytes. The count is cast to ushort, which limits it to 65535 entries.
        /// </summary>
        public static void WriteIntList(BinaryWriter writer, List<int> list)
        {
            writer.Write((ushort)list.Count);
            for (int i = 0; i < list.Count; ++i)
            {
                int val = list[i];
                writer.Write(val);
            }
        }

        public static List<int> ReadIntList(BinaryReader reader)
        {
            List<int> res = new List<int>();
            int size = reader.ReadUInt16();
            for (int i = 0; i < size; ++i)
            {
                int val = reader.ReadInt32();
                res.Add(val);
            }
            return res;
        }


        /// <summary>
        /// Strings use BinaryWriter's length-prefixed encoding, so a null element cannot be
        /// written.
        /// </summary>
        public static void WriteStringList(BinaryWriter writer, List<string> list)
        {
            writer.Write((ushort)list.Count);
            for (int i = 0; i < list.Count; ++i)
            {
                string str = list[i];
                writer.Write(str);
            }
        }

        public static List<string> ReadStringList(BinaryReader reader)
        { 
            List<string> res = new List<string>();
            int size = reader.ReadUInt16();
            for (int i = 0; i < size; ++i)
            {
                string str = reader.ReadString();
                res.Add(str);
            }
            return res;
        }
        


        /// <summary>
        /// Each bool takes one byte after the ushort count.
        /// </summary>
        public static void WriteBoolList(BinaryWriter writer, List<bool> list)
        {
            writer.Write((ushort)list.Count);
            for (int i = 0; i < list.Count; ++i)
            {
                bool val = list[i];
                writer.Write(val);
            }
        }

        public static List<bool> ReadBoolList(BinaryReader reader)
        {
            List<bool> res = new List<bool>();
            int size = reader.ReadUInt16();
            for (int i = 0; i < size; ++i)
            {
                bool val = reader.ReadBoolean();
                res.Add(val);
            }
            return res;
        }

        /// <summary>
        /// Writes an int32 length then the bytes, or just a zero length for null. An empty array
        /// also writes only the zero length, so both null and empty read back as null.
        /// </summary>
        public static void WriteBytesOrZero(BinaryWriter writer, byte[] data)
        {
            if (data != null)
            {
                writer.Write(data.Length);
                writer.Write(data);
            }
            else
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// A length of zero or less returns null without consuming further bytes.
        /// </summary>
        public static byte[] ReadBytesOrNull(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            if (len > 0)
            {
                return reader.ReadBytes(len);
            }
            else
            {
                return null;
            }
        }

        
        /// <summary>
        /// Twelve bytes in x, y, z order.
        /// </summary>
        public static void WriteVector3(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }

        public static Vector3 ReadVector3(BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Sixteen bytes in x, y, z, w order, matching the Quaternion constructor used by
        /// ReadQuaternion.
        /// </summary>
        public static void WriteQuaternion(BinaryWriter writer, Quaternion q)
        {
            writer.Write(q.x);
            writer.Write(q.y);
            writer.Write(q.z);
            writer.Write(q.w);
        }

        public static Quaternion ReadQuaternion(BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            float w = reader.ReadSingle();
            return new Quaternion(x, y, z, w);
        }
    }

}
