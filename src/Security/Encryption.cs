/*
 * Wraps DES to encrypt and decrypt whole files or byte arrays, using one Base64 string whose
 * decoded bytes serve as both key and IV. GenerateKey yields such a string, EncryptFile writes the
 * ciphertext, and the DecryptFile overloads reverse it into a file or an in-memory array, the
 * latter through ReadFully. ZeroMemory lets callers wipe key text after use.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ColossalFramework.Security
{
	internal static class Encryption
	{
		/// <summary>
		/// Binds to the RtlZeroMemory export of KERNEL32.DLL; Length is a byte count.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
		public static extern bool ZeroMemory(IntPtr Destination, int Length);
		public static string GenerateKey()
		{
			// DES keys are 8 bytes, so the result is a 12-char Base64 string.
			DESCryptoServiceProvider des = (DESCryptoServiceProvider)System.Security.Cryptography.DES.Create();
			return Convert.ToBase64String(des.Key);
		}
		public static void EncryptFile(string inputFilename, string outputFilename, string key)
		{
			using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
			{
				using (var outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write))
				{
					DESCryptoServiceProvider des = new DESCryptoServiceProvider();
					des.Key = Convert.FromBase64String(key);
					// The decoded key must be 8 bytes, the DES block size, or the Key and IV
					// setters throw.
					des.IV = Convert.FromBase64String(key);
					ICryptoTransform cryptoTransform = des.CreateEncryptor();
					// The cryptoStream is disposed before outputStream, which writes the final
					// padded block into the file before it closes.
					using (var cryptoStream = new CryptoStream(outputStream, cryptoTransform, CryptoStreamMode.Write))
					{
						byte[] buffer = new byte[inputStream.Length];
						inputStream.Read(buffer, 0, buffer.Length);
						cryptoStream.Write(buffer, 0, buffer.Length);
					}
				}
			}
		}
		public static void DecryptFile(string inputFilename, string outputFilename, string key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Convert.FromBase64String(key);
			des.IV = Convert.FromBase64String(key);
			using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
			{
				ICryptoTransform cryptoTransform = des.CreateDecryptor();
				using (var cryptoStream = new CryptoStream(inputStream, cryptoTransform, CryptoStreamMode.Read))
				{
					using (var outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write))
					{
						cryptoStream.CopyTo(outputStream);
					}
				}
			}
		}
		private static byte[] ReadFully(Stream input)
		{
			// Copies up to 16384 bytes per read until Read returns 0, so the output grows to the
			// full decrypted length whatever the stream size.
			byte[] buffer = new byte[16384];
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int count;
				while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					memoryStream.Write(buffer, 0, count);
				}
				return memoryStream.ToArray();
			}
		}
		public static byte[] DecryptFile(string inputFilename, string key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Convert.FromBase64String(key);
			des.IV = Convert.FromBase64String(key);
			using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
			{
				ICryptoTransform cryptoTransform = des.CreateDecryptor();
				using (var cryptoStream = new CryptoStream(inputStream, cryptoTransform, CryptoStreamMode.Read))
				{
					return ReadFully(cryptoStream);
				}
			}
		}
		/// <summary>
		/// Decrypts an in-memory buffer, as used for downloaded assemblies, with the same key-as-IV
		/// setup.
		/// </summary>
		public static byte[] DecryptFile(byte[] file, string key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = Convert.FromBase64String(key);
			des.IV = Convert.FromBase64String(key);
			using (var memoryStream = new MemoryStream(file))
			{
				ICryptoTransform cryptoTransform = des.CreateDecryptor();
				using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
				{
					return ReadFully(cryptoStream);
				}
			}
		}
	}
}
