	
/*
 * Completion callback and result type. ZipFileCreator.CompressFiles returns OK on success.
 */
namespace QuateVia
{
	//Common enum for task, which can be canceled
	public delegate void ProcessDoneDelegate( ProcessDoneResult result );
	
	public enum ProcessDoneResult
	{
		OK, FAILED, CANCELED 
	}
}
