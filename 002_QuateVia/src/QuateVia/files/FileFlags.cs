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
		CompressionAndEncryption = Compression | Encryption,
		/// <summary>
		/// Other names callers give the formats.
		/// </summary>
		REGULAR = None,
		Encrypted = Encryption,
		ALL = CompressionAndEncryption,
		FILE_FLAGS_ALL = CompressionAndEncryption,
		/// <summary>
		/// Write options callers ask for. FileOperations always overwrites and creates the folder;
		/// these bits only stand in the header byte beside the format.
		/// </summary>
		OVERWRITE = 4,
		CreateDirectory = 8,
		CheckBackup = 16,
		DoNotUploadToIOSCloud = 32
	};
}
