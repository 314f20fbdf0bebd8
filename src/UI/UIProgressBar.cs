using System;
using UnityEngine;

namespace ColossalFramework.UI
{
    /// <summary>
    /// A progress bar which can also be used as a slider
    /// </summary>
    [UIComponentMenu("Progress Bar")]
    [ExecuteInEditMode]
    public class UIProgressBar : UIComponent
    {
        #region Private vars

        [SerializeField]
        protected Color32 m_ProgressColor = new Color32(255, 255, 255, 255);

        [SerializeField]
        protected UITextureAtlas m_Atlas;

        [SerializeField]
        protected string m_BackgroundSprite;

        [SerializeField]
        protected string m_ProgressSprite;

        [SerializeField]
        protected float m_RawValue = 0.25f;

        [SerializeField]
        protected float m_MinValue;

        [SerializeField]
        protected float m_MaxValue = 1f;

        [SerializeField]
        protected UIFillMode m_FillMode;

        [SerializeField]
        protected RectOffset m_Padding;

        [SerializeField]
        protected bool m_PeformAsSlider;

        #endregion

        #region Public properties

        /// <summary>
        /// Raised when the value of the control changes
        /// </summary>
        public event PropertyChangedEventHandler<float> eventValueChanged;

        /// <summary>
        /// The texture atlas containing the progress bar sprites
        /// </summary>
        public UITextureAtlas atlas
        {
            // Falls back to the view's default atlas and caches it in m_Atlas, so later reads keep
            // that atlas even if the view's default changes.
            get
            {
                if (m_Atlas == null)
                {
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
        /// The color of the progress part of the bar (tinting)
        /// </summary>
        public Color32 progressColor
        {
            get { return m_ProgressColor; }
            set
            {
                if (!Color32.Equals(m_ProgressColor, value))
                {
                    m_ProgressColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The background sprite for the slider
        /// </summary>
        public string backgroundSprite
        {
            get { return m_BackgroundSprite; }
            set
            {
                if (value != m_BackgroundSprite)
                {
                    m_BackgroundSprite = value;
                    SetDefaultSize(value);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The forground sprite which represents the progress amount
        /// </summary>
        public string progressSprite
        {
            get { return m_ProgressSprite; }
            set
            {
                if (value != m_ProgressSprite)
                {
                    m_ProgressSprite = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current progress value, clamped between <see cref="minValue"/> and <see cref="maxValue"/>
        /// </summary>
        public float value
        {
            get { return m_RawValue; }
            set
            {
                // Clamps to [minValue, maxValue]; if minValue is above maxValue the result is
                // minValue. Example: range 0..1, assigning 1.5 stores 1.
                value = Mathf.Max(minValue, Mathf.Min(maxValue, value));

                // Changes within float tolerance are ignored, so no event is raised and the stored
                // value stays as it was.
                if (!Mathf.Approximately(value, m_RawValue))
                {
                    m_RawValue = value;
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// The minimum value the control can hold. <see cref="value"/>
        /// </summary>
        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (value != m_MinValue)
                {
                    m_MinValue = value;

                    // The field is updated first so the clamp in the value setter sees the new
                    // bound; pulling the value up raises eventValueChanged.
                    if (m_RawValue < value)
                    {
                        this.value = value;
                    }

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The maximum value the control can hold. <see cref="value"/>
        /// </summary>
        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (value != m_MaxValue)
                {
                    m_MaxValue = value;

                    // Same as minValue: the bound is stored before clamping, and lowering the
                    // value raises eventValueChanged.
                    if (m_RawValue > value)
                    {
                        this.value = value;
                    }

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Determines how the progress bar should be filled. See <see cref="UIFillMode"/>
        /// </summary>
        public UIFillMode fillMode
        {
            get { return m_FillMode; }
            set
            {
                if (value != m_FillMode)
                {
                    m_FillMode = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The inner padding of the background and progress sprites
        /// </summary>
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
                if (!RectOffset.Equals(value, m_Padding))
                {
                    m_Padding = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Determines whether the slider can be dragged with the mouse and keyboard just like a slider control
        /// </summary>
        public bool performAsSlider
        {
            get { return m_PeformAsSlider; }
            set { m_PeformAsSlider = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Raises the <see cref="eventValueChanged"/> event
        /// </summary>
        protected internal virtual void OnValueChanged()
        {
            // Redraws before notifying, so handlers see the new value already reflected in the
            // render data.
            Invalidate();

            if (null != eventValueChanged)
            {
                eventValueChanged(this, value);
            }

            Invoke("OnValueChanged", value);
        }

        #endregion

        #region BaseType overrides

        /// <summary>
        /// Updates the value of the control when the mouse wheel is rotated over the control
        /// </summary>
        protected internal override void OnMouseWheel(UIMouseEventParameter p)
        {
            // When not acting as a slider the event is not passed to the base handler either.
            if (!performAsSlider)
            {
                return;
            }

            // One step is 10% of the range. The delta is negated and rounded, so a delta of +1 on
            // a 0..1 range lowers the value by 0.1, and deltas under 0.5 in size change nothing.
            var increment = (maxValue - minValue) * 0.1f;
            value += increment * Mathf.RoundToInt(-p.wheelDelta);
            p.Use();

            base.OnMouseWheel(p);
        }

        /// <summary>
        /// Update the value of the control as the mouse is moved while the primary button is held down, if this control
        /// is being used as a slider
        /// </summary>
        protected internal override void OnMouseMove(UIMouseEventParameter p)
        {
            if (!performAsSlider)
            {
                return;
            }

            // Dragging only updates the value while the left button is held.
            if (!p.buttons.IsFlagSet(UIMouseButton.Left))
            {
                return;
            }

            value = GetValueFromMouseEvent(p);
            p.Use();

            base.OnMouseMove(p);
        }

        /// <summary>
        /// Update the value of the control when the primary mouse button is clicked, if the control is being used as
        /// a slider.
        /// </summary>
        protected internal override void OnMouseDown(UIMouseEventParameter p)
        {
            if (!performAsSlider)
            {
                return;
            }

            if (!p.buttons.IsFlagSet(UIMouseButton.Left))
            {
                return;
            }

            // Focus is taken so that the arrow keys reach this control afterwards.
            Focus();
            value = GetValueFromMouseEvent(p);
            p.Use();

            base.OnMouseDown(p);
        }

        /// <summary>
        /// Manipulates the value of the control when the left and right arrow keys are pressed, if the control is
        /// being used as a slider
        /// </summary>
        protected internal override void OnKeyDown(UIKeyEventParameter p)
        {
            if (!performAsSlider)
            {
                return;
            }

            // Only the left and right arrows are handled, each by 10% of the range; other keys
            // fall through to the base handler.
            if (builtinKeyNavigation)
            {
                var increment = (maxValue - minValue) * 0.1f;

                if (p.keycode == KeyCode.LeftArrow)
                {
                    value -= increment;
                    p.Use();
                    return;
                }

                if (p.keycode == KeyCode.RightArrow)
                {
                    value += increment;
                    p.Use();
                    return;
                }
            }

            base.OnKeyDown(p);
        }

        #endregion

        #region Private utility methods

        /// <summary>
        /// Returns the ends of a horizontal line through the vertical middle of the control, in
        /// local pixels, or in world space when convertToWorld is set.
        /// </summary>
        private void GetBoundingPoints(bool convertToWorld, out Vector3 start, out Vector3 end)
        {
            var topLeft = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
            start = new Vector3(topLeft.x + padding.left, topLeft.y - (size.y * 0.5f));
            end = start + new Vector3(size.x - padding.horizontal, 0);

            if (convertToWorld)
            {
                // Local pixel coordinates are scaled to units before the transform matrix is
                // applied.
                var pixelRatio = PixelsToUnits();
                var matrix = transform.localToWorldMatrix;

                start = matrix.MultiplyPoint(start * pixelRatio);
                end = matrix.MultiplyPoint(end * pixelRatio);
            }
        }

        /// <summary>
        /// Calculates the new progress value from the specified mouse event
        /// </summary>
        /// <remarks>
        /// This method returns the exact value corresponding to the mouse position, unlike the keyboard and mouse
        /// wheel which move the value in steps of 10%.
        /// </remarks>
        private float GetValueFromMouseEvent(UIMouseEventParameter p)
        {
            Vector3 start, end;
            GetBoundingPoints(true, out start, out end);

            // The plane faces the control's back direction and passes through the line, so the
            // mouse ray is projected onto the control's surface.
            var plane = new Plane(transform.TransformDirection(Vector3.back), start);
            var ray = p.ray;

            float intersection = 0f;
            // A ray that misses the plane keeps the current value.
            if (!plane.Raycast(ray, out intersection))
            {
                return m_RawValue;
            }

            var point = ray.origin + (ray.direction * intersection);
            var nearest = IntersectionTest.ClosestPointOnLine(start, end, point, true);

            // The distance is unsigned, so t is the fraction of the line from its start to the
            // nearest point.
            var t = (nearest - start).magnitude / (end - start).magnitude;

            // Example: range 0..200 and t = 0.25 gives 50. The value setter still clamps the
            // result.
            var newValue = minValue + (((maxValue - minValue) * t));
            return newValue;
        }

        /// <summary>
        /// If the control has not been sized explicitly, and an atlas is specified, set the control's size to the
        /// dimensions of the backgorund sprite
        /// </summary>
        private void SetDefaultSize(string spriteName)
        {
            if (atlas == null)
            {
                return;
            }

            var spriteInfo = atlas[spriteName];

            // Only an unsized control takes the sprite's size, so an explicit size is never
            // overwritten.
            if (size == Vector2.zero && spriteInfo != null)
            {
                size = spriteInfo.pixelSize;
            }
        }

        #endregion

        #region UIComponent overrides

        protected override void OnRebuildRenderData()
        {
            if (atlas == null)
            {
                return;
            }

            // The background is added before the fill, so the fill's geometry comes after it in
            // the render data.
            renderData.material = atlas.material;
            RenderBackground();
            RenderProgressFill();
        }

        private void RenderBackground()
        {
            if (atlas == null)
            {
                return;
            }

            var spriteInfo = atlas[backgroundSprite];

            if (spriteInfo == null)
            {
                return;
            }

            // The background uses the component color; the progress part has its own
            // progressColor.
            var color = ApplyOpacity(isEnabled ? this.color : this.disabledColor);
            var options = new UISprite.RenderOptions()
            {
                atlas = atlas,
                color = color,
                fillAmount = 1,
                flip = UISpriteFlip.None,
                offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset),
                pixelsToUnits = PixelsToUnits(),
                size = size,
                spriteInfo = spriteInfo,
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

        private void RenderProgressFill()
        {
            if (atlas == null)
            {
                return;
            }

            var spriteInfo = atlas[progressSprite];

            if (spriteInfo == null)
            {
                return;
            }

            // The fill is drawn inside the padding: offset by left and top, shrunk by the total
            // horizontal and vertical padding.
            var offset = new Vector3(padding.left, -padding.top);

            // This local size shadows the component size; the pivot offset below still uses the
            // full component size.
            var size = new Vector2(this.size.x - padding.horizontal, this.size.y - padding.vertical);
            var progress = 1f;

            var unitValue = maxValue - minValue;
            // Example: range 0..200 and a value of 50 give 0.25.
            var percent = (m_RawValue - minValue) / unitValue;

            if (UIFillMode.Fill == fillMode)
            {
                // Fill mode keeps the full inner size and clips the sprite through fillAmount.
                progress = percent;
            }
            else
            {
                // Other modes stretch the sprite instead. Example: inner width 180 at 0.25 gives
                // 45, but never less than the sprite's horizontal border.
                size.x = Mathf.Max(spriteInfo.border.horizontal, size.x * percent);
            }

            var color = ApplyOpacity(isEnabled ? this.progressColor : this.disabledColor);
            var options = new UISprite.RenderOptions()
            {
                atlas = atlas,
                color = color,
                fillAmount = progress,
                flip = UISpriteFlip.None,
                offset = pivot.TransformToUpperLeft(this.size, arbitraryPivotOffset) + offset,
                pixelsToUnits = PixelsToUnits(),
                size = size,
                spriteInfo = spriteInfo,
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
        #endregion
    }
}
