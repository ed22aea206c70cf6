/*
 * Downloads files one at a time on the calling thread, with resume and integrity checks.
 * DownloadFiles sums expected sizes for progress. For each file it skips a valid local copy,
 * queries the server size with a HEAD request, resumes a partial file with a ranged GET, and
 * verifies the result with FileOK, retrying a corrupted file. DownloadFilesInThread runs
 * DownloadFiles on a background thread through Loom and reports OK, CANCELED or FAILED on the main
 * thread.
 */
using System;
using UnityEngine;
using System.IO;
using System.Net;

using System.Threading;


using System.Security.Cryptography;

using QuateVia.encryption;
using QuateVia.files;

namespace QuateVia.http
{
	/// <summary>
	/// Downloads files from a HTTP server
	/// </summary>
	public class FileDownloader
    {
        public float progressUpdateInterval = 0.1f;

	    /// <summary>
	    /// Read in every copy loop iteration, so clearing it from another thread stops the run
	    /// after the current chunk.
	    /// </summary>
	    private volatile bool running = false;

        public bool Running
        {
            get { 
                return running; 
            }
            set { 
                running = value; 
            }
		}

		/// <summary>
		/// A file that fails verification is retried; the third consecutive failure throws, because
		/// tries must exceed 2.
		/// </summary>
		private const int MAX_TRIES = 2;

		public FileInfo DownloadFile(DownloadProgressListener progressListener, FileDownload file)
		{
			return DownloadFiles(progressListener, new FileDownload[]{file})[0];
		}

		public FileInfo[] DownloadFiles(DownloadProgressListener progressListener, params FileDownload[] files)
		{
			running = true;

			int chunkSize = 4096;
			byte[] buffer = new byte[chunkSize];

			int numFiles = files.Length;
			FileInfo[] ret = new FileInfo[numFiles];
			int tries = 0;
			bool listen = progressListener != null;
			long progressMade = 0;
			long totalProgress = 0;

			for (int i=0;i<numFiles;i++)
			{
				// The progress total is the sum of expected sizes, so files with size 0 add
				// nothing to it.
				totalProgress += files[i].downloadInfo.fileSize;
			}
			// Stops between files once running is cleared; the check after the loop then throws
			// OperationCanceledException.
			for (int index = 0; index < numFiles && Running; index++)
			{
				FileDownload fd = files[index];
				if (fd.downloadInfo.fileURI == null || fd.downloadInfo.fileURI.Length <= 0 || fd.destinationFilePath == null || fd.destinationFilePath.Length <= 0)
				{
					throw new IOException ("Invalid FileDownload");
				}
				
				FileInfo destFile = new FileInfo (fd.destinationFilePath);
				// ret is filled before any skip, so skipped files still return their FileInfo.
				ret[index] = destFile;
				
				if (destFile.Exists)
				{
					if (FileOK(fd, destFile))
					{
						if(Game.IsDebugBuild)
						{
							Debug.Log("File " + destFile.FullName + " already exists");
						}
						progressMade += destFile.Length;
						continue;
					}
					else
					{
						// An invalid copy larger than the expected size cannot be resumed and is
						// deleted. A smaller one is kept as a partial download.
						if(fd.downloadInfo.fileSize > 0 && destFile.Length > fd.downloadInfo.fileSize)
						{
							if(Game.IsDebugBuild)
							{
								Debug.LogWarning("File " + destFile.FullName + " already exists and is larger than expected size, deleting");
							}
							destFile.Delete();
							destFile.Refresh();
						}
					}
				}
				
				if(Game.IsDebugBuild)
				{
					Debug.Log ("Start downloading " + fd.downloadInfo.fileURI + " to " + fd.destinationFilePath);
				}
				
				HttpWebRequest webRequest = WebRequest.Create (fd.downloadInfo.fileURI) as HttpWebRequest;

				if(webRequest == null)
				{
					throw new Exception ("Could not create HttpWebRequest to "+fd.downloadInfo.fileURI);
				}

				webRequest.AllowAutoRedirect = false;
				webRequest.AllowWriteStreamBuffering = true;
				webRequest.KeepAlive = false;
				// HEAD fetches only the headers, so the size is checked before any body is
				// transferred.
				webRequest.Method = "HEAD";
				
				int length = -1;
				using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)
				{
					if (!int.TryParse(webResponse.Headers.Get("Content-Length"), out length))
					{
						throw new HTTPException("Failed to get content length");
					}
				}

				if (fd.downloadInfo.fileSize > 0 && length != fd.downloadInfo.fileSize)
				{
					throw new Exception("Expected file size is "+fd.downloadInfo.fileSize +" but size on server is "+length);
				}
				else
				{
					// fd is a copy of the array element, so adopting the server length here
					// affects only this iteration's FileOK checks.
					fd.downloadInfo.fileSize = length;
				}

				int written = 0;

				if (destFile.Exists)
				{
					// Existing bytes become the resume offset. Example: with 40,000 of 100,000
					// bytes present, the GET requests a range from byte 40,000 and the file is
					// opened for append.
					written = (int)destFile.Length;
					//If we already have the whole file, return it
					if (written == length && FileOK(fd, destFile))
					{
						if(listen)
						{

							progressListener(progressMade + length, totalProgress);
						}
						progressMade += length;
						continue;
					}
					else if (written >= length)
					{
						Debug.LogWarning(destFile.FullName+" size exceeds server file size");
						// Resetting to 0 selects FileMode.Create below, which truncates the
						// existing file.
						written = 0;
					}
				}
				
				webRequest = WebRequest.Create (fd.downloadInfo.fileURI) as HttpWebRequest;
				webRequest.AllowAutoRedirect = false;
				webRequest.AllowWriteStreamBuffering = true;
				webRequest.KeepAlive = false;
				webRequest.Method = "GET";

				
				FileMode fileMode;
				if (written > 0)
				{
					//resume the download from the last byte we downloaded
					fileMode = FileMode.Append;
					webRequest.AddRange(written);
				} 
				else 
				{
					DirectoryInfo parent = destFile.Directory;
					if(!parent.Exists)
					{
						parent.Create();
					}
					
					fileMode = FileMode.Create;
				}
				
				HttpWebResponse wResp = webRequest.GetResponse() as HttpWebResponse;
				// Starts at the resume offset so that progress includes bytes already on disk.
				long totalRead = written;
				
				if (listen)
				{
					progressListener(progressMade + totalRead, totalProgress);
				}
				
				using (Stream stream = wResp.GetResponseStream())
				{
					try
					{
						using (FileStream output = new FileStream(destFile.FullName, fileMode))
						{
							int read = 0;

							long currentTime = DateTime.Now.Ticks;
							
							long timePassed = 0;
							// A tick is 100 ns, so the default of 0.1 gives a threshold of 1000
							// ticks between listener calls.
							long timePassedOffset = (long)(this.progressUpdateInterval*10000);
							
							while (running && (read = stream.Read(buffer, 0, chunkSize)) > 0)
							{
								totalRead += read;
								output.Write(buffer, 0, read);
								
								if (listen)
								{
									//Don't carry out the method call to progress listener every iteration (if the numbers are small)
									//as it slows things down a lot
									
									long newTime = DateTime.Now.Ticks;
									timePassed += (newTime-currentTime);
									
									if(timePassed >=timePassedOffset)
									{
										timePassed = 0;
										currentTime = newTime; 
										progressListener(progressMade + totalRead, totalProgress);
									}
								}

							}
						}
					}
					catch(IOException e)
					{
						FileOperations.CheckDiskFullException (e);
					}
				}

				// Verification runs only while not stopped, so a canceled partial file stays on
				// disk and can be resumed next time.
				if (Running)
				{
					if (!FileOK(fd, destFile))
					{
						Debug.LogWarning("Corrupted file " + destFile.FullName + ", need to redownload");
						destFile.Delete();
						destFile.Refresh();
						
						// Decrementing index makes the for loop repeat the same file from scratch,
						// because the corrupted copy was deleted.
						index--;
						tries++;
						if(tries > MAX_TRIES)
						{
							throw new Exception(String.Format("Failed to download {0} {1} times, aborting", fd.downloadInfo.fileURI, MAX_TRIES));
						}
					}
					else
					{
						// tries counts consecutive failures only; each verified file resets it.
						tries = 0;
						progressMade += totalRead;
					}
				}
			}
			
			if(!Running)
			{
				throw new OperationCanceledException();
			}
			return ret;
		}

		/// <summary>
		/// Rejects empty files and entries that have neither a size nor a checksum. A known size
		/// must match exactly. A checksum, if set, must match either EncryptionTool's MD5 result or
		/// the Base64 SHA-1 of the file contents.
		/// </summary>
		public static bool FileOK(FileDownload fd, FileInfo file)
		{
			if (file == null)
			{
				return false;
			}
			
			// Refresh reloads existence and Length, which may have changed since the FileInfo was
			// created.
			file.Refresh();
			
			if (file.Length <= 0)
			{
				//Zero byte - we don't allow these
				return false;
			}
			else if (fd.downloadInfo.fileSize <= 0 && string.IsNullOrEmpty(fd.downloadInfo.fileCheckSum))
			{
				//We can't confirm the file size or checksum
				return false;
			}
			else
			{
				if(fd.downloadInfo.fileSize > 0 && fd.downloadInfo.fileSize != file.Length)
				{
					return false;
				}

				//Check with checksums
				if (!string.IsNullOrEmpty(fd.downloadInfo.fileCheckSum))
				{
					
					
					string md5Hash = EncryptionTool.CalculateFileMD5Hash (file);

					if(fd.downloadInfo.fileCheckSum != md5Hash)
					{ 
					    using (SHA1Managed mgr = new SHA1Managed())
					    {
					        using (FileStream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
					        {
					            string hash = Convert.ToBase64String(mgr.ComputeHash(stream)).Replace("-", String.Empty);
					            if (fd.downloadInfo.fileCheckSum != hash)
					            {
					                Debug.Log(fd.downloadInfo.fileCheckSum + " expected");
					                Debug.Log(md5Hash + " got");
					                return false;
					            }
					        }
					    }
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Rejects a null or empty list up front and initializes Loom on the caller's thread before
		/// RunAsync. A cancellation is reported as CANCELED; any other exception is logged and
		/// reported as FAILED, both with an empty array.
		/// </summary>
		public Thread DownloadFilesInThread(DownloadDoneDelegate doneListener, DownloadProgressListener progressListener, params FileDownload[] files)
		{
			if(files == null || files.Length == 0)
			{
				throw new Exception("No files");
			}

			Loom.Initialize ();
			
			return Loom.RunAsync(() =>
			{
				try
				{
					var downloadedFiles = DownloadFiles(progressListener, files);

					if(doneListener != null)
					{
						Loom.QueueOnMainThread(() => doneListener(ProcessDoneResult.OK, downloadedFiles));
					}
				}
				catch(OperationCanceledException)
				{
					if(doneListener != null)
					{
						Loom.QueueOnMainThread(() => doneListener(ProcessDoneResult.CANCELED, new FileInfo[0]));
					}
				}
				catch(Exception e)
				{
					Debug.LogException (e);
					
					if(doneListener != null)
					{
						Loom.QueueOnMainThread(() => doneListener(ProcessDoneResult.FAILED, new FileInfo[0]));
					}
				}
			});
		}
    }
    
    /// <summary>
    /// Thrown when a response lacks a parseable Content-Length header.
    /// </summary>
    public class HTTPException : Exception
	{
		public HTTPException (string message) : base(message)
		{
		}
	}
}
