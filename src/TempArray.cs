/*
 * Hands out shared arrays by length, one cached array per length for each element type, so repeat
 * callers get the same instance with its old contents; a hit or new array moves to the front,
 * keeping least recently used entries at the end.
 */
using System.Collections.Generic;

internal class TempArray<T>
{
	private static List<T[]> sCache = new List<T[]>(32);

	public static T[] Obtain(int length)
	{
		return TempArray<T>.Obtain(length, 128);
	}

	public static T[] Obtain(int length, int maxCacheSize)
	{
		lock (TempArray<T>.sCache)
		{
			int i;
			for (i = 0; i < TempArray<T>.sCache.Count; i++)
			{
				T[] cached = TempArray<T>.sCache[i];
				if (cached.Length == length)
				{
					if (i > 0)
					{
						TempArray<T>.sCache.RemoveAt(i);
						TempArray<T>.sCache.Insert(0, cached);
					}
					return cached;
				}
			}
			// When full, only the last, least recently obtained entry is dropped before the new
			// one is added.
			if (TempArray<T>.sCache.Count >= maxCacheSize)
			{
				TempArray<T>.sCache.RemoveAt(TempArray<T>.sCache.Count - 1);
			}
			T[] newArray = new T[length];
			TempArray<T>.sCache.Insert(0, newArray);
			return newArray;
		}
	}

	public static void Clear()
	{
		lock (TempArray<T>.sCache)
		{
			TempArray<T>.sCache.Clear();
		}
	}
}
