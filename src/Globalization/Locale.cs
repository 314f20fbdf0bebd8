using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using ColossalFramework.IO;

namespace ColossalFramework.Globalization
{
	/// <summary>
	/// Class representing a localization container.
	/// </summary>
	public class Locale : IDataContainer
	{
		/// <summary>
		/// Class used to index and identify localized assets.
		/// </summary>
		public struct Key : IEquatable<Key>
		{
			/// <summary>
			/// Identifier is the part before any ':' or '['; m_Key is optional and may be null, and
			/// m_Index defaults to 0 when no index is given.
			/// </summary>
			public string m_Identifier;
			public string m_Key;
			public int m_Index;

			public static bool operator==(Key x, Key y)
			{
				return x.m_Identifier == y.m_Identifier
					&& x.m_Key == y.m_Key
					&& x.m_Index == y.m_Index;
			}

			public static bool operator!=(Key x, Key y)
			{
				return x.m_Identifier != y.m_Identifier
					|| x.m_Key != y.m_Key
					|| x.m_Index != y.m_Index;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				
				return ((Key)obj).m_Identifier == m_Identifier
					&& ((Key)obj).m_Key == m_Key
					&& ((Key)obj).m_Index == m_Index;
			}

			public bool Equals(Key obj)
			{
				return obj.m_Identifier == m_Identifier
					&& obj.m_Key == m_Key
					&& obj.m_Index == m_Index;
			}

			public override int GetHashCode()
			{
				var hash = 1;
				// m_Key may be null and is guarded, but m_Identifier is hashed directly, so every
				// key stored in the tables carries an identifier.
				hash = hash * 31 + m_Identifier.GetHashCode();
				hash = hash * 17 + m_Index.GetHashCode();
				hash = hash * 13 + (m_Key == null ? 0 : m_Key.GetHashCode());
				return hash;
			}

			public override string ToString()
			{
				if (m_Key == null)
					return string.Format ("{0}:{1}", m_Identifier, m_Index);
				
				// The format is Identifier[Key]:Index, the same shape the string constructor
				// parses back.
				return string.Format ("{0}[{2}]:{1}", m_Identifier, m_Index, m_Key);
			}

			/// <summary>
			/// The key without the index.
			/// </summary>
			/// <value>The non-indexed key.</value>
			public Key NonIndexed
			{
				// The index is left at 0, so this is the form under which a multi-entry group's
				// count is stored in m_LocalizedStringsCount.
				get { return new Key {m_Identifier = m_Identifier, m_Key = m_Key}; }
			}

			/// <summary>
			/// Serializes the key.
			/// </summary>
			/// <param name="s">The data serializer.</param>
			public void Serialize(DataSerializer s)
			{
				s.WriteSharedString(m_Identifier);
				s.WriteInt32(m_Index);
				s.WriteSharedString(m_Key);
			}

			/// <summary>
			/// Deserializes the key.
			/// </summary>
			/// <param name="s">The data serializer.</param>
			public void Deserialize(DataSerializer s)
			{
				m_Identifier = s.ReadSharedString();
				m_Index = s.ReadInt32();
				m_Key = s.ReadSharedString();
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ColossalFramework.Globalization.Locale+Key"/> struct from a plain string.
			/// </summary>
			/// <param name="id">Plain string identifier.</param>
			public Key(string id)
			{
				m_Identifier = GetIdentifierFromID(id);
				m_Index = GetIndexFromID(id);
				m_Key = GetStringKeyFromID(id);
			}

			/// <summary>
			/// This collects the run of trailing digits and stops at the first non-digit. The loop
			/// never checks the first character, so a single character alone never yields an index.
			/// </summary>
			private static int GetIndexFromID(string text)
			{
				string result = "";
				for(int i = text.Length - 1; i > 0; i--)
				{
					if(Char.IsDigit(text[i]))
						result = text[i] + result;
					else
						break;
				}

				if (result == "")
					return 0;

				// A very long digit run throws OverflowException here and is not caught.
				return int.Parse(result);
			}

			private static string GetIdentifierFromID(string text)
			{
				string result = "";
				foreach(char c in text)
				{
					if(c == ':' || c == '[')
						break;

					result = result + c;
				}

				return result;
			}

			private static string GetStringKeyFromID(string text)
			{
				// The lazy match takes only the first bracketed segment. With no brackets the key
				// stays null, not empty.
				string result = Regex.Match(text, @"\[(.*?)\]").Value;

				if(!string.IsNullOrEmpty(result))
				{
					return result.Replace("[", "").Replace("]", "");
				}

				return null;
			}
		}

		/// <summary>
		/// The serial version index increases with every change
		/// to a serialized class. Any change to it will invalidate
		/// all resources serialized and they will have to be rebuilt.
		/// </summary>
		public const uint FORMAT_VERSION = 3u;

		/// <summary>
		/// Steam application identification number
		/// </summary>
		internal uint m_SteamAppID;

		/// <summary>
		/// The currently overriding locale if any
		/// </summary>
		internal Locale m_LocaleOverride;

		/// <summary>
		/// The name in the native language.
		/// </summary>
		internal string m_NativeName = "???";

		/// <summary>
		/// The name in English.
		/// </summary>
		internal string m_EnglishName = "(O_o)";

		/// <summary>
		/// Used to flag keys that will be appended to after the deserialization.
		/// It is always assumed true for data saved before version 3.
		/// </summary>
		internal bool m_AppendOverride = true;

		/// <summary>
		/// String localization table.
		/// </summary>
		internal Dictionary<Key, string> m_LocalizedStrings = new Dictionary<Key, string>();

		/// <summary>
		/// Indexed string counts.
		/// </summary>
		internal Dictionary<Key, int> m_LocalizedStringsCount = new Dictionary<Key, int>();

		/// <summary>
		/// The name in the native language.
		/// </summary>
		public string nativeName
		{
			get { return m_NativeName; }
		}

		/// <summary>
		/// The name in English.
		/// </summary>
		public string englishName
		{
			get { return m_EnglishName; }
		}

		/// <summary>
		/// Steam application identification number.
		/// </summary>
		public uint steamAppID
		{
			get { return m_SteamAppID; }
		}

		/// <summary>
		/// Flag to determine if this set of locale strings will only
		/// fill in gaps not overwrite the existing locale
		/// </summary>
		public bool appendOverride
		{
			get 
			{ 
				return m_AppendOverride;
			}
			set 
			{ 
				m_AppendOverride = value;
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="ColossalFramework.Globalization.Locale"/> class.
		/// </summary>
		public Locale()
		{
		}

		/// <summary>
		///   <para>Copy constructor for overrides</para>
		/// </summary>
		/// <param name="other">
		///   <para>Locale to be copied</para>
		/// </param>
		public Locale(Locale other)
		{
			if (other != null)
			{
				m_AppendOverride = other.m_AppendOverride;
				m_EnglishName = other.m_EnglishName;
				m_LocaleOverride = other.m_LocaleOverride;
				// The dictionaries are copied so that edits to the copy leave the source tables
				// unchanged. The contained Locale override is shared by reference.
				m_LocalizedStrings = new Dictionary<Key, string>(other.m_LocalizedStrings);
				m_LocalizedStringsCount = new Dictionary<Key, int>(other.m_LocalizedStringsCount);
				m_NativeName = other.m_NativeName;
				m_SteamAppID = other.m_SteamAppID;
			}
		}

		/// <summary>
		/// Adds a new localized string to the locale.
		/// </summary>
		/// <param name="k">Locale key.</param>
		/// <param name="v">Localized string.</param>
		public void AddLocalizedString(Key k, string v)
		{
			if (m_LocalizedStrings == null)
			{
				m_LocalizedStrings = new Dictionary<Key, string>();
			}

			if (m_LocalizedStringsCount == null)
			{
				m_LocalizedStringsCount = new Dictionary<Key, int>();
			}

			// Dictionary.Add throws ArgumentException on a duplicate key. This only adds the
			// string and leaves the count table untouched.
			m_LocalizedStrings.Add(k, v);
		}
			
		public void Substitute(LocaleManager.SubstitutionSetting setting)
		{
			// Both source and target must already exist. Otherwise the failure is logged and
			// nothing changes, so a substitution can never create a new key.
			if (!m_LocalizedStrings.ContainsKey(setting.source) || !m_LocalizedStrings.ContainsKey(setting.target))
			{
				UnityEngine.Debug.LogErrorFormat("Substitution failed for '{0}' -> '{1}'", setting.source, setting.target);
				return;
			}

			m_LocalizedStrings[setting.target] = m_LocalizedStrings[setting.source];
		}

		/// <summary>
		/// Resets the asset index table.
		/// </summary>
		/// <remarks>
		/// Used to rebuild the index when loading a localization file.
		/// </remarks>
		public void Reset()
		{
			m_LocalizedStrings.Clear ();
			m_LocalizedStringsCount.Clear ();
		}

		/// <summary>
		///  Get all strings attached to a single localization key
		/// </summary>
		public string[] GetLocalizedStrings(Key k)
		{
			// Counting and fetching go through the override-aware paths, so the result can mix
			// local and override strings in append mode.
			int count = CountUnchecked(k);
			string[] localizedStrings = new string[count];

			for (int i = 0; i < count; i++)
			{
				localizedStrings[i] = GetUnchecked(new Key{m_Identifier = k.m_Identifier, m_Key = k.m_Key, m_Index = i});
			}

			return localizedStrings;
		}

		private void SetOverriddenLocalizedStrings(Key k, string[] localizedStrings)
		{
			// Old entries are removed first, so the Add calls below cannot hit a duplicate key
			// even when the new array is shorter than the old one.
			ResetOverriddenLocalizedStrings(k.NonIndexed);

			var count = localizedStrings.Length;

			for (int i = 0; i < count; i++)
			{
				m_LocalizedStrings.Add (new Key{m_Identifier = k.m_Identifier, m_Key = k.m_Key, m_Index = i}, localizedStrings[i]);
			}

			// A count of 1 is deliberately not stored, because LocalCount falls back to the single
			// entry at index 0.
			if (count > 1)
				m_LocalizedStringsCount[k.NonIndexed] = count;
		}

		private void ResetOverriddenLocalizedStrings(Key k)
		{
			var baseKey = k.NonIndexed;

			// The count is read before the count entry is removed below. Reversing the order would
			// leave only index 0 being cleared.
			int count = CountUnchecked(baseKey);

			if (m_LocalizedStringsCount.ContainsKey(baseKey))
				m_LocalizedStringsCount.Remove(baseKey);

			for (int i = 0; i < count; i++)
			{
				m_LocalizedStrings.Remove(new Key{m_Identifier = k.m_Identifier, m_Key = k.m_Key, m_Index = i});
			}
		}

		/// <summary>
		/// Helper method to get the count of strings from an overriding locale
		/// </summary>
		/// <returns>True if an override locale was found, check the 'count' value for the count of strings, value is overwritten</returns>
		private bool OverrideCount(Key id, out int count)
		{
			if (m_LocaleOverride != null && m_LocaleOverride.Exists(id.NonIndexed))
			{
				// In append mode the override's strings come after the local ones. With local
				// count 3 and override count 2, the whole group counts as 5.
				if (m_LocaleOverride.m_AppendOverride)
				{
					// For the group query at index 0, the override count is returned with false,
					// so Count and CountUnchecked add it to the local count.
					if (id.m_Index == 0)
					{
						count = m_LocaleOverride.CountUnchecked(id);
						return false;
					}

					int localCount = LocalCount(id.NonIndexed);

					// An index past the local entries maps into the override. With local count 3,
					// index 4 asks about override index 1, and the result is 1 or 0.
					if (id.m_Index >= localCount)
					{
						count = m_LocaleOverride.Exists(new Key{m_Identifier = id.m_Identifier, m_Key = id.m_Key, m_Index = id.m_Index - localCount}) ? 1 : 0;
						return true;
					}
				}
				else
				{
					// Without append, the override's count replaces the local count entirely.
					count = m_LocaleOverride.CountUnchecked(id);
					return true;
				}
			}

            count = 0;

			return false;
		}

        /// <summary>
        /// Helper method to check the existance from an overriding locale
        /// </summary>
        /// <returns>True if an override locale was found, check the 'exists' value for whether the Key exists in the overriding locale</returns>
        private bool OverrideExists(Key id, out bool exists)
		{
			if (m_LocaleOverride != null && m_LocaleOverride.Exists(id.NonIndexed))
			{
				if (m_LocaleOverride.m_AppendOverride)
				{
					// Indices below localCount fall through with false, so the local table answers
					// them.
					var localCount = LocalCount(id.NonIndexed);
					if (id.m_Index >= localCount)
					{
						exists = m_LocaleOverride.Exists(new Key{m_Identifier = id.m_Identifier, m_Key = id.m_Key, m_Index = id.m_Index - localCount});
						return true;
					}
				}
				else
				{
					exists = m_LocaleOverride.Exists(id);
					return true;
				}
			}

            exists = false;

			return false;
		}

		/// <summary>
		/// Helper method to get the string from an overriding locale
		/// </summary>
		/// <returns>True if an override locale was found, check the 'found' value for whether the Key exists in the overriding locale, value is overwritten</returns>
		private bool OverrideGet(Key id, out string value, out bool found)
		{
			if (m_LocaleOverride != null && m_LocaleOverride.Exists(id.NonIndexed))
			{
				if (m_LocaleOverride.m_AppendOverride)
				{
					var localCount = LocalCount(id.NonIndexed);
					if (id.m_Index >= localCount)
					{
						// This uses the same offset as OverrideCount: with 3 local strings, id
						// index 3 reads the override's index 0.
						found = m_LocaleOverride.GetUnchecked(new Key{m_Identifier = id.m_Identifier, m_Key = id.m_Key, m_Index = id.m_Index - localCount}, out value);
						return true;
					}
				}
				else
				{
					// Without append, the override is consulted at the same index. A miss there
					// still returns true with found false, so the caller gets a null value and the
					// local string is not used.
					found = m_LocaleOverride.GetUnchecked(id, out value);
					return true;
				}
			}

			value = null;
            found = false;

			return false;
		}

		/// <summary>
		/// The stored group count comes first. A lone entry counts as 1 and an absent key as 0.
		/// </summary>
		private int LocalCount(Key id)
		{
			int count;
			if (m_LocalizedStringsCount.TryGetValue(id, out count))
				return count;

			string str;
			if (m_LocalizedStrings.TryGetValue(id, out str))
				return 1;

			return 0;
		}

		/// <summary>
		/// See <see cref="ColossalFramework.IO.IDataContainer.Serialize"/> for more details.
		/// </summary>
		public void Serialize(DataSerializer s)
		{
			// The write order is names, app id, count table, string table, then the append flag.
			// Deserialize reads in this order and gates later fields by version.
			s.WriteUniqueString(m_NativeName);
			s.WriteUniqueString(m_EnglishName);
			s.WriteUInt32(m_SteamAppID);
			s.WriteInt32(m_LocalizedStringsCount.Count);

			foreach (var p in m_LocalizedStringsCount)
			{
				var k = p.Key;
				k.Serialize(s);
				s.WriteInt32(p.Value);
			}

			s.WriteInt32(m_LocalizedStrings.Count);

			foreach (var p in m_LocalizedStrings)
			{
				p.Key.Serialize(s);
				s.WriteUniqueString(p.Value);
			}

			// This is written last so that readers of versions below 3, which stop before it,
			// still parse the rest.
			s.WriteBool(m_AppendOverride);
		}

		/// <summary>
		/// See <see cref="ColossalFramework.IO.IDataContainer.Deserialize"/> for more details.
		/// </summary>
		public void Deserialize(DataSerializer s)
		{
			// we still support loading old versions
			if (s.version < 1u)
			{
				return;
			}

			m_NativeName = s.ReadUniqueString();
			m_EnglishName = s.ReadUniqueString();

			if (s.version < 2u)
			{
				m_SteamAppID = 0u;
			}
			else
			{
				m_SteamAppID = s.ReadUInt32();
			}

			// skip index deserialization if requested.
			if ((s.mode & DataSerializer.Mode.Header) != 0)
			{
				return;
			}

			var entryCount = s.ReadInt32();

			// number of indexed string counts
			m_LocalizedStringsCount = new Dictionary<Key, int>(entryCount);

			// read indexed string counts
			for (var i = 0; i < entryCount; i++)
			{
				var k = new Key();
				k.Deserialize(s);
				var count = s.ReadInt32();
				// Add throws on a duplicate key in the stream.
				m_LocalizedStringsCount.Add(k, count);
			}


			entryCount = s.ReadInt32();
			// number of localized strings
			m_LocalizedStrings = new Dictionary<Key, string>(entryCount);

			// read localized strings
			for (var i = 0; i < entryCount; i++)
			{
				var k = new Key();
				k.Deserialize(s);
				var v = s.ReadUniqueString();
				m_LocalizedStrings.Add(k, v);
			}

			// keys from versions before 3 will always append
			if (s.version < 3u)
			{
				m_AppendOverride = true;
			}
			else
			{
				m_AppendOverride = s.ReadBool();
			}
		}

		/// <summary>
		/// Every incoming string overwrites any entry with the same key. With scope "mod" and key
		/// "TITLE", the stored key becomes "mod.TITLE". Keys with no string key are not prefixed,
		/// and group counts are not merged.
		/// </summary>
		public void Merge(string scope, Locale newLocale)
		{
			foreach (var p in newLocale.m_LocalizedStrings)
			{
				var key = p.Key;

				if (!string.IsNullOrEmpty(scope) && !string.IsNullOrEmpty(key.m_Key))
				{
					key.m_Key = scope + "." + key.m_Key;
				}

				m_LocalizedStrings[key] = p.Value;
			}
		}

		/// <summary>
		/// See <see cref="ColossalFramework.IO.IDataContainer.AfterDeserialize"/> for more details.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
		}

		/// <summary>
		///   <para>Get the count of the items at the id</para>
		/// </summary>
		/// <param name="id">The id (the exact id or the identifier without index)</param>
		/// <returns>
		///   <para>
		/// The number of items with matching identifier or with the matching identifier plus a numeric value
		/// Will have a return of 1 if an exact match is found with no index (0)
		/// </para>
		/// </returns>
		public int Count(Key id)
		{
			// Any exception is logged and turned into 0, so callers never see an exception from a
			// lookup.
			try
			{
                int overrideCount;
                if (OverrideCount(id, out overrideCount))
                    return overrideCount;

                int count;
				if (m_LocalizedStringsCount.TryGetValue(id, out count))
                    return count + overrideCount;

				string text;
				if (m_LocalizedStrings.TryGetValue(id, out text))
                    return 1 + overrideCount;

                // The warning fires only when neither this locale nor the override knows the key.
                if (overrideCount == 0)
				    CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Localization, "Error with "+id+": The id was not found in the localization files.");
				return overrideCount;
			}
			catch (Exception ex)
			{
				CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Localization, "Error with "+id+": "+ex.GetType()+": "+ex.Message);
				return 0;
			}
		}

		/// <summary>
		///   <para>Count of the items at the specified key / non-exception throwing check</para>
		/// </summary>
		/// <param name="id">The id (the exact id or the identifier without index)</param>
		/// <returns>
		///   <para>
		/// The number of items with matching identifier or with the matching identifier plus a numeric value
		/// Will have a return of 1 if an exact match is found with no index (0)
		/// </para>
		/// </returns>
		public int CountUnchecked(Key id)
		{
            int overrideCount;
            if (OverrideCount(id, out overrideCount))
                return overrideCount;

            int count;
			if (m_LocalizedStringsCount.TryGetValue(id, out count))
                return count + overrideCount;

			string str;
			if (m_LocalizedStrings.TryGetValue(id, out str))
                return 1 + overrideCount;

            return overrideCount;
		}

		/// <summary>
		/// Get the localized string associated with a key.
		/// </summary>
		/// <param name="id">The localized string key.</param>
		/// <returns>The localized string.</returns>
		public string Get(Key id)
		{
			try
			{
                string value;
                bool found;
                if (OverrideGet(id, out value, out found))
                    return value;
                
                if (m_LocalizedStrings.TryGetValue(id, out value))
					return value;
	
				CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Localization, "Error with "+id+": The id was not found in the localization files.");
				// A missing key returns the key's own text form, so the caller always gets a
				// displayable string.
				return id.ToString();
			}
			catch (Exception ex)
			{
				CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Localization, "Error with "+id+": "+ex.GetType()+": "+ex.Message);
				return id.ToString();
			}
		}

		/// <summary>
		/// Check for existence of a localized string.
		/// </summary>
		/// <param name="id">The localized string key.</param>
		/// <returns><c>true</c> if the key exists; otherwise, <c>false</c>.</returns>
		public bool Exists(Key id)
		{
			try
			{
                bool overrideExists;
                if(OverrideExists(id, out overrideExists))
                    return overrideExists;

				return m_LocalizedStrings.ContainsKey(id);
			}
			catch (Exception ex)
			{
				CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.Localization, "Error with "+id+": "+ex.GetType()+": "+ex.Message);
				return false;
			}
		}

		public string GetUnchecked(Key id)
		{
            string value;
            bool found;
            if (OverrideGet(id, out value, out found))
                return value;

			if (m_LocalizedStrings.TryGetValue(id, out value))
				return value;

			return id.ToString();
		}

		/// <summary>
		/// Gets the unchecked.
		/// </summary>
		/// <returns><c>true</c>, if unchecked was gotten, <c>false</c> otherwise.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="str">String.</param>
		public bool GetUnchecked(Key id, out string str)
		{
            bool found;
            // When the override decides the answer, a miss in the override returns false even if
            // the local table holds the key.
            if (OverrideGet(id, out str, out found))
            {
                if (found)
                    return true;
                
                str = null;
                return false;
            }

			str = null;
			string localString;
			if (m_LocalizedStrings.TryGetValue(id, out localString))
			{
				str = localString;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the amount of indexed entries of a specific identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>Count of indexed entries.</returns>
		public static uint Count(string id)
		{
			// Without a LocaleManager, or with a null or empty id, these static helpers return 0,
			// false or the id itself instead of throwing.
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return (uint)instance.m_Locale.Count(new Key{m_Identifier = id});
				}
			}

			return 0u;
		}

		/// <summary>
		/// Gets the amount of indexed entries of a specific identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="key">Additional string key.</param>
		/// <returns>Count of indexed entries.</returns>
		public static uint Count(string id, string key)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return (uint)instance.m_Locale.Count(new Key{m_Identifier = id, m_Key = key});
				}
			}

			return 0u;
		}

		/// <summary>
		/// Gets the unchecked amount of indexed entries of a specific identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>Count of indexed entries.</returns>
		public static uint CountUnchecked(string id)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return (uint)instance.m_Locale.CountUnchecked(new Key{m_Identifier = id});
				}
			}

			return 0u;
		}

		/// <summary>
		/// Gets the unchecked amount of indexed entries of a specific identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="key">Additional string key.</param>
		/// <returns>Count of indexed entries.</returns>
		public static uint CountUnchecked(string id, string key)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return (uint)instance.m_Locale.CountUnchecked(new Key{m_Identifier = id, m_Key = key});
				}
			}

			return 0u;
		}

		/// <summary>
		/// Check for existence of a localized string.
		/// </summary>
		/// <param name="id">The unique string id.</param>
		public static bool Exists(string id)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Exists(new Key{m_Identifier = id});
				}
			}

			return false;
		}

		/// <summary>
		/// Check for existence of a localized string.
		/// </summary>
		/// <param name="id">The unique string id.</param>
		/// <param name="key">Additional string key.</param>
		public static bool Exists(string id, string key)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Exists(new Key{m_Identifier = id, m_Key = key});
				}
			}

			return false;
		}

		/// <summary>
		/// Check for existence of a localized string.
		/// </summary>
		/// <param name="id">The unique string id.</param>
		/// <param name="index">An index.</param>
		public static bool Exists(string id, int index)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Exists(new Key{m_Identifier = id, m_Index = index});
				}
			}

			return false;
		}

		/// <summary>
		/// Check for existence of a localized string.
		/// </summary>
		/// <param name="id">The unique string id.</param>
		/// <param name="key">Additional string key.</param>
		/// <param name="index">An index.</param>
		public static bool Exists(string id, string key, int index)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Exists(new Key{m_Identifier = id, m_Key = key, m_Index = index});
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		public static string Get(string id)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Get(new Key{m_Identifier = id});
				}
			}

			// With no manager or an empty id, the raw id is returned unchanged, which may be null.
			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="key">Additional string key.</param>
		public static string Get(string id, string key)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Get(new Key{m_Identifier = id, m_Key = key});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="index">An index.</param>
		public static string Get(string id, int index)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Get(new Key{m_Identifier = id, m_Index = index});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="key">Additional string key.</param>
		/// <param name="index">An index.</param>
		public static string Get(string id, string key, int index)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.Get(new Key{m_Identifier = id, m_Key = key, m_Index = index});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		public static string GetUnchecked(string id)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="key">Additional string key.</param>
		public static string GetUnchecked(string id, string key)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id, m_Key = key});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="index">An index.</param>
		public static string GetUnchecked(string id, int index)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id, m_Index = index});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="key">Additional string key.</param>
		/// <param name="index">An index.</param>
		public static string GetUnchecked(string id, string key, int index)
		{
			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id, m_Key = key, m_Index = index});
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="str">String.</param>
		public static bool GetUnchecked(string id, out string str)
		{
			str = null;

			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id}, out str);
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the localized string from the default localization file.
		/// </summary>
		/// <param name="id">Identifier of the string.</param>
		/// <param name="key">Additional string key.</param>
		/// <param name="str">String.</param>
		public static bool GetUnchecked(string id, string key, out string str)
		{
			str = null;

			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id, m_Key = key}, out str);
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the unchecked.
		/// </summary>
		/// <returns><c>true</c>, if unchecked was gotten, <c>false</c> otherwise.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="index">An index.</param>
		/// <param name="str">String.</param>
		public static bool GetUnchecked(string id, int index, out string str)
		{
			str = null;

			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id, m_Index = index}, out str);
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the unchecked.
		/// </summary>
		/// <returns><c>true</c>, if unchecked was gotten, <c>false</c> otherwise.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="key">Key.</param>
		/// <param name="index">The index.</param>
		/// <param name="str">String.</param>
		public static bool GetUnchecked(string id, string key, int index, out string str)
		{
			str = null;

			if (SingletonLite<LocaleManager>.exists)
			{
				var instance = SingletonLite<LocaleManager>.instance;

				if (!string.IsNullOrEmpty(id))
				{
					return instance.m_Locale.GetUnchecked(new Key{m_Identifier = id, m_Key = key, m_Index = index}, out str);
				}
			}

			return false;
		}

		/// <summary>
		/// The locale currently overriding the active locale, if any.
		/// </summary>
		public static Locale LocaleOverride 
		{
			// This reads and writes the override of the manager's active locale. The setter does
			// nothing when no manager exists.
			get
			{
				return SingletonLite<LocaleManager>.exists ? SingletonLite<LocaleManager>.instance.m_Locale.m_LocaleOverride : null;
			}
			set
			{
				if (SingletonLite<LocaleManager>.exists)
					SingletonLite<LocaleManager>.instance.m_Locale.m_LocaleOverride = value;
			}
		}

		/// <summary>
		/// Get all strings attached to an id and key pair in the override Locale
		/// </summary>
		public static string[] GetOverriddenLocalizedStrings(string id, string key)
		{
			// A null id or a missing override yields an empty array, never null.
			if (SingletonLite<LocaleManager>.exists && id != null && SingletonLite<LocaleManager>.instance.m_Locale.m_LocaleOverride != null)
				return SingletonLite<LocaleManager>.instance.m_Locale.m_LocaleOverride.GetLocalizedStrings(new Key{m_Identifier = id, m_Key = key});
			else
				return new string [0];
		}

		/// <summary>
		/// Set or update strings attached to an id and key pair in the override Locale
		/// Leaving an array of strings empty will result in no changes
		/// </summary>
		public static void SetOverriddenLocalizedStrings(string id, string key, string[] localizedStrings)
		{
			if (SingletonLite<LocaleManager>.exists && id != null && SingletonLite<LocaleManager>.instance.m_Locale.m_LocaleOverride != null)
				SingletonLite<LocaleManager>.instance.m_Locale.m_LocaleOverride.SetOverriddenLocalizedStrings(new Key{m_Identifier = id, m_Key = key}, localizedStrings);
		}
	}
}
