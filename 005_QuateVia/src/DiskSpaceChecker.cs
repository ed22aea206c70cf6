/*
 * Checks once per run whether the device can still take writes, by writing a 2 MB temporary file
 * on a background task and then deleting it. An IOException while writing queues a disk-space
 * warning back on the main thread; any other exception is only logged.
 */
using System;
using System.IO;

using UnityEngine;

using QuateVia.game;

public class DiskSpaceChecker
{
    private const int TEST_DATA_SIZE = 2 * 1024 * 1024;  // 2 MB

    /// <summary>
    /// Set before the background task starts, so a second call returns at once even while the first
    /// check is still running.
    /// </summary>
    private static bool tested = false;

    public static void PerformDiskSpaceCheck()
    {
        if (tested)
        {
            Debug.LogWarning("Prevented trying to rerun disk space check.");
            return;
        }

        // The millisecond timestamp gives each check its own file name. FileMode.CreateNew throws
        // an IOException if the file already exists, and that would be reported as low space.
        FileInfo checkFile = QuateVia.files.DataStorage.Instance.GetCommonFile("disk_space_check" + DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond + ".tmp");
        tested = true;

        Loom.RunAsync(() =>
        {
            bool warn = false;

            try
            {
                if (!checkFile.Directory.Exists)
                {
                    checkFile.Directory.Create();
                }

                using (FileStream stream = new FileStream(checkFile.FullName, FileMode.CreateNew, FileAccess.ReadWrite))
                {
                    byte[] testData = new byte[512 * 1024];
                    int bytesLeft = TEST_DATA_SIZE;
                    // Four 512 KB writes of zeros reach exactly 2 MB; any remainder smaller than
                    // one buffer would be skipped.
                    while (bytesLeft >= testData.Length)
                    {
                        stream.Write(testData, 0, testData.Length);
                        bytesLeft -= testData.Length;
                    }
                }
            }
            catch (IOException err)
            {
                // Warn user if there is a problem with disk space or writing in general.
                Debug.Log("Disk space check: Writing test data failed! " + err.Message);
                warn = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                if (checkFile.Exists)
                {
                    try
                    {
                        checkFile.Delete();
                    }
                    catch (Exception) { }
                }
                if (warn)
                {
                    Loom.QueueOnMainThread(() => QuateVia.Ekapeli.EkapeliInstance.DiskSpaceWarning());
                }
            }
        });
    }
}
