// Stand-in for the engine player's frame loop: the host (the example or a test) calls RunFrame once a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

		internal static void Register(MonoBehaviour behaviour)
		{
			lock (s_Behaviours)
				s_Behaviours.Add(behaviour);
		}

		/// <summary>
		/// Runs one frame: Start for new behaviours, then Update, coroutines and LateUpdate on every active and enabled one.
		/// </summary>
		public static void RunFrame()
		{
			MonoBehaviour[] behaviours;
			lock (s_Behaviours)
			{
				s_Behaviours.RemoveAll(b => b == null);
				behaviours = s_Behaviours.ToArray();
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (behaviour != null && behaviour.isActiveAndEnabled && !behaviour.m_Started)
				{
					behaviour.m_Started = true;
					behaviour.SendLifecycle("Start");
				}
			}
			foreach (string message in new[] { "Update", null, "LateUpdate" })
			{
				foreach (MonoBehaviour behaviour in behaviours)
				{
					if (behaviour == null || !behaviour.isActiveAndEnabled || !behaviour.m_Started)
						continue;
					if (message == null)
						behaviour.StepCoroutines();
					else
						behaviour.SendLifecycle(message);
				}
			}
		}
	}
}
