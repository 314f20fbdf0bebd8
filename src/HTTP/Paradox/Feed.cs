using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using NDesk.Options;
using ColossalFramework.PlatformServices;

namespace ColossalFramework.HTTP.Paradox {
	public class Feed : IEnumerable {
		private const string kResult = "result";
		private const string kEntries = "entries";

		private const string kTitle = "title";
		private const string kURL = "url";
		private const string kImage = "img";
		private const string kSteamAppID = "steam-appid";
		private const string kIngameStoreOffer = "in-game-store-offer";
		private const string kTimestamp = "timestamp";

		private string m_Result;
		private List<Entry> m_Entries;

		/// <summary>
		/// Timestamps must match one of these, e.g. yyyy-MM-ddTHH:mm:ss ("s"), yyyy-MM-dd HH:mm:ssZ
		/// ("u") or the same without seconds.
		/// </summary>
		private static readonly string[] kTimeFormats = new string[] { "s", "u", "yyyy-MM-ddTHH:mm" };

		/// <summary>
		/// A null request or response passes null on, which throws inside the next constructor and
		/// leaves the feed not ready.
		/// </summary>
		public Feed(Request request) : this(request != null && request.response != null ? request.response.Object : null) { }

		/// <summary>
		/// Any failure here (missing or non-list entries, a bad cast, an unparsable timestamp, a
		/// negative steam-appid) drops the whole feed: result becomes empty and ready is false.
		/// </summary>
		public Feed(Hashtable jsonObject) {
			try {
				this.m_Result = Convert.ToString(jsonObject[Feed.kResult]);
				// Entries are only read when result is exactly "OK" (case-sensitive). Otherwise
				// m_Entries stays null, so Count, the indexer and enumeration need ready to be
				// true.
				if(this.ready) {
					ArrayList jsonEntries = (ArrayList)jsonObject[Feed.kEntries];
					this.m_Entries = new List<Entry>(jsonEntries.Count);
					for(int i = 0; i < jsonEntries.Count; i++) {
						Hashtable jsonEntry = (Hashtable)jsonEntries[i];
						Entry entry = new Entry {
							title = Convert.ToString(jsonEntry[Feed.kTitle]),
							url = Convert.ToString(jsonEntry[Feed.kURL]),
							imageURL = Convert.ToString(jsonEntry[Feed.kImage]),
							steamAppID = Convert.ToUInt32(jsonEntry[Feed.kSteamAppID]),
							ingameStoreOffer = Convert.ToInt32(jsonEntry[Feed.kIngameStoreOffer]),
							timestamp = DateTime.ParseExact(Convert.ToString(jsonEntry[Feed.kTimestamp]), kTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)
						};
						this.m_Entries.Add(entry);
					}
				}
			}
			catch(Exception e) {
				CODebugBase<InternalLogChannel>.Error(InternalLogChannel.HTTP, "Reading feed failed because of " + e.GetType() + ": " + e.Message); 
				this.m_Result = string.Empty;
			}
		}

		public bool ready {
			get { return (this.m_Result == "OK"); }
		}

		public string result {
			get { return this.m_Result; }
		}

		public Entry this[int id] {
			get { return this.m_Entries[id]; }
		}

		public int Count {
			get { return this.m_Entries.Count; }
		}

		public IEnumerator GetEnumerator() {
			return this.m_Entries.GetEnumerator();
		}

		public override string ToString() {
			string s = string.Empty;
			foreach(Entry entry in this) s += entry.ToString() + "\n";
			return s;
		}

		public class Entry {
			private string m_Title;
			private string m_URL;
			private string m_ImageURL;
			private uint m_SteamAppid;
			private int m_IngameStoreOffer;
			private DateTime m_Timestamp;

			public string title {
				get { return this.m_Title; }
				internal set { this.m_Title = value; }
			}

			public string url {
				get { return this.m_URL; }
				internal set { this.m_URL = value; }
			}

			public string imageURL {
				get { return this.m_ImageURL; }
				internal set { this.m_ImageURL = value; }
			}

			public uint steamAppID {
				get { return this.m_SteamAppid; }
				internal set { this.m_SteamAppid = value; }
			}

			public int ingameStoreOffer {
				get { return this.m_IngameStoreOffer; }
				internal set { this.m_IngameStoreOffer = value; }
			}

			public DateTime timestamp {
				get { return this.m_Timestamp; }
				internal set { this.m_Timestamp = value; }
			}

			public override string ToString() {
				return this.title + " " + this.url + " " + this.steamAppID + " " + this.ingameStoreOffer + " " + this.timestamp;
			}
		}
	}
}

namespace ColossalFramework {
	public class CursorInfo : ScriptableObject {
		public Texture2D m_texture;
		public Vector2 m_hotspot;
	}

	public static class BootStrapper
	{
		[DllImport("TellaRel", EntryPoint = "Preload")]
		public static extern void Preload();

		public static void Boot() {
			BootStrapper.Boot((UnhandledExceptionEventHandler)null, InternalLogChannel.All, false);
		}

		public static void Boot(InternalLogChannel channels, bool verbose) {
			BootStrapper.Boot((UnhandledExceptionEventHandler)null, channels, verbose);
		}

		private static void HandleLog(string message, string stackTrace, LogType type) {
			// Exceptions and asserts print white, since only Warning and Error get colors.
			if(type == LogType.Warning)
				Console.ForegroundColor = ConsoleColor.Yellow;
			else if(type == LogType.Error)
				Console.ForegroundColor = ConsoleColor.Red;
			else
				Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine(message);
		}

		private static bool GetDesc(string methodDesc, out string typeName, out string methodName) {
			// Splits at the last dot: "A.B.C" gives type "A.B" and method "C". Input with no dot
			// returns false, and a trailing dot leaves an empty method name that ExecuteTool
			// rejects.
			int lastPos = methodDesc.LastIndexOf('.');
			if(lastPos != -1) {
				typeName = methodDesc.Substring(0, lastPos);
				methodName = methodDesc.Substring(lastPos + 1);
				return true;
			}
			else {
				typeName = string.Empty;
				methodName = string.Empty;
				return false;
			}
		}

		private static Type GetTypeFromAnyAssembly(string typeName) {
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			// The first assembly holding the full type name wins.
			foreach(Assembly assembly in assemblies) {
				Type type = assembly.GetType(typeName);
				if(type != null)
					return type;
			}
			return null;
		}

		private static bool ExecuteTool(string methodDesc, string[] arguments) {
			string typeName;
			string methodName;
			if(GetDesc(methodDesc, out typeName, out methodName) && !string.IsNullOrEmpty(typeName) && !string.IsNullOrEmpty(methodName)) {
				Type type = GetTypeFromAnyAssembly(typeName);
				if(type != null) {
					// Only a public method is found. It is invoked as static with the whole
					// argument list, -t option included, as its single string[] parameter.
					MethodInfo method = type.GetMethod(methodName);
					if(method != null) {
						// In the editor, logs stay in the editor console. Elsewhere they go to a
						// console window, colored by level.
						if(!Application.isEditor) {
							ConsoleWindow consoleWindow = new ConsoleWindow();
							consoleWindow.Initialize();
							consoleWindow.SetTitle("Game Tool");
							Application.logMessageReceived += HandleLog;
						}

						Debug.Log("");
						try {
							// Booting inside the try reports boot failures as tool errors.
							BootStrapper.Boot();
							method.Invoke(null, new object[] { arguments });
							return true;
						}
						catch(Exception ex) {
							// The tool's own exception comes wrapped by the invoke.
							if(ex is TargetInvocationException && ex.InnerException != null)
								ex = ex.InnerException;
							Debug.Log("An error occurred. " + ex.GetType() + " " + ex.Message);
							return false;
						}
						finally {
							Debug.Log("");
						}
					}
				}
				else {
					Debug.Log("Applet not found...");
				}
			}
			return false;
		}

		/// <summary>
		/// True means tool mode took over, even on failure, and the game should not start. The app
		/// quits either way.
		/// </summary>
		public static bool RunTools(string[] arguments) {
			if(arguments == null || arguments.Length == 0)
				arguments = CommandLine.arguments;
			string toolMethod = null;

			var p = new OptionSet() {
				{ "t|tool=", "Internal use only", v => toolMethod = v },
			};

			try {
				p.Parse(arguments);
				if(!string.IsNullOrEmpty(toolMethod)) {
					Debug.Log("Tool mode: " + toolMethod);
					try {
						BootStrapper.ExecuteTool(toolMethod, arguments);
					}
					finally {
						Application.Quit();
					}
					return true;
				}
				else {
					Debug.Log("Game mode");
					return false;
				}
			}
			catch(Exception ex) {
				Console.Write("An exception has occurred starting a tool. " + ex.GetType() + " " + ex.Message);
				return true;
			}
		}

		public static void Boot(UnhandledExceptionEventHandler handler, InternalLogChannel channels, bool verbose) {
			GameSettings.AddSettingsFile(new SettingsFile[] {
				new SettingsFile() { systemFileName = "system" }
			});
			ColossalFramework.Threading.ThreadHelper.EnsureHelper();
			CODebugBase<InternalLogChannel>.verbose = verbose;
			CODebugBase<InternalLogChannel>.EnableChannels(channels);
			if(handler == null)
				GlobalAPISettings.RegisterUnhandledExceptionEventHandler();
			else
				GlobalAPISettings.RegisterUnhandledExceptionEventHandler(handler);
			CommandLine.DisplayStatus();
			if(verbose)
				ColossalFramework.IO.DataLocation.DisplayStatus();
			// The platform session opens here and closes when the application quits; a session that
			// fails to open forces a quit.
			if(PlatformService.Initialize(PlatformService.desiredAppID)) {
				PlatformService.achievements.RequestStatus();
				Application.quitting += PlatformService.Release;
			}
			else
				PlatformService.SetQuitState();
			// The package manager is not created while the platform forces a quit.
			if(!ColossalFramework.PlatformServices.PlatformService.IsForceQuitting())
				Singleton<ColossalFramework.Packaging.PackageManager>.Ensure();
		}
	}
}
