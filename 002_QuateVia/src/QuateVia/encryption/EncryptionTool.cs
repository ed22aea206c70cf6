/*
 * Encrypts and decrypts data with AES-128 in CBC mode with PKCS7 padding, and also computes MD5
 * and SHA-1 hashes. The Insecure overloads rebuild the key from an integer seed through
 * GetKeyBytesInsecure. They frame their output as a 2-byte version, then the 16-byte IV, then the
 * ciphertext, and the matching DecryptInsecure overloads parse that frame back, so both sides need
 * the same seed. The overloads that take an AesManaged add no framing and use whatever Key and IV
 * that object holds.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace QuateVia.encryption
{
	public static class EncryptionTool
	{
		/// <summary>
		/// Thrown by the Encrypt overloads, with whatever the failing step threw kept as the inner
		/// exception.
		/// </summary>
		public class EncryptionException : Exception
		{
			public EncryptionException(string str, Exception e) : base(str, e)
			{}
		}
		
		public class DecryptionException : Exception
		{
			public DecryptionException(string str, Exception e) : base(str, e)
			{}
		}

		/// <summary>
		/// Written into the first two bytes of every framed payload; DecryptInsecure only logs a
		/// mismatch.
		/// </summary>
		private const short VERSION = 1;
		private const byte VERSION_LENGTH = 2;
		/// <summary>
		/// Length in bytes of the seed-derived key, matching KeySize 128.
		/// </summary>
		private const int AES_LENGTH = 16;
		
		/// <summary>
		/// When encryptionKey is null the instance keeps its own generated key. The IV also stays
		/// as generated, so a caller must keep Key and IV together to decrypt later.
		/// </summary>
		public static AesManaged CreateAes(byte[] encryptionKey)
		{
			var aes = new AesManaged();
			aes.BlockSize = 128;
			aes.KeySize = 128;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;

			if (encryptionKey != null)
				aes.Key = encryptionKey;

			return aes;
		}

		/// <summary>
		/// The key comes from seedNum, which is what lets DecryptInsecure rebuild it from the seed
		/// alone.
		/// </summary>
		private static AesManaged InitAES(int seedNum)
		{
			var actualKey = GetKeyBytesInsecure(seedNum, AES_LENGTH);
			var aes = new AesManaged();

			aes.BlockSize = 128;
			aes.KeySize = 128;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7; //Choosing PKCS7 to fix a bug in Android

			aes.Key = actualKey;

			return aes;
		}

		public static string EncryptInsecure(string str, int seedNum)
		{
			using (var aes = InitAES(seedNum))
			{
				// Example: "hello" is 5 UTF-8 bytes, padded to one 16-byte block, so the frame is
				// 2 + 16 + 16 = 34 bytes, or 48 Base64 characters.
				var encryptedBytes = Encrypt(Encoding.UTF8.GetBytes(str), aes);
				var finalBytes = new byte[encryptedBytes.Length + aes.IV.Length + VERSION_LENGTH];

				Array.Copy(BitConverter.GetBytes(VERSION), 0, finalBytes, 0, VERSION_LENGTH);
				// aes.IV is read after Encrypt used this same instance, so the stored IV is the
				// one the encryptor used.
				Array.Copy(aes.IV, 0, finalBytes, VERSION_LENGTH, aes.IV.Length);
				Array.Copy(encryptedBytes, 0, finalBytes, VERSION_LENGTH + aes.IV.Length, encryptedBytes.Length);

				string base64 = Convert.ToBase64String(finalBytes);
				return base64;
			}
		}

		/// <summary>
		/// The output has no version or IV. A failure in the byte overload arrives as an
		/// EncryptionException wrapping another EncryptionException.
		/// </summary>
		public static string Encrypt(string str, AesManaged aes)
		{
			try
			{
				return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(str), aes));
			}
			catch (Exception e)
			{
				throw new EncryptionException("Could not encrypt string", e);
			}
		}

		public static byte[] EncryptInsecure(byte[] bytes, int seedNum)
		{
			using (var aes = InitAES(seedNum))
			{
				var encryptedBytes = Encrypt(bytes, aes);
				var finalBytes = new byte[encryptedBytes.Length + aes.IV.Length + VERSION_LENGTH];

				Array.Copy (BitConverter.GetBytes(VERSION), 0, finalBytes, 0, VERSION_LENGTH);
				Array.Copy (aes.IV, 0, finalBytes, VERSION_LENGTH, aes.IV.Length);
				Array.Copy (encryptedBytes, 0, finalBytes, aes.IV.Length + VERSION_LENGTH, encryptedBytes.Length);

				return finalBytes;
			}
		}

		/// <summary>
		/// Expects at least 18 bytes: bytes 0–1 hold the version, 2–17 the IV, and the rest the
		/// ciphertext. A version mismatch is logged, and decryption goes on anyway.
		/// </summary>
		public static byte[] DecryptInsecure(byte[] cipheredBytes, int seedNum)
		{
			using (var aes = InitAES(seedNum))
			{
				short version = BitConverter.ToInt16(cipheredBytes, 0);

				if (version != VERSION)
				{
					Debug.LogError ("Stored encryption version is " + version + ", current is " + VERSION);
				}

				var ivBytes = new byte[aes.IV.Length];
				Array.Copy (cipheredBytes, VERSION_LENGTH, ivBytes, 0, ivBytes.Length);
				aes.IV = ivBytes;

				var bytes = new byte[cipheredBytes.Length - ivBytes.Length - VERSION_LENGTH];
				Array.Copy (cipheredBytes, ivBytes.Length + VERSION_LENGTH, bytes, 0, bytes.Length);

				var decryptedBytes = Decrypt(bytes, aes);
				return decryptedBytes;
			}
		}

		public static byte[] Encrypt(byte[] bytes, AesManaged aes)
		{
			try
			{
				using (var encryptor = aes.CreateEncryptor())
				{
					// The whole buffer goes through in one call, so padding is added here; empty
					// input still yields one 16-byte block.
					var encryptedBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
					return encryptedBytes;
				}
			}
			catch (Exception e)
			{
				throw new EncryptionException("Could not encrypt bytes", e);
			}
		}

		/// <summary>
		/// Undoes EncryptInsecure(string, int). Invalid Base64 throws FormatException here, outside
		/// any DecryptionException.
		/// </summary>
		public static string DecryptInsecure(string str, int seedNum)
		{
			byte[] bytes = DecryptInsecure(Convert.FromBase64String(str), seedNum);
			return Encoding.UTF8.GetString(bytes);
		}

		public static string Decrypt(string str, AesManaged aes)
		{
			try
			{
				byte[] bytes = Decrypt(Convert.FromBase64String(str), aes);
				return Encoding.UTF8.GetString(bytes);
			}
			catch (Exception e)
			{
				throw new DecryptionException("Could not decrypt string", e);
			}
		}

		public static byte[] Decrypt(byte[] cipheredBytes, AesManaged aes)
		{
			try
			{
				using (var decryptor = aes.CreateDecryptor())
				{
					var decryptedBytes = decryptor.TransformFinalBlock(cipheredBytes, 0, cipheredBytes.Length);
					return decryptedBytes;
				}
			}
			catch (Exception e)
			{
				throw new DecryptionException ("Could not decrypt bytes", e);
			}
		}

		//	This method should be deprecated, because it uses the faulty MersenneTwister class!
		// Now, the duplicate is created required for saving.dat compatibility  
		private static byte[] GetKeyBytesInsecure(int seedNum, int length)
		{
			// Each key byte comes from RandRange.RandInt on a twister seeded with seedNum.
			// Decryption depends on the same seed producing the same sequence.
			MersenneTwister twister = new MersenneTwister(seedNum);
			byte[] key = new byte[length];
			for (int i = 0; i < key.Length; i++)
			{
				key [i] = (byte)RandRange.RandInt (twister, 0, 128);
			}

			return key;
		}


		public static string CalculateFileMD5Hash(FileInfo file)
		{
			using (var md5 = new MD5CryptoServiceProvider())
			{
				using (var stream = file.OpenRead())
				{
					// Gives the 16-byte digest as 32 lowercase hex characters.
					return ToHex(md5.ComputeHash(stream), false);
				}
			}
		}


		/// <summary>
		/// Example: {0x0A, 0xFF} gives "0aff", or "0AFF" when upperCase is set.
		/// </summary>
		public static string ToHex(this byte[] bytes, bool upperCase)
		{
			var result = new StringBuilder(bytes.Length*2);
			for (var i = 0; i < bytes.Length; i++)
				result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));

			return result.ToString();
		}

		public static byte[] CalculateSHA1Hash(string str)
		{
			using (var cryptoTransformSHA1 = new SHA1Managed())
			{
				return cryptoTransformSHA1.ComputeHash(Encoding.UTF8.GetBytes(str));
			}
		}

		public static string CalculateSHA1FileHash(FileInfo file)
		{
			using (var cryptoTransformSHA1 = new SHA1Managed())
			{
				using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// Unlike the MD5 helper, this returns the 20-byte digest as 28 Base64
					// characters.
					return Convert.ToBase64String(cryptoTransformSHA1.ComputeHash(stream)).Replace("-", string.Empty);
				}
			}
		}

		public static bool ValidateFileHash(FileInfo file, string hash)
		{
			string calculatedHash = CalculateSHA1FileHash(file);
			// The comparison is exact and case-sensitive, so the expected hash must be in
			// CalculateSHA1FileHash's Base64 form.
			return hash == calculatedHash; //Hashes are equal => validated
		}


		public static int GetRandomSeed(string seed)
		{
			// Reads the first four digest bytes as an Int32, so equal strings always give equal
			// seeds.
			return BitConverter.ToInt32(CalculateSHA1Hash(seed), 0);
		}

		public static int GetRandomSeed(int seed)
		{
			using (var cryptoTransformSHA1 = new SHA1Managed())
			{
				return BitConverter.ToInt32(cryptoTransformSHA1.ComputeHash(BitConverter.GetBytes(seed)), 0);
			}
		}
	}
}
