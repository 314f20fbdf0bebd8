/*
 * Lays out and draws a container component. It keeps a background sprite and layout settings. When
 * autoLayout is on, it places its visible children in rows or columns from a chosen corner,
 * optionally wrapping, and can then resize itself to fit them. Setters for layout options call
 * Reset, while setters for the atlas, flip and sprite only call Invalidate. Child events hooked on
 * add trigger rearranging. A resolution change only raises m_ResetNeeded, which LateUpdate handles
 * after the one-time Initialize.
 */
using UnityEngine;
namespace ColossalFramework.UI
{
	[ExecuteInEditMode]
	[UIComponentMenu("Containers/Panel")]
	public class UIPanel : UIComponent
	{
		[SerializeField]
		protected UITextureAtlas m_Atlas;
		[SerializeField]
		protected string m_BackgroundSprite;
		[SerializeField]
		protected UISpriteFlip m_Flip;
		[SerializeField]
		protected RectOffset m_Padding;
		[SerializeField]
		protected bool m_AutoLayout;
		[SerializeField]
		protected bool m_AutoFitChildrenHorizontally;
		[SerializeField]
		protected bool m_AutoFitChildrenVertically;
		[SerializeField]
		protected int m_VerticalSpacing;
		[SerializeField]
		protected RectOffset m_AutoLayoutPadding;
		[SerializeField]
		protected LayoutDirection m_AutoLayoutDirection;
		[SerializeField]
		protected LayoutStart m_AutoLayoutStart;
		[SerializeField]
		protected bool m_WrapLayout;
		[SerializeField]
		protected bool m_Center;
		/// <summary>
		/// Set on the first LateUpdate so that Initialize does its work only once.
		/// </summary>
		private bool m_Initialized;
		/// <summary>
		/// Raised by a resolution change and cleared in LateUpdate once the panel is visible.
		/// </summary>
		private bool m_ResetNeeded;
		public UITextureAtlas atlas
		{
			// With no atlas assigned, the getter borrows the owning view's default atlas and
			// caches it in m_Atlas, so later reads skip the lookup.
			get
			{
				if (m_Atlas == null)
				{
					UIView view = GetUIView();
					if (view != null)
					{
						m_Atlas = view.defaultAtlas;
					}
				}
				return m_Atlas;
			}
			set
			{
				// The atlas, flip and sprite only affect drawing, so their setters invalidate
				// without rearranging children.
				if (!UITextureAtlas.Equals(value, m_Atlas))
				{
					m_Atlas = value;
					Invalidate();
				}
			}
		}
		public UISpriteFlip flip
		{
			get
			{
				return m_Flip;
			}
			set
			{
				if (value != m_Flip)
				{
					m_Flip = value;
					Invalidate();
				}
			}
		}
		public string backgroundSprite
		{
			get
			{
				return m_BackgroundSprite;
			}
			set
			{
				if (value != m_BackgroundSprite)
				{
					m_BackgroundSprite = value;
					Invalidate();
				}
			}
		}
		public RectOffset padding
		{
			get
			{
				if (m_Padding == null)
				{
					m_Padding = new RectOffset();
				}
				return m_Padding;
			}
			set
			{
				// The value is constrained before the comparison, so an input that matches the
				// current padding once constrained causes no reset.
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, m_Padding))
				{
					m_Padding = value;
					Reset();
				}
			}
		}
		public bool autoLayout
		{
			get
			{
				return m_AutoLayout;
			}
			set
			{
				if (value != m_AutoLayout)
				{
					m_AutoLayout = value;
					Reset();
				}
			}
		}
		public bool autoFitChildrenHorizontally
		{
			get
			{
				return m_AutoFitChildrenHorizontally;
			}
			set
			{
				if (value != m_AutoFitChildrenHorizontally)
				{
					m_AutoFitChildrenHorizontally = value;
					Reset();
				}
			}
		}
		public int verticalSpacing
		{
			get
			{
				return m_VerticalSpacing;
			}
			set
			{
				if (m_VerticalSpacing != value)
				{
					m_VerticalSpacing = value;
					Reset();
				}
			}
		}
		public bool autoFitChildrenVertically
		{
			get
			{
				return m_AutoFitChildrenVertically;
			}
			set
			{
				if (value != m_AutoFitChildrenVertically)
				{
					m_AutoFitChildrenVertically = value;
					Reset();
				}
			}
		}
		public bool wrapLayout
		{
			get
			{
				return m_WrapLayout;
			}
			set
			{
				if (value != m_WrapLayout)
				{
					m_WrapLayout = value;
					Reset();
				}
			}
		}
		public LayoutDirection autoLayoutDirection
		{
			get
			{
				// Centering forces horizontal flow whatever the stored direction is; the stored
				// value still applies once centering is turned off.
				if (!m_Center)
				{
					return m_AutoLayoutDirection;
				}
				return LayoutDirection.Horizontal;
			}
			set
			{
				if (value != m_AutoLayoutDirection)
				{
					m_AutoLayoutDirection = value;
					Reset();
				}
			}
		}
		public LayoutStart autoLayoutStart
		{
			get
			{
				return m_AutoLayoutStart;
			}
			set
			{
				if (value != m_AutoLayoutStart)
				{
					m_AutoLayoutStart = value;
					Reset();
				}
			}
		}
		public bool useCenter
		{
			get
			{
				return m_Center;
			}
			set
			{
				if (value != m_Center)
				{
					m_Center = value;
					// Each child performs its own layout before this panel rearranges them.
					for (int i = 0; i < childCount; i++)
					{
						m_ChildComponents[i].PerformLayout();
					}
					Reset();
				}
			}
		}
		public RectOffset autoLayoutPadding
		{
			get
			{
				if (m_AutoLayoutPadding == null)
				{
					m_AutoLayoutPadding = new RectOffset();
				}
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
		/// <summary>
		/// Rearranges the children when autoLayout is on, then invalidates, all with layout
		/// suspended. While suspended, ChildInvalidatedLayout ignores the position events fired by
		/// the moved children. The finally block resumes layout even if arranging throws.
		/// </summary>
		public void Reset()
		{
			try
			{
				SuspendLayout();
				if (autoLayout)
				{
					AutoArrange();
				}
				Invalidate();
			}
			finally
			{
				ResumeLayout();
			}
		}
		/// <summary>
		/// These handlers are added when a child is added and removed when it is removed; every one
		/// of these child changes leads to ChildInvalidatedLayout.
		/// </summary>
		private void AttachEvents(UIComponent child)
		{
			child.eventVisibilityChanged += ChildIsVisibleChanged;
			child.eventPositionChanged += ChildInvalidated;
			child.eventSizeChanged += ChildInvalidated;
			child.eventZOrderChanged += ChildZOrderChanged;
		}
		private void DetachEvents(UIComponent child)
		{
			child.eventVisibilityChanged -= ChildIsVisibleChanged;
			child.eventPositionChanged -= ChildInvalidated;
			child.eventSizeChanged -= ChildInvalidated;
			child.eventZOrderChanged -= ChildZOrderChanged;
		}
		private void ChildZOrderChanged(UIComponent child, int value)
		{
			ChildInvalidatedLayout();
		}
		private void ChildIsVisibleChanged(UIComponent child, bool value)
		{
			ChildInvalidatedLayout();
		}
		private void ChildInvalidated(UIComponent child, Vector2 value)
		{
			ChildInvalidatedLayout();
		}
		private void ChildInvalidatedLayout()
		{
			// Returning while suspended keeps AutoArrange from re-entering itself when it moves a
			// child.
			if (isLayoutSuspended)
			{
				return;
			}
			if (autoLayout)
			{
				AutoArrange();
			}
			Invalidate();
		}
		/// <summary>
		/// Places each visible, enabled, active child at a cursor (x, y) that starts inside padding
		/// plus autoLayoutPadding at the corner named by autoLayoutStart. Example for a top-left
		/// horizontal start: padding.left 5, autoLayoutPadding left and right 2, width 100,
		/// padding.right 5, children 40 wide. The first child lands at x 7 and the cursor moves by
		/// 44 to 51. The second lands at 51 (51+40=91 &lt; 95) and the cursor moves to 95. The
		/// third fails (95+40 &gt;= 95), so it wraps to x 7 and y grows by the tallest row height.
		/// </summary>
		private void AutoArrange()
		{
			SuspendLayout();
			try
			{
				padding = RectExtensions.ConstrainPadding(padding);
				autoLayoutPadding = RectExtensions.ConstrainPadding(autoLayoutPadding);
				float x = 0f;
				if (autoLayoutStart.StartsAtLeft())
				{
					x = (float)padding.left + (float)autoLayoutPadding.left;
				}
				else if (autoLayoutStart.StartsAtRight())
				{
					// A right start measures from the far edge; each child is then placed to the
					// left of the cursor by subtracting its width.
					x = size.x - padding.right - autoLayoutPadding.right;
				}
				float y = 0f;
				// When centering, y stays 0 and is never used for placement; children keep their
				// own vertical position.
				if (!useCenter)
				{
					if (autoLayoutStart.StartsAtTop())
					{
						y = (float)padding.top + (float)autoLayoutPadding.top;
					}
					else if (autoLayoutStart.StartsAtBottom())
					{
						y = height - padding.bottom - autoLayoutPadding.bottom;
					}
				}
				float columnWidth = 0f;
				float rowHeight = 0f;
				for (int i = 0; i < childCount; i++)
				{
					UIComponent child = null;
					if (autoLayoutStart.StartsAtLeft())
					{
						child = m_ChildComponents[i];
					}
					else if (autoLayoutStart.StartsAtRight())
					{
						// Right starts visit the children last to first, so on a single row they
						// still read in list order from left to right.
						child = m_ChildComponents[childCount - 1 - i];
					}
					if (child.isVisible && child.enabled && child.gameObject.activeSelf)
					{
						// Wrapping applies only without centering. On a wrap, the cursor returns
						// to the start of the row (or column) and advances across by the largest
						// row height (or column width) seen since the last wrap.
						if (!useCenter && wrapLayout)
						{
							if (autoLayoutDirection == LayoutDirection.Horizontal)
							{
								// The horizontal check compares only the child's width against the
								// inner edge, while the vertical check below also adds
								// autoLayoutPadding.vertical.
								if ((autoLayoutStart.StartsAtLeft() && x + child.width >= size.x - padding.right) || (autoLayoutStart.StartsAtRight() && x - child.width <= padding.left))
								{
									if (autoLayoutStart.StartsAtLeft())
									{
										x = (float)padding.left + (float)autoLayoutPadding.left;
									}
									else if (autoLayoutStart.StartsAtRight())
									{
										x = size.x - padding.right - autoLayoutPadding.right;
									}
									if (autoLayoutStart.StartsAtTop())
									{
										y += rowHeight;
									}
									else if (autoLayoutStart.StartsAtBottom())
									{
										y -= rowHeight;
									}
									rowHeight = 0f;
								}
							}
							else if ((autoLayoutStart.StartsAtTop() && y + child.height + autoLayoutPadding.vertical >= size.y - padding.bottom) || (autoLayoutStart.StartsAtBottom() && y - child.height - autoLayoutPadding.vertical <= padding.top))
							{
								if (autoLayoutStart.StartsAtTop())
								{
									y = (float)padding.top + (float)autoLayoutPadding.top;
								}
								else if (autoLayoutStart.StartsAtBottom())
								{
									y = height - padding.bottom - autoLayoutPadding.bottom;
								}
								if (autoLayoutStart.StartsAtLeft())
								{
									x += columnWidth;
								}
								else if (autoLayoutStart.StartsAtRight())
								{
									x -= columnWidth;
								}
								columnWidth = 0f;
							}
						}
						// For bottom starts y is the child's bottom edge, and for right starts x
						// is its right edge, hence the subtractions.
						Vector2 position = Vector2.zero;
						if (autoLayoutStart.StartsAtLeft())
						{
							if (useCenter)
							{
								position = new Vector2(x, child.relativePosition.y);
							}
							else if (autoLayoutStart.StartsAtTop())
							{
								position = new Vector2(x, y);
							}
							else if (autoLayoutStart.StartsAtBottom())
							{
								position = new Vector2(x, y - child.height);
							}
						}
						else if (autoLayoutStart.StartsAtRight())
						{
							if (useCenter)
							{
								position = new Vector2(x - child.width, child.relativePosition.y);
							}
							else if (autoLayoutStart.StartsAtTop())
							{
								position = new Vector2(x - child.width, y);
							}
							else if (autoLayoutStart.StartsAtBottom())
							{
								position = new Vector2(x - child.width, y - child.height);
							}
						}
						child.relativePosition = position;
						// Each advance includes autoLayoutPadding on both sides, so neighbouring
						// children are spaced by the right padding plus the left padding.
						float childWidth = child.width + autoLayoutPadding.horizontal;
						float childHeight = child.height + autoLayoutPadding.vertical;
						// Both maxima are tracked in either direction, but only the one matching
						// the flow is used on a wrap, after which it resets to 0.
						columnWidth = Mathf.Max(childWidth, columnWidth);
						rowHeight = Mathf.Max(childHeight, rowHeight);
						if (autoLayoutDirection == LayoutDirection.Horizontal)
						{
							if (autoLayoutStart.StartsAtLeft())
							{
								x += childWidth;
							}
							else if (autoLayoutStart.StartsAtRight())
							{
								x -= childWidth;
							}
						}
						else if (autoLayoutStart.StartsAtTop())
						{
							y += childHeight;
						}
						else if (autoLayoutStart.StartsAtBottom())
						{
							y -= childHeight;
						}
					}
				}
			}
			finally
			{
				// Fitting runs after layout resumes, even when arranging threw. If both fit flags
				// are set, FitChildren is used; vertical-only fitting passes m_VerticalSpacing.
				ResumeLayout();
				if (autoFitChildrenVertically && autoFitChildrenHorizontally)
				{
					FitChildren();
				}
				else if (autoFitChildrenVertically)
				{
					FitChildrenVertically(m_VerticalSpacing);
				}
				else if (autoFitChildrenHorizontally)
				{
					FitChildrenHorizontally();
				}
			}
		}
		protected internal override void OnComponentAdded(UIComponent child)
		{
			base.OnComponentAdded(child);
			// The child is hooked before the rearrange, so its later moves and resizes also
			// trigger rearranging.
			AttachEvents(child);
			if (autoLayout)
			{
				AutoArrange();
			}
		}
		protected internal override void OnComponentRemoved(UIComponent child)
		{
			base.OnComponentRemoved(child);
			// A null child is tolerated here; only the unhooking of its events is skipped.
			if (child != null)
			{
				DetachEvents(child);
			}
			if (autoLayout)
			{
				AutoArrange();
			}
		}
		protected internal override void OnResolutionChanged(Vector2 previousResolution, Vector2 currentResolution)
		{
			base.OnResolutionChanged(previousResolution, currentResolution);
			// Only raises the flag; LateUpdate performs the reset once the panel is visible.
			m_ResetNeeded = true;
		}
		/// <summary>
		/// Builds four inward-facing planes, with the panel rectangle shrunk by padding converted
		/// from pixels to world units. Corner 0 moves right and down, corner 1 left and down, and
		/// corner 2 left and up. The left and top planes pass through corner 0, the right plane
		/// through corner 1 and the bottom plane through corner 2. Returns null when clipping is
		/// off.
		/// </summary>
		protected internal override Plane[] GetClippingPlanes()
		{
			if (!clipChildren)
			{
				return null;
			}
			Vector3[] corners = GetCorners();
			Vector3 right = base.transform.TransformDirection(Vector3.right);
			Vector3 left = base.transform.TransformDirection(Vector3.left);
			Vector3 up = base.transform.TransformDirection(Vector3.up);
			Vector3 down = base.transform.TransformDirection(Vector3.down);
			float unitsPerPixel = PixelsToUnits();
			RectOffset panelPadding = padding;
			corners[0] += right * panelPadding.left * unitsPerPixel + down * panelPadding.top * unitsPerPixel;
			corners[1] += left * panelPadding.right * unitsPerPixel + down * panelPadding.top * unitsPerPixel;
			corners[2] += left * panelPadding.right * unitsPerPixel + up * panelPadding.bottom * unitsPerPixel;
			m_CachedClippingPlanes[0] = new Plane(right, corners[0]);
			m_CachedClippingPlanes[1] = new Plane(left, corners[1]);
			m_CachedClippingPlanes[2] = new Plane(up, corners[2]);
			m_CachedClippingPlanes[3] = new Plane(down, corners[0]);
			return m_CachedClippingPlanes;
		}
		public override void OnEnable()
		{
			base.OnEnable();
			// A zero size defaults to half the camera's pixel dimensions; integer division means a
			// width of 1921 gives 960.
			if (size == Vector2.zero)
			{
				SuspendLayout();
				Camera camera = GetCamera();
				size = new Vector3(camera.pixelWidth / 2, camera.pixelHeight / 2);
				ResumeLayout();
			}
			if (autoLayout)
			{
				AutoArrange();
			}
		}
		public override void Update()
		{
			base.Update();
			// Every Update rearranges a visible auto-layout panel that has been invalidated.
			if (m_IsComponentInvalidated && autoLayout && isVisible)
			{
				AutoArrange();
			}
		}
		private void Initialize()
		{
			if (!m_Initialized)
			{
				m_Initialized = true;
				// The first pass also resets the panel when a resolution change arrived before
				// initialization.
				if (m_ResetNeeded || autoLayout)
				{
					Reset();
				}
				Invalidate();
			}
		}
		public override void LateUpdate()
		{
			base.LateUpdate();
			Initialize();
			// A hidden panel keeps the flag, so the reset waits until the panel is shown; the flag
			// still clears when autoLayout is off.
			if (m_ResetNeeded && isVisible)
			{
				m_ResetNeeded = false;
				if (autoLayout)
				{
					Reset();
				}
			}
		}
		protected override void OnRebuildRenderData()
		{
			// Without an atlas, a sprite name, or a matching sprite in the atlas, no background
			// geometry is produced.
			if (atlas == null || string.IsNullOrEmpty(backgroundSprite))
			{
				return;
			}
			UITextureAtlas.SpriteInfo spriteInfo = atlas[backgroundSprite];
			if (spriteInfo == null)
			{
				return;
			}
			renderData.material = atlas.material;
			// A disabled panel draws in disabledColor, and opacity is applied to whichever color
			// is chosen.
			Color32 color = ApplyOpacity((!isEnabled) ? disabledColor : base.color);
			// The sprite spans the whole panel size from the upper-left corner derived from the
			// pivot, fully filled. Sprites flagged as sliced use the sliced renderer.
			UISprite.RenderOptions options = new UISprite.RenderOptions
			{
				atlas = atlas,
				color = color,
				fillAmount = 1f,
				flip = flip,
				offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset),
				pixelsToUnits = PixelsToUnits(),
				size = size,
				spriteInfo = spriteInfo
			};
			if (spriteInfo.isSliced)
			{
				UISlicedSprite.RenderSprite(renderData, options);
			}
			else
			{
				UISprite.RenderSprite(renderData, options);
			}
		}
	}
}
