/*
 * Tests the start-up pieces: the Paradox feed read over HTTP, plugin compilation and mod
 * discovery, encrypted assemblies loaded from disk and from URLs, and BootStrapper's Boot and
 * RunTools. LocalServer answers requests on a random loopback port from a path-to-bytes function,
 * so HTTP code runs without a network. Compile writes one source into its own folder under a
 * TempDir and builds it against the assembly that holds ITestMod. Any compile error fails the test
 * with the compiler output as the message. Tests that touch settings or logs first point
 * DataLocation.localApplicationData at a temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using ColossalFramework.HTTP;
using ColossalFramework.HTTP.Paradox;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.Security;
using UnityEngine;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>
	/// The compiled mods implement this interface and name it by its full name; GetImplementations
	/// is asked for its implementors.
	/// </summary>
	public interface ITestMod
	{
		string Name { get; }
	}

	/// <summary>
	/// Serves fixed bodies by path on a loopback port until disposed.
	/// </summary>
	public sealed class LocalServer : IDisposable
	{
		readonly HttpListener m_Listener = new HttpListener();
		public readonly string prefix;

		public LocalServer(Func<string, byte[]> serve)
		{
			// Next(20000) gives 0 to 19999, so the port lies between 20000 and 39999.
			int port = 20000 + new System.Random().Next(20000);
			prefix = "http://127.0.0.1:" + port + "/";
			m_Listener.Prefixes.Add(prefix);
			m_Listener.Start();
			// A background thread serves one request at a time while the test thread sends them;
			// as a background thread it does not keep the process alive.
			new Thread(() =>
			{
				while (m_Listener.IsListening)
				{
					HttpListenerContext context;
					// GetContext throws once Dispose stops the listener, and the thread then ends.
					try { context = m_Listener.GetContext(); } catch (Exception) { return; }
					byte[] body = serve(context.Request.Url.AbsolutePath);
					// A null body from serve becomes a 404 with an empty body; any other body is
					// sent with status 200.
					context.Response.StatusCode = body != null ? 200 : 404;
					body = body ?? new byte[0];
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			m_Listener.Stop();
		}
	}

	public class StartTests
	{
		static string Compile(TempDir dir, string name, string source)
		{
			// Each source gets its own <name>_src folder, so the folder holds only this source.
			string folder = dir[name + "_src"];
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, name + ".cs"), source);
			string dll = dir[name + ".dll"];
			// The third argument is the test assembly's own file, so the sources can implement
			// ITestMod.
			var results = PluginManager.CompileSourceInFolder(folder, dll, typeof(ITestMod).Assembly.Location);
			Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
			return dll;
		}

		static Feed FetchFeed(string body)
		{
			// The server returns the same body for every path. Feed is built after Send and before
			// the server stops, so Send must finish the exchange before it returns.
			using (var server = new LocalServer(path => Encoding.UTF8.GetBytes(body)))
			{
				var request = new Request("get", server.prefix + "feed");
				request.Send();
				return new Feed(request);
			}
		}

		[Fact]
		public void Feed_ReadsEntriesFromALocalServer()
		{
			// Three timestamp forms are accepted: T as separator, a space with a trailing Z, and
			// no seconds, where seconds become 0.
			Feed feed = FetchFeed("{\"result\":\"OK\",\"entries\":[" +
				"{\"title\":\"One\",\"url\":\"http://a\",\"img\":\"http://a.png\",\"steam-appid\":255710,\"in-game-store-offer\":3,\"timestamp\":\"2020-01-02T03:04:05\"}," +
				"{\"title\":\"Two\",\"steam-appid\":1,\"timestamp\":\"2020-01-02 03:04:05Z\"}," +
				"{\"title\":\"Three\",\"steam-appid\":2,\"timestamp\":\"2020-01-02T03:04\"}]}");
			Assert.True(feed.ready);
			Assert.Equal(3, feed.Count);
			Assert.Equal("One", feed[0].title);
			Assert.Equal("http://a", feed[0].url);
			Assert.Equal("http://a.png", feed[0].imageURL);
			// steam-appid is read as an unsigned id, and in-game-store-offer as an int.
			Assert.Equal(255710u, feed[0].steamAppID);
			Assert.Equal(3, feed[0].ingameStoreOffer);
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), feed[0].timestamp);
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), feed[1].timestamp);
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 0), feed[2].timestamp);

			// Each of these leaves the feed not ready: a result other than OK, an entry with a
			// negative steam-appid, or a null request. The bad entry also leaves result empty.
			Assert.False(FetchFeed("{\"result\":\"FAIL\",\"entries\":[]}").ready);
			Feed bad = FetchFeed("{\"result\":\"OK\",\"entries\":[{\"title\":\"x\",\"steam-appid\":-1,\"timestamp\":\"2020-01-02T03:04:05\"}]}");
			Assert.False(bad.ready);
			Assert.Equal(string.Empty, bad.result);
			Assert.False(new Feed((Request)null).ready);
		}

		[Fact]
		public void Plugins_CompileLoadEnabledModsAndReportErrors()
		{
			using (var dir = new TempDir())
			{
				// Mod settings and the boot log's data path go under this temporary folder.
				DataLocation.localApplicationData = dir.path;
				// The EnabledMod source also holds NeedsArgs, which has no parameterless
				// constructor; only "enabled" comes back, so such a type yields no instance.
				string enabled = Compile(dir, "EnabledMod", "public class EnabledMod : ColossalFramework.Tests.ITestMod { public string Name { get { return \"enabled\"; } } }" +
					" public class NeedsArgs : ColossalFramework.Tests.ITestMod { public NeedsArgs(int n) { } public string Name { get { return null; } } }");
				string disabled = Compile(dir, "DisabledMod", "public class DisabledMod : ColossalFramework.Tests.ITestMod { public string Name { get { return \"disabled\"; } } }");

				string broken = dir["Broken_src"];
				Directory.CreateDirectory(broken);
				File.WriteAllText(Path.Combine(broken, "Broken.cs"), "public class Broken\n{\n\tint x = ;\n}\n");
				var failed = PluginManager.CompileSourceInFolder(broken, dir["Broken.dll"]);
				Assert.True(failed.Errors.HasErrors);
				Assert.NotEqual(0, failed.NativeCompilerReturnValue);
				Assert.Equal(3, failed.Errors[0].Line);
				Assert.EndsWith("Broken.cs", failed.Errors[0].FileName);
				Assert.StartsWith("CS", failed.Errors[0].ErrorNumber);
				Assert.NotEmpty(failed.Output);
				Assert.False(File.Exists(dir["Broken.dll"]));

				// Settings must exist before a SavedBool on the mods file is written. Only
				// EnabledMod is set true, and only it is returned.
				PluginManager.EnsureSettings();
				new SavedBool("EnabledMod", PluginManager.kModsSettingsFile, false).value = true;
				// Searches both dlls for types that implement ITestMod and returns instances from
				// the enabled mods only.
				ArrayList mods = PluginManager.GetImplementations(new[] { enabled, disabled }, typeof(ITestMod));
				Assert.Equal(new[] { "enabled" }, mods.Cast<ITestMod>().Select(m => m.Name).ToArray());
			}
		}

		[Fact]
		public void EncryptedAssemblies_EncryptLoadAndLoadFromURL()
		{
			using (var dir = new TempDir())
			{
				string dll = Compile(dir, "Secret", "public class Secret : ColossalFramework.Tests.ITestMod { public string Name { get { return \"secret\"; } } }");
				string key = EncryptedAssemblyUtils.GenerateKey();
				// A separate copy, because Load clears the key string it is given in place, as the
				// assertion after Load shows.
				string keyCopy = new string(key.ToCharArray());
				EncryptedAssemblyUtils.Encrypt(dll, dir["Secret.enc"], key);
				// The encrypted file must differ from the plain dll.
				Assert.NotEqual(File.ReadAllBytes(dll), File.ReadAllBytes(dir["Secret.enc"]));

				var loaded = new System.Collections.Generic.List<Assembly>();
				EncryptedAssemblyUtils.AssemblyLoadedHandler onLoaded = a => loaded.Add(a);
				// The handler is removed in the finally, so later loads do not add to this list.
				EncryptedAssemblyUtils.eventAssemblyLoaded += onLoaded;
				try
				{
					Assembly assembly = EncryptedAssemblyUtils.Load(dir["Secret.enc"], key);
					Assert.NotNull(assembly.GetType("Secret"));
					Assert.All(key, c => Assert.Equal('\0', c));
					Assert.Same(assembly, loaded.Single());

					// A file that is no URL is not downloaded, whatever the key.
					EncryptedAssemblyUtils.LoadFromURL(dir["Secret.enc"], "https://127.0.0.1/key");
					Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Download");
					byte[] encrypted = File.ReadAllBytes(dir["Secret.enc"]);
					// The server hands out the encrypted file, the key text from keyCopy (key is
					// now all '\0') and the plain dll; any other path gets a 404.
					using (var server = new LocalServer(path => path == "/mod.enc" ? encrypted : path == "/key" ? Encoding.UTF8.GetBytes(keyCopy) : path == "/mod.dll" ? File.ReadAllBytes(dll) : null))
					{
						EncryptedAssemblyUtils.LoadFromURL(server.prefix + "mod.enc", server.prefix + "key");
						// With no key, only https is trusted to deliver code.
						EncryptedAssemblyUtils.LoadFromURL(server.prefix + "mod.dll", null);
						// Downloads run on GameObjects named Download and advance with player
						// frames. The loop runs frames until none is left, for at most 1000 rounds
						// of one frame and 10 ms.
						for (int i = 0; i < 1000 && UnityEngine.Object.FindObjectsOfType<GameObject>().Any(g => g.name == "Download"); i++)
						{
							PlayerLoop.RunFrame();
							Thread.Sleep(10);
						}
					}
					// Two loads: the first Load and the encrypted download. The plain http dll
					// requested with no key adds none.
					Assert.Equal(2, loaded.Count);
					Assert.All(loaded, a => Assert.NotNull(a.GetType("Secret")));
					Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Download");
				}
				finally
				{
					EncryptedAssemblyUtils.eventAssemblyLoaded -= onLoaded;
				}
			}
		}
	}

	public class BootTests : IClassFixture<PlayerFixture>
	{
		[Fact]
		public void Boot_RegistersSettingsStartsHelpersAndCreatesThePackageManager()
		{
			using (var dir = new TempDir())
			using (var log = new LogCapture())
			using (var ui = new ViewScope("Boot"))
			{
				DataLocation.localApplicationData = dir.path;
				// All channels are off before Boot, so the channels Boot is given, CommandLine and
				// Core, are the ones that reach the log.
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.None);
				// An empty handler, used only to be found afterwards in the domain's
				// UnhandledException list.
				UnhandledExceptionEventHandler handler = (sender, e) => { };
				// Another test may have made the package manager already: Boot must make its own.
				if (Singleton<PackageManager>.exists)
					UnityEngine.Object.DestroyImmediate(Singleton<PackageManager>.instance.gameObject);
				// The last argument turns verbose logging on, as the assertion on verbose
				// confirms.
				BootStrapper.Boot(handler, InternalLogChannel.CommandLine | InternalLogChannel.Core, true);

				Assert.NotNull(GameSettings.FindSettingsFileByName("system"));
				// A task run right after Boot returns its result of 3.
				Assert.Equal(3, new ColossalFramework.Threading.Task<int>(() => 3).Run().result);
				Assert.Contains("[CommandLine] Raw Command Line: " + CommandLine.raw, log.text);
				Assert.Contains("[Core] Local application data: " + dir.path, log.text);
				Assert.True(CODebugBase<InternalLogChannel>.verbose);
				Assert.True(Singleton<PackageManager>.exists);
				// Reads AppDomain's non-public UnhandledException delegate by reflection to see
				// that Boot added the handler.
				var hooked = (Delegate)typeof(AppDomain).GetField("UnhandledException", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
				Assert.Contains(handler, hooked.GetInvocationList());
				// Restores the logging state that later tests share.
				CODebugBase<InternalLogChannel>.verbose = false;
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.All);
				Application.Quit();
				// Quitting the application also shuts the view down.
				Assert.True(ui.view.isShuttingDown);
			}
		}

		[Fact]
		public void RunTools_UnknownToolOrGameMode()
		{
			using (var log = new LogCapture())
			{
				// An unknown option returns false and logs the game-mode message. -t with an
				// unknown type returns true, logs that the applet is missing and requests quit.
				Assert.False(BootStrapper.RunTools(new[] { "-x" }));
				Assert.Contains("Game mode", log.text);
				Assert.True(BootStrapper.RunTools(new[] { "-t", "No.Such.Type", "-i", "in" }));
				Assert.Contains("Applet not found...", log.text);
				Assert.True(Application.quitRequested);
			}
		}
	}
}
