/*
 * Runs the built Example.exe under mono as a child process inside a fresh temp folder and checks
 * what it prints. One test boots the normal mode and looks for the command-line report, the UI
 * render counts and the platform session events. The other runs tool mode to import locale files
 * and then to show the importer's help. Run fails the test whenever the child exits with a nonzero
 * code.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ColossalFramework.Tests
{
	public class ExampleTests
	{
		// Starts the example as the player would, in the folder, and gives back its printout.
		static readonly string exe = Path.Combine(Path.GetDirectoryName(typeof(ExampleTests).Assembly.Location), "Example.exe");

		static string Run(TempDir dir, string args)
		{
			// The exe path is quoted so that a path with spaces stays one argument, and the
			// caller's arguments follow unchanged.
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = dir.path
			};
			// HOME points into the temp folder, so per-user files the example writes stay there
			// and are removed with it.
			start.EnvironmentVariables["HOME"] = dir.path;
			using (Process process = Process.Start(start))
			{
				// Output is read to the end before WaitForExit, so the child cannot block on a
				// full output pipe while the parent waits for it.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				return output;
			}
		}

		[Fact]
		public void Example_BootsShowsTheCommandLineAndRendersItsButton()
		{
			using (var dir = new TempDir())
			{
				string output = Run(dir, "--shown-as-given");
				Assert.Contains("Game mode", output);
				Assert.Contains("[CommandLine] Raw Command Line:", output);
				Assert.Contains("--shown-as-given", output);
				// The counts printed for the rendered view and for the button's label glyphs are
				// part of the expected printout.
				Assert.Contains("UIView: 2 draw calls, 8 triangles, 2 components rendered", output);
				Assert.Contains("Button label \"OK\": 2 glyph quads", output);
				// the platform session opened by the start, its events delivered by the frames' callbacks
				Assert.Contains("Platform session started: Player", output);
				Assert.Contains("Achievement First steps: unlocked\nAchievement Mayor: locked", output);
				// The achievements refresh line must appear exactly once.
				Assert.Single(Regex.Matches(output, "Achievements refreshed"));
			}
		}

		[Fact]
		public void Example_ToolModeImportsLocalesAndQuits()
		{
			using (var dir = new TempDir())
			{
				Directory.CreateDirectory(dir["in"]);
				LocalisationTests.WriteXml(dir["in/en.xml"], "LANGUAGE", "English", "HELLO", "Hello");
				// -t names the tool to run, and -i and -o are relative to the working directory,
				// which is the temp folder.
				string output = Run(dir, "-t ColossalFramework.Globalization.LocaleImporter.BatchImport -i in -o out");
				Assert.Contains("Tool mode: ColossalFramework.Globalization.LocaleImporter.BatchImport", output);
				Assert.True(File.Exists(dir["out/en.locale"]));
				// Tool mode imports and quits without rendering any UI.
				Assert.DoesNotContain("UIView:", output);

				// the help names the program, and each line shows once
				output = Run(dir, "-t ColossalFramework.Globalization.LocaleImporter.BatchImport -h");
				Assert.Contains("Usage: " + exe + " inputPath [outputPath]", output);
				// Each help line must appear once, which fails if the help is printed twice.
				Assert.Single(Regex.Matches(output, "Usage:"));
				Assert.Single(Regex.Matches(output, "--help"));
			}
		}
	}
}
