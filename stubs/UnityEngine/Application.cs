// Stand-in for the Unity engine's Application: a Linux player whose data folders lie under the working directory.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string dataPath
		{
			get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); }
		}

		public static string persistentDataPath
		{
			get { return Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"); }
		}

		/// <summary>
		/// Set once Quit has been asked for; the host ends its frame loop then.
		/// </summary>
		public static bool quitRequested { get; private set; }

		/// <summary>Raised as the application quits, after the behaviours have had OnApplicationQuit.</summary>
		public static event System.Action quitting;

		public static void Quit()
		{
			quitRequested = true;
			PlayerLoop.SendQuit();
			System.Action callback = quitting;
			if (callback != null)
				callback();
		}

		/// <summary>False when no handler took the message.</summary>
		internal static bool RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null)
				callback(condition, stackTrace, type);
			return callback != null;
		}
	}
}
