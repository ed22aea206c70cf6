/*
 * Reads numbers written most significant byte first, as the servers send them.
 */
using System.IO;

namespace Assets.shared.Script.Graphotools
{
	public static class BinaryReaderBigEndian
	{
		public static int ReadInt32BE(BinaryReader reader)
		{
			byte[] bytes = reader.ReadBytes(4);
			if (bytes.Length < 4)
			{
				throw new EndOfStreamException();
			}
			return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
		}
	}
}
