/*
 * Checks core framework pieces one fact at a time: triangle geometry, the per-length temporary
 * array cache, command-line reporting, settings files that persist to disk, attribute-driven enum
 * ordering, launching an external folder opener, tasks run on the distributor or a null
 * dispatcher, and channel-filtered logging. Tests that touch settings first point
 * DataLocation.localApplicationData at a fresh TempDir, so registered settings files are written
 * there. Log output is read through a LogCapture scope, and channel switches are made inside that
 * scope so the capture sees their effect.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using UnityEngine;
using Xunit;

namespace ColossalFramework.Tests
{
	/// <summary>
	/// EnumPosition takes a group, a display name and a position, and members are ordered by that
	/// position within each group: Sweet gives Banana (1) then Pear (2), Sour gives Lime (0) then
	/// Pear as "Green apple" (1), and Lemon belongs to no group.
	/// </summary>
	public enum Fruit
	{
		[EnumPosition("Sweet", "Pear", 2)]
		[EnumPosition("Sour", "Green apple", 1)]
		Pear,
		[EnumPosition("Sweet", "Banana", 1)]
		Banana,
		Lemon,
		[EnumPosition("Sour", "Lime", 0)]
		Lime
	}

	public class CoreTests
	{
		[Fact]
		public void Triangle3_BoundsIntersectionAndArea()
		{
			// A right triangle in the z = 0 plane with legs 4 and 3, so its bounds run from
			// (0,0,0) to (4,3,0) and its area is 4 * 3 / 2 = 6.
			var tri = new Triangle3(new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(0, 3, 0));
			Bounds b = tri.GetBounds();
			Assert.Equal(new Vector3(0, 0, 0), b.min);
			Assert.Equal(new Vector3(4, 3, 0), b.max);
			Assert.Equal(6f, tri.Area(), 3);

			float u, v, t;
			// The segment crosses z = 0 halfway along, so t = 0.5; the hit point (1,1) equals a +
			// u(b - a) + v(c - a) = (4u, 3v), which gives u = 1/4 and v = 1/3.
			Assert.True(tri.Intersect(new Segment3(new Vector3(1, 1, -1), new Vector3(1, 1, 1)), out u, out v, out t));
			Assert.Equal(0.25f, u, 4);
			Assert.Equal(1f / 3f, v, 4);
			Assert.Equal(0.5f, t, 4);
			// Outside the edge bc, and a segment that stops short of the plane.
			Assert.False(tri.Intersect(new Segment3(new Vector3(3, 2, -1), new Vector3(3, 2, 1)), out u, out v, out t));
			// This segment runs from z = -2 to z = -1 and never reaches the triangle's plane.
			Assert.False(tri.Intersect(new Segment3(new Vector3(1, 1, -2), new Vector3(1, 1, -1)), out u, out v, out t));
		}

		[Fact]
		public void TempArray_OneArrayPerLengthReusedAndBounded()
		{
			// Asking again for the same length returns the same instance, while a different length
			// gets its own array.
			long[] a = TempArray<long>.Obtain(7);
			Assert.Same(a, TempArray<long>.Obtain(7));
			Assert.NotSame(a, TempArray<long>.Obtain(8));
			TempArray<long>.Obtain(100, 2);
			TempArray<long>.Obtain(101, 2);
			// The cache held at most two arrays, so the length 7 array was dropped.
			Assert.NotSame(a, TempArray<long>.Obtain(7));
		}

		[Fact]
		public void CommandLine_InfoStringAndDisplayStatus()
		{
			// The info string embeds the raw command line and the parsed arguments joined by ", ".
			string info = CommandLine.InfoString();
			Assert.Contains("Raw Command Line: " + CommandLine.raw, info);
			Assert.Contains("Arguments: " + string.Join(", ", CommandLine.arguments), info);
			using (var log = new LogCapture())
			{
				// DisplayStatus prints under the CommandLine channel, so that channel must be
				// enabled for the tagged line to reach the capture.
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.CommandLine);
				CommandLine.DisplayStatus();
				Assert.Contains("[CommandLine] Raw Command Line:", log.text);
			}
		}

		[Fact]
		public void Settings_PersistAcrossProcessesAndDefaultWhenUnregistered()
		{
			using (var dir = new TempDir())
			{
				// Settings files are created under this folder, which the test deletes when it
				// ends.
				DataLocation.localApplicationData = dir.path;
				GameSettings.AddSettingsFile(new SettingsFile { systemFileName = "persist" });
				var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
				// The value holds '=' and a newline, so the round trip shows that separators
				// inside values are stored without breaking the entry.
				new SavedString("name", "persist", "none").value = "a=b\nc";
				new SavedBool("flag", "persist", false).value = true;
				new SavedDateTime("when", "persist", DateTime.MinValue).value = when;

				// A fresh file object reads what the first one wrote, as the next process would.
				var reread = new SettingsFile { systemFileName = "persist" };
				string text = null;
				Assert.True(reread.GetValue("name", ref text));
				Assert.Equal("a=b\nc", text);
				Assert.Equal("a=b\nc", new SavedString("name", "persist", "none").value);
				Assert.True(new SavedBool("flag", "persist", false));
				// The date is compared after ToUniversalTime because the value read back need not
				// carry the UTC kind it was written with.
				Assert.Equal(when, new SavedDateTime("when", "persist", DateTime.MinValue).value.ToUniversalTime());

				// An entry read before its file is registered reads the file once it is.
				var early = new SavedString("name", "later", "none");
				// Until a file named "later" is registered, the entry gives its default.
				Assert.Equal("none", early.value);
				// The copy gives "later" the same stored entries as "persist", so registering it
				// should make the earlier entry read the stored text.
				File.Copy(dir["persist.cgs"], dir["later.cgs"]);
				GameSettings.AddSettingsFile(new SettingsFile { systemFileName = "later" });
				Assert.Equal("a=b\nc", early.value);

				// "nowhere" is never registered, so the assignment stays in this instance only: a
				// new entry reads the default and no file is created.
				var unregistered = new SavedString("name", "nowhere", "fallback");
				unregistered.value = "kept in memory";
				Assert.Equal("fallback", new SavedString("name", "nowhere", "fallback").value);
				Assert.False(File.Exists(dir["nowhere.cgs"]));
			}
		}

		[Fact]
		public void Utils_EnumOrderingNamesAndQuoting()
		{
			// "sweet" matches the "Sweet" group under the default comparison, while with Ordinal
			// only the exact case "Sour" matches and "sour" finds nothing.
			Assert.Equal(new[] { Fruit.Banana, Fruit.Pear }, Utils.GetOrderedEnumValues<Fruit>("sweet"));
			Assert.Equal(new[] { "Lime", "Green apple" }, Utils.GetOrderedEnumNames<Fruit>("Sour"));
			Assert.Equal(new[] { Fruit.Lime, Fruit.Pear }, Utils.GetOrderedEnumValues<Fruit>("Sour", StringComparison.Ordinal));
			Assert.Empty(Utils.GetOrderedEnumValues<Fruit>("sour", StringComparison.Ordinal));
			// Lemon has no EnumPosition attribute, so it has no index.
			Assert.Equal(-1, Utils.GetEnumIndexByValue(Fruit.Lemon));
			Assert.Equal(Fruit.Banana, Utils.GetEnumByName<Fruit>("banana"));
			// An unknown name throws rather than returning a default member.
			Assert.Throws<InvalidFilterCriteriaException>(() => Utils.GetEnumByName<Fruit>("Cherry"));
			Assert.Equal("\"a b\"", Utils.SurroundWithDoubleQuotes("a b"));
			Assert.NotEqual(Utils.GenerateUniqueString("x"), Utils.GenerateUniqueString("x"));
			Assert.StartsWith("x-", Utils.GenerateUniqueString("x"));
		}

		[Fact]
		public void Utils_OpenInFileBrowserRunsTheConfiguredOpener()
		{
			using (var dir = new TempDir())
			{
				DataLocation.localApplicationData = dir.path;
				string script = dir["opener.sh"];
				string record = dir["args.txt"];
				// The script writes its first argument into the record file with printf '%s', so
				// the record holds the path exactly as it was received.
				File.WriteAllText(script, "#!/bin/sh\nprintf '%s' \"$1\" > " + record + "\n");
				Process.Start("chmod", "+x " + script).WaitForExit();
				GameSettings.AddSettingsFile(new SettingsFile { systemFileName = "system" });
				// The system settings entry chooses the program that OpenInFileBrowser runs.
				new SavedString("Linux.OpenInBrowser", "system", "xdg-open").value = script;

				string Opened()
				{
					// Polls up to 100 times at 50 ms, so about five seconds, until the opener has
					// written a non-empty record.
					for (int i = 0; i < 100 && !(File.Exists(record) && new FileInfo(record).Length > 0); i++)
						Thread.Sleep(50);
					return File.ReadAllText(record);
				}
				// The path holds an apostrophe, double quotes and a dollar sign, so an exact match
				// shows it reached the opener as one unexpanded argument.
				Utils.OpenInFileBrowser("/tmp/it's a \"$path\"");
				Assert.Equal("/tmp/it's a \"$path\"", Opened());

				// The default opener is found on the system's PATH, which the player hands on.
				File.Delete(record);
				File.Move(script, dir["xdg-open"]);
				new SavedString("Linux.OpenInBrowser", "system", "xdg-open").value = "xdg-open";
				string path = Environment.GetEnvironmentVariable("PATH");
				// SYSTEM_PATH is cleared and the temp folder is put first on PATH, so the renamed
				// script is what "xdg-open" resolves to; PATH is restored in finally even if the
				// call throws.
				Environment.SetEnvironmentVariable("SYSTEM_PATH", null);
				Environment.SetEnvironmentVariable("PATH", dir.path + ":" + path);
				try
				{
					BootStrapper.Preload();
					Utils.OpenInFileBrowser(dir.path);
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", path);
				}
				Assert.Equal(dir.path, Opened());
			}
		}

		/// <summary>
		/// Each full run adds 3 to counter[0] and yields once after each step.
		/// </summary>
		static IEnumerator Steps(int[] counter)
		{
			for (int i = 0; i < 3; i++)
			{
				counter[0]++;
				yield return null;
			}
		}

		/// <summary>
		/// Public and static so that a Task can find it on CoreTests by name, as the
		/// reflection-based constructor below does.
		/// </summary>
		public static int Twice(int x)
		{
			return x * 2;
		}

		[Fact]
		public void Tasks_RunOnDistributorAndNullDispatcher()
		{
			Assert.Equal(42, new Task<int>(() => 42).Run().result);
			Assert.Equal(42, new Task<int>(() => 42).Run(NullDispatcher.Null).result);
			int ran = 0;
			// A lambda with no return value still runs as a Task<object>, and its result is null.
			var action = new Task<object>(() => { ran++; }).Run();
			Assert.Null(action.result);
			Assert.Equal(1, ran);
			// The task calls Twice with 5 and returns 5 * 2 = 10.
			Assert.Equal(10, new Task<int>(typeof(CoreTests), "Twice", 5).Run().Wait<int>());

			// The distributor first: an enumerator task that never ends fails here instead of blocking the caller.
			int[] counter = new int[1];
			// WaitForSeconds returns true only if the enumerator finishes within five seconds, and
			// by then all three steps have run.
			var steps = new Task<IEnumerator>(Steps(counter)).Run();
			Assert.True(steps.WaitForSeconds(5f));
			Assert.Equal(3, counter[0]);
			// On the null dispatcher, Run drives the enumerator to its end before returning, so it
			// has ended at once and the counter goes from 3 to 6.
			steps = new Task<IEnumerator>(Steps(counter)).Run(NullDispatcher.Null);
			Assert.True(steps.hasEnded);
			Assert.Equal(6, counter[0]);

			var gate = new ManualResetEvent(false);
			var slow = new Task<int>(() => { gate.WaitOne(); return 7; }).Run();
			// While the gate is closed the task cannot finish, so the wait gives up after 0.1 s
			// and returns the fallback -1; once the gate opens it returns 7.
			Assert.Equal(-1, slow.WaitForSeconds<int>(0.1f, -1));
			gate.Set();
			Assert.Equal(7, slow.WaitForSeconds<int>(5f, -1));
		}

		[Fact]
		public void Logging_ChannelsDecideWhatLogPrints()
		{
			using (var log = new LogCapture())
			{
				// Only Packer is enabled, and verbose output is off.
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.Packer);
				CODebugBase<InternalLogChannel>.verbose = false;
				CODebug.Log(InternalLogChannel.Packer, "shown");
				CODebug.Log(InternalLogChannel.Mods, "hidden");
				CODebug.VerboseLog(InternalLogChannel.Packer, "quiet");
				CODebug.Warn(InternalLogChannel.Mods, "warned");
				CODebug.Error(InternalLogChannel.Mods, "failed");
				// The Mods log line and the verbose Packer line are dropped, but the warning and
				// the error on the disabled Mods channel are still printed.
				Assert.Equal(new[] { "Log: [Packer] shown", "Warning: [Mods] warned", "Error: [Mods] failed" }, log.lines);
				// All channels are switched back on so that later tests see their log lines.
				CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.All);
			}
		}
	}
}
