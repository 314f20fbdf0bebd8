using UnityEngine;

namespace ColossalFramework
{
	/// <summary>
	/// One MonoBehaviour of type T, found in the scene or created on its own GameObject when first asked for.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T sInstance;

		public static T instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = Object.FindObjectOfType<T>();
					if (sInstance == null)
						sInstance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				return sInstance;
			}
		}

		public static bool exists
		{
			get { return sInstance != null; }
		}

		public static void Ensure()
		{
			T ensured = instance;
		}
	}

	/// <summary>
	/// One plain instance of T, created when first asked for.
	/// </summary>
	public class SingletonLite<T> where T : new()
	{
		static T sInstance;
		static readonly object sLock = new object();

		public static T instance
		{
			get
			{
				lock (sLock)
				{
					if (sInstance == null)
						sInstance = new T();
					return sInstance;
				}
			}
		}

		public static bool exists
		{
			get { return sInstance != null; }
		}
	}
}
