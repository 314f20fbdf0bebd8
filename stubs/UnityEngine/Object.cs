// Stand-in for the Unity engine's Object: a name, hide flags, destruction, `== null` true once destroyed, and
// Instantiate, which copies a GameObject hierarchy with the serialized fields of its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static readonly List<Object> s_Live = new List<Object>();

		string m_Name;
		bool m_Destroyed;

		public Object()
		{
			lock (s_Live)
				s_Live.Add(this);
		}

		public string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public HideFlags hideFlags { get; set; }

		internal bool destroyed
		{
			get { return m_Destroyed; }
		}

		public static void Destroy(Object obj)
		{
			// Destroys at once here, unlike Unity, where Destroy is deferred and the object stays
			// usable until the end of the current frame's update loop.
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored here, unlike Unity, where DestroyImmediate refuses
			// to destroy an asset unless it is true.
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null)
				return;
			obj.OnDestroyObject();
			obj.m_Destroyed = true;
			lock (s_Live)
				s_Live.Remove(obj);
		}

		internal virtual void OnDestroyObject()
		{
		}

		/// <summary>The array's element type is the requested type, so callers may cast it to T[].</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			lock (s_Live)
			{
				foreach (Object obj in s_Live)
				{
					// Objects on inactive GameObjects are returned here, unlike Unity, whose
					// FindObjectsOfType leaves them out by default.
					if (type.IsInstanceOfType(obj) && !obj.m_Destroyed)
						result.Add(obj);
				}
			}
			Array array = Array.CreateInstance(type, result.Count);
			for (int i = 0; i < result.Count; i++)
				array.SetValue(result[i], i);
			return (Object[])array;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		/// <summary>
		/// Copies the GameObject (or the GameObject of a component) with its children and components. Public and
		/// [SerializeField] fields are copied; references to objects inside the copied hierarchy point to their copies.
		/// The copy has no parent; Awake and OnEnable run on it when it is active.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject;
			if (source == null && original is Component)
				source = ((Component)original).gameObject;
			// Only GameObjects and Components are accepted here, unlike Unity, whose Instantiate
			// also clones other objects such as ScriptableObjects and materials.
			if (source == null)
				throw new ArgumentException("Instantiate needs a GameObject or a Component");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = GameObject.CloneTree(source, null, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			}
			copy.Activate();
			return map[original];
		}

		static bool IsSerialized(FieldInfo field)
		{
			return !field.IsStatic && !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), false));
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value;
					if (IsSerialized(field) && TryCopyValue(field.GetValue(from), field.FieldType, map, out value))
						field.SetValue(to, value);
				}
			}
		}

		static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			if (value == null || value is string || type.IsPrimitive || type.IsEnum)
				return true;
			Object obj = value as Object;
			if (obj != null || typeof(Object).IsAssignableFrom(type))
			{
				Object mapped;
				if (obj != null && map.TryGetValue(obj, out mapped))
					copy = mapped;
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(type))
				return false;
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object item;
					if (TryCopyValue(source.GetValue(i), type.GetElementType(), map, out item))
						array.SetValue(item, i);
				}
				copy = array;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object itemCopy;
					if (TryCopyValue(item, type.GetGenericArguments()[0], map, out itemCopy))
						list.Add(itemCopy);
				}
				copy = list;
				return true;
			}
			if (type.IsValueType)
				return true;
			if (type.Namespace == "UnityEngine" || type.IsDefined(typeof(SerializableAttribute), false))
			{
				object instance = Activator.CreateInstance(value.GetType(), true);
				CopyFields(value, instance, map);
				copy = instance;
				return true;
			}
			return false;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> result = new List<T>();
			lock (s_Live)
			{
				foreach (Object obj in s_Live)
				{
					T t = obj as T;
					if (t != null && !obj.m_Destroyed)
						result.Add(t);
				}
			}
			return result.ToArray();
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.m_Destroyed;
			bool bNull = ReferenceEquals(b, null) || b.m_Destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return m_Name + " (" + GetType().FullName + ")";
		}
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}
}
