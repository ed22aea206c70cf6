using System;

namespace QuateVia.files
{
	/// <summary>
	/// Enumeration for what formatting has been applied to the file. 
	/// </summary>
	[Flags]
	public enum FileFlags : byte
	{
		/// <summary>
		/// The file has no special formatting.
		/// </summary>
		None = 0,
		/// <summary>
		/// The file is in Gzip format.
		/// </summary>
		Compression = 1,
		/// <summary>
		/// The file has been encrypted.
		/// </summary>
		Encryption = 2,		
		/// <summary>
		/// The file is in Gzip format and has been encrypted.
		/// </summary>
		CompressionAndEncryption = Compression | Encryption
	};
}
