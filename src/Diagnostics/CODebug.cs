/*
 * Defines the framework's log channels as bit flags and a per-channel filter in front of
 * LogWriter, shared by every caller through static state.
 */
using System;
using ColossalFramework.Diagnostics;

namespace ColossalFramework
{
	[Flags]
	public enum InternalLogChannel
	{
		None = 0,
		Core = 1 << 0,
		CommandLine = 1 << 1,
		Packer = 1 << 2,
		Localization = 1 << 3,
		HTTP = 1 << 4,
		Serialization = 1 << 5,
		Mods = 1 << 6,
		/// <summary>
		/// All sets every bit, so any nonzero channel passes; None never passes because x &amp; 0
		/// is 0.
		/// </summary>
		All = ~0
	}

	/// <summary>
	/// Logs by channel: Log and VerboseLog print only for the enabled channels (VerboseLog only while verbose is set);
	/// Warn and Error always print.
	/// </summary>
	public class CODebugBase<T> where T : struct, IConvertible
	{
		static long s_EnabledChannels;

		public static bool verbose;

		public static void EnableChannels(T channels)
		{
			// Replaces the whole mask rather than adding to it; e.g. Core | HTTP stores 17, after
			// which Mods (64) gives 17 & 64 = 0 and is off.
			s_EnabledChannels = channels.ToInt64(null);
		}

		public static bool IsChannelEnabled(T channel)
		{
			return (s_EnabledChannels & channel.ToInt64(null)) != 0;
		}

		public static void Log(T channel, string msg)
		{
			if (IsChannelEnabled(channel))
				LogWriter.Write(LogWriter.Level.Log, channel.ToString(), msg);
		}

		public static void VerboseLog(T channel, string msg)
		{
			if (verbose && IsChannelEnabled(channel))
				LogWriter.Write(LogWriter.Level.Log, channel.ToString(), msg);
		}

		public static void Warn(T channel, string msg)
		{
			LogWriter.Write(LogWriter.Level.Warning, channel.ToString(), msg);
		}

		public static void Error(T channel, string msg)
		{
			LogWriter.Write(LogWriter.Level.Error, channel.ToString(), msg);
		}
	}

	public class CODebug : CODebugBase<InternalLogChannel>
	{
	}
}
