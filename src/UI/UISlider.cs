using System;
using UnityEngine;

namespace ColossalFramework.UI
{
    /// <summary>
    /// UISlider is a horizontal or vertical draggable slider widget.
    /// </summary>
    [ExecuteInEditMode()]
    [UIComponentMenu("Slider")]
	public class UISlider : UIComponent
	{
		#region Public events

        /// <summary>
        /// Occurs when the slider value changes.
        /// </summary>
        public event PropertyChangedEventHandler<float> eventValueChanged;

		#endregion Public events

		#region Private variables

        /// <summary>
        /// Stores the sprite atlas that the background elements are taken from
        /// </summary>
        /// <remarks>
        /// For information about sprite atlases see Unity docs: <a href="https://unity3d.com/learn/tutorials/modules/beginner/2d/2d-sprites">2D Sprites</a>
        /// </remarks>
        [SerializeField()]
		protected UITextureAtlas m_Atlas;

        /// <summary>
        /// Stores the name of the sprite to use in the atlas for the background
        /// </summary>
        /// <remarks>
        /// For information about sprite atlases see Unity docs: <a href="https://unity3d.com/learn/tutorials/modules/beginner/2d/2d-sprites">2D Sprites</a>
        /// </remarks>
        [SerializeField()]
		protected string m_BackgroundSprite;

        /// <summary>
        /// Stores the slider's current value
        /// </summary>
        [SerializeField()]
		protected float m_RawValue = 10;

        /// <summary>
        /// Stores the slider's maximum value
        /// </summary>
        [SerializeField()]
		protected float m_MaxValue = 100;

        /// <summary>
        /// Stores the distance between valid slider values
        /// </summary>
        [SerializeField()]
		protected float m_StepSize = 1;

        /// <summary>
        /// Stores the amount the value changes per scroll wheel or arrow key step
        /// </summary>
        [SerializeField()]
		protected float m_ScrollSize = 1;

        /// <summary>
        /// Stores how a UISprite fill indicator object is treated
        /// </summary>
        [SerializeField()]
		protected UIFillMode m_FillMode = UIFillMode.Fill;

        /// <summary>
        /// Stores the orientation of the slider (horizontal or vertical)
        /// </summary>
        [SerializeField()]
		protected UIOrientation m_Orientation = UIOrientation.Horizontal;

        /// <summary>
        /// Stores the slider's minimum value
        /// </summary>
        [SerializeField()]
		protected float m_MinValue = 0;

        /// <summary>
        /// Stores the component that indicates the slider's value position
        /// </summary>
        /// <remarks>
        /// The component must be a child of the slider object itself.
        /// </remarks>
        [SerializeField()]
		protected UIComponent m_Thumb;

        /// <summary>
        /// Stores an optional component that indicates the distance between a predetermined reference point and the slider's value position
        /// </summary>
        /// <remarks>
        /// If this property is set, the UISlider will scale the size of the object to display the distance between a predetermined
        /// reference point and a point located at the value's position.
        /// 
        /// If the fill indicator object is an instance of UISprite, you can set the <see cref="ColossalFramework.UI.UISlider.fillMode">fillMode</see> property
        /// to tell the slider to use an alternate method to indicate the slider's value. The UISprite object will set its <see cref="ColossalFramework.UI.UISprite.fillAmount">fillAmount</see>
        /// property to indicate the percentile of the slider's value between its minimum and maximum values.
        /// 
        /// The UISprite's occupation area can be further restricted from the occupied UIComponent's edges through the
        /// <see cref="ColossalFramework.UI.UISlider.fillPadding">fillPadding</see> property.
        /// </remarks>
        [SerializeField()]
		protected UIComponent m_FillIndicator;

        /// <summary>
        /// Storeds the amount of padding before the start and after the end of a fill indicator
        /// </summary>
        [SerializeField()]
		protected RectOffset m_FillPadding;

        /// <summary>
        /// Stores the thumb offset from the exact position of the slider's value on the slider's track
        /// </summary>
        [SerializeField()]
		protected Vector2 m_ThumbOffset;

		#endregion Private variables

		#region Public properties

        /// <summary>
        /// Gets or sets the sprite atlas used to draw the background of the slider
        /// </summary>
        /// <remarks>
        /// The default value is the default atlas of the parent view
        /// </remarks>
        public UITextureAtlas atlas
		{
			get
			{
                if (m_Atlas == null)
                {
                    // Inherit atlas from the parent UIView, if any
                    var view = GetUIView();
                    if (view != null)
                    {
                        m_Atlas = view.defaultAtlas;
                    }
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

        /// <summary>
        /// Gets or sets the name of the sprite within the sprite atlas that is used to draw the background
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

        /// <summary>
        /// Gets or sets the slider's minimum value
        /// </summary>
        public float minValue
		{
			get
			{
				return this.m_MinValue;
			}
			set
			{
				if (value != this.m_MinValue)
				{
					this.m_MinValue = value;
					// The value is only pulled up when it falls below the new minimum. Going
					// through the value setter applies rounding and raises the change event.
					if (this.m_RawValue < value)
					{
						this.value = value;
					}
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the slider's maximum value
        /// </summary>
        public float maxValue
		{
			get
			{
				return this.m_MaxValue;
			}
			set
			{
				if (value != this.m_MaxValue)
				{
					this.m_MaxValue = value;
					// The value is only pulled down when it exceeds the new maximum, and the value
					// setter raises the change event.
					if (this.m_RawValue > value)
					{
						this.value = value;
					}
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the slider's current value
        /// </summary>
        /// <remarks>
        /// The value is automatically rounded to the nearest step according to
        /// <see cref="ColossalFramework.UI.UISlider.stepSize"/> and will fall within the range [minValue, maxValue]
        /// </remarks>
        public float value
		{
			get
			{
				return this.m_RawValue;
			}
			set
			{
				// Rounding to the step comes first, then clamping, so the result stays in range.
				// Storing and notifying happen only when the result differs beyond float
				// tolerance, so tiny drags raise no events.
				value = Mathf.Max(this.minValue, Mathf.Min(this.maxValue, value.Quantize(this.stepSize)));
                if (!Mathf.Approximately(value, this.m_RawValue))
                {
                    this.m_RawValue = value;
                    this.OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the slider's "step" size
        /// </summary>
        /// <remarks>
        /// The step size indicates how far apart valid values for the slider's value are.
        /// </remarks>
        public float stepSize
		{
			get
			{
				return this.m_StepSize;
			}
			set
			{
				// A negative step is stored as 0. The current value is then re-applied through the
				// value setter so it is re-clamped and listeners are told of any change.
				value = Mathf.Max(0, value);
				if (value != this.m_StepSize) {
					this.m_StepSize = value;
					this.value = this.m_RawValue.Quantize(value);
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the extent of rotating the scroll wheel to change the slider value
        /// </summary>
        public float scrollWheelAmount
		{
			get
			{
				return this.m_ScrollSize;
			}
			set
			{
				// Negative amounts are stored as 0, which makes the keys and wheel have no effect.
				value = Mathf.Max(0, value);
				if (value != this.m_ScrollSize)
				{
					this.m_ScrollSize = value;
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the orientation of the slider (Horizontal or Vertical)
        /// </summary>
        public UIOrientation orientation
		{
			get
            {
				return this.m_Orientation;
			}
            set
            {
                if (value != this.m_Orientation)
                {
                    this.m_Orientation = value;
                    this.Invalidate();
                    this.UpdateValueIndicators(this.m_RawValue);
                }
            }
		}

        /// <summary>
        /// Gets or sets an optional component that indicates the slider's value position
        /// </summary>
        public UIComponent thumbObject
		{
			get
			{
				return this.m_Thumb;
			}
            set
			{
                if (value != this.m_Thumb)
                {
                    this.m_Thumb = value;
                    this.Invalidate();
                    this.UpdateValueIndicators(this.m_RawValue);
                }
            }
		}

        /// <summary>
        /// Gets or sets the UIComponent that indicates the distance between a predetermined reference point and the slider's value
        /// </summary>
        /// <remarks>
        /// See the <see cref="ColossalFramework.UI.UISlider.m_FillIndicator">m_FillIndicator</see> field for a more detailed description.
        /// </remarks>
        public UIComponent fillIndicatorObject
		{
			get
			{
				return this.m_FillIndicator;
			}
            set
			{
                if (value != this.m_FillIndicator)
                {
                    this.m_FillIndicator = value;
                    this.Invalidate();
                    this.UpdateValueIndicators(this.m_RawValue);
                }
            }
		}

        /// <summary>
        /// Gets or sets how the slider should treat an UISprite fill indicator object
        /// </summary>
        public UIFillMode fillMode
		{
			get
			{
				return this.m_FillMode;
			}
			set
			{
				if( value != this.m_FillMode)
				{
					this.m_FillMode = value;
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the distance around the fillIndicatorObject's background that should be kept free from the fill indicator
        /// </summary>
        /// <remarks>
        /// See <see cref="ColossalFramework.UI.UISlider.m_FillPadding">m_FillPadding</see> for a more detailed description
        /// </remarks>
        public RectOffset fillPadding
		{
			get
			{
				if(this.m_FillPadding == null)
				{
					this.m_FillPadding = new RectOffset();
				}
				return this.m_FillPadding;
			}
			set
			{
				if (!object.Equals(value, this.m_FillPadding))
				{
					this.m_FillPadding = value;
					this.UpdateValueIndicators(this.m_RawValue);
					this.Invalidate();
				}
			}
		}

        /// <summary>
        /// Gets or sets the position of the thumb relative to the slider's value position, if any
        /// </summary>
        public Vector2 thumbOffset
        {
            get
            {
                return this.m_ThumbOffset;
            }
            set
            {
                if(Vector2.Distance(value, this.m_ThumbOffset) > Single.Epsilon)
                {
                    this.m_ThumbOffset = value;
                    this.UpdateValueIndicators(this.m_RawValue);
                }
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Called by the slider whenever its value changes
        /// </summary>
        /// <remarks>
        /// You can subscribe to the <see cref="ColossalFramework.UI.UISlider.eventValueChanged">eventValueChanged</see> event
        /// to be notified when the event is invoked.
        /// </remarks>
        protected internal virtual void OnValueChanged() {
			// The thumb and fill are repositioned before listeners run, so handlers see the
			// indicators already matching the new value.
			this.Invalidate();
            this.UpdateValueIndicators(this.m_RawValue);
            if (this.eventValueChanged != null)
            {
                this.eventValueChanged(this, this.value);
            }
            this.InvokeUpward("OnValueChanged", this.value);
		}

        public override bool canFocus
        {
            get {
                // Sliders can always take focus while enabled and visible
                if (this.isEnabled && this.isVisible)
                {
                    return true;
                }
                return base.canFocus;
            }
        }

        protected internal override void OnKeyDown(UIKeyEventParameter p)
		{
			// Keys step the value by scrollWheelAmount, not stepSize, and the setter then rounds
			// the result. Handled keys are consumed and return early, so base only sees other
			// keys.
			if (this.builtinKeyNavigation)
			{
				// Route to arrow buttons (up and right increase, as a vertical track's values grow upward)
				if (this.orientation == UIOrientation.Horizontal)
				{
					if (p.keycode == KeyCode.LeftArrow)
					{
                        this.value -= this.scrollWheelAmount;
                        p.Use();
                        return;
                    }
					else if( p.keycode == KeyCode.RightArrow)
                    {
                        this.value += this.scrollWheelAmount;
                        p.Use();
                        return;
                    }
				}
                else
                {
                    if (p.keycode == KeyCode.UpArrow)
                    {
                        this.value += this.scrollWheelAmount;
                        p.Use();
                        return;
                    }
                    else if (p.keycode == KeyCode.DownArrow)
                    {
                        this.value -= this.scrollWheelAmount;
                        p.Use();
                        return;
                    }
                }
			}

            base.OnKeyDown(p);
		}

        protected internal override void OnMouseWheel(UIMouseEventParameter p)
		{
			var invertAmount = 1;
			// Example: scrollWheelAmount 2 and wheelDelta -1 lower the value by 2 before clamping.
			this.value += this.scrollWheelAmount * p.wheelDelta * invertAmount;
            p.Use();

            this.Invoke("OnMouseWheel", p);
		}

        protected internal override void OnMouseMove(UIMouseEventParameter p)
		{
            // No mouse button pressed, base class should do decisions
			if( p.buttons.IsFlagSet(UIMouseButton.Left) == false )
			{
				base.OnMouseMove(p);
				return;
			}

			var newval = this.GetValueFromMouseEvent(p);
			this.value = newval;
            p.Use();

			this.Invoke("OnMouseMove", p);
		}

        protected internal override void OnMouseDown(UIMouseEventParameter p)
        {
			// Not left button pressed, base class should do decisions
			if (p.buttons.IsFlagSet(UIMouseButton.Left) == false)
			{
				base.OnMouseDown(p);
				return;
			}

            // Focus is taken on click so the arrow keys act on this slider afterwards.
            this.Focus();
            var newval = this.GetValueFromMouseEvent(p);
			this.value = newval;
            p.Use();

            this.Invoke("OnMouseDown", p);
		}

        protected internal override void OnSizeChanged()
		{
            base.OnSizeChanged();
            this.UpdateValueIndicators(this.m_RawValue);
		}

        public override void Start()
        {
            base.Start();

            this.UpdateValueIndicators(this.m_RawValue);
        }

        public override void OnEnable()
		{
            // A zero-sized slider has a zero-length track, which gives no usable mouse value, so
            // it gets 100x25. This is set before base.OnEnable runs.
            if (this.size.magnitude < Single.Epsilon)
            {
                this.size = new Vector2(100, 25);
            }

			base.OnEnable();

            this.UpdateValueIndicators(this.m_RawValue);
		}

        protected override void OnRebuildRenderData()
		{
			// Reading atlas may inherit the view's default atlas. Without one, nothing is drawn.
			if (this.atlas == null)
            {
                return;
            }
			this.renderData.material = this.atlas.material;
			this.RenderBackground();
		}

        protected internal override void OnVisibilityChanged()
		{
            this.UpdateValueIndicators(this.m_RawValue);
		}

        protected internal virtual void RenderBackground()
		{
			if (this.atlas == null)
            {
                return;
            }

			var spriteInfo = this.atlas[this.backgroundSprite];
			if (spriteInfo == null)
            {
                return;
            }
			// Disabled sliders draw with disabledColor. Sliced sprites stretch by their borders,
			// and others are drawn whole at the control's size.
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

		private void GetBoundingPoints(bool convertToWorld, out Vector3 start, out Vector3 end)
		{
			var topLeft = this.pivot.TransformToUpperLeft(this.size, this.arbitraryPivotOffset);
			if (this.orientation == UIOrientation.Vertical)
			{
				// For a vertical slider the track runs down the centre line, with end at the top
				// edge and start size.y below it, so values grow upward. A horizontal track runs
				// left to right through the vertical middle. Example: topLeft (0,0) and size
				// 100x25 give start (0,-12.5) and end (100,-12.5).
				end = new Vector3(topLeft.x + this.size.x * 0.5f, topLeft.y);
				start = end - new Vector3(0, this.size.y);
			}
			else
			{
				start = new Vector3(topLeft.x, topLeft.y - this.size.y * 0.5f);
				end = start + new Vector3(this.size.x, 0);
			}

			// Points are built in pixels and scaled by PixelsToUnits before the local-to-world
			// matrix is applied, so the result matches ray and transform positions.
			if (convertToWorld)
			{
				var pixelsToUnits = this.PixelsToUnits();
                var m = this.transform.localToWorldMatrix; // Yes, transform to world space
                start = m.MultiplyPoint(start * pixelsToUnits);
                end = m.MultiplyPoint(end * pixelsToUnits);
			}
		}

		private void UpdateValueIndicators(float rawValue)
		{
            if (this.thumbObject != null)
            {
                Vector3 start;
                Vector3 end;
                this.GetBoundingPoints(true, out start, out end);

                var direction = end - start;
                // The thumb's distance along the track is the value's fraction of [minValue,
                // maxValue] times the track length in world units. Example: min 0, max 100, value
                // 25 on a 200-unit track puts the thumb 50 units from the start.
                var distanceFromStart = (rawValue - this.minValue) / (this.maxValue - this.minValue) * direction.magnitude;
                // thumbOffset is in pixels, so it is scaled to world units before being added to
                // the world-space position.
                var pixelOffset = (Vector3)this.thumbOffset * this.PixelsToUnits();
                var position = start + direction.normalized * distanceFromStart + pixelOffset;

                // The pivot is forced to MiddleCenter so the thumb is centred on the value point
                // rather than hanging from a corner.
                this.thumbObject.pivot = UIPivotPoint.MiddleCenter;
                this.thumbObject.transform.position = position;
                // The world transform is written directly, so the thumb is told its position
                // changed.
                this.thumbObject.OnPositionChanged();
            }

            if (this.fillIndicatorObject == null)
            {
                return;
            }

            var padding = this.fillPadding;
			var percent = (rawValue - this.minValue) / (this.maxValue - this.minValue);

            var fillPosition = new Vector3(padding.left, padding.top);
			var size = this.size - new Vector2(padding.horizontal, padding.vertical);

            var fillIndicatorSprite = this.fillIndicatorObject as UISprite;

            // A UISprite in Fill mode keeps the full padded size and shows the value through
            // fillAmount. Any other component is resized instead.
            if (fillIndicatorSprite != null && this.fillMode == UIFillMode.Fill)
            {
                if (this.orientation == UIOrientation.Horizontal)
                {
                    fillIndicatorSprite.fillDirection = UIFillDirection.Horizontal;
                }
                else
                {
                    fillIndicatorSprite.fillDirection = UIFillDirection.Vertical;
                }
                fillIndicatorSprite.fillAmount = percent;
            }
            else {  
                if (this.orientation == UIOrientation.Horizontal)
                {
                    // Example: width 200, value at 50 % and 4 px padding on each side gives 200 *
                    // 0.5 - 8 = 92 px.
                    size.x = this.width * percent - padding.horizontal;
                }
                else
                {
                    size.y = this.height * percent - padding.vertical;
                }
            }

            this.fillIndicatorObject.size = size;
            this.fillIndicatorObject.relativePosition = fillPosition;
		}

		private float GetValueFromMouseEvent(UIMouseEventParameter p)
		{
            Vector3 start, end;
            this.GetBoundingPoints(true, out start, out end);

            // The pick plane goes through the track and faces along the slider's back axis. If the
            // ray misses it, the current value is kept.
            var camDir = this.transform.TransformDirection(Vector3.back);
            var plane = new Plane(camDir, start);
			var ray = p.ray;

            float distance = 0;
            if (!plane.Raycast(ray, out distance))
            {
                return this.m_RawValue;
            }

            var rayPos = ray.origin + ray.direction * distance;
            var rayPosOnLine = IntersectionTest.ClosestPointOnLine(start, end, rayPos, true);

            float percent, value;
            Vector3 distFromStart = rayPosOnLine - start;
            // Distance from start is a magnitude, so the fraction is never negative. The value
            // setter does the clamping and step rounding.
            percent = distFromStart.magnitude / (end - start).magnitude;
            value = minValue + (maxValue - minValue) * percent;
            return value;
		}

		#endregion
    }
}
