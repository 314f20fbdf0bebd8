using System;
using UnityEngine;

namespace ColossalFramework.UI
{
    /// <summary>
    /// A handle that resizes its parent by dragging. Only the edges in edges move, and the parent
    /// is kept between its computed minimum size and its maximum size.
    /// </summary>
    [ExecuteInEditMode()]
    [UIComponentMenu("Handle/Resize")]
    public class UIResizeHandle : UIComponent
	{
        #region Enums

        /// <summary>
        /// Desscribes the edge or edges that should initiate the resizing of the parent object
        /// </summary>
        [Flags]
        public enum ResizeEdge : int
        {
            None = 0x00,
            Left = 0x01,
            Right = 0x02,
            Top = 0x04,
            Bottom = 0x08
        }

        #endregion
        
        #region Private variables

        /// <summary>
        /// Stores the atlas where the background image will be retrieved from
        /// </summary>
        [SerializeField()]
		protected UITextureAtlas m_Atlas;

        /// <summary>
        /// Storest eh sprite name within the atlsa to use for the background
        /// </summary>
        [SerializeField()]
        protected string m_BackgroundSprite = "";

        /// <summary>
        /// Stores the edge or edges that should initiate the drag resize operation
        /// </summary>
        /// <remarks>
        /// A bitwise combination of the edges of <see cref="ColossalFramework.UI.UIResizeHandle.ResizeEdge">ResizeEdge</see>.
        /// Defaults to <b>Right | Bottom</b> which resizes the parent component by dragging the lower right
        /// corner of the heandle, which is the most common way to implement resizing. Use the prpoerty
        /// <see cref="ColossalFramework.UI.UIResizeHandle.edges">edges</see> to set or retrieve this.
        /// </remarks>
        [SerializeField()]
        protected ResizeEdge m_Edges = (ResizeEdge.Right | ResizeEdge.Bottom);

        /// <summary>
        /// Keeps the initial mouse coordinates at the beginning of the drag operation
        /// </summary>
        private Vector3 m_MouseAnchorPos = Vector3.zero;

        /// <summary>
        /// Keeps the initial relative position of the parent component to the upper left corner of its parent
        /// at the beginning of the drag operation
        /// </summary>
		private Vector3 m_StartPosition = Vector3.zero;

        /// <summary>
        /// Keeps the initial size of the parent component at the beginning of the drag operation
        /// </summary>
        private Vector2 m_StartSize = Vector2.zero;

        /// <summary>
        /// Stores the minimum relative position of the upper left corner of the parent component
        /// </summary>
        private Vector2 m_MinEdgePos = Vector2.zero;

        /// <summary>
        /// Stores the maximum relative position of the lower right corner of the parent component
        /// </summary>
        private Vector2 m_MaxEdgePos = Vector2.zero;
        #endregion


        #region Public properties
        #region UIComponent rendering

        /// <summary>
		/// Gets or sets the atlas that the sizing handle sprite should be taken from
		/// </summary>
		public UITextureAtlas atlas
		{
			get
			{
				if (this.m_Atlas == null)
				{
					var view = this.GetUIView();
					if (view != null)
					{
						this.m_Atlas = view.defaultAtlas;
					}
				}

				return this.m_Atlas;
			}
			set
			{
				if (!UITextureAtlas.Equals(value, this.atlas))
				{
					this.m_Atlas = value;
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the background image from the atlas to use for drawing the handle
        /// </summary>
		public string backgroundSprite
        {
            get
            {
                return this.m_BackgroundSprite;
            }
            set
            {
                if (value != this.m_BackgroundSprite)
                {
                    this.m_BackgroundSprite = value;
                    this.Invalidate();
                }
            }
        }


        #endregion

        #region Logical UIComponent behavior

        /// <summary>
        /// Gets or sets the edge or edges on the parent component that should initiate the resizng drag operation
        /// </summary>
        /// <remarks>
        /// Use in conjunction with <see cref="ColossalFramework.UI.UIComponent.minimumSize">UIComponent.minimumSize</see>
        /// and <see cref="ColossalFramework.UI.UIComponent.maximumSize">UIComponent.maximumSize</see>. Setting the
        /// edge to an empty value (= no edge) prevents the drag operation.
        /// </remarks>
        public ResizeEdge edges
        {
            get
            {
                return m_Edges;
            }
            set
            {
                this.m_Edges = value;
            }
        }


        #endregion
        #endregion

        public override void Start()
        {
            base.Start();

            // A zero-sized handle becomes 25x25 in the parent's lower right corner. It is anchored
            // Bottom | Right so it follows parent resizes. Example: a 300x200 parent puts it at
            // (275,175).
            if (this.size.magnitude <= Single.Epsilon)
            {
                this.size = new Vector2(25, 25);

                if (this.parent != null)
                {
                    this.relativePosition = this.parent.size - this.size;
                    this.anchor = UIAnchorStyle.Bottom | UIAnchorStyle.Right;
                }
            }
        }


        protected override void OnRebuildRenderData()
		{
			if (this.atlas == null || String.IsNullOrEmpty(this.backgroundSprite))
            {
                return;
            }

			var spriteInfo = this.atlas[this.backgroundSprite];
			if (spriteInfo == null)
            {
                return;
            }

			this.renderData.material = this.atlas.material;

			var color = this.isEnabled ? this.color : this.disabledColor;

			var options = new UISprite.RenderOptions()
			{
				atlas = this.atlas,
				color = this.ApplyOpacity(color),
				fillAmount = 1,
				flip = UISpriteFlip.None,
				offset = this.pivot.TransformToUpperLeft(this.size, this.arbitraryPivotOffset),
				pixelsToUnits = this.PixelsToUnits(),
				size = this.size,
				spriteInfo = spriteInfo
			};

            if (spriteInfo.isSliced)
            {
                UISlicedSprite.RenderSprite(this.renderData, options);
            }
            else
            {
                UISprite.RenderSprite(this.renderData, options);
            }
		}

        protected internal override void OnMouseDown(UIMouseEventParameter p)
        {
            p.Use();

            // The anchor is where the pointer meets the parent's plane. Later moves measure from
            // it.
            var plane = new Plane(this.parent.transform.TransformDirection(Vector3.back), this.parent.transform.position);
            var ray = p.ray;
            float distance = 0;
            plane.Raycast(ray, out distance);
            this.m_MouseAnchorPos = ray.origin + ray.direction * distance;
            this.m_StartSize = this.parent.size;
            this.m_StartPosition = this.parent.relativePosition;

            // These start as the parent's own edges. Each axis is replaced below only when a
            // matching edge flag is set.
            this.m_MinEdgePos = this.m_StartPosition;
            this.m_MaxEdgePos = this.m_StartPosition + (Vector3)this.m_StartSize;

            var minSize = this.parent.CalculateMinimumSize();
            var maxSize = this.parent.maximumSize;

            // If maximum size is zero, there is no max
            if (maxSize.magnitude <= Single.Epsilon)
            {
                maxSize = Vector2.one * 2048;
            }

            // Left edge
            if (this.edges.IsFlagSet(ResizeEdge.Left))
            {
                // Min is computed from the original right edge before max is overwritten, so the
                // order of these two lines matters. Example: parent at x 100, width 300, minimum
                // 150, maximum 500 lets the left edge move between -100 and 250.
                this.m_MinEdgePos.x = this.m_MaxEdgePos.x - maxSize.x;
                this.m_MaxEdgePos.x = this.m_MaxEdgePos.x - minSize.x;
            }
            // Right edge
            else if (this.edges.IsFlagSet(ResizeEdge.Right))
            {
                // The right edge may lie between the fixed left edge plus the minimum and plus the
                // maximum width. Example: x 100, minimum 150, maximum 500 gives 250 to 600.
                this.m_MinEdgePos.x = this.m_StartPosition.x + minSize.x;
                this.m_MaxEdgePos.x = this.m_StartPosition.x + maxSize.x;
            }

            // Top edge
            if (this.edges.IsFlagSet(ResizeEdge.Top))
            {
                this.m_MinEdgePos.y = this.m_MaxEdgePos.y - maxSize.y;
                this.m_MaxEdgePos.y = this.m_MaxEdgePos.y - minSize.y;
            }
            // Bottom edge
            else if (this.edges.IsFlagSet(ResizeEdge.Bottom))
            {
                this.m_MinEdgePos.y = this.m_StartPosition.y + minSize.y;
                this.m_MaxEdgePos.y = this.m_StartPosition.y + maxSize.y;
            }
        }

        protected internal override void OnMouseMove(UIMouseEventParameter p)
        {
            // With no left button or no edges, the move is left unconsumed.
            if(!p.buttons.IsFlagSet(UIMouseButton.Left) || this.edges == ResizeEdge.None)
            {
                return;
            }
            p.Use();

            // Calculate 2D distance
			var plane = new Plane(this.GetCamera().transform.TransformDirection(Vector3.back), this.m_MouseAnchorPos);
            var ray = p.ray;
			float distance = 0;
			plane.Raycast(ray, out distance);
            var localToWorld = this.PixelsToUnits();
            var pos = ray.origin + ray.direction * distance;
            // Dividing by PixelsToUnits turns the world-space drag into pixels. Y is negated
            // because world y grows upward while relativePosition y grows downward. Example: with
            // 0.002 units per pixel, a 0.1-unit move right is 50 px.
            var delta = (pos - this.m_MouseAnchorPos) / localToWorld;
            delta.y = delta.y * -1;

            // Every move starts from the size and position captured at mouse down and adds the
            // total drag, so rounding does not accumulate between moves.
            float left = this.m_StartPosition.x;
            float top = this.m_StartPosition.y;
            float right = left + this.m_StartSize.x;
            float bottom = top + this.m_StartSize.y;

            // Left takes precedence over Right, and Top over Bottom, matching the limits computed
            // on mouse down. The edge not dragged stays where it started.
            if (this.edges.IsFlagSet(ResizeEdge.Left))
            {
                left = Mathf.Min(this.m_MaxEdgePos.x, Mathf.Max(this.m_MinEdgePos.x, left + delta.x));
            }
            else if (this.edges.IsFlagSet(ResizeEdge.Right))
            {
                right = Mathf.Min(this.m_MaxEdgePos.x, Mathf.Max(this.m_MinEdgePos.x, right + delta.x));
            }

            if (this.edges.IsFlagSet(ResizeEdge.Top))
            {
                top = Mathf.Min(this.m_MaxEdgePos.y, Mathf.Max(this.m_MinEdgePos.y, top + delta.y));
            }
            else if (this.edges.IsFlagSet(ResizeEdge.Bottom))
            {
                bottom = Mathf.Min(this.m_MaxEdgePos.y, Mathf.Max(this.m_MinEdgePos.y, bottom + delta.y));
            }

            // Size and position are rounded to whole pixels on each move.
            this.parent.size = new Vector2(right - left, bottom - top).RoundToInt();
            this.parent.relativePosition = new Vector3(left, top, 0).RoundToInt();
        }

        protected internal override void OnMouseUp(UIMouseEventParameter p)
        {
            // When the drag ends, the parent is snapped to pixel-perfect layout.
            this.parent.MakePixelPerfect();
            p.Use();
            base.OnMouseUp(p);
        }
	}
}
