// Stand-in for the Unity engine's Debug: raises Application.logMessageReceived, and writes the line to the console, the
// player's log, when no handler takes it (tool mode's console prints it then).
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log);
		}

		public static void LogError(object message, Object context)
		{
			Write(message, LogType.Error);
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Log);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Warning);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Write(exception, LogType.Exception);
		}

		static void Write(object message, LogType type)
		{
			string text = message != null ? message.ToString() : "Null";
			if (!Application.RaiseLog(text, Environment.StackTrace, type))
				Console.WriteLine(text);
		}
	}
}
