/*
 * Holds the menu path under which a UI component class is listed, read back through name.
 */
using System;
namespace ColossalFramework.UI
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class UIComponentMenuAttribute : Attribute
	{
		private string m_Name;
		public string name
		{
			get
			{
				return m_Name;
			}
		}
		public UIComponentMenuAttribute(string menuName)
		{
			m_Name = menuName;
		}
	}
}
