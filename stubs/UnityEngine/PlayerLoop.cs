// Stand-in for the engine player's frame loop: the host (the example or a test) calls RunFrame once a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Event> s_Events = new List<Event>();

		internal static void Register(MonoBehaviour behaviour)
		{
			lock (s_Behaviours)
				s_Behaviours.Add(behaviour);
		}

		/// <summary>Queues a GUI event (a key press, say) for the next frame's OnGUI calls.</summary>
		public static void QueueEvent(Event e)
		{
			s_Events.Add(e);
		}

		/// <summary>Sends OnApplicationQuit to every live behaviour whose game object is active, as the application quits.</summary>
		internal static void SendQuit()
		{
			MonoBehaviour[] behaviours;
			lock (s_Behaviours)
				behaviours = s_Behaviours.ToArray();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (behaviour != null && behaviour.gameObject.activeInHierarchy)
					behaviour.SendLifecycle("OnApplicationQuit");
			}
		}

		/// <summary>
		/// Runs one frame: Start for new behaviours, then Update, coroutines and LateUpdate on every active and
		/// enabled one, then OnGUI once for each queued event with Event.current set; then clears the per-frame
		/// input and advances Time.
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
				if (behaviour != null && behaviour.isActiveAndEnabled && behaviour.m_Awoken && !behaviour.m_Started)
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
			Event[] events = s_Events.ToArray();
			s_Events.Clear();
			foreach (Event e in events)
			{
				Event.current = e;
				foreach (MonoBehaviour behaviour in behaviours)
				{
					if (behaviour != null && behaviour.isActiveAndEnabled && behaviour.m_Started)
						behaviour.SendLifecycle("OnGUI");
				}
			}
			Event.current = null;
			Input.EndFrame();
			Time.Advance();
		}
	}
}
