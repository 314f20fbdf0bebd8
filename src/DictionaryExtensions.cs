namespace ColossalFramework {
	using System.Collections.Generic;

	public static class DictionaryExtensions {
		/// <summary>
		/// Moves the value stored under oldKey to newKey. Nothing happens when the keys are equal; false
		/// when oldKey is missing; an existing newKey throws, as Add does.
		/// </summary>
		public static bool ChangeKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey oldKey, TKey newKey) {
			if (dictionary.Comparer.Equals(oldKey, newKey))
				return true;
			TValue value;
			if (!dictionary.TryGetValue(oldKey, out value))
				return false;
			dictionary.Add(newKey, value);
			dictionary.Remove(oldKey);
			return true;
		}
	}
}
