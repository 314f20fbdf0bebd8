/*
 * Starts the framework and, when the command line names a tool, runs that tool instead of the
 * game. RunTools reads the -t/--tool option. ExecuteTool finds the named type and public method by
 * reflection across the loaded assemblies, boots the framework and invokes the method. The process
 * is told to quit afterwards. Boot sets up settings, the thread helper, log channels, the
 * unhandled-exception hook and the platform session, in that order.
 */
using UnityEngine;

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using NDesk.Options;
using ColossalFramework.PlatformServices;

namespace ColossalFramework {
	public class CursorInfo : ScriptableObject {
		public Texture2D m_texture;
		public Vector2 m_hotspot;
	}

	public static class BootStrapper
	{
		[DllImport("TellaRel", EntryPoint = "Preload")]
		public static extern void Preload();

		/// <summary>
		/// Defaults: every log channel, no verbose output, and the framework's own
		/// unhandled-exception logger, chosen by the null handler.
		/// </summary>
		public static void Boot() {
			BootStrapper.Boot(null, InternalLogChannel.All, false);
		}

		public static void Boot(InternalLogChannel channels, bool verbose) {
			BootStrapper.Boot(null, channels, verbose);
		}

		/// <summary>
		/// Console sink for tool mode outside the editor: warnings print yellow, errors red, and
		/// everything else, exceptions and asserts included, white; the stack trace is not printed.
		/// </summary>
		private static void HandleLog(string message, string stackTrace, LogType type) {
			if(type == LogType.Warning)
				Console.ForegroundColor = ConsoleColor.Yellow;
			else if(type == LogType.Error)
				Console.ForegroundColor = ConsoleColor.Red;
			else
				Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine(message);
		}

		/// <summary>
		/// Splits at the last dot, so "Tools.Packer.Run" gives type "Tools.Packer" and method
		/// "Run"; with no dot both outs are empty and it returns false.
		/// </summary>
		private static bool GetDesc(string methodDesc, out string typeName, out string methodName) {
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

		/// <summary>
		/// Needs the full type name and returns the first match in the domain's assembly order, or
		/// null.
		/// </summary>
		private static Type GetTypeFromAnyAssembly(string typeName) {
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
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
					// Only public methods are found; an overloaded name makes GetMethod throw,
					// which reaches the catch in RunTools.
					MethodInfo method = type.GetMethod(methodName);
					if(method != null) {
						if(!Application.isEditor) {
							ConsoleWindow consoleWindow = new ConsoleWindow();
							consoleWindow.Initialize();
							consoleWindow.SetTitle("Game Tool");
							Application.logMessageReceived += HandleLog;
						}

						Debug.Log("");
						try {
							BootStrapper.Boot();
							// The whole argument array, tool option included, is the single
							// parameter, so the target must be static and take one string[].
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

		public static bool RunTools(string[] arguments) {
			// A null or empty array falls back to the process's own command line.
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
						// ExecuteTool's result is ignored: a tool that was found, failed or
						// missing ends in a quit and a true return.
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
				// A parse failure also counts as handled, so Main exits instead of starting the
				// game.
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
			if(!ColossalFramework.PlatformServices.PlatformService.IsForceQuitting())
				Singleton<ColossalFramework.Packaging.PackageManager>.Ensure();
		}
	}
}
