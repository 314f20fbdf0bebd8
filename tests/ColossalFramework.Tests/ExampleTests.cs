using System.Diagnostics;
using System.IO;
using Xunit;

namespace ColossalFramework.Tests
{
	public class ExampleTests
	{
		[Fact]
		public void Example_BootsShowsTheCommandLineAndRendersItsButton()
		{
			using (var dir = new TempDir())
			{
				string exe = Path.Combine(Path.GetDirectoryName(typeof(ExampleTests).Assembly.Location), "Example.exe");
				var start = new ProcessStartInfo("mono", "\"" + exe + "\" --shown-as-given")
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WorkingDirectory = dir.path
				};
				start.EnvironmentVariables["HOME"] = dir.path;
				using (Process process = Process.Start(start))
				{
					string output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					Assert.Equal(0, process.ExitCode);
					Assert.Contains("Game mode", output);
					Assert.Contains("[CommandLine] Raw Command Line:", output);
					Assert.Contains("--shown-as-given", output);
					Assert.Contains("UIView: 2 draw calls, 8 triangles, 2 components rendered", output);
					Assert.Contains("Button label \"OK\": 2 glyph quads", output);
				}
			}
		}
	}
}
