// Stand-ins for the Unity engine's Component, Behaviour and MonoBehaviour: message methods found by name through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.transform; }
		}

		public T GetComponent<T>() where T : class
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T[] GetComponents<T>() where T : class
		{
			return m_GameObject.GetComponents<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return m_GameObject.GetComponents(type);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInChildren<T>() where T : class
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		internal override void OnDestroyObject()
		{
			if (m_GameObject != null)
				m_GameObject.m_Components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		internal bool m_Awoken;
		internal bool m_EnabledSent;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (gameObject != null && gameObject.activeInHierarchy && (m_Awoken || !(this is MonoBehaviour)))
					SendLifecycle(value ? "OnEnable" : "OnDisable");
			}
		}

		internal void SetEnabledSilently(bool value)
		{
			m_Enabled = value;
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

		internal static MethodInfo FindMessage(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			lock (s_Methods)
			{
				MethodInfo method;
				if (!s_Methods.TryGetValue(key, out method))
				{
					for (Type t = type; t != null && method == null; t = t.BaseType)
						method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					s_Methods[key] = method;
				}
				return method;
			}
		}

		internal object SendLifecycle(string message)
		{
			if (message == "OnEnable")
				m_EnabledSent = true;
			else if (message == "OnDisable")
				m_EnabledSent = false;
			MethodInfo method = FindMessage(GetType(), message);
			if (method == null)
				return null;
			try
			{
				return method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal override void OnDestroyObject()
		{
			if (m_EnabledSent)
				SendLifecycle("OnDisable");
			if (m_Awoken || !(this is MonoBehaviour))
				SendLifecycle("OnDestroy");
			base.OnDestroyObject();
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		/// <summary>
		/// Runs the routine up to its first yield now; the frame loop resumes it once what it yielded is done.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// The routine is started whatever the object's state, unlike Unity, which logs an
			// error and starts nothing when StartCoroutine is called on an inactive object.
			Coroutine coroutine = new Coroutine(routine);
			if (coroutine.Step())
				m_Coroutines.Add(coroutine);
			return coroutine;
		}

		internal void StepCoroutines()
		{
			foreach (Coroutine coroutine in m_Coroutines.ToArray())
			{
				if (coroutine.ready && !coroutine.Step())
					m_Coroutines.Remove(coroutine);
			}
		}
	}

	public class YieldInstruction
	{
	}

	/// <summary>Resumes the routine once Time.time has advanced by the given seconds.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	/// <summary>
	/// A routine run by the frame loop: it waits a frame after yielding null, until a yielded WWW or
	/// nested routine is done, or until the seconds of a yielded WaitForSeconds have passed.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly IEnumerator m_Routine;
		bool m_Done;
		float m_ResumeTime;

		internal Coroutine(IEnumerator routine)
		{
			m_Routine = routine;
		}

		internal bool ready
		{
			get
			{
				object current = m_Routine.Current;
				WWW www = current as WWW;
				Coroutine nested = current as Coroutine;
				return (www == null || www.isDone) && (nested == null || nested.m_Done) && Time.time >= m_ResumeTime;
			}
		}

		internal bool Step()
		{
			try
			{
				m_Done = !m_Routine.MoveNext();
				WaitForSeconds wait = m_Done ? null : m_Routine.Current as WaitForSeconds;
				if (wait != null)
					m_ResumeTime = Time.time + wait.m_Seconds;
			}
			catch (Exception e)
			{
				m_Done = true;
				Debug.LogException(e);
			}
			return !m_Done;
		}
	}
}
