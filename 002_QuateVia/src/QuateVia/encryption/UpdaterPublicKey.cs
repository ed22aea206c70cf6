/*
 * Checks that a string was signed with the matching private key. The string is hashed with SHA-1,
 * and the Base64 signature is verified against the RSA public key embedded here.
 */
using System;
using System.Security.Cryptography;
using QuateVia.updater;

namespace QuateVia.encryption
{
	public class UpdaterPublicKey
	{
		//Remember to add '<RSAKeyValue>' to the start and the '</RSAKeyValue>' to the end! 
		public const String PUBLIC_KEY = "<RSAKeyValue><Modulus>6qAJZqhQKoR/TYHhLQMw4CSymUYlKwGsBBRFPteJhqWkCTD4ulkSZOwZ5FGCLm5+ThzYIMBdgYZA5Tm8VDiTVprsFGHF6Z0l3LWGsaVFrTLrTwnfu/R104RV3nQMtn9/sWeL/tGzTv9EX63kZ0UzX5bpRlkzEfsTixURUctIOCKikJXXRGrhDLflG8A/O1qRb0FYlFYgK5aPfO6A8nUGu+PNyZh6/pYM2x5oE5qa/NpEQIiOodnvFGq/xKANhclJ4NM59afAkxTeTuuc54r/vKLJvfPBSgurALavbJPrPhfSSEW7kjH+Fgzu2/AK4mE6yfNUBBHOXHu77GRw9+Wrgw==</Modulus><Exponent>EQ==</Exponent></RSAKeyValue>";
		
		/// <summary>
		/// Builds a fresh provider on each call. With PersistKeyInCsp false, the imported key is
		/// not kept in a machine key container.
		/// </summary>
		private static RSACryptoServiceProvider GetPublicRSA()
		{
			RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(2048);
			RSAalg.PersistKeyInCsp = false;
			RSAalg.FromXmlString(PUBLIC_KEY);
			return RSAalg;
		}
		
		public static bool VerifySignature(String storedHashStr, String stringRepresentation)
		{
			byte[] hash = EncryptionTool.CalculateSHA1Hash(stringRepresentation);
			
			using (RSACryptoServiceProvider publicRsa = GetPublicRSA())
			{
				// Throws FormatException when the stored signature is not valid Base64.
				byte[] storedHash = System.Convert.FromBase64String(storedHashStr);
				return publicRsa.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA1"), storedHash);
			}
		}
	}
}
