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

		/// <summary>
		/// Any string can be assigned, unlike Unity, which throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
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

		/// <summary>
		/// Behaviours of this object and its children that become active get Awake (the first time) and OnEnable;
		/// those that become inactive get OnDisable.
		/// </summary>
		public void SetActive(bool value)
		{
			if (m_Active == value)
				return;
			List<MonoBehaviour> before = CollectBehaviours(true);
			m_Active = value;
			if (value)
				Activate();
			else
			{
				foreach (MonoBehaviour behaviour in before)
				{
					if (behaviour.m_EnabledSent && !behaviour.gameObject.activeInHierarchy)
						behaviour.SendLifecycle("OnDisable");
				}
			}
		}

		List<MonoBehaviour> CollectBehaviours(bool activeOnly)
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			Collect(this, result, activeOnly);
			return result;
		}

		static void Collect(GameObject go, List<MonoBehaviour> result, bool activeOnly)
		{
			if (activeOnly && !go.activeInHierarchy)
				return;
			foreach (Component component in go.m_Components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null)
					result.Add(behaviour);
			}
			foreach (Transform child in go.transform.children.ToArray())
				Collect(child.gameObject, result, activeOnly);
		}

		/// <summary>Wakes and enables every behaviour of the active part of this hierarchy that is not yet so.</summary>
		internal void Activate()
		{
			foreach (MonoBehaviour behaviour in CollectBehaviours(true))
			{
				if (behaviour == null || !behaviour.gameObject.activeInHierarchy)
					continue;
				if (!behaviour.m_Awoken)
				{
					behaviour.m_Awoken = true;
					behaviour.SendLifecycle("Awake");
				}
				if (behaviour.enabled && !behaviour.m_EnabledSent && behaviour.gameObject.activeInHierarchy)
					behaviour.SendLifecycle("OnEnable");
			}
		}

		internal static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.m_Active = source.m_Active;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.hideFlags = source.hideFlags;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			if (parent != null)
			{
				// linked directly so that no lifecycle runs before every copy exists
				copy.transform.parent = parent;
			}
			foreach (Component component in source.m_Components)
			{
				if (component is Transform)
					continue;
				Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
				clone.m_GameObject = copy;
				clone.name = copy.name;
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null)
					((Behaviour)clone).SetEnabledSilently(behaviour.enabled);
				copy.m_Components.Add(clone);
				if (clone is MonoBehaviour)
					PlayerLoop.Register((MonoBehaviour)clone);
				map[component] = clone;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds the components named by RequireComponent first; Awake and OnEnable run when the object is active.</summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type0) == null)
					AddComponent(require.m_Type0);
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = this;
			component.name = name;
			m_Components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				PlayerLoop.Register(behaviour);
				if (activeInHierarchy)
				{
					behaviour.m_Awoken = true;
					behaviour.SendLifecycle("Awake");
					if (behaviour.enabled && activeInHierarchy)
						behaviour.SendLifecycle("OnEnable");
				}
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

		public Component[] GetComponents(Type type)
		{
			return m_Components.FindAll(c => type.IsInstanceOfType(c) && c != null).ToArray();
		}

		/// <summary>This object's components first, then its children's, depth first; inactive objects only when asked.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			List<T> result = new List<T>();
			CollectInChildren(this, result, includeInactive);
			return result.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, List<T> result, bool includeInactive) where T : class
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			result.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children)
				CollectInChildren(child.gameObject, result, includeInactive);
		}

		public T GetComponentInChildren<T>() where T : class
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// Any tag string is accepted and one that matches no active object gives null, unlike
			// Unity, which throws when the tag is not defined in the project.
			foreach (GameObject go in FindObjectsOfType<GameObject>())
			{
				if (go.tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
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
