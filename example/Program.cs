// The start: does the engine player's part for the library and no more. It hands its command line to the
// library's start and keeps the frame loop going.
using ColossalFramework;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		const int kFrames = 3;

		public static int Main(string[] args)
		{
			GameSettings.AddSettingsFile(new SettingsFile { systemFileName = "system" });
			CODebugBase<InternalLogChannel>.EnableChannels(InternalLogChannel.All);
			CommandLine.DisplayStatus();
			ColossalFramework.IO.DataLocation.DisplayStatus();
			for (int i = 0; i < kFrames; i++)
				PlayerLoop.RunFrame();
			return 0;
		}
	}
}
