using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ColossalFramework.Security
{
	/// <summary>
	/// Symmetric AES with one fixed key and vector, for strings kept in files (a package's author):
	/// Encrypt gives Base64 text that Decrypt turns back into the original string.
	/// </summary>
	public class SimpleAES
	{
		static readonly byte[] kKey = { 0x3A, 0x91, 0x5C, 0x07, 0xE2, 0x4D, 0xB8, 0x16, 0x6F, 0xC3, 0x29, 0x84, 0xD0, 0x5B, 0x72, 0xAE, 0x13, 0xF9, 0x48, 0x65, 0xBC, 0x0E, 0x97, 0x21, 0xDA, 0x36, 0x8F, 0x54, 0xC1, 0x7B, 0x02, 0xE8 };
		static readonly byte[] kVector = { 0x5E, 0x12, 0xA7, 0x3C, 0xF0, 0x69, 0x84, 0x1B, 0xD3, 0x47, 0x2A, 0xB6, 0x0C, 0x95, 0x71, 0xE4 };

		public string Encrypt(string text)
		{
			using (var aes = Aes.Create())
			using (var transform = aes.CreateEncryptor(kKey, kVector))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(transform.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		public string Decrypt(string text)
		{
			using (var aes = Aes.Create())
			using (var transform = aes.CreateDecryptor(kKey, kVector))
			{
				byte[] bytes = Convert.FromBase64String(text);
				return Encoding.UTF8.GetString(transform.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}
	}
}
