/*
 * Contract for a file list that is loaded from a given file.
 */
using System.IO;

namespace QuateVia.updater {
	//Interface for file list
	public interface IFileList
	{
		void Load( FileInfo fileListFile );
	}
}
