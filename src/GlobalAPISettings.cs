using System;

namespace ColossalFramework
{
	/// <summary>
	/// Process-wide hooks that BootStrapper installs.
	/// </summary>
	public static class GlobalAPISettings
	{
		private static UnhandledExceptionEventHandler s_Handler;

		/// <summary>
		/// Logs unhandled exceptions through the framework's log.
		/// </summary>
		public static void RegisterUnhandledExceptionEventHandler()
		{
			RegisterUnhandledExceptionEventHandler(LogUnhandledException);
		}

		/// <summary>
		/// Hooks the handler to the application domain's unhandled exceptions, replacing the one hooked before.
		/// </summary>
		public static void RegisterUnhandledExceptionEventHandler(UnhandledExceptionEventHandler handler)
		{
			if (s_Handler != null)
				AppDomain.CurrentDomain.UnhandledException -= s_Handler;
			s_Handler = handler;
			AppDomain.CurrentDomain.UnhandledException += handler;
		}

		private static void LogUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			CODebugBase<InternalLogChannel>.Error(InternalLogChannel.Core, "Unhandled exception: " + e.ExceptionObject);
		}
	}
}
