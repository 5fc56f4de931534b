/*
 * Encrypt writes the IV and then the AES output of the UTF-8 text into one buffer, then
 * base64-encodes it. TryDecrypt splits the two back at the block size and reverses the steps. Both
 * hash the pass phrase with SHA-256, which gives a 32-byte AES key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TaldaRio
{
	// AES with a key derived from the pass phrase; the random IV is stored in front of the cipher text (base64).
	public static class Cipher
	{
		public static string Encrypt(string plain, string key)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = DeriveKey(key);
				aes.GenerateIV();
				using (var ms = new MemoryStream())
				{
					// The IV goes first, so TryDecrypt can read it back from the first block-size
					// bytes.
					ms.Write(aes.IV, 0, aes.IV.Length);
					using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] data = Encoding.UTF8.GetBytes(plain ?? string.Empty);
						cs.Write(data, 0, data.Length);
					}
					return Convert.ToBase64String(ms.ToArray());
				}
			}
		}

		public static bool TryDecrypt(string cipher, string key, out string plain)
		{
			plain = null;
			try
			{
				byte[] data = Convert.FromBase64String(cipher);
				using (var aes = Aes.Create())
				{
					int ivLength = aes.BlockSize / 8;
					// With 16-byte blocks, input of 16 bytes or fewer holds an IV and no cipher
					// text, so it fails early.
					if (data.Length <= ivLength)
						return false;
					var iv = new byte[ivLength];
					Array.Copy(data, iv, ivLength);
					aes.Key = DeriveKey(key);
					aes.IV = iv;
					using (var decryptor = aes.CreateDecryptor())
					{
						byte[] result = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
						plain = Encoding.UTF8.GetString(result);
						return true;
					}
				}
			}
			catch (Exception)
			{
				// Bad base64 or a decryption error such as broken padding ends here as false, with
				// plain left null.
				return false;
			}
		}

		static byte[] DeriveKey(string key)
		{
			using (var sha = SHA256.Create())
				return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
		}
	}
}
