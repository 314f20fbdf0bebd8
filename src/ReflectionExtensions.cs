namespace ColossalFramework {
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	public static class ReflectionExtensions {
		public static FieldInfo[] GetAllFields(this Type type) {
			return type.GetAllFields(false);
		}

		/// <summary>
		/// Public and non-public, instance and static fields, walking the base types unless declaredOnly.
		/// </summary>
		public static FieldInfo[] GetAllFields(this Type type, bool declaredOnly) {
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null; t = declaredOnly ? null : t.BaseType)
				fields.AddRange(t.GetFields(flags));
			return fields.ToArray();
		}
	}
}
