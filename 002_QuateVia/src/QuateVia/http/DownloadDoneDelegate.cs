/*
 * Download callbacks: one reports the result with its files, the other bytes downloaded against
 * the total.
 */
using System.IO;
using UnityEngine;

namespace QuateVia.http {
	public delegate void DownloadDoneDelegate( ProcessDoneResult result, params FileInfo[] files );
	public delegate void DownloadProgressListener( long downloadedBytes, long totalBytes );
}
