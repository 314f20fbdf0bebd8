using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// The view's library of panels shown on demand: the UI components put under this GameObject. Init moves
	/// them into the view, hidden, and keeps them by name.
	/// </summary>
	public class UIDynamicPanels : MonoBehaviour
	{
		private readonly Dictionary<string, UIComponent> m_Panels = new Dictionary<string, UIComponent>();
		private UIView m_View;

		public void Init(UIView view)
		{
			m_View = view;
			m_Panels.Clear();
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				UIComponent panel = transform.GetChild(i).GetComponent<UIComponent>();
				if (panel == null)
					continue;
				m_Panels[panel.cachedName] = panel;
				view.AttachUIComponent(panel.gameObject);
				panel.Hide();
			}
		}

		public void Release()
		{
			m_Panels.Clear();
			m_View = null;
		}

		/// <summary>The panel of that name, or null.</summary>
		public UIComponent Get(string name)
		{
			UIComponent panel;
			return name != null && m_Panels.TryGetValue(name, out panel) ? panel : null;
		}

		/// <summary>
		/// Shows the panel in front, over the view's modal effect, as the top modal; when it is popped, the panel hides
		/// (and the effect too once no modal is left) before the callback runs.
		/// </summary>
		public UIComponent ShowModal(string name, UIView.ModalPoppedCallback callback)
		{
			UIComponent panel = Get(name);
			if (panel == null)
				return null;
			UIComponent effect = m_View != null ? m_View.panelsLibraryModalEffect : null;
			if (effect != null)
			{
				effect.Show();
				effect.BringToFront();
			}
			panel.Show();
			panel.BringToFront();
			UIView.PushModal(panel, c =>
			{
				panel.Hide();
				if (effect != null && UIView.GetModalComponent() == null)
					effect.Hide();
				if (callback != null)
					callback(c);
			});
			panel.Focus();
			return panel;
		}
	}
}
