// Stand-in for the Unity engine's Object: a name, destruction, and `== null` true once destroyed.
using System;
using System.Collections.Generic;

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

		internal bool destroyed
		{
			get { return m_Destroyed; }
		}

		public static void Destroy(Object obj)
		{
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
}
