/*
 * Encrypts and decrypts strings with AES. The output is a Base64 buffer of salt, IV and
 * ciphertext, and Decrypt depends on exactly this layout.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EldeNix.Utils
{
	/// <summary>
	/// Symmetric encryption of short strings (saved credentials), Base64 in and out.
	/// Each value carries its own random salt and IV; the key is derived from the salt.
	/// </summary>
	public static class EncryptDecrypt
	{
		private const string Passphrase = "EldeNix.Utils.EncryptDecrypt";

		public static string Encrypt(string clearText)
		{
			// A fresh 16-byte salt per call gives a different key each time, so equal inputs
			// encrypt differently.
			byte[] salt = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			using (Aes aes = CreateAes(salt))
			using (MemoryStream ms = new MemoryStream())
			{
				// Layout is salt (16 bytes), IV (16 bytes), then ciphertext: "abc" pads to one
				// 16-byte block, giving 48 bytes and 64 Base64 characters.
				ms.Write(salt, 0, salt.Length);
				ms.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					byte[] data = Encoding.UTF8.GetBytes(clearText ?? "");
					cs.Write(data, 0, data.Length);
				}
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		public static string Decrypt(string cipherText)
		{
			// Invalid Base64 throws FormatException, and a buffer shorter than 32 bytes throws
			// before decryption starts.
			byte[] all = Convert.FromBase64String(cipherText);
			byte[] salt = new byte[16];
			Array.Copy(all, salt, 16);
			using (Aes aes = CreateAes(salt))
			{
				byte[] iv = new byte[16];
				Array.Copy(all, 16, iv, 0, 16);
				aes.IV = iv;
				using (ICryptoTransform dec = aes.CreateDecryptor())
				{
					// Decryption skips the 32 header bytes and fails on a wrong key or damaged
					// padding.
					byte[] clear = dec.TransformFinalBlock(all, 32, all.Length - 32);
					return Encoding.UTF8.GetString(clear);
				}
			}
		}

		private static Aes CreateAes(byte[] salt)
		{
			Aes aes = Aes.Create();
			// PBKDF2 with 1000 iterations yields a 32-byte key, so AES runs with a 256-bit key.
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Passphrase, salt, 1000))
				aes.Key = kdf.GetBytes(32);
			// Encrypt writes this random IV; Decrypt replaces it with the stored one.
			aes.GenerateIV();
			return aes;
		}
	}
}
