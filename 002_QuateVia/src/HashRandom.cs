/*
 * Produces numbers by hashing a three-int buffer with XXHash. The buffer holds a call counter and
 * two progress values chosen by the caller. The seed and both progress values fix the sequence,
 * and Reset rewinds the counter.
 */
using System;
using QuateVia;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A generalized version of the XXHash algorithm that allows passing in multi-dimensional (2-dimensional) input.
/// 
/// This can be used to create reproducible, deterministic streams of random numbers.
/// </summary>
public class HashRandom
{
    private XXHash hash;
    private int[] buf;
    private int index;

    public HashRandom(int seed, int dimension1Progress = 0, int dimension2Progress = 0)
    {
        hash = new XXHash(seed);
        buf = new int[3];
        Reset(dimension1Progress, dimension2Progress);
    }

    public void Reset(int dimension1Progress = 0, int dimension2Progress = 0)
    {
        buf[0] = index = 0;
        buf[1] = dimension1Progress;
        buf[2] = dimension2Progress;
    }

    public uint Next()
    {
        // Each call hashes the next counter value together with the same two progress values.
        buf[0] = index++;
        return hash.GetHash(buf);
    }

    /// <summary>
    /// float 0 to 1
    /// </summary>
    public float Value()
    {
        return Next() / 4.2949673E+09f;
    }

    public int Range(int min, int max)
    {
        // Max is exclusive: Range(3, 7) maps Next() % 4 onto 3 to 6.
        return (int)(min + (Next() % (max - min)));
    }

    public float Range(float min, float max)
    {
        return min + Next() * (max - min) / 4.2949673E+09f;
    }
}
