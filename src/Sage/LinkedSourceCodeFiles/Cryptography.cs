using System;
using System.Security.Cryptography;
using System.Text;

namespace Sage.LinkedSourceCodeFiles
{
	/// <summary>
	/// Symmetric encryption of strings with one of the CryptoAlgorithm algorithms.
	/// </summary>
	internal static class Cryptography
	{
		/// <summary>
		/// Encrypts the UTF-8 bytes of the text with the named algorithm, key and IV, and returns
		/// the cipher text as Base64.
		/// </summary>
		public static string EncryptString(string text, CryptoAlgorithm algorithm, byte[] key, byte[] iv)
		{
			using (SymmetricAlgorithm symmetric = (SymmetricAlgorithm)CryptoConfig.CreateFromName(algorithm.ToString()))
			using (ICryptoTransform encryptor = symmetric.CreateEncryptor(key, iv))
			{
				byte[] plain = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}
	}
}
