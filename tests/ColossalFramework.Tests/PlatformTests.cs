/*
 * Tests the platform service against the native TellaRel library. Each test boots a session with
 * PlayerFixture.Boot, drives PlatformService and its achievements, cloud and overlay members, and
 * checks the results through the service or through the string the library records as its last
 * call. The constructor hands each test its own temporary folder through the TELLAREL_CLOUD
 * environment variable, so cloud writes become files the test can read directly. Dispose ends the
 * session with Application.Quit, clears the variable and deletes the folder. The tests show that a
 * session's event handlers do not carry over into the next session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ColossalFramework.PlatformServices;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>
	/// Does the player's part before any platform test is compiled: registers the internal calls.
	/// </summary>
	public sealed class PlayerFixture
	{
		/// <summary>
		/// Returns an unmanaged ANSI string naming the most recent call the native library
		/// received; read through lastCall.
		/// </summary>
		[DllImport("TellaRel")]
		static extern IntPtr TellaRel_LastCall();

		/// <summary>
		/// xUnit builds one instance for each test class that declares
		/// IClassFixture&lt;PlayerFixture&gt;, before that class's first test, so Preload runs
		/// before any Boot in the class.
		/// </summary>
		public PlayerFixture()
		{
			BootStrapper.Preload();
		}

		/// <summary>The game's start: the session opens with the desired app id.</summary>
		public static void Boot(uint appID)
		{
			// Set before Boot because the session opens with it; the session test reads it back as
			// PlatformService.appID.
			PlatformService.desiredAppID = appID;
			BootStrapper.Boot();
		}

		public static string lastCall
		{
			// Marshals the pointer again on every read, so each read gives whichever call the
			// library saw last.
			get { return Marshal.PtrToStringAnsi(TellaRel_LastCall()); }
		}
	}

	public class PlatformTests : IClassFixture<PlayerFixture>, IDisposable
	{
		/// <summary>
		/// App id for most tests; the store test queries ownership of it, and the store overlay
		/// call echoes it back.
		/// </summary>
		const uint kAppID = 255710;
		/// <summary>
		/// xUnit creates a new PlatformTests for each test, so each test gets a fresh folder and
		/// sees no other test's cloud files.
		/// </summary>
		readonly TempDir m_Cloud = new TempDir();

		public PlatformTests()
		{
			// Must be set before any Boot in the test so that the native side places cloud files
			// in m_Cloud.
			Environment.SetEnvironmentVariable("TELLAREL_CLOUD", m_Cloud.path);
		}

		public void Dispose()
		{
			// Quits first so the session is closed before the variable is cleared and the folder
			// is deleted.
			UnityEngine.Application.Quit();
			Environment.SetEnvironmentVariable("TELLAREL_CLOUD", null);
			m_Cloud.Dispose();
		}

		[Fact]
		public void Session_BootOpensAndQuitCloses()
		{
			// With no session, the service is inactive, and members that need a session throw
			// PlatformServiceNotRunningException.
			Assert.False(PlatformService.active);
			Assert.Throws<PlatformServiceNotRunningException>(() => PlatformService.userID);
			Assert.Throws<PlatformServiceNotRunningException>(() => PlatformService.cloud.Exists("save.crp"));
			int inits = 0;
			PlatformService.eventPlatformServiceInit += () => inits++;
			// User id and persona name come from these variables during Boot; the finally clears
			// them so later tests boot without them.
			Environment.SetEnvironmentVariable("TELLAREL_USER_ID", "76561");
			Environment.SetEnvironmentVariable("TELLAREL_PERSONA_NAME", "Ada");
			try
			{
				PlayerFixture.Boot(346791);
			}
			finally
			{
				Environment.SetEnvironmentVariable("TELLAREL_USER_ID", null);
				Environment.SetEnvironmentVariable("TELLAREL_PERSONA_NAME", null);
			}
			Assert.True(PlatformService.active && PlatformService.loggedOn);
			Assert.Equal(76561UL, PlatformService.userID.AsUInt64);
			Assert.Equal("Ada", PlatformService.personaName);
			Assert.Equal(346791u, PlatformService.appID);
			// Boot does not raise eventPlatformServiceInit itself. RunCallbacks raises it, and
			// only once: the second RunCallbacks leaves the count at 1.
			Assert.Equal(0, inits);
			PlatformService.RunCallbacks();
			PlatformService.RunCallbacks();
			Assert.Equal(1, inits);
			Assert.False(PlatformService.IsForceQuitting());
			// Quit ends the session: loggedOn turns false and session members throw again.
			UnityEngine.Application.Quit();
			Assert.False(PlatformService.loggedOn);
			Assert.Throws<PlatformServiceNotRunningException>(() => PlatformService.personaName);
			// the session's handlers ended with it
			PlayerFixture.Boot(346791);
			// If the first session's handler were still attached, this RunCallbacks would raise
			// the count to 2.
			PlatformService.RunCallbacks();
			Assert.Equal(1, inits);
		}

		[Fact]
		public void OverlayPresenceAndWordFilter_ReachThePlayer()
		{
			PlayerFixture.Boot(kAppID);
			// Each overlay call is checked through lastCall; enum arguments appear there by name.
			PlatformService.ActivateGameOverlay(GameOverlayDialog.Achievements);
			Assert.Equal("ActivateGameOverlay(Achievements)", PlayerFixture.lastCall);
			PlatformService.ActivateGameOverlayToUser(GameOverlayOption.Steamid, PlatformService.user);
			Assert.Equal("ActivateGameOverlayToUser(steamid)", PlayerFixture.lastCall);
			PlatformService.ActivateGameOverlayToStore(OverlayToStoreFlag.AddToCart);
			// The store overlay passes the session's app id and the flag's numeric value, 1 for
			// AddToCart.
			Assert.Equal("ActivateGameOverlayToStore(255710, 1)", PlayerFixture.lastCall);
			PlatformService.ActivateGameOverlayToWorkshopItem(new PublishedFileId(42));
			Assert.Equal("ActivateGameOverlayToWorkshopItem(42)", PlayerFixture.lastCall);
			PlatformService.SetRichPresence("Building a road");
			Assert.Equal("SetRichPresence(Building a road)", PlayerFixture.lastCall);
			// The word filter returns text with nothing to filter unchanged.
			Assert.Equal("a few words", PlatformService.DirtyWordsFilter("a few words", true));
		}

		[Fact]
		public void Store_AnswersUnpaid()
		{
			PlayerFixture.Boot(kAppID);
			// Store queries answer as for a user who owns nothing: false, zero counts, zero
			// purchase time and auth ticket 0.
			Assert.False(PlatformService.IsAppOwned(kAppID));
			Assert.False(PlatformService.IsDlcInstalled(346791));
			Assert.False(PlatformService.IsDlcAvailable(346791));
			Assert.Equal(0, PlatformService.GetDlcCount());
			Assert.Equal(0u, PlatformService.GetEarliestPurchaseUnixTime(kAppID));
			Assert.Equal(0u, PlatformService.RequestAuthTicket());
		}

		[Fact]
		public void Achievements_RegisterUnlockClearAndRefresh()
		{
			PlayerFixture.Boot(kAppID);
			var achievements = PlatformService.achievements;
			int refreshed = 0;
			achievements.eventRefresh += () => refreshed++;
			// Register takes name-to-display-name pairs; enumeration yields FIRST_ROAD before
			// MAYOR, as the false/true sequence below shows with only MAYOR unlocked.
			achievements.Register(new Dictionary<string, string> { { "FIRST_ROAD", "First road" }, { "MAYOR", "Mayor" } });
			Assert.Equal(2, achievements.count);
			// An unknown name gives null instead of throwing.
			Assert.Null(achievements["NONE"]);
			achievements["MAYOR"].Unlock();
			Assert.True(achievements["MAYOR"].achieved);
			Assert.Equal(new[] { false, true }, achievements.Cast<Achievement>().Select(a => a.achieved));
			achievements.ClearAll();
			Assert.False(achievements["MAYOR"].achieved);
			// the start asked for the status; the answer comes with the callbacks
			Assert.Equal(0, refreshed);
			// This call delivers the answer to the status request made at boot, raising
			// eventRefresh once.
			PlatformService.RunCallbacks();
			Assert.Equal(1, refreshed);
		}

		[Fact]
		public void Cloud_StoresListsAndDeletesFiles()
		{
			PlayerFixture.Boot(kAppID);
			var cloud = PlatformService.cloud;
			cloud.WriteAllBytes("save.crp", new byte[] { 1, 2, 3 });
			cloud.WriteAllBytes("a.txt", new byte[5]);
			// Cloud file names map straight to files in the TELLAREL_CLOUD folder, so the bytes
			// can be checked on disk.
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(m_Cloud["save.crp"]));
			Assert.Equal(new byte[] { 1, 2, 3 }, cloud.ReadAllBytes("save.crp"));
			// Files are listed with their sizes, and a.txt comes first although save.crp was
			// written first.
			Assert.Equal(new[] { "a.txt:5", "save.crp:3" }, cloud.Cast<Cloud.FileInfo>().Select(f => f.name + ":" + f.size));
			Assert.Equal(3, cloud.GetSize("save.crp"));
			// usedQuota sums the file sizes, 3 + 5 = 8 bytes, and availableQuota is totalQuota
			// minus that.
			Assert.Equal(8, cloud.usedQuota);
			Assert.Equal(cloud.totalQuota - 8, cloud.availableQuota);
			var stamp = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			File.SetLastWriteTimeUtc(m_Cloud["save.crp"], stamp);
			// The timestamp is the file's last write time, converted to local time.
			Assert.Equal(stamp.ToLocalTime(), cloud.GetTimeStamp("save.crp"));

			cloud.Delete("a.txt");
			Assert.False(cloud.Exists("a.txt"));
			// A missing file gives -1 for its size and a default DateTime for its timestamp, while
			// Delete and ReadAllBytes throw IOException.
			Assert.Equal(-1, cloud.GetSize("a.txt"));
			Assert.Equal(new DateTime(), cloud.GetTimeStamp("a.txt"));
			Assert.Throws<IOException>(() => cloud.Delete("a.txt"));
			Assert.Throws<IOException>(() => cloud.ReadAllBytes("a.txt"));
			Assert.Equal(1, cloud.fileCount);

			// Names and data are checked before the player is asked, even with no session.
			UnityEngine.Application.Quit();
			// Rejected inputs: a null name, an empty name, a name with a folder in it, and an
			// empty byte array as data.
			Assert.Throws<ArgumentNullException>(() => cloud.Exists(null));
			Assert.Throws<ArgumentException>(() => cloud.Exists(""));
			Assert.Throws<ArgumentException>(() => cloud.Exists("saves/a.crp"));
			Assert.Throws<ArgumentException>(() => cloud.WriteAllBytes("b.crp", new byte[0]));
		}

		[Fact]
		public void CloudStream_WritesInPiecesAndCancelLeavesNoFile()
		{
			PlayerFixture.Boot(kAppID);
			string created = null;
			// Receives the file name once the stream's contents are committed to the cloud.
			PlatformService.cloud.eventCloudFileCreated += name => created = name;
			var data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
			using (var stream = new CloudStream("stream.dat", FileAccess.Write, 16))
			{
				// Three writes of 10, 50 and 40 bytes; Position counts all 100 of them.
				stream.Write(data, 0, 10);
				stream.Write(data, 10, 50);
				stream.Write(data, 60, 40);
				Assert.Equal(100, stream.Position);
				// No file is visible until the using block disposes the stream.
				Assert.False(PlatformService.cloud.Exists("stream.dat"));
			}
			Assert.Equal("stream.dat", created);
			Assert.Equal(data, PlatformService.cloud.ReadAllBytes("stream.dat"));

			// Cancel after Flush still leaves no file, so Flush alone does not commit the data.
			var cancelled = new CloudStream("cancelled.dat");
			cancelled.Write(data, 0, 20);
			cancelled.Flush();
			cancelled.Cancel();
			// A cancelled stream is closed: disposing it again neither fails nor creates the file.
			cancelled.Dispose();
			Assert.False(PlatformService.cloud.Exists("cancelled.dat"));
		}

		[Fact]
		public void Clipboard_KeepsTextAndFiles()
		{
			// Clipboard needs no booted session.
			Clipboard.text = "copied";
			Assert.Equal("copied", Clipboard.text);
			// An empty file list reads back as "" from file. With two files, file gives the first
			// one, and setting file replaces the whole list with a single entry.
			Clipboard.files = new string[0];
			Assert.Equal("", Clipboard.file);
			Clipboard.files = new[] { "/tmp/a.png", "/tmp/b.png" };
			Assert.Equal("/tmp/a.png", Clipboard.file);
			Clipboard.file = "/tmp/c.png";
			Assert.Equal(new[] { "/tmp/c.png" }, Clipboard.files);
		}
	}
}
