namespace ColossalFramework.DataBinding
{
	using System.Reflection;
	using UnityEngine;

	/// <summary>
	/// A field or property of a component, read and written by reflection. hasChanged tells whether the member's
	/// value differs from the baseline taken at creation, by ClearChangedFlag or by the last write through value.
	/// </summary>
	public class SynchronizedProperty
	{
		private readonly Component m_Component;
		private readonly FieldInfo m_Field;
		private readonly PropertyInfo m_Property;
		private object m_Baseline;

		public SynchronizedProperty(Component component, MemberInfo member)
		{
			m_Component = component;
			m_Field = member as FieldInfo;
			m_Property = member as PropertyInfo;
			m_Baseline = value;
		}

		public object value
		{
			get { return m_Field != null ? m_Field.GetValue(m_Component) : m_Property.GetValue(m_Component, null); }
			set
			{
				if (m_Field != null)
					m_Field.SetValue(m_Component, value);
				else
					m_Property.SetValue(m_Component, value, null);
				m_Baseline = this.value;
			}
		}

		public bool hasChanged
		{
			get { return !object.Equals(value, m_Baseline); }
		}

		public void ClearChangedFlag()
		{
			m_Baseline = value;
		}
	}

	/// <summary>A data binding component (BindEvent, BindProperty).</summary>
	public interface IComponent
	{
	}

	/// <summary>
	/// Sets component members by key: SetProperties takes TooltipHelper.Format text and writes each value to the
	/// members bound to its key.
	/// </summary>
	public class BindPropertyByKey : MonoBehaviour
	{
		[System.Serializable]
		public class BindingInfo
		{
			public string key;
			public BindingReference target;
		}

		[SerializeField]
		protected System.Collections.Generic.List<BindingInfo> m_Bindings = new System.Collections.Generic.List<BindingInfo>();

		public System.Collections.Generic.List<BindingInfo> bindings
		{
			get { return m_Bindings; }
		}

		public void SetProperties(string properties)
		{
			foreach (string pair in properties.Split(ColossalFramework.UI.TooltipHelper.kPairSeparator))
			{
				int split = pair.IndexOf(ColossalFramework.UI.TooltipHelper.kKeySeparator);
				if (split < 0)
					continue;
				string key = pair.Substring(0, split);
				foreach (BindingInfo binding in m_Bindings)
				{
					if (binding.key == key && binding.target != null && binding.target.isValid)
					{
						SynchronizedProperty property = binding.target.GetProperty();
						if (property != null)
							property.value = pair.Substring(split + 1);
					}
				}
			}
		}
	}
}
