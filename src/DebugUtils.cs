using UnityEngine;

namespace ColossalFramework
{
	/// <summary>Diagnostics that debug builds write.</summary>
	public static class DebugUtils
	{
		public static void Log(string message)
		{
			Debug.Log(message);
		}
	}
}
