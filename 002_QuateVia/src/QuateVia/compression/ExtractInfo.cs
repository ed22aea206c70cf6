/*
 * Pairs an archive with the folder it unpacks into. ZipFileExtractor.ExtractFiles creates that
 * folder if it is missing.
 */
namespace QuateVia.compression
{
	public struct ExtractInfo
	{
		public string archiveFile;
		public string destinationDir;
		
		public ExtractInfo( string file, string destinationDir )
		{
			this.archiveFile = file;
			this.destinationDir = destinationDir;
		}
		
		override public string ToString()
		{
			return this.archiveFile + " , " + this.destinationDir;
		}
	}
}
