/*
 * Marks a field with an optional category, file name and editor-hiding flag, stored as plain
 * values with no checks.
 */
using System;

namespace ColossalFramework.Globalization
{
	/// <summary>
	/// Only fields can carry it, and at most once each.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class LocaleAttribute : System.Attribute
	{
		private string m_Category;
		private string m_File;
		private bool m_HideInEditor;

		public string category
		{
			get
			{
				return m_Category;
			}

			set
			{
				m_Category = value;
			}
		}

		public string file
		{
			get
			{
				return m_File;
			}

			set
			{
				m_File = value;
			}
		}

		public bool hideInEditor
		{
			get
			{
				return m_HideInEditor;
			}

			set
			{
				m_HideInEditor = value;
			}
		}
	}
}
