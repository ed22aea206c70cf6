/*
 * Stand-in for the XXHash helper (global XXHash): the 32-bit xxHash of the given ints' bytes
 * (little-endian, in order) with the seed given at construction, so the same seed and input
 * always give the same number.
 */
using System;

public class XXHash
{
	private const uint PRIME32_1 = 2654435761U;
	private const uint PRIME32_2 = 2246822519U;
	private const uint PRIME32_3 = 3266489917U;
	private const uint PRIME32_4 = 668265263U;
	private const uint PRIME32_5 = 374761393U;

	private readonly uint seed;

	public XXHash(int seed)
	{
		this.seed = (uint)seed;
	}

	public uint GetHash(params int[] buf)
	{
		var bytes = new byte[buf.Length * 4];
		for (int i = 0; i < buf.Length; i++)
			BitConverter.TryWriteBytes(new Span<byte>(bytes, i * 4, 4), buf[i]);
		if (!BitConverter.IsLittleEndian)
			for (int i = 0; i < buf.Length; i++)
				Array.Reverse(bytes, i * 4, 4);
		return Hash(bytes);
	}

	private static uint RotateLeft(uint value, int count)
	{
		return (value << count) | (value >> (32 - count));
	}

	private static uint Lane(byte[] data, int index)
	{
		return (uint)(data[index] | data[index + 1] << 8 | data[index + 2] << 16 | data[index + 3] << 24);
	}

	private static uint Round(uint acc, uint lane)
	{
		return RotateLeft(acc + lane * PRIME32_2, 13) * PRIME32_1;
	}

	private uint Hash(byte[] data)
	{
		int len = data.Length, index = 0;
		uint h32;
		if (len >= 16)
		{
			uint v1 = seed + PRIME32_1 + PRIME32_2, v2 = seed + PRIME32_2, v3 = seed, v4 = seed - PRIME32_1;
			for (; index <= len - 16; index += 16)
			{
				v1 = Round(v1, Lane(data, index));
				v2 = Round(v2, Lane(data, index + 4));
				v3 = Round(v3, Lane(data, index + 8));
				v4 = Round(v4, Lane(data, index + 12));
			}
			h32 = RotateLeft(v1, 1) + RotateLeft(v2, 7) + RotateLeft(v3, 12) + RotateLeft(v4, 18);
		}
		else
		{
			h32 = seed + PRIME32_5;
		}
		h32 += (uint)len;
		for (; index <= len - 4; index += 4)
			h32 = RotateLeft(h32 + Lane(data, index) * PRIME32_3, 17) * PRIME32_4;
		for (; index < len; index++)
			h32 = RotateLeft(h32 + data[index] * PRIME32_5, 11) * PRIME32_1;
		h32 ^= h32 >> 15;
		h32 *= PRIME32_2;
		h32 ^= h32 >> 13;
		h32 *= PRIME32_3;
		h32 ^= h32 >> 16;
		return h32;
	}
}
