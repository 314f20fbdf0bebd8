using System.Collections.Generic;

namespace ColossalFramework
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Moves the value stored under oldKey to newKey; throws if newKey already holds another value.
		/// </summary>
		public static void ChangeKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey oldKey, TKey newKey)
		{
			if (EqualityComparer<TKey>.Default.Equals(oldKey, newKey))
				return;

			TValue value = dictionary[oldKey];
			dictionary.Remove(oldKey);
			dictionary.Add(newKey, value);
		}
	}
}
