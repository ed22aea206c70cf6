/*
 * Writes and reads Vector3 values and length-prefixed char, short and int arrays. Each array is an
 * Int16 count followed by its elements. Readers must call the matching Read methods in the same
 * order the values were written.
 */
using System.IO;
using UnityEngine;

public static class BinaryWriterExtensions
{
    /// <summary>
    /// Writes three single-precision floats in x, y, z order, which ReadVector3 reads back in the
    /// same order.
    /// </summary>
    public static void Write(this BinaryWriter writer, Vector3 v)
    {
        writer.Write(v.x);
        writer.Write(v.y);
        writer.Write(v.z);
    }

    public static Vector3 ReadVector3(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public static void WriteArr(this BinaryWriter writer, char[] arr)
    {
        if (arr == null)
        {
            // Null is written as a zero count, the same as an empty array.
            writer.Write((short) 0);
            return;
        }

        writer.Write((short) arr.Length);
        // The count is in characters, while the bytes depend on the writer's encoding, so the
        // reader needs the same encoding.
        writer.Write(arr);
    }

    public static void WriteArr(this BinaryWriter writer, short[] arr)
    {
        if (arr == null)
        {
            writer.Write((short) 0);
            return;
        }

        writer.Write((short) arr.Length);
        foreach (short a in arr)
            writer.Write(a);
    }

    public static void WriteArr(this BinaryWriter writer, int[] arr)
    {
        if (arr == null)
        {
            writer.Write((short) 0);
            return;
        }

        // An int array {5, 7} becomes a two-byte count of 2 followed by two four-byte ints.
        writer.Write((short) arr.Length);
        foreach (int a in arr)
            writer.Write(a);
    }

    public static char[] ReadCharArr(this BinaryReader reader)
    {
        short length = reader.ReadInt16();
        // A zero count returns null, so an empty array written earlier reads back as null.
        if (length > 0)
            return reader.ReadChars(length);
        return null;
    }

    public static short[] ReadShortArr(this BinaryReader reader)
    {
        short length = reader.ReadInt16();
        if (length > 0)
        {
            short[] arr = new short[length];
            for (int i = 0; i < length; i++)
                arr[i] = reader.ReadInt16();
            return arr;
        }

        return null;
    }

    public static int[] ReadIntArr(this BinaryReader reader)
    {
        short length = reader.ReadInt16();
        if (length > 0)
        {
            int[] arr = new int[length];
            for (int i = 0; i < length; i++)
                arr[i] = reader.ReadInt32();
            return arr;
        }

        return null;
    }
}
