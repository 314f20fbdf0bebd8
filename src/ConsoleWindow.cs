using System;

namespace ColossalFramework
{
	/// <summary>
	/// The console that tool mode logs to: here the process's own console, with its title set through the
	/// terminal's title sequence.
	/// </summary>
	public class ConsoleWindow
	{
		public void Initialize()
		{
			Console.Out.Flush();
		}

		public void SetTitle(string title)
		{
			if (!Console.IsOutputRedirected)
				Console.Write("\u001b]0;" + title + "\u0007");
		}
	}
}
