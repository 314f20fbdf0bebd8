namespace ColossalFramework.Threading
{
	/// <summary>
	/// Holds the shared task distributor, started by EnsureHelper or on first use.
	/// </summary>
	public static class ThreadHelper
	{
		private static readonly object s_Lock = new object();
		private static TaskDistributor s_TaskDistributor;

		public static TaskDistributor taskDistributor
		{
			get
			{
				EnsureHelper();
				return s_TaskDistributor;
			}
		}

		public static void EnsureHelper()
		{
			lock (s_Lock)
			{
				if (s_TaskDistributor == null)
					s_TaskDistributor = new TaskDistributor();
			}
		}
	}
}
