using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// A scroll bar: value runs from minValue to maxValue - scrollSize, scrollSize being the part that is in view.
	/// The thumb (a child, or a child of the track) spans that part of the track (less thumbPadding) and is dragged
	/// along it with the left mouse button.
	/// </summary>
	[ExecuteInEditMode]
	[UIComponentMenu("Scrollbar")]
	public class UIScrollbar : UIComponent
	{
		[SerializeField]
		protected UIOrientation m_Orientation = UIOrientation.Vertical;
		[SerializeField]
		protected float m_RawValue;
		[SerializeField]
		protected float m_MinValue;
		[SerializeField]
		protected float m_MaxValue = 100f;
		[SerializeField]
		protected float m_StepSize = 1f;
		[SerializeField]
		protected float m_ScrollSize = 1f;
		[SerializeField]
		protected UIComponent m_Thumb;
		[SerializeField]
		protected UIComponent m_Track;
		[SerializeField]
		protected RectOffset m_ThumbPadding;
		private bool m_Dragging;
		/// <summary>Where along the thumb the drag took it, in pixels.</summary>
		private float m_ThumbGrab;

		public event PropertyChangedEventHandler<float> eventValueChanged;

		public UIOrientation orientation
		{
			get { return m_Orientation; }
			set
			{
				if (value != m_Orientation)
				{
					m_Orientation = value;
					UpdateThumb();
				}
			}
		}

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				this.value = m_RawValue;
				UpdateThumb();
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				this.value = m_RawValue;
				UpdateThumb();
			}
		}

		public float stepSize
		{
			get { return m_StepSize; }
			set
			{
				m_StepSize = Mathf.Max(0f, value);
				this.value = m_RawValue;
			}
		}

		/// <summary>The extent that is in view: the thumb's share of the track.</summary>
		public float scrollSize
		{
			get { return m_ScrollSize; }
			set
			{
				m_ScrollSize = Mathf.Max(0f, value);
				this.value = m_RawValue;
				UpdateThumb();
			}
		}

		/// <summary>Kept between minValue and maxValue - scrollSize, on the step.</summary>
		public float value
		{
			get { return m_RawValue; }
			set
			{
				float max = Mathf.Max(m_MinValue, m_MaxValue - m_ScrollSize);
				if (m_StepSize > 0f)
					value = m_MinValue + Mathf.Round((value - m_MinValue) / m_StepSize) * m_StepSize;
				value = Mathf.Clamp(value, m_MinValue, max);
				if (value != m_RawValue)
				{
					m_RawValue = value;
					OnValueChanged();
				}
			}
		}

		public UIComponent thumbObject
		{
			get { return m_Thumb; }
			set
			{
				if (value != m_Thumb)
				{
					m_Thumb = value;
					UpdateThumb();
				}
			}
		}

		public UIComponent trackObject
		{
			get { return m_Track; }
			set
			{
				if (value != m_Track)
				{
					m_Track = value;
					UpdateThumb();
				}
			}
		}

		public RectOffset thumbPadding
		{
			get
			{
				if (m_ThumbPadding == null)
					m_ThumbPadding = new RectOffset();
				return m_ThumbPadding;
			}
			set
			{
				m_ThumbPadding = RectExtensions.ConstrainPadding(value);
				UpdateThumb();
			}
		}

		protected internal virtual void OnValueChanged()
		{
			UpdateThumb();
			Invalidate();
			if (eventValueChanged != null)
				eventValueChanged(this, m_RawValue);
			Invoke("OnValueChanged", m_RawValue);
		}

		private float Along(Vector2 v)
		{
			return m_Orientation == UIOrientation.Vertical ? v.y : v.x;
		}

		/// <summary>The track less the thumb padding, in this component's pixels: start and length along the bar.</summary>
		private void GetTrack(out Vector2 start, out float length)
		{
			Vector2 origin = Vector2.zero;
			Vector2 extent = size;
			if (m_Track != null)
			{
				origin = m_Track.absolutePosition - absolutePosition;
				extent = m_Track.size;
			}
			RectOffset padding = thumbPadding;
			start = origin + new Vector2(padding.left, padding.top);
			length = m_Orientation == UIOrientation.Vertical ? extent.y - padding.vertical : extent.x - padding.horizontal;
		}

		/// <summary>Sizes the thumb to the part in view and moves it to the value.</summary>
		private void UpdateThumb()
		{
			if (m_Thumb == null)
				return;
			Vector2 start;
			float length;
			GetTrack(out start, out length);
			float range = m_MaxValue - m_MinValue;
			float thumbLength = range > 0f ? Mathf.Min(length, length * m_ScrollSize / range) : length;
			float offset = range > 0f ? (m_RawValue - m_MinValue) / range * length : 0f;
			Vector2 place;
			if (m_Orientation == UIOrientation.Vertical)
			{
				m_Thumb.height = thumbLength;
				place = start + new Vector2(0f, offset);
			}
			else
			{
				m_Thumb.width = thumbLength;
				place = start + new Vector2(offset, 0f);
			}
			Vector3 parentPosition = m_Thumb.parent != null ? m_Thumb.parent.absolutePosition - absolutePosition : Vector3.zero;
			m_Thumb.relativePosition = (Vector3)place - parentPosition;
		}

		/// <summary>The value that puts the thumb's start at that many pixels along this component.</summary>
		private float ValueAt(float thumbStart)
		{
			Vector2 start;
			float length;
			GetTrack(out start, out length);
			return length > 0f ? m_MinValue + (thumbStart - Along(start)) / length * (m_MaxValue - m_MinValue) : m_MinValue;
		}

		protected internal override void OnMouseDown(UIMouseEventParameter p)
		{
			UIComponent source = p.source;
			if (m_Thumb != null && source != null && p.buttons.IsFlagSet(UIMouseButton.Left) && source.transform.IsChildOf(m_Thumb.transform))
			{
				m_Dragging = true;
				m_ThumbGrab = Along(GetHitPosition(p)) - Along(m_Thumb.absolutePosition - absolutePosition);
			}
			base.OnMouseDown(p);
		}

		protected internal override void OnMouseMove(UIMouseEventParameter p)
		{
			if (m_Dragging && p.buttons.IsFlagSet(UIMouseButton.Left))
			{
				value = ValueAt(Along(GetHitPosition(p)) - m_ThumbGrab);
				p.Use();
			}
			base.OnMouseMove(p);
		}

		protected internal override void OnMouseUp(UIMouseEventParameter p)
		{
			m_Dragging = false;
			base.OnMouseUp(p);
		}

		protected internal override void OnSizeChanged()
		{
			base.OnSizeChanged();
			UpdateThumb();
		}

		public override void Start()
		{
			base.Start();
			UpdateThumb();
		}
	}
}
