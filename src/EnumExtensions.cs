namespace ColossalFramework {
	using System;
	using System.Reflection;

	/// <summary>
	/// Places an enum value at an index within a category, under a display name. A value may carry one per
	/// category.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class EnumPositionAttribute : Attribute {
		public string category;
		public string name;
		public int index;

		public EnumPositionAttribute(int index) : this(null, null, index) {
		}

		public EnumPositionAttribute(string category, string name, int index) {
			this.category = category;
			this.name = name;
			this.index = index;
		}
	}

	/// <summary>
	/// One enum value with the index, name and category that its position attribute gives it.
	/// </summary>
	public struct PositionData<T> {
		public int index;
		public string enumName;
		public string enumCategory;
		public T enumValue;
	}

	/// <summary>
	/// Reads the position attribute of an enum value. Without a category the first attribute counts; a value
	/// with no matching attribute has index -1, no category, and its own name.
	/// </summary>
	public static class EnumExtensions {
		static EnumPositionAttribute GetPosition<T>(T value, string category) where T : struct, IConvertible {
			FieldInfo field = typeof(T).GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
			if (field == null)
				return null;
			foreach (EnumPositionAttribute attribute in field.GetCustomAttributes(typeof(EnumPositionAttribute), false)) {
				if (category == null || string.Equals(attribute.category, category, StringComparison.OrdinalIgnoreCase))
					return attribute;
			}
			return null;
		}

		public static int Index<T>(this T value) where T : struct, IConvertible {
			return value.Index(null);
		}

		public static int Index<T>(this T value, string category) where T : struct, IConvertible {
			EnumPositionAttribute position = GetPosition(value, category);
			return position != null ? position.index : -1;
		}

		public static string Category<T>(this T value) where T : struct, IConvertible {
			return value.Category(null);
		}

		public static string Category<T>(this T value, string category) where T : struct, IConvertible {
			EnumPositionAttribute position = GetPosition(value, category);
			return position != null ? position.category : null;
		}

		public static string Name<T>(this T value) where T : struct, IConvertible {
			return value.Name(null);
		}

		public static string Name<T>(this T value, string category) where T : struct, IConvertible {
			EnumPositionAttribute position = GetPosition(value, category);
			return position != null && position.name != null ? position.name : value.ToString();
		}
	}
}
