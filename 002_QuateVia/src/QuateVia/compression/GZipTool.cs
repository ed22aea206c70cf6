/*
 * Converts raw bytes or UTF-8 text to and from gzip bytes in memory using SharpZipLib streams. All
 * overloads funnel into one stream-based unpack and one byte-based pack.
 */
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace QuateVia.compression
{
	public class GZipTool
	{
		/// <summary>
		/// Unpack a zipped memorystream
		/// </summary>
		/// <param name="dataIn">zipped memorystream to unpack</param>
		public static byte[] UncompressBytesGZip(MemoryStream dataIn) 
		{
			using (GZipInputStream gzipInputStream = new GZipInputStream(dataIn))
			{
				using (MemoryStream dataOut = new MemoryStream())
				{
					byte[] buff = new byte[4096];
					
					int size = 0;
					// Copies until Read returns zero, so output of any size is gathered without
					// knowing its length in advance. For example, 10000 bytes need at least three
					// reads of at most 4096 bytes each.
					while ((size = gzipInputStream.Read(buff, 0, buff.Length)) > 0) 
					{
						dataOut.Write(buff, 0, size);
					}
					return dataOut.ToArray();
				}
			}
		}
		
		/// <summary>
		/// Unpack bytes[] 
		/// </summary>
		/// <param name="data">byte[] to unpack</param>
		/// <returns>unpacked bytes</returns>
		public static byte[] UncompressBytesGZip( byte[] data )
		{
			using( MemoryStream dataIn = new MemoryStream( data, 0, data.Length ) )
			{
				return UncompressBytesGZip( dataIn );
			}
		}
		
				
		/// <summary>
		/// Unpack and return string representation
		/// </summary>
		/// <param name="bs">byte[] to unpack</param>
		/// <returns>unpacked bytes as UTF8 decoded string</returns>
		public static string UncompressStringGZip(byte[] bs) 
		{
			byte[] uncompressedBytes = UncompressBytesGZip( bs );
			// Assumes the unpacked bytes are UTF-8 text, the same encoding that
			// CompressGZip(string) writes.
			return Encoding.UTF8.GetString(uncompressedBytes);
		}
		
		
		/// <summary>
		/// Compress a string into gzipped byte[]
		/// </summary>
		/// <param name="value">string to compress</param>
		/// <returns>gzipped bytes[]</returns>
		public static byte[] CompressGZip(string value) 
		{
			//encode string into UTF8 bytes
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			
			return CompressGZip(bytes);
		}
		
		
		/// <summary>
		/// Compress bytes[]
		/// </summary>
		/// <param name="bytes">byte[] to compress</param>
		/// <returns>compressed bytes[]</returns>
		public static byte[] CompressGZip(byte[] bytes) 
		{
			using (MemoryStream dataOut = new MemoryStream()) 
			{
				//write the bytes into the gzip output stream
				using (GZipOutputStream gzipOut = new GZipOutputStream(dataOut)) 
				{
					gzipOut.Write(bytes, 0, bytes.Length);
				}
				
				// ToArray runs only after the gzip stream is disposed, which writes its final
				// block and trailer into dataOut. ToArray still works on a closed MemoryStream.
				return dataOut.ToArray();
			}
		}
	}
}
