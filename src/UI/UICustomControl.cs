/*
 * MonoBehaviour base that gives a script cached access to the UIComponent on its own GameObject
 * and forwards name lookups of child components to it.
 */
namespace ColossalFramework.UI
{
	using UnityEngine;

	public class UICustomControl : MonoBehaviour
	{
		public UIComponent component
		{
			get
			{
				// The lookup is cached once found; while none exists, GetComponent runs again on
				// every access.
				if (m_Component == null)
				{
					m_Component = base.GetComponent<UIComponent>();
				}
				return m_Component;
			}
		}

		public UIComponent Find(string searchName)
		{
			return this.component.Find(searchName);
		}

		public T Find<T>(string searchName) where T: UIComponent
		{
			return this.component.Find<T>(searchName);
		}

		private UIComponent m_Component;
	}
}
