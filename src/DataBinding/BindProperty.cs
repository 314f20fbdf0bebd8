/*
 * Keeps a value in step between two members named by serialized binding references, copying it in
 * Update each frame. Bind resolves SynchronizedProperty wrappers, pushes the source value into the
 * target and subscribes to reference-change events. Unbind drops the wrappers and unsubscribes.
 * Any change to either reference triggers Unbind then Bind. The m_IsBound and m_EventsAttached
 * flags make repeated Bind and Unbind calls, such as OnEnable followed by Start, harmless.
 */
namespace ColossalFramework.DataBinding
{
	using UnityEngine;
	using System.Reflection;

	using ColossalFramework.UI;

	public class BindProperty : MonoBehaviour, IComponent
	{
		[SerializeField]
		protected BindingReference m_DataSource;
		[SerializeField]
		protected BindingReference m_DataTarget;
		[SerializeField]
		protected bool m_Bidirectional = false;
		[SerializeField]
		protected bool m_UpdateUIHidden = false;

		/// <summary>
		/// Used only for the visibility check in Update; it is null when the referenced component
		/// is not a UIComponent.
		/// </summary>
		private UIComponent m_SourceUIComponent;
		private UIComponent m_TargetUIComponent;

		private SynchronizedProperty m_SourceProperty = null;
		private SynchronizedProperty m_TargetProperty = null;
		private bool m_IsBound = false;
		private bool m_EventsAttached = false;

		public BindingReference dataSource
		{
			get { return this.m_DataSource; }
			set { this.m_DataSource = value; }
		}

		public BindingReference dataTarget
		{
			get { return this.m_DataTarget; }
			set { this.m_DataTarget = value; }
		}

		public bool bidirectional
		{
			get { return this.m_Bidirectional; }
			set { this.m_Bidirectional = value; }
		}

		public bool updateUIHidden
		{
			get { return this.m_UpdateUIHidden; }
			set { this.m_UpdateUIHidden = value; }
		}

		private void OnEnable()
		{
			this.Bind();
		}

		private void Start()
		{
			this.Bind();
		}

		private void OnDisable()
		{
			this.Unbind();
		}

		private void Update()
		{
			if (m_SourceProperty != null && m_TargetProperty != null)
			{
				if(!updateUIHidden)
				{
					// Syncing is skipped only when both endpoints are hidden UI components; if
					// either endpoint is not a UIComponent, visibility is forced true.
					bool visible = false;
					if (m_SourceUIComponent != null)
					{
						visible |= m_SourceUIComponent.isVisible;
					}
					if (m_TargetUIComponent != null)
					{
						visible |= m_TargetUIComponent.isVisible;
					}
					if(m_SourceUIComponent == null || m_TargetUIComponent == null)
					{
						visible = true;
					}
					if(!visible)
					{
						return;
					}
				}
			
				// Source changes take priority; the target is checked only in frames where the
				// source reports no change.
				if (m_SourceProperty.hasChanged)
				{
					m_TargetProperty.value = m_SourceProperty.value;
					// Clearing the flag after copying keeps the same change from being copied
					// again on later frames.
					m_SourceProperty.ClearChangedFlag();
				}
				else if (this.m_Bidirectional && m_TargetProperty.hasChanged)
				{
					m_SourceProperty.value = m_TargetProperty.value;
					m_TargetProperty.ClearChangedFlag();
				}
			}
		}

		public void Bind()
		{
			if (!m_IsBound)
			{
				if (m_DataSource.isValid && m_DataTarget.isValid)
				{
					m_SourceProperty = m_DataSource.GetProperty();
					m_TargetProperty = m_DataTarget.GetProperty();

					m_SourceUIComponent = m_DataSource.component as UIComponent;
					m_TargetUIComponent = m_DataTarget.component as UIComponent;

					// Both members must resolve; otherwise Update does nothing, and a later Bind
					// retries.
					m_IsBound = m_SourceProperty != null && m_TargetProperty != null;

					if (m_IsBound)
					{
						// The initial sync is always source to target, even when bidirectional.
						m_TargetProperty.value = m_SourceProperty.value;
					}
				}
			}
			// Runs even when binding failed, so a later edit to either reference can retry through
			// the handlers.
			this.AttachEvent();
		}

		public void Unbind()
		{
			if (m_IsBound)
			{
				this.m_SourceProperty = null;
				this.m_TargetProperty = null;
				this.m_IsBound = false;
			}
			// After unsubscribing, reference edits are ignored until Bind runs again.
			this.DetachEvent();
		}

		private void AttachEvent()
		{
			if (!m_EventsAttached)
			{
				m_EventsAttached = true;
				m_DataSource.eventComponentChanged += HandleDataSourceChanged;
				m_DataTarget.eventComponentChanged += HandleDataTargetChanged;
				m_DataSource.eventMemberNameChanged += HandleDataSourceMemberNameChanged;
				m_DataTarget.eventMemberNameChanged += HandleDataTargetMemberNameChanged;
			}
		}

		private void DetachEvent()
		{
			if(m_EventsAttached)
			{
				m_EventsAttached = false;
				m_DataSource.eventComponentChanged -= HandleDataSourceChanged;
				m_DataTarget.eventComponentChanged -= HandleDataTargetChanged;
				m_DataSource.eventMemberNameChanged -= HandleDataSourceMemberNameChanged;
				m_DataTarget.eventMemberNameChanged -= HandleDataTargetMemberNameChanged;
			}
		}

		/// <summary>
		/// All four handlers ignore their argument and rebuild the binding from the current
		/// references.
		/// </summary>
		private void HandleDataSourceChanged(Component component)
		{
			this.Unbind();
			this.Bind();
		}

		private void HandleDataTargetChanged(Component component)
		{
			this.Unbind();
			this.Bind();
		}

		private void HandleDataSourceMemberNameChanged(string name)
		{
			this.Unbind();
			this.Bind();
		}

		private void HandleDataTargetMemberNameChanged(string name)
		{
			this.Unbind();
			this.Bind();
		}
	}
}
