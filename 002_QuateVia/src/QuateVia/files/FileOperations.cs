/*
 * Reads and writes text and binary files under a 10 MB warning limit and a 100 MB hard limit. It
 * also offers an "auto" binary format whose first byte records whether compression and encryption
 * were applied. All writes go through WriteBinaryFileRaw. That method writes through a .tmp file
 * and MoveOrReplace, reads the result back to check its length and that it is not all zeroes, and
 * calls itself again with short sleeps on failure. Errors that use up the retries, and failures in
 * MoveOrReplace and DirectoryCopy, go to CheckDiskFullException, which raises DiskFullListener for
 * a "Disk full" message and always throws.
 */
using System.IO;
using System.Text;
using QuateVia.compression;
using QuateVia.encryption;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace QuateVia.files
{
    public class FileOperations    
    {
        /// <summary>
        /// Seed handed to EncryptionTool for the auto format; reading a file back needs the same
        /// value that was used to write it.
        /// </summary>
        private const int DEFAULT_SEED = 6325361;
        /// <summary>
        /// Sizes above this only log a warning; sizes above MAX_FILE_SIZE (104,857,600 bytes)
        /// throw.
        /// </summary>
        private const long WARNING_FILE_SIZE = 10 * 1024 * 1024; //10MB
        private const long MAX_FILE_SIZE = WARNING_FILE_SIZE * 10; // 100MB

        /// <summary>
        /// Raised by CheckDiskFullException just before it throws DiskFullException, on whichever
        /// thread hit the error.
        /// </summary>
        public static event DefaultDelegate DiskFullListener;


        public static FileFlags DefaultFileFlags
        {
            get
            {
                // Debug builds write the auto format uncompressed and other builds gzip it;
                // neither setting encrypts.
                return Game.IsDebugBuild ? FileFlags.None : FileFlags.Compression;
            }
        }

        public static void WriteTextFile(FileInfo fileInfo, string text)
        {
            if (fileInfo == null)
            {
                throw new IOException("WriteTextFile - no file parameter");
            }

            if (text == null || text.Length <= 0)
            {
                throw new IOException(string.Format ("WriteTextFile - Cannot write {0}, no text", fileInfo.FullName));
            }

            // Refresh makes Exists reflect the disk now, not its state when the FileInfo was
            // created.
            fileInfo.Refresh();

            if (!fileInfo.Exists)
            {
                CreateDirectory(fileInfo.Directory);
            }

            // The limits are checked against the UTF-16 byte count, while the bytes written below
            // are UTF-8. For example, 6,000,000 ASCII characters count as 12,000,000 bytes and log
            // the warning.
            long fileLength = Encoding.Unicode.GetByteCount(text);


            if (fileLength > WARNING_FILE_SIZE)
            {
                if (fileLength > MAX_FILE_SIZE)
                {
                    throw new IOException(string.Format("WriteTextFile - Cannot write {0}, The string is " +
                                                          "too big ({1:0.00} MB)", 
                                                           fileInfo.FullName, fileLength / 1024f / 1024f));
                }

                Debug.LogWarning(string.Format("WriteTextFile - Writing {0}, but the string " +
                                               "size is {1:0.00} MB and possibly corrupted", 
                                                fileInfo.FullName, fileLength / 1024f / 1024f));
            }


            byte[] rawData = Encoding.UTF8.GetBytes(text);
            WriteBinaryFileRaw(fileInfo, rawData);
        }


        public static string ReadTextFile(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new IOException("FileInfo is null");
            }

            fileInfo.Refresh();

            if (!fileInfo.Exists)
            {
                throw new IOException(string.Format("File {0} does not exist", fileInfo.FullName));
            }

            long length = fileInfo.Length;

            if (length > WARNING_FILE_SIZE)
            {
                if (length > MAX_FILE_SIZE)
                {
                    throw new IOException(string.Format("ReadTextFile - The file {0} is too big ({1:0.00} MB)",
                                                        fileInfo.FullName, length / 1024f / 1024f));
                }

                Debug.LogWarning(string.Format("ReadTextFile - The size for file {0} is {1:0.00} MB, possibly corrupted?",
                                               fileInfo.FullName, length / 1024f / 1024f));
            }


            // The size check runs first, so an empty file fails here instead of returning an empty
            // string.
            if (length <= 0)
            {
                throw new IOException("File length is 0");
            }

            return File.ReadAllText(fileInfo.FullName, Encoding.UTF8);
        }


        /// <summary>
        /// retryCount is set only by this method's own recursive retries; outside callers leave it
        /// at 0.
        /// </summary>
        public static void WriteBinaryFileRaw(FileInfo destinationFile, byte[] binaryData, int retryCount = 0)
        {
            if (destinationFile == null || destinationFile.FullName.Length == 0)
            {
                throw new IOException("WriteBinaryFileRaw - no file parameter");
            }

            if (binaryData == null || binaryData.Length == 0)
            {
                throw new IOException(string.Format("WriteBinaryFileRaw - Cannot write {0}, no data", destinationFile.FullName));
            }

            long fileLength = binaryData.Length;

            if (fileLength > WARNING_FILE_SIZE)
            {
                if (fileLength > MAX_FILE_SIZE)
                {
                    throw new IOException(string.Format("WriteBinaryFileRaw - Cannot write {0}, The data " +
                                                         "size is too big ({1:0.00} MB)", 
                                                         destinationFile.FullName, fileLength / 1024f / 1024f));
                }

                Debug.LogWarning(string.Format("WriteBinaryFileRaw - Writing {0}, but the data " +
                                               "size is {1:0.00} MB and possibly corrupted", 
                                               destinationFile.FullName, fileLength / 1024f / 1024f));
            }

            // The scan stops at the first non-zero byte. An all-zero buffer is rejected before any
            // write: under the Test game ID nothing happens, under AnalysisToolNew it is only
            // logged, and otherwise it throws. This check sits outside the try, so it is never
            // retried.
            bool allZeroes = true;

            for (int i = 0; i < binaryData.Length; i++)
            {
                if (binaryData[i] != 0)
                {
                    allZeroes = false;
                    break;
                }
            }

            if (allZeroes && LaunchConfig.Instance.gameID != GameID.Test)
            {
                Debug.LogError("File to write is all zeroes. Length " + fileLength + ", destfile: " + destinationFile.Name);

                if (LaunchConfig.Instance.gameID != GameID.AnalysisToolNew)
                    throw new System.Exception("File to write is all zeroes. Length " + fileLength); 
            }
            
            try
            {
                destinationFile.Refresh();

                if (!destinationFile.Exists)
                {
                    CreateDirectory(destinationFile.Directory);
                }

                // Attempts with retryCount 0 to 3 go through the temporary file; attempts 4 and 5
                // write straight to the destination.
                bool useSavingTempFile = true;

                if (retryCount > 3)
                {
                    useSavingTempFile = false;
                }

                if (useSavingTempFile)
                {
                    //Write to temporary file first
                    try
                    {
                        // The destination is replaced only after the full data has been written
                        // under the .tmp name.
                        FileInfo fileTemp = new FileInfo(destinationFile.FullName + ".tmp");

                        File.WriteAllBytes(fileTemp.FullName, binaryData);
                        fileTemp.Refresh();

                        // MoveOrReplace sends move failures through CheckDiskFullException, which
                        // throws into the catch below, and that catch falls back to a direct
                        // write.
                        MoveOrReplace(fileTemp, destinationFile);
                    }
                    catch (System.Exception)
                    {
                        // fallback: if something fails above, try saving the file directly
                        File.WriteAllBytes(destinationFile.FullName, binaryData);
                    }
                }
                else
                {
                    //Write directly
                    File.WriteAllBytes(destinationFile.FullName, binaryData);
                }

                //Double check that the data was written correctly
                byte[] binData2 = File.ReadAllBytes(destinationFile.FullName);

                // Reading the file back detects short writes. A length mismatch or all-zero
                // content throws into the outer catch, which starts another attempt.
                if (binData2.Length != binaryData.Length)
                {
                    throw new System.Exception("Written file is wrong length");
                }


                bool allZeroes2 = true;

                for (int i = 0; i < binData2.Length; i++)
                {
                    if (binData2[i] != 0)
                    {
                        allZeroes2 = false;
                        break;
                    }
                }

                if (allZeroes2 && LaunchConfig.Instance.gameID != GameID.Test)
                {
                    Debug.LogError("Written file is all zeroes. Length " + binData2.Length);
                   
                    if (LaunchConfig.Instance.gameID != GameID.AnalysisToolNew)
                        throw new System.Exception("Written file is all zeroes"); 
                }

                // Refreshes the caller's FileInfo so it reports the new state of the file.
                destinationFile.Refresh();
            }
            catch (System.Exception e)
            {
                // Allows five retries 100 ms apart, so six attempts in all. When the attempt with
                // retryCount 5 fails, the error is logged and thrown through
                // CheckDiskFullException back up every level of the recursion.
                if (retryCount < 5)
                {
                    System.Threading.Thread.Sleep(100);
                    WriteBinaryFileRaw(destinationFile, binaryData, retryCount + 1);
                }
                else
                {
                    Debug.LogException(e);
                    Debug.LogError("Error writing " + destinationFile.FullName);
                    CheckDiskFullException(e);
                }
            }
        }


        /// <summary>
        /// File.Move does not overwrite an existing file, so the destination is deleted first.
        /// Delete failures, such as a missing file, are ignored. Errors while creating the
        /// directory or moving are thrown on through CheckDiskFullException.
        /// </summary>
        private static void MoveOrReplace(FileInfo source, FileInfo destination)
        {
            try
            {
                //Delete destination
                try
                {
                    destination.Delete();
                }
                catch (System.Exception)
                {
                    //quietly ignore, it might not be really necessary
                }


                CreateDirectory(destination.Directory);
                File.Move(source.FullName, destination.FullName);
            }
            catch (System.Exception e)
            {
                CheckDiskFullException(e);
            }
        }


        /// <summary>
        /// Returns as soon as the directory exists, trying up to ten times. From the third try on
        /// it first sleeps i*i milliseconds (4, 9, … 81 ms). If the directory still does not exist
        /// it only logs, and exceptions from Create propagate.
        /// </summary>
        private static void CreateDirectory(DirectoryInfo dir)
        {
            const int maxTries = 10;

            for (var i = 0; i < maxTries; i++)
            {
                if (i >= 2)
                    System.Threading.Thread.Sleep(i*i);

                dir.Refresh();
                
                if (!dir.Exists)
                    dir.Create();
                else
                    return;
            }

            UnityEngine.Debug.Log("Could not create directory " + dir.FullName);
        }


        public static byte[] ReadBinaryFileRaw(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new IOException("ReadBinaryFileRaw - FileInfo is null");
            }

            fileInfo.Refresh();

            if (!fileInfo.Exists)
            {
                throw new IOException(string.Format("ReadBinaryFileRaw - File {0} does not exist", fileInfo.FullName));
            }

            long fileLength = fileInfo.Length;

            if (fileLength > WARNING_FILE_SIZE)
            {
                if (fileLength > MAX_FILE_SIZE)
                {
                    throw new IOException(string.Format("ReadBinaryFileRaw - The file {0} is too big ({1:0.00} MB)",
                                                          fileInfo.FullName, fileLength / 1024f / 1024f));
                }

                Debug.LogWarning(string.Format("ReadBinaryFileRaw - The size for file {0} is {1:0.00} MB, possibly corrupted?",
                                                fileInfo.FullName, fileLength / 1024f / 1024f));
            }


            // The size check runs first, so a zero-length file is reported here.
            if (fileLength <= 0)
            {
                throw new IOException(string.Format("ReadBinaryFileRaw - File {0} is empty", fileInfo.FullName));
            }

            return File.ReadAllBytes(fileInfo.FullName);
        }

        /// <summary>
        /// Splitting on both characters handles LF and CRLF text. With RemoveEmptyEntries a CRLF
        /// pair leaves no empty entry; with None, "a\r\nb" becomes "a", "", "b".
        /// </summary>
        private static readonly char[] splitChars = new[] {'\r', '\n'};

        public static string[] ReadTextLines(FileInfo file, bool trimmed = true)
        {
            string[] lines = ReadTextFile(file).Split(splitChars, trimmed ? System.StringSplitOptions.RemoveEmptyEntries :
                                                                             System.StringSplitOptions.None);
            return lines;
        }


        /// <summary>
        /// Deletes every file under each existing directory, nested ones included, then recurses
        /// into each direct subdirectory with deleteRoot true. With deleteRoot false the given
        /// directories remain but empty, and directories that do not exist are skipped.
        /// </summary>
        public static void DelTree(bool deleteRoot, params DirectoryInfo[] dirs)
        {
            foreach (var dir in dirs)
            {
                if (Directory.Exists(dir.FullName))
                {
                    // Files
                    foreach (var file in dir.GetFiles("*", SearchOption.AllDirectories))
                    {
                        file.Delete();
                    }

                    // Sub directories
                    DirectoryInfo[] subDirs = dir.GetDirectories("*", SearchOption.TopDirectoryOnly);
                    DelTree(true, subDirs);

                    if (deleteRoot)
                    {
                        dir.Delete(true);
                    }
                }
            }
        }


        /// <summary>
        /// This method reads the text of DATA (not the file) that is in UTF-8 bytes format and returns the list of its lines
        /// </summary>
        public static System.Collections.Generic.List<string> ReadTextLinesList(byte[] data, bool trimmed = false)
        {
            var lines = new System.Collections.Generic.List<string>();

            using (var stream = new MemoryStream(data, 0, data.Length))
            {
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        // With trimmed set, whitespace-only lines are dropped, but kept lines are
                        // added untrimmed. ReadLine accepts LF, CR and CRLF endings.
                        if (!trimmed || line.Trim().Length > 0)
                        {
                            lines.Add(line);
                        }
                    }

                    return lines;
                }
            }
        }

        public static void WriteBinaryFileAuto(byte[] data, FileInfo file)
        {
            WriteBinaryFileAuto(data, file, DefaultFileFlags);
        }

        /// <summary>
        /// Compression runs before encryption, and ProcessBinaryBytesAuto undoes them in reverse
        /// order.
        /// </summary>
        public static void WriteBinaryFileAuto(byte[] data, FileInfo file, FileFlags flags)
        {
            byte[] data1;

            if (flags.CheckFileFlag(FileFlags.Compression))
            {
                data1 = GZipTool.CompressGZip(data);
            }
            else
            {
                data1 = data;
            }

            if (flags.CheckFileFlag(FileFlags.Encryption))
            {
                data1 = EncryptionTool.EncryptInsecure(data1, DEFAULT_SEED);
            }

            // Example: a 40-byte payload becomes a 41-byte file, with the flags in byte 0 and the
            // payload in bytes 1 to 40.
            int lengthDepend = data1.Length;
            var dataBytes = new byte[lengthDepend + 1];
            // The (byte) cast keeps only the low 8 bits of the flag value.
            dataBytes[0] = (byte) flags;
            System.Array.Copy(data1, 0, dataBytes, 1, lengthDepend);

            WriteBinaryFileRaw(file, dataBytes);
        }

        public static byte[] ReadBinaryFileBytesAuto(FileInfo file)
        {
            byte[] rawBytes = ReadBinaryFileRaw(file);

            if (rawBytes == null || rawBytes.Length == 0)
                throw new IOException("Could not read byte data from file " + file.FullName);

            return ProcessBinaryBytesAuto(rawBytes);
        }

        private static byte[] ProcessBinaryBytesAuto(byte[] rawBytes)
        {
            // A file that holds only the flag byte leaves an empty payload for the steps below.
            byte flags = rawBytes[0];

            byte[] bytes = new byte[rawBytes.Length - 1];
            System.Array.Copy(rawBytes, 1, bytes, 0, bytes.Length);

            // Decryption must come before decompression because writing compressed first and then
            // encrypted the compressed bytes.
            if (((FileFlags) flags).CheckFileFlag(FileFlags.Encryption))
            {
                bytes = EncryptionTool.DecryptInsecure(bytes, DEFAULT_SEED);
            }

            if (((FileFlags) flags).CheckFileFlag(FileFlags.Compression))
            {
                bytes = GZipTool.UncompressBytesGZip(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// Copies only files that are missing at the destination and leaves existing ones
        /// untouched, recursing when copySubDirs is set. Only IOExceptions are caught,
        /// DirectoryNotFoundException among them, and CheckDiskFullException rethrows them.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            try
            {
                var dir = new DirectoryInfo(sourceDirName);
                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!dir.Exists)
                {
                    throw new DirectoryNotFoundException
                        ("Source directory does not exist or could not be found: "
                         + sourceDirName);
                }

                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                FileInfo[] files = dir.GetFiles();

                foreach (var file in files)
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                    var tempoutfile = new FileInfo(temppath);

                    if (!tempoutfile.Exists)
                    {
                        file.CopyTo(temppath, false);
                    }
                }

                if (copySubDirs)
                {
                    foreach (var subdir in dirs)
                    {
                        string temppath = Path.Combine(destDirName, subdir.Name);
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
            catch (IOException e)
            {
                CheckDiskFullException(e);
            }
        }

        
        /// <summary>
        /// Tests write access by creating and removing a subdirectory named "tmp" plus the current
        /// ticks. Any exception, including one from the delete, gives false.
        /// </summary>
        public static bool CheckWriteAccess(DirectoryInfo directory)
        {
            try
            {
                var testDir = directory.CreateSubdirectory("tmp" + System.DateTime.Now.Ticks);
                testDir.Refresh();

                if (testDir.Exists)
                {
                    testDir.Delete(false);
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Always throws: DiskFullException when the message contains "Disk full", otherwise the
        /// original exception. invokedEvent tells the catcher whether any listener already ran.
        /// </summary>
        public static void CheckDiskFullException(System.Exception e)
        {
            bool invokedEvent = false;

            //Message is "Disk full" on Windows, but different on other platforms, so not a reliable method
            if (e.Message.Contains("Disk full"))
            {
                Debug.LogWarning("DISK FULL! Invoking DiskFullListener");
                if (DiskFullListener != null)
                {
                    DiskFullListener.Invoke();
                    invokedEvent = true;
                }

                throw new DiskFullException("Disk full!", e, invokedEvent);
            }
            else
            {
                throw e;
            }
        }

        /// <summary>
        /// Appends the current UTC timestamp and ".bak", so backups of one file taken at different
        /// times get different names.
        /// </summary>
        public static string GetBakFileName(string filePath)
        {
            //Make sure there is no two + characters in the filename -- it would break serialization for e.g. .idx.pack.bak files
            return string.Format("{0}.{1}.bak", filePath, System.DateTime.UtcNow.NormalizedTimeStamp()); 
        }


        /// <summary>
        /// Logs the text beside its decomposed (FormD) and composed (FormC) forms with their hex
        /// dumps. For example, "é" is one code point in C form but "e" plus a combining accent in D
        /// form.
        /// </summary>
        public static void TestStringComposition(string text)
        {
            Debug.Log("Text: '" + text + "' ->\n" + text.ToHexString());

            string textD = text.Normalize(System.Text.NormalizationForm.FormD);
            Debug.Log("D-form text: '" + textD + "' ->\n" + textD.ToHexString());

            string textC = text.Normalize(System.Text.NormalizationForm.FormC);
            Debug.Log("C-form text: '" + textC + "' ->\n" + textC.ToHexString());
        }
    }
}
