/*
 * Logs the process command line through the internal log channel, both raw and as the split
 * arguments joined by commas.
 */
using System;
using System.IO;
using ColossalFramework.Diagnostics;

namespace ColossalFramework
{
	public static class CommandLine
	{
		public static readonly string raw = Environment.CommandLine;
		/// <summary>
		/// Not readonly, so it can be replaced; InfoString reports whatever array it holds at call
		/// time.
		/// </summary>
		public static string[] arguments = Environment.GetCommandLineArgs();

		public static void DisplayStatus()
		{
			CODebugBase<InternalLogChannel>.Log(InternalLogChannel.CommandLine, InfoString() );
		}

		public static string InfoString()
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				stringWriter.WriteLine("Raw Command Line: {0}", CommandLine.raw);
				stringWriter.WriteLine("Arguments: {0}", string.Join(", ", CommandLine.arguments));
				return stringWriter.GetStringBuilder().ToString();
			}
		}
	}
}
