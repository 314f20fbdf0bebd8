// The start: does the engine player's part for the library and no more. It hands its command line to the
// library's start and keeps the frame loop going.
using System.Runtime.InteropServices;
using ColossalFramework;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		const int kFrames = 3;

		[DllImport("TellaRel", EntryPoint = "Preload")]
		static extern void Preload();

		public static int Main(string[] args)
		{
			Preload();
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
