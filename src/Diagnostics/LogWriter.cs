using UnityEngine;

namespace ColossalFramework.Diagnostics
{
	/// <summary>
	/// Formats a channel's message and hands it to the engine's log at its level.
	/// </summary>
	public static class LogWriter
	{
		public enum Level
		{
			Log,
			Warning,
			Error
		}

		public static void Write(Level level, string channel, string msg)
		{
			string text = "[" + channel + "] " + msg;
			if (level == Level.Error)
				Debug.LogError(text);
			else if (level == Level.Warning)
				Debug.LogWarning(text);
			else
				Debug.Log(text);
		}
	}
}
