using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// A panel whose children scroll: scrollPosition (pixels, from 0 to what the children span beyond the panel)
	/// shifts them up and left; the mouse wheel moves it and the vertical scrollbar follows it and drives it. With
	/// autoLayout the children are placed in a row or column inside scrollPadding, each with autoLayoutPadding
	/// around it. What lies outside is cut off when clipChildren is set.
	/// </summary>
	[ExecuteInEditMode]
	[UIComponentMenu("Containers/Scrollable Panel")]
	public class UIScrollablePanel : UIComponent
	{
		[SerializeField]
		protected UITextureAtlas m_Atlas;
		[SerializeField]
		protected string m_BackgroundSprite;
		[SerializeField]
		protected bool m_AutoLayout;
		[SerializeField]
		protected LayoutDirection m_AutoLayoutDirection;
		[SerializeField]
		protected RectOffset m_ScrollPadding;
		[SerializeField]
		protected RectOffset m_AutoLayoutPadding;
		[SerializeField]
		protected UIOrientation m_ScrollWheelDirection = UIOrientation.Vertical;
		[SerializeField]
		protected float m_ScrollWheelAmount = 10f;
		[SerializeField]
		protected Vector2 m_ScrollPosition;
		[SerializeField]
		protected UIScrollbar m_VerticalScrollbar;
		/// <summary>Set while this panel moves its children or sets up the scrollbar, whose events it then ignores.</summary>
		private bool m_Arranging;

		/// <summary>A scrollable panel takes focus unless told otherwise, so that what it lists stays open while it has it.</summary>
		public UIScrollablePanel()
		{
			m_CanFocus = true;
		}

		public UITextureAtlas atlas
		{
			get
			{
				if (m_Atlas == null)
				{
					UIView view = GetUIView();
					if (view != null)
						m_Atlas = view.defaultAtlas;
				}
				return m_Atlas;
			}
			set
			{
				if (!UITextureAtlas.Equals(value, m_Atlas))
				{
					m_Atlas = value;
					Invalidate();
				}
			}
		}

		public string backgroundSprite
		{
			get { return m_BackgroundSprite; }
			set
			{
				if (value != m_BackgroundSprite)
				{
					m_BackgroundSprite = value;
					Invalidate();
				}
			}
		}

		public bool autoLayout
		{
			get { return m_AutoLayout; }
			set
			{
				if (value != m_AutoLayout)
				{
					m_AutoLayout = value;
					Reset();
				}
			}
		}

		public LayoutDirection autoLayoutDirection
		{
			get { return m_AutoLayoutDirection; }
			set
			{
				if (value != m_AutoLayoutDirection)
				{
					m_AutoLayoutDirection = value;
					Reset();
				}
			}
		}

		public RectOffset scrollPadding
		{
			get
			{
				if (m_ScrollPadding == null)
					m_ScrollPadding = new RectOffset();
				return m_ScrollPadding;
			}
			set
			{
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, m_ScrollPadding))
				{
					m_ScrollPadding = value;
					Reset();
				}
			}
		}

		public RectOffset autoLayoutPadding
		{
			get
			{
				if (m_AutoLayoutPadding == null)
					m_AutoLayoutPadding = new RectOffset();
				return m_AutoLayoutPadding;
			}
			set
			{
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, m_AutoLayoutPadding))
				{
					m_AutoLayoutPadding = value;
					Reset();
				}
			}
		}

		public UIOrientation scrollWheelDirection
		{
			get { return m_ScrollWheelDirection; }
			set { m_ScrollWheelDirection = value; }
		}

		public UIScrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set
			{
				if (value != m_VerticalScrollbar)
				{
					if (m_VerticalScrollbar != null)
						m_VerticalScrollbar.eventValueChanged -= OnScrollbarValueChanged;
					m_VerticalScrollbar = value;
					if (value != null)
						value.eventValueChanged += OnScrollbarValueChanged;
					UpdateScrollbars();
				}
			}
		}

		/// <summary>How far the children are scrolled, kept between zero and what they span beyond the panel.</summary>
		public Vector2 scrollPosition
		{
			get { return m_ScrollPosition; }
			set
			{
				Vector2 max = Vector2.Max(Vector2.zero, CalculateViewSize() - size);
				value = Vector2.Min(max, Vector2.Max(Vector2.zero, value));
				if (value != m_ScrollPosition)
				{
					Vector3 delta = value - m_ScrollPosition;
					m_ScrollPosition = value;
					m_Arranging = true;
					try
					{
						for (int i = 0; i < m_ChildComponents.Count; i++)
							m_ChildComponents[i].relativePosition -= delta;
					}
					finally
					{
						m_Arranging = false;
					}
					UpdateScrollbars();
					Invalidate();
				}
			}
		}

		/// <summary>What the visible children span, unscrolled, with the scroll padding at the right and bottom.</summary>
		public Vector2 CalculateViewSize()
		{
			Vector2 extent = Vector2.zero;
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				UIComponent child = m_ChildComponents[i];
				if (child.isVisibleSelf)
					extent = Vector2.Max(extent, (Vector2)child.relativePosition + child.size);
			}
			return extent + m_ScrollPosition + new Vector2(scrollPadding.right, scrollPadding.bottom);
		}

		/// <summary>Lays the children out again (with autoLayout), clamps the scroll position and updates the scrollbar.</summary>
		public void Reset()
		{
			if (m_AutoLayout)
				AutoArrange();
			scrollPosition = m_ScrollPosition;
			UpdateScrollbars();
			Invalidate();
		}

		/// <summary>Places the visible children one after another from the padded upper left corner, less the scroll position.</summary>
		private void AutoArrange()
		{
			m_Arranging = true;
			try
			{
				RectOffset spacing = autoLayoutPadding;
				Vector2 next = new Vector2(scrollPadding.left, scrollPadding.top) - m_ScrollPosition;
				for (int i = 0; i < m_ChildComponents.Count; i++)
				{
					UIComponent child = m_ChildComponents[i];
					if (!child.isVisibleSelf || !child.enabled || !child.gameObject.activeSelf)
						continue;
					child.relativePosition = new Vector3(next.x + spacing.left, next.y + spacing.top);
					if (m_AutoLayoutDirection == LayoutDirection.Horizontal)
						next.x += child.width + spacing.horizontal;
					else
						next.y += child.height + spacing.vertical;
				}
			}
			finally
			{
				m_Arranging = false;
			}
		}

		/// <summary>The scrollbar's range becomes what the children span, its scroll size the panel's height, its value the scroll position.</summary>
		private void UpdateScrollbars()
		{
			if (m_VerticalScrollbar == null)
				return;
			m_Arranging = true;
			try
			{
				m_VerticalScrollbar.minValue = 0f;
				m_VerticalScrollbar.maxValue = CalculateViewSize().y;
				m_VerticalScrollbar.scrollSize = height;
				m_VerticalScrollbar.value = m_ScrollPosition.y;
			}
			finally
			{
				m_Arranging = false;
			}
		}

		private void OnScrollbarValueChanged(UIComponent scrollbar, float value)
		{
			if (!m_Arranging)
				scrollPosition = new Vector2(m_ScrollPosition.x, value);
		}

		private void OnChildChanged(UIComponent child, Vector2 value)
		{
			if (!m_Arranging)
				Reset();
		}

		private void OnChildVisibilityChanged(UIComponent child, bool value)
		{
			if (!m_Arranging)
				Reset();
		}

		protected internal override void OnComponentAdded(UIComponent child)
		{
			base.OnComponentAdded(child);
			child.eventSizeChanged += OnChildChanged;
			child.eventPositionChanged += OnChildChanged;
			child.eventVisibilityChanged += OnChildVisibilityChanged;
			Reset();
		}

		protected internal override void OnComponentRemoved(UIComponent child)
		{
			base.OnComponentRemoved(child);
			if (child != null)
			{
				child.eventSizeChanged -= OnChildChanged;
				child.eventPositionChanged -= OnChildChanged;
				child.eventVisibilityChanged -= OnChildVisibilityChanged;
			}
			Reset();
		}

		protected internal override void OnSizeChanged()
		{
			base.OnSizeChanged();
			Reset();
		}

		/// <summary>The wheel scrolls by m_ScrollWheelAmount pixels a notch in the wheel's direction; wheeling down goes on down the list.</summary>
		protected internal override void OnMouseWheel(UIMouseEventParameter p)
		{
			if (!p.used)
			{
				float amount = -p.wheelDelta * m_ScrollWheelAmount;
				scrollPosition += m_ScrollWheelDirection == UIOrientation.Vertical ? new Vector2(0f, amount) : new Vector2(amount, 0f);
				p.Use();
			}
			base.OnMouseWheel(p);
		}

		protected override void OnRebuildRenderData()
		{
			if (atlas == null || string.IsNullOrEmpty(backgroundSprite))
				return;
			UITextureAtlas.SpriteInfo spriteInfo = atlas[backgroundSprite];
			if (spriteInfo == null)
				return;
			renderData.material = atlas.material;
			UISprite.RenderOptions options = new UISprite.RenderOptions
			{
				atlas = atlas,
				color = ApplyOpacity(isEnabled ? color : disabledColor),
				fillAmount = 1f,
				offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset),
				pixelsToUnits = PixelsToUnits(),
				size = size,
				spriteInfo = spriteInfo
			};
			if (spriteInfo.isSliced)
				UISlicedSprite.RenderSprite(renderData, options);
			else
				UISprite.RenderSprite(renderData, options);
		}
	}
}
