/*
 * Describes one archive to build from its source folders. CompressFiles rewrites the path as
 * absolute.
 */
namespace QuateVia.compression
{
	public struct ArchiveInfo
	{
		public string destinationArchivePath; 
		public string sourceFolderPaths; //split with "|"
		
		override public string ToString()
		{
			return this.destinationArchivePath + " , " + this.sourceFolderPaths;
		}
	}
}
