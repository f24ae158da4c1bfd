using System;
using System.Security.Cryptography;
using System.Text;

namespace Keno
{
	// Format of the game info and session files: AES (CBC, PKCS7) of the UTF-8 text, written as Base64
	public static class Cryptography
	{
		private const string PASS_PHRASE = "Keno.RalnoNix.Data";

		public static string Encrypt(string plainText)
		{
			byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
			using (Aes aes = CreateAes())
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
				return Convert.ToBase64String(cipherBytes);
			}
		}

		public static string Decrypt(string cipherText)
		{
			byte[] cipherBytes = Convert.FromBase64String(cipherText.Trim());
			using (Aes aes = CreateAes())
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
			{
				byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
				return Encoding.UTF8.GetString(plainBytes);
			}
		}

		// Key = SHA-256 of the pass phrase, IV = the first 16 bytes of SHA-256 of the reversed pass phrase
		private static Aes CreateAes()
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(PASS_PHRASE));

			char[] reversed = PASS_PHRASE.ToCharArray();
			Array.Reverse(reversed);
			byte[] ivHash = SHA256.HashData(Encoding.UTF8.GetBytes(new string(reversed)));
			byte[] iv = new byte[16];
			Array.Copy(ivHash, iv, iv.Length);
			aes.IV = iv;
			return aes;
		}
	}
}
