/*
 * What AsyncFileDownloader hands to its response and timeout callbacks: the pending request and the
 * file it downloads.
 */
using System.Net;

namespace QuateVia.http
{
	public class AyncDownloadRequestState
	{
		public HttpWebRequest webRequest;
		public FileDownload fd;
	}
}
