using System;
using System.IO;
using System.Security.Cryptography;

namespace ColossalFramework.Security
{
	/// <summary>
	/// Content checksums: the MD5 of the bytes as 32 lower-case hex digits, so equal bytes give equal
	/// checksums wherever they come from.
	/// </summary>
	public static class SecurityHelper
	{
		public static string CalculateChecksum(string path)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var md5 = MD5.Create())
			{
				return ToHex(md5.ComputeHash(stream));
			}
		}

		public static string CalculateChecksum(byte[] data)
		{
			using (var md5 = MD5.Create())
			{
				return ToHex(md5.ComputeHash(data));
			}
		}

		static string ToHex(byte[] hash)
		{
			return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
		}
	}
}
