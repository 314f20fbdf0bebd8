/*
 * Static helpers for unique strings, ordered enum lookups, quoting text, and opening files,
 * folders and web addresses with the operating system. The enum methods read each value's index,
 * category and name through the Index, Category and Name calls, and leave out values whose index
 * is -1. The file-browser methods build a command per platform, take the program to run from a
 * SavedString setting, and log failures with Debug.LogError instead of throwing.
 */
namespace ColossalFramework {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using UnityEngine;
	using System.Diagnostics;
	using System.Reflection;

	using Debug = UnityEngine.Debug;

	using ColossalFramework.Threading;

	public static class Utils {

		#region Generate unique string

		/// <summary>
		/// A helper method to generated unique string. Internally uses Guid based methods.
		/// </summary>
		public static string GenerateUniqueString() {
			// Guid.ToString() gives the 36-character hyphenated form.
			return Guid.NewGuid().ToString();
		}
		public static string GenerateUniqueString(string baseStr) {
			// Yields baseStr, a hyphen, then the Guid text; a null baseStr gives a string starting
			// with the hyphen.
			return $"{baseStr}-{GenerateUniqueString()}";
		}

		#endregion

		#region Enum Helper
		/// <summary>
		/// Compares categories with the current culture, ignoring case.
		/// </summary>
		public static T[] GetOrderedEnumValues<T>(string searchCategory) where T : struct, IConvertible {
			return GetOrderedEnumValues<T>(searchCategory, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Keeps values that have an index for searchCategory and whose category equals
		/// searchCategory under options. Since each kept category matches searchCategory, the order
		/// comes mainly from index: with A at index 2, B at 0 and C at -1, the result is [B, A].
		/// </summary>
		public static T[] GetOrderedEnumValues<T>(string searchCategory, StringComparison options) where T : struct, IConvertible {
			List<PositionData<T>> positionList = new List<PositionData<T>>();

			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				int i = enumValue.Index(searchCategory);
				if (i != -1) {
					string category = enumValue.Category(searchCategory);
					if (string.Compare(category, searchCategory, options) == 0) {
						string name = enumValue.Name(searchCategory);
						positionList.Add(new PositionData<T>() { index = i, enumName = name, enumCategory = category, enumValue = enumValue });
					}
				}
			}

			// OrderBy and ThenBy are stable, so values with equal category and index keep their
			// Enum.GetValues order.
			T[] values = positionList.OrderBy(d => d.enumCategory).
				 ThenBy(d => d.index).
				 Select(d => d.enumValue).
				 ToArray();
			return values;
		}

		public static string[] GetOrderedEnumNames<T>(string searchCategory) where T : struct, IConvertible {
			return GetOrderedEnumNames<T>(searchCategory, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Same filter and order as GetOrderedEnumValues, but returns each value's Name for
		/// searchCategory.
		/// </summary>
		public static string[] GetOrderedEnumNames<T>(string searchCategory, StringComparison options) where T : struct, IConvertible {
			List<PositionData<T>> positionList = new List<PositionData<T>>();

			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				int i = enumValue.Index(searchCategory);
				if (i != -1) {
					string category = enumValue.Category(searchCategory);
					if (string.Compare(category, searchCategory, options) == 0) {
						string name = enumValue.Name(searchCategory);
						positionList.Add(new PositionData<T>() { index = i, enumName = name, enumCategory = category, enumValue = enumValue });
					}
				}
			}

			var names = positionList.OrderBy(d => d.enumCategory).
				 ThenBy(d => d.index).
				 Select(d => d.enumName).
				 ToArray();
			return names;
		}

		public static PositionData<T>[] GetOrderedEnumData<T>(string searchCategory) where T : struct, IConvertible {
			return GetOrderedEnumData<T>(searchCategory, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Returns the whole records, so callers get index, name, category and value together in
		/// the same order.
		/// </summary>
		public static PositionData<T>[] GetOrderedEnumData<T>(string searchCategory, StringComparison options) where T : struct, IConvertible {
			List<PositionData<T>> positionList = new List<PositionData<T>>();

			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				int i = enumValue.Index(searchCategory);
				if (i != -1) {
					string category = enumValue.Category(searchCategory);
					if (string.Compare(category, searchCategory, options) == 0) {
						string name = enumValue.Name(searchCategory);
						positionList.Add(new PositionData<T>() { index = i, enumName = name, enumCategory = category, enumValue = enumValue });
					}
				}
			}

			return positionList.OrderBy(d => d.enumCategory).
				 ThenBy(d => d.index).
				 ToArray();
		}

		/// <summary>
		/// Without a category, every value whose index is not -1 is kept and sorted by index alone;
		/// the category is read but plays no part in the order.
		/// </summary>
		public static T[] GetOrderedEnumValues<T>() where T : struct, IConvertible {
			List<PositionData<T>> positionList = new List<PositionData<T>>();

			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				int i = enumValue.Index();
				if (i != -1) {
					string category = enumValue.Category();
					string name = enumValue.Name();
					positionList.Add(new PositionData<T>() { index = i, enumName = name, enumCategory = category, enumValue = enumValue });
				}
			}

			T[] values = positionList.OrderBy(d => d.index).
				 Select(d => d.enumValue).
				 ToArray();
			return values;
		}

		public static string[] GetOrderedEnumNames<T>() where T : struct, IConvertible {
			List<PositionData<T>> positionList = new List<PositionData<T>>();

			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				int i = enumValue.Index();
				if (i != -1) {
					string category = enumValue.Category();
					string name = enumValue.Name();
					positionList.Add(new PositionData<T>() { index = i, enumName = name, enumCategory = category, enumValue = enumValue });
				}
			}

			string[] names = positionList.OrderBy(d => d.index).
				 Select(d => d.enumName).
				 ToArray();
			return names;
		}

		public static PositionData<T>[] GetOrderedEnumData<T>() where T : struct, IConvertible {
			List<PositionData<T>> positionList = new List<PositionData<T>>();

			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				int i = enumValue.Index();
				if (i != -1) {
					string name = enumValue.Name();
					// enumCategory is not set here, so it stays null in the returned records,
					// unlike the category overload.
					positionList.Add(new PositionData<T>() { index = i, enumName = name, enumValue = enumValue });
				}
			}

			return positionList.OrderBy(d => d.index).
				 ToArray();
		}

		/// <summary>
		/// A null category is passed to Index.
		/// </summary>
		public static int GetEnumIndexByValue<T>(T value) where T : struct, IConvertible {
			return GetEnumIndexByValue<T>(value, null);
		}

		public static int GetEnumIndexByValue<T>(T value, string searchCategory) where T : struct, IConvertible {
			return value.Index(searchCategory);
		}

		public static T GetEnumByName<T>(string value) where T : struct, IConvertible {
			return GetEnumByName<T>(value, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Compares against Name() read without a category and returns the first match in
		/// Enum.GetValues order; when nothing matches it throws InvalidFilterCriteriaException.
		/// </summary>
		public static T GetEnumByName<T>(string value, StringComparison options) where T : struct, IConvertible {
			foreach (T enumValue in System.Enum.GetValues(typeof(T))) {
				string name = enumValue.Name();
				if (string.Compare(name, value, options) == 0) {
					return enumValue;
				}
			}
			throw new System.Reflection.InvalidFilterCriteriaException();
		}

		public static string GetNameByValue<T>(T value) where T : struct, IConvertible {
			return GetNameByValue<T>(value, null);
		}

		public static string GetNameByValue<T>(T value, string searchCategory) where T : struct, IConvertible {
			return value.Name(searchCategory);
		}

		#endregion

		#region String Utils
		public static string SurroundWithDoubleQuotes(string text) {
			return SurroundWith(text, "\"");
		}

		/// <summary>
		/// ends goes on both sides, so SurroundWith("a b", "\"") gives "\"a b\"".
		/// </summary>
		public static string SurroundWith(string text, string ends) {
			return ends + text + ends;
		}
		#endregion

		#region Platform utils

		/// <summary>
		/// Backslashes become slashes. A path that is not an existing directory gets -R, which
		/// makes open reveal the item in its folder. The program comes from the OSX.OpenInBrowser
		/// setting, whose default is open.
		/// </summary>
		public static void OpenInMacFileBrowser(string path) {
			SavedString openInBrowserPath = new SavedString("OSX.OpenInBrowser", "system", "open");
			try {
				string realPath = path.Replace("\\", "/");
				string param = string.Empty;
				if (!System.IO.Directory.Exists(realPath))
					param = "-R ";

				realPath = SurroundWithDoubleQuotes(realPath);
				Process.Start(openInBrowserPath, param + realPath);
			} catch (Exception e) {
				// For a Win32Exception, the error code is turned into text through the nonpublic
				// static W32ErrorMessage, found by reflection; if that method is absent, the
				// number itself is logged. The other platform methods log the same way.
				var win32Exception = e as Win32Exception;
				var method = typeof(Win32Exception).GetMethod("W32ErrorMessage", BindingFlags.Static | BindingFlags.NonPublic);
				if (win32Exception != null)
					Debug.LogError(string.Format("Error running {0}: {1} ({2})", openInBrowserPath, e.Message, method != null ? (method.Invoke(null, new object[] { win32Exception.NativeErrorCode })) : win32Exception.NativeErrorCode.ToString()));
				else
					Debug.LogError(string.Format("Error running {0}: {1}", openInBrowserPath, e.Message));
			}
		}

		public static void OpenInWinFileBrowser(string path) {
			OpenInWinFileBrowser(path, true);
		}

		/// <summary>
		/// Slashes become backslashes. An existing directory gets /root, only when makeRoot is set,
		/// and anything else gets /select, so the item is highlighted. For example,
		/// "C:/Games/save.crp" gives the arguments /select,"C:\Games\save.crp".
		/// </summary>
		public static void OpenInWinFileBrowser(string path, bool makeRoot) {
			SavedString openInBrowserPath = new SavedString("Windows.OpenInBrowser", "system", "explorer.exe");
			try {
				string realPath = path.Replace("/", "\\");
				string param = string.Empty;
				if (System.IO.Directory.Exists(realPath)) {
					if (makeRoot) param = "/root,";
				} else
					param = "/select,";

				realPath = SurroundWithDoubleQuotes(realPath);

				Process proc = new Process();
				proc.StartInfo.FileName = openInBrowserPath;
				proc.StartInfo.Arguments = param + realPath;
				// proc.Start runs inside the action handed to the task distributor, not on this
				// line.
				ThreadHelper.taskDistributor.Dispatch(() => { proc.Start(); });
			} catch (Exception e) {
				var win32Exception = e as Win32Exception;
				var method = typeof(Win32Exception).GetMethod("W32ErrorMessage", BindingFlags.Static | BindingFlags.NonPublic);
				if (win32Exception != null)
					Debug.LogError(string.Format("Error running {0}: {1} ({2})", openInBrowserPath, e.Message, method != null ? (method.Invoke(null, new object[] { win32Exception.NativeErrorCode })) : win32Exception.NativeErrorCode.ToString()));
				else
					Debug.LogError(string.Format("Error running {0}: {1}", openInBrowserPath, e.Message));
			}
		}

		public static void OpenInLinuxFileBrowser(string path) {
			SavedString openInBrowserPath = new SavedString("Linux.OpenInBrowser", "system", "xdg-open");
			try {
				string realPath = path.Replace("\\", "/");
				// Double quote, $ and backtick are escaped for the inner double-quoted path. A
				// single quote becomes '\'' because the whole script sits inside a single-quoted
				// -c argument, so /home/a'b becomes /home/a'\''b.
				string quotedPath = realPath.Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`").Replace("'", "'\\''");
				// The script's first lines set environment variables, with PATH and
				// LD_LIBRARY_PATH taken from SYSTEM_PATH and SYSTEM_LD_LIBRARY_PATH. It then runs
				// the configured program, default xdg-open, on the quoted path.
				string param = "-c 'STEAM_RUNTIME=0\nLD_LIBRARY_PATH=\"$SYSTEM_LD_LIBRARY_PATH\"\nPATH=\"$SYSTEM_PATH\"\n" + (string)openInBrowserPath + " \"" + quotedPath + "\"'";

				Process.Start("/bin/sh", param);
			} catch (Exception e) {
				var win32Exception = e as Win32Exception;
				var method = typeof(Win32Exception).GetMethod("W32ErrorMessage", BindingFlags.Static | BindingFlags.NonPublic);
				if (win32Exception != null)
					Debug.LogError(string.Format("Error running {0}: {1} ({2})", openInBrowserPath, e.Message, method != null ? (method.Invoke(null, new object[] { win32Exception.NativeErrorCode })) : win32Exception.NativeErrorCode.ToString()));
				else
					Debug.LogError(string.Format("Error running {0}: {1}", openInBrowserPath, e.Message));
			}
		}

		/// <summary>
		/// Platforms not listed, the Linux editor among them, fall through and nothing opens.
		/// </summary>
		public static void OpenInFileBrowser(string path) {

			switch (Application.platform) {
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					OpenInWinFileBrowser(path);
					break;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					OpenInMacFileBrowser(path);
					break;
				case RuntimePlatform.LinuxPlayer:
					OpenInLinuxFileBrowser(path);
					break;
			}
		}

		/// <summary>
		/// Unlike OpenInWinFileBrowser, this always runs explorer.exe rather than a setting, starts
		/// it directly without the task distributor, and checks for a directory with the
		/// unconverted path.
		/// </summary>
		public static void EditorOpenInWinFileBrowser(string path, bool makeRoot) {
			try {
				string realPath = path.Replace("/", "\\");
				realPath = Utils.SurroundWithDoubleQuotes(realPath);
				string param = string.Empty;
				if (System.IO.Directory.Exists(path))
				{
					if(makeRoot) param = "/root,";
				}
				else
				{
					param = "/select,";
				}
				Process.Start("explorer.exe", param + realPath);
			} catch (Exception e) {
				var win32Exception = e as Win32Exception;
				var method = typeof(Win32Exception).GetMethod("W32ErrorMessage", BindingFlags.Static | BindingFlags.NonPublic);
				if (win32Exception != null)
					Debug.LogError(string.Format("Error running {0}: {1} ({2})", "explorer.exe", e.Message, method != null ? (method.Invoke(null, new object[] { win32Exception.NativeErrorCode })) : win32Exception.NativeErrorCode.ToString()));
				else
					Debug.LogError(string.Format("Error running {0}: {1}", "explorer.exe", e.Message));
			}
		}
		
		/// <summary>
		/// The platform is read here, before dispatch, and the action uses that captured value.
		/// </summary>
		public static void OpenUrlThreaded(string url) {
			var rtp = Application.platform;

			ThreadHelper.taskDistributor.Dispatch(() => {
				try {
					// The url is first handed to Process.Start as it is; on any failure, a
					// platform-specific command is tried instead.
					Process.Start(url);
				} catch {
					if (rtp == RuntimePlatform.WindowsPlayer || rtp == RuntimePlatform.WindowsEditor) {
						// see https://github.com/dotnet/corefx/issues/10361
						url = url.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>").Replace("\"", "^\"");
						Process.Start(new ProcessStartInfo("cmd", $"/c start {url}") { CreateNoWindow = true });
					} else if (rtp == RuntimePlatform.LinuxPlayer || rtp == RuntimePlatform.LinuxEditor) {
						Process.Start("xdg-open", url);
					} else if (rtp == RuntimePlatform.OSXEditor || rtp == RuntimePlatform.OSXPlayer) {
						Process.Start("open", url);
					} else {
						// On other platforms the original exception is rethrown inside the
						// dispatched action.
						throw;
					}
				}
			});
		}
		#endregion
	}

}
