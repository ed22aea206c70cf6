/*
 * Downloads a list of files in parallel on the thread pool, skipping files that
 * FileDownloader.FileOK already accepts. DownloadFilesAsync fills a shared queue and starts up to
 * maxThreads workers. Each worker dequeues one FileDownload, checks the local copy, and otherwise
 * issues an asynchronous GET whose body RespCallback streams to disk. Every finished file goes
 * through FileDownloadFinished, which counts it, notifies updateListener and starts the next
 * worker, until the remaining count reaches zero or the run is stopped. DoCallback ends the run
 * and delivers the result once, queued through Loom onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using QuateVia.encryption;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.http
{
	public class AsyncFileDownloader
	{
	    /// <summary>
	    /// Decides what RespCallback does when a download throws: RETRY starts another worker
	    /// without counting the file, CONTINUE counts the file as failed and moves on, and FAIL
	    /// ends the whole run.
	    /// </summary>
	    public enum ErrorType
	    {
	        RETRY,
	        CONTINUE,
	        FAIL
	    }

		/// <summary>
		/// Cleared by DoCallback; workers and response handlers check it to stop copying and to
		/// skip further work.
		/// </summary>
		private bool running;

	    private ErrorType errorType;

	    private const int DEFAULT_TIMEOUT = 30000; //30 sec

		public delegate void DownloadFilesAsyncResult(bool result, int downloaded, int total);

		/// <summary>
		/// Files not yet finished; FileDownloadFinished decrements it and reports success when it
		/// reaches zero.
		/// </summary>
		private volatile int _filesToDownload;
	    private DownloadFilesAsyncResult callback;
	    /// <summary>
	    /// Guards DoCallback so the result callback fires at most once, even when cancellation and
	    /// completion race.
	    /// </summary>
	    private bool callbackDone;
	    private volatile Queue<FileDownload> downloadQueue;
	    private BoolDelegate updateListener;
	    private int maxThreads;
	    private volatile int currentDownloading;

	    private int downloadsCount;

	    /// <summary>
	    /// Counts successful files only, including ones skipped as already valid; passed to the
	    /// callback together with downloadsCount.
	    /// </summary>
	    private int downloaded;

        public AsyncFileDownloader(ErrorType errorType, BoolDelegate updateListener)
        {
            this.errorType = errorType;
            this.updateListener = updateListener;
        }

		public void DownloadFilesAsync(DownloadProgressListener progressListener, IList<FileDownload> files, DownloadFilesAsyncResult callback)
		{
		    this.callback = callback;

			running = true;

			downloadsCount = files.Count;

			this._filesToDownload = downloadsCount;

			downloadQueue = new Queue<FileDownload>(files);

            // Parallelism is at least 4: 2 processors give 4 and 8 give 16. The loop starts no
            // more workers than there are files, so 3 files start 3 workers. With an empty list no
            // worker starts and the callback is not invoked.
            maxThreads = Math.Max(4,Game.processorCount*2);

		    for (int i = 0; i < maxThreads && i < downloadsCount; i++)
		    {
		        QueueNextDownload();
		    }
		}

	    /// <summary>
	    /// Each call adds one pool worker, and that worker takes whatever file is next in the queue
	    /// rather than a particular one.
	    /// </summary>
	    private void QueueNextDownload()
	    {
	        currentDownloading++;
	        ThreadPool.QueueUserWorkItem(ThreadPoolCallback);
	    }

		private void ThreadPoolCallback(object state)
		{
			FileDownload download = new FileDownload();
				
			// All workers share the queue, so dequeuing is locked. A worker that finds the queue
			// empty returns, which is how surplus workers end after the last file.
			lock (downloadQueue)
			{
				if(downloadQueue.Count <= 0)
				{
					return;
				}
			
				download = downloadQueue.Dequeue();
			}

            try
            {
				DownloadFileAsync(download);
            }
            catch (Exception e)
            {
                // While running, the file is counted as failed and the next worker starts. After
                // a stop, the file is dropped.
                Debug.LogException(e);
                
                //failed for some reason, count it and move on

                if (running)
                {
                    FileDownloadFinished(false);
                }
            }
		}

		private void DownloadFileAsync(FileDownload fd)
		{
			if (fd.downloadInfo.fileURI == null || fd.downloadInfo.fileURI.Length <= 0 || fd.destinationFilePath == null || fd.destinationFilePath.Length <= 0)
			{
				throw new IOException ("Invalid FileDownload\n"+fd.destinationFilePath+"\n"+fd.downloadInfo.fileURI);
			}
			
			FileInfo file = new FileInfo (fd.destinationFilePath);
			
			if (file.Exists) {
				// A valid existing copy counts as success without any request. An invalid copy is
				// deleted so the new download starts from nothing.
				if (FileDownloader.FileOK(fd, file)) {
					if (Game.IsDebugBuild)
					{
						Debug.Log ("File " + file.FullName + " already exists");
					}

					FileDownloadFinished(true);
					return;
				} else {
					file.Delete ();
					file.Refresh ();
				}
			}
			
			StartAsyncDownload (fd);
		}

	    /// <summary>
	    /// Runs when the response arrives or after DEFAULT_TIMEOUT. Only on timeout does it abort
	    /// the request, which makes EndGetResponse in RespCallback throw into the ErrorType
	    /// handling.
	    /// </summary>
	    private void TimeoutCallback(object state, bool timedOut)
	    {
            if (!this.running)
	        {
                return;
	        }

	        if (timedOut)
	        {
                AyncDownloadRequestState reqState = (AyncDownloadRequestState) state;
	            if (reqState != null)
	            {
	                reqState.webRequest.Abort();
	            }
	        }
	        else
	        {
	            RegisteredWaitHandle handle = state as RegisteredWaitHandle;
				if(handle != null)
				{
	                handle.Unregister(null);
				}
	        }
	    }

        private void StartAsyncDownload(FileDownload fd)
        {
            HttpWebRequest webRequest = WebRequest.Create(fd.downloadInfo.fileURI) as HttpWebRequest;
            webRequest.AllowAutoRedirect = false;
            webRequest.AllowWriteStreamBuffering = true;
            webRequest.KeepAlive = false;
            webRequest.Method = "GET";

            webRequest.Timeout = 25000; //25sec - let's wait for less than the timeout register below

            AyncDownloadRequestState state = new AyncDownloadRequestState();
            state.webRequest = webRequest;
            state.fd = fd;

	        // The response wait handle is registered once, so TimeoutCallback can abort a request
	        // still pending after 30 seconds.
	        ThreadPool.RegisterWaitForSingleObject(webRequest.BeginGetResponse(RespCallback, state).AsyncWaitHandle, TimeoutCallback, state, DEFAULT_TIMEOUT, true);
        }

        private void RespCallback(IAsyncResult asyncResult)
        {
            // After a stop this returns without calling FileDownloadFinished, so the file is not
            // counted.
            if (!running)
            {
                return;
            }
            FileDownload fd = new FileDownload();
            HttpWebResponse webResponse = null;
            try
			{
			    AyncDownloadRequestState state = (AyncDownloadRequestState) asyncResult.AsyncState;
                WebRequest webRequest = state.webRequest;

                fd = state.fd;

                FileInfo destFile = new FileInfo(fd.destinationFilePath);
                int length = -1;

			    webResponse = webRequest.EndGetResponse(asyncResult) as HttpWebResponse;

                // The header is required. A missing or unparseable value throws into the error
                // branch, and the parsed length later detects a partial file after cancellation.
                if (!int.TryParse(webResponse.Headers.Get("Content-Length"), out length))
                {
                    throw new HTTPException("Failed to get content length");
                }

                using (Stream stream = webResponse.GetResponseStream())
                {
                    if (!destFile.Directory.Exists)
                    {
                        destFile.Directory.Create();
                    }

                    try
                    {
                        // FileMode.Create truncates any existing file, so every attempt writes
                        // from byte zero.
                        using (FileStream output = new FileStream(destFile.FullName, FileMode.Create))
                        {
                            int chunkSize = 4096;
                            byte[] buffer = new byte[chunkSize];
                            int read = 0;
                            int totalRead = 0;
                            
                            while (running && (read = stream.Read(buffer, 0, chunkSize)) > 0)
                            {
                                totalRead += read;
                                output.Write(buffer, 0, read);
                            }
                        }
                    }
                    catch (IOException e)
                    {
                        // While running, the partial file is deleted and the error goes on to the
                        // ErrorType handling; after a stop the size check below handles it.
                        FileOperations.CheckDiskFullException(e);
                        if (running)
                        {
                            destFile.Delete();
                            throw;
                        }
                    }
                }

                webResponse.Close();

			    // Only a stopped run whose file size differs from Content-Length deletes the file.
			    // A file fully written just before the stop is kept and counted.
			    if (!running && destFile.Exists && destFile.Length != length)
			    {
					Debug.LogWarning("Canceled - deleting "+destFile.FullName);
			        destFile.Delete();
			        destFile.Refresh();

                    FileDownloadFinished(false);
			    }
			    else
			    {
                    FileDownloadFinished(true);
			    }
			}
			catch (Exception e)
			{
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                switch (errorType)
			    {
                        case ErrorType.RETRY:
			                lock (downloadQueue)
			                {
			                    downloadQueue.Enqueue(fd);
			                }
			                currentDownloading--;
			                QueueNextDownload();
			                break;
                        case ErrorType.CONTINUE:
			                Debug.LogWarning("Failed to download URL " + fd.downloadInfo.fileURI +
			                                 "\nto file " + fd.destinationFilePath + ":\n" + e);
                            FileDownloadFinished(false);
			                break;
                        case ErrorType.FAIL:
			            default:
			                Debug.Log(e);
			                // FAIL stops the whole run; other workers still copying stop at their
			                // next check of running.
			                DoCallback(false);
			                break;
			    }
			}
        }

        /// <summary>
        /// Updates the counts and invokes updateListener before checking running, so the last
        /// file's result is already counted when the callback is queued.
        /// </summary>
        private void FileDownloadFinished(bool success)
        {
            if (success)
            {
                Interlocked.Increment(ref downloaded);
            }

            Interlocked.Decrement(ref currentDownloading);

            if (updateListener != null)
            {
                updateListener.Invoke(success);
            }

            if(!running)
            {
                DoCallback(false);
                return;
            }

			int remaining = Interlocked.Decrement(ref _filesToDownload);
            // Example: with 5 files, the fifth call brings the count to 0 and reports success,
            // while each earlier call starts one more worker.
            if (remaining <= 0)
            {
                DoCallback(true);
                return;
            }

            QueueNextDownload();
        }

        private void DoCallback(bool success)
        {
			// Clearing running first stops all workers and pending responses, whether this is
			// reached by success, failure or Cancel.
			running = false;
			if(callbackDone == false && callback != null)
			{
				callbackDone = true;
				var callbackCopy = callback;
				callback = null;

				Loom.QueueOnMainThread( () =>
				{
					callbackCopy(success, downloaded, downloadsCount);
				});
			}
        }
        
        public void Cancel()
        {
            DoCallback(false);
        }
	}

	public struct FileDownload
	{
		public string destinationFilePath;

        public updater.FileListEntry downloadInfo;

        public FileDownload(string destinationFilePath, updater.FileListEntry downloadInfo)
		{
			this.destinationFilePath = destinationFilePath;
            this.downloadInfo = downloadInfo;
		}

        public FileDownload(string url, string destinationFilePath, long fileSize, string checkSum)
        {
            this.destinationFilePath = destinationFilePath;
            this.downloadInfo = new QuateVia.updater.FileListEntry(url,fileSize,checkSum);
        }
	}
}
