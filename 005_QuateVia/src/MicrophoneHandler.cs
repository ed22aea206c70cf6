/*
 * Static recording helpers. They report no microphone, refuse to record and log an error, never
 * report recording, and do nothing on stop or feed calls. Only GetProgress computes a value, from
 * the compressor list.
 */
using System.Collections.Generic;
using System.IO;
using QuateVia.ingame;
using UnityEngine;

internal class MicrophoneHandler {

    private static AudioClip data;
    private static int readHead;
    private static float[] temporaryBuffer;
    private static float[][] buffer;
    private static List<Compressor> compressors = new List<Compressor>();
    public static float maxVolume = 0f;

    private class Compressor {
        public int done;
        public int total;
        internal FileStream stdout;
    }

    public static bool ExistsMicrophone()
    {
        return false;
    }

    public static bool StartRecording(FileInfo OutputFile)
    {
        Debug.LogError("USE_MICROPHONE not set");
        return false;
    }

    /// <summary>
    /// Sums done and total over all compressors while holding a lock. For example, done 30 of a
    /// total of 120 gives 0.25. If compressors exist but all totals are 0 it returns 0, and with no
    /// compressors it returns 1.
    /// </summary>
    public static float GetProgress()
    {
        int done = 0;
        int total = 0;
        lock (compressors)
        {
            foreach (Compressor compressor in compressors)
            {
                done += compressor.done;
                total += compressor.total;
            }
        }
        if (total > 0)
        {
            return done / (float)total;
        }
        if (compressors.Count > 0)
        {
            return 0f;
        }
        return 1f;
    }

    private static void WriteWaitingOggPackets(Compressor c, bool forceAll = false)
    {
    }

    internal static bool IsRecording()
    {
        return false;
    }

    private static void WriteOggPages(bool forceAll, Compressor c)
    {
    }

    internal static void Stop()
    {
    }

    public static void FeedDataFromMicrophoneToCompressor(bool forceAll = false)
    {
    }
}
