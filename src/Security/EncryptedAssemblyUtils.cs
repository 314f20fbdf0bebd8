/*
 * Loads assemblies into the running domain from a local file or a web download, optionally
 * decrypting them first with a Base64 key through Encryption, and raises eventAssemblyLoaded with
 * each loaded assembly. Downloads run as a coroutine on a throwaway GameObject, which is destroyed
 * when the coroutine ends or a request fails. After decrypting, the key string's own memory is
 * zeroed, so a key passed in cannot be reused afterwards.
 */
using System.Reflection;
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ColossalFramework.Security
{
	/// <summary>
	/// Empty component that exists only so a new GameObject can host StartCoroutine.
	/// </summary>
	class DummyMono : MonoBehaviour
	{
	}

	public class EncryptedAssemblyUtils
	{
		public delegate void AssemblyLoadedHandler(Assembly assembly);
		public static event EncryptedAssemblyUtils.AssemblyLoadedHandler eventAssemblyLoaded;

		public static string GenerateKey()
		{
			return Encryption.GenerateKey();
		}

		/// <summary>
		/// Returns the key used, generated when none is given, since the caller needs it to decrypt
		/// later.
		/// </summary>
		public static string Encrypt(string inputFilename, string outputFilename, string key = null)
		{
			if (key == null)
			{
				key = Encryption.GenerateKey();
			}

			Encryption.EncryptFile(inputFilename, outputFilename, key);

			return key;
		}

		private static IEnumerator LoadFromURL(string url, string keyurl, GameObject coroutineHandler)
		{
			var www = new WWW(url);

			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				if (!string.IsNullOrEmpty(keyurl))
				{
					var wwwKey = new WWW(keyurl);

					yield return wwwKey;

					if (string.IsNullOrEmpty(wwwKey.error))
					{
						string keytext = wwwKey.text;

						// Pinned so its address stays fixed while ZeroMemory writes over it;
						// Length * 2 covers the UTF-16 chars, e.g. a 12-char key is 24 bytes.
						var handle = GCHandle.Alloc(keytext, GCHandleType.Pinned);

						byte[] decryptedAssemblyBuf;
						try
						{
							decryptedAssemblyBuf = Encryption.DecryptFile(www.bytes, keytext);
						}
						finally
						{
							Encryption.ZeroMemory(handle.AddrOfPinnedObject(), keytext.Length * 2);
							handle.Free();
						}

						var assembly = Assembly.Load(decryptedAssemblyBuf);

						if (eventAssemblyLoaded != null)
						{
							eventAssemblyLoaded(assembly);
						}
					}
					else
					{
						// A failed key download destroys the helper at once and ends the coroutine
						// without loading anything.
						UnityEngine.Object.DestroyImmediate(coroutineHandler);
						yield break;
					}

				}
				else
				{
					var assembly = Assembly.Load(www.bytes);

					if (eventAssemblyLoaded != null)
					{
						eventAssemblyLoaded(assembly);
					}
				}

				UnityEngine.Object.Destroy(coroutineHandler);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(coroutineHandler);
			}
		}

		/// <summary>
		/// Here key is the URL of the key text, not the key itself; any other key makes the call do
		/// nothing, e.g. https input with key "abc" starts no download.
		/// </summary>
		public static void LoadFromURL(string inputFilename, string key)
		{
			// An assembly that comes with no key is loaded only over https, where the transport vouches for its bytes.
			if ((inputFilename.StartsWith("https://") || (inputFilename.StartsWith("http://") && !string.IsNullOrEmpty(key))) && (string.IsNullOrEmpty(key) || key.StartsWith("http://") || key.StartsWith("https://")))
			{
				GameObject myObject = new GameObject("Download", typeof(DummyMono));
				DummyMono mono = myObject.GetComponent<DummyMono>();
				mono.StartCoroutine(LoadFromURL(inputFilename, key, myObject));
			}
		}

		public static Assembly Load(string inputFilename, string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				var handle = GCHandle.Alloc(key, GCHandleType.Pinned);

				byte[] decryptedAssemblyBuf;
				try
				{
					decryptedAssemblyBuf = Encryption.DecryptFile(inputFilename, key);
				}
				finally
				{
					Encryption.ZeroMemory(handle.AddrOfPinnedObject(), key.Length * 2);
					handle.Free();
				}

				var assembly = Assembly.Load(decryptedAssemblyBuf);

				if (eventAssemblyLoaded != null)
				{
					eventAssemblyLoaded(assembly);
				}

				return assembly;
			}
			else
			{
				byte[] assemblyBuf = File.ReadAllBytes(inputFilename);

				var assembly = Assembly.Load(assemblyBuf);

				if (eventAssemblyLoaded != null)
				{
					eventAssemblyLoaded(assembly);
				}

				return assembly;
			}
		}
	}
}
