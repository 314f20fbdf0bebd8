// Stand-in for the Unity engine's GameObject: a named holder of components with the engine's lifecycle calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		bool m_Active = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			AddComponent(typeof(Transform));
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		public Transform transform
		{
			get { return (Transform)m_Components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeSelf
		{
			get { return m_Active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transform.parent;
				return m_Active && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (m_Active == value)
				return;
			m_Active = value;
			foreach (Component component in m_Components.ToArray())
			{
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null && behaviour.enabled)
					behaviour.SendLifecycle(value ? "OnEnable" : "OnDisable");
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = this;
			component.name = name;
			m_Components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				behaviour.SendLifecycle("Awake");
				if (activeInHierarchy && behaviour.enabled)
					behaviour.SendLifecycle("OnEnable");
				PlayerLoop.Register(behaviour);
			}
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component component in m_Components)
			{
				T t = component as T;
				if (t != null && component != null)
					return t;
			}
			return null;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_Components)
			{
				if (type.IsInstanceOfType(component) && component != null)
					return component;
			}
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			List<T> result = new List<T>();
			foreach (Component component in m_Components)
			{
				T t = component as T;
				if (t != null && component != null)
					result.Add(t);
			}
			return result.ToArray();
		}

		internal override void OnDestroyObject()
		{
			foreach (Transform child in transform.children.ToArray())
				DestroyImmediate(child.gameObject);
			transform.parent = null;
			for (int i = m_Components.Count - 1; i >= 0; i--)
				DestroyImmediate(m_Components[i]);
		}
	}
}
