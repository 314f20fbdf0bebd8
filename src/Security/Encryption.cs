using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ColossalFramework.Security
{
	internal static class Encryption
	{
		[DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
		public static extern bool ZeroMemory(IntPtr Destination, int Length);
		public static string GenerateKey()
		{
			DESCryptoServiceProvider des = (DESCryptoServiceProvider)System.Security.Cryptography.DES.Create();
			return Convert.ToBase64String(des.Key);
		}
		public static void EncryptFile(string inputFilename, string outputFilename, string key)
		{
			using (var fileStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
			{
				using (var fileStream2 = new FileStream(outputFilename, FileMode.Create, FileAccess.Write))
				{
					DESCryptoServiceProvider DESCryptoServiceProvider = new DESCryptoServiceProvider();
					DESCryptoServiceProvider.Key = Convert.FromBase64String(key);
					DESCryptoServiceProvider.IV = Convert.FromBase64String(key);
					ICryptoTransform cryptoTransform = DESCryptoServiceProvider.CreateEncryptor();
					using (var cryptoStream = new CryptoStream(fileStream2, cryptoTransform, CryptoStreamMode.Write))
					{
						byte[] array = new byte[fileStream.Length];
						fileStream.Read(array, 0, array.Length);
						cryptoStream.Write(array, 0, array.Length);
					}
				}
			}
		}
		public static void DecryptFile(string inputFilename, string outputFilename, string key)
		{
			DESCryptoServiceProvider DESCryptoServiceProvider = new DESCryptoServiceProvider();
			DESCryptoServiceProvider.Key = Convert.FromBase64String(key);
			DESCryptoServiceProvider.IV = Convert.FromBase64String(key);
			using (var fileStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
			{
				ICryptoTransform cryptoTransform = DESCryptoServiceProvider.CreateDecryptor();
				using (var cryptoStream = new CryptoStream(fileStream, cryptoTransform, CryptoStreamMode.Read))
				{
					using (var fileStream2 = new FileStream(outputFilename, FileMode.Create, FileAccess.Write))
					{
						cryptoStream.CopyTo(fileStream2);
					}
				}
			}
		}
		private static byte[] ReadFully(Stream input)
		{
			byte[] array = new byte[16384];
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int count;
				while ((count = input.Read(array, 0, array.Length)) > 0)
				{
					memoryStream.Write(array, 0, count);
				}
				return memoryStream.ToArray();
			}
		}
		public static byte[] DecryptFile(string inputFilename, string key)
		{
			DESCryptoServiceProvider DESCryptoServiceProvider = new DESCryptoServiceProvider();
			DESCryptoServiceProvider.Key = Convert.FromBase64String(key);
			DESCryptoServiceProvider.IV = Convert.FromBase64String(key);
			using (var fileStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
			{
				ICryptoTransform cryptoTransform = DESCryptoServiceProvider.CreateDecryptor();
				using (var cryptoStream = new CryptoStream(fileStream, cryptoTransform, CryptoStreamMode.Read))
				{
					return ReadFully(cryptoStream);
				}
			}
		}
		public static byte[] DecryptFile(byte[] file, string key)
		{
			DESCryptoServiceProvider DESCryptoServiceProvider = new DESCryptoServiceProvider();
			DESCryptoServiceProvider.Key = Convert.FromBase64String(key);
			DESCryptoServiceProvider.IV = Convert.FromBase64String(key);
			using (var memoryStream = new MemoryStream(file))
			{
				ICryptoTransform cryptoTransform = DESCryptoServiceProvider.CreateDecryptor();
				using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
				{
					return ReadFully(cryptoStream);
				}
			}
		}
	}
}
