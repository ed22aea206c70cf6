/*
 * One file of an update file list: where to download it, its size in bytes (0 when not known; the
 * downloaders fill it in from the server) and its checksum. A value: a FileDownload copied carries
 * its own copy.
 */
namespace QuateVia.updater
{
	public struct FileListEntry
	{
		public string fileURI;
		public long fileSize;
		public string fileCheckSum;

		public FileListEntry(string fileURI, long fileSize, string fileCheckSum)
		{
			this.fileURI = fileURI;
			this.fileSize = fileSize;
			this.fileCheckSum = fileCheckSum;
		}
	}
}
