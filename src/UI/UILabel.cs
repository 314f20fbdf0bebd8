/*
 * Shows text, with an optional prefix and suffix, over an optional background sprite from a
 * texture atlas, and can resize itself to fit that text. Each setter compares against the stored
 * value and, only on a change, calls Invalidate, or OnTextChanged for text, prefix and suffix,
 * which invalidates and then raises the change notifications. Invalidate measures the text and
 * resizes the control when autoSize, autoHeight or an empty size asks for it. OnRebuildRenderData
 * draws the background and the glyphs into separate buffers. Both methods get a font renderer from
 * ObtainRenderer, so measuring and drawing share one set of layout and styling settings.
 */
using System;
using System.Collections.Generic;
using ColossalFramework.Globalization;
using UnityEngine;

namespace ColossalFramework.UI
{
    /// <summary>
    /// A UI element representing a label.
    /// </summary>
    [UIComponentMenu("Label")]
    [ExecuteInEditMode]
    public class UILabel : UITextComponent
    {
        /// <summary>
        /// Filled in and cached by the atlas getter from the view's default atlas while it is null.
        /// </summary>
        [SerializeField]
        protected UITextureAtlas m_Atlas;

        /// <summary>
        /// Name looked up in the atlas by RenderBackground; when the atlas has no sprite of this
        /// name, no background is drawn.
        /// </summary>
        [SerializeField]
        protected string m_BackgroundSprite;

        /// <summary>
        /// Starts true; the autoSize and autoHeight setters keep this field and m_AutoHeight from
        /// both being switched on through the properties.
        /// </summary>
        [SerializeField]
        protected bool m_AutoSize = true;

        [SerializeField]
        protected bool m_AutoHeight;

        [SerializeField]
        protected bool m_WordWrap;

        [SerializeField]
        protected UIHorizontalAlignment m_Align;

        [SerializeField]
        protected UIVerticalAlignment m_VertAlign;

        /// <summary>
        /// May stay null until the padding getter first creates an empty offset.
        /// </summary>
        [SerializeField]
        protected RectOffset m_Padding;

        [SerializeField]
        protected string m_Prefix = "";

        [SerializeField]
        protected string m_Suffix = "";

        /// <summary>
        /// Passed to the font renderer as its tab size; the tabSize setter clamps it to zero or
        /// more.
        /// </summary>
        [SerializeField]
        protected int m_TabSize = 48;

        /// <summary>
        /// Handed out as the live list by tabStops, so editing its contents does not call
        /// Invalidate.
        /// </summary>
        [SerializeField]
        protected List<int> m_TabStops = new List<int>();

        /// <summary>
        /// Fires an event when the text has changed.
        /// </summary>
        public event PropertyChangedEventHandler<string> eventTextChanged;

        /// <summary>
        /// Gets or sets the texture atlas used to render the label.
        /// </summary>
        public UITextureAtlas atlas
        {
            get
            {
                // The view's default atlas is copied into the field once, so a later change to the
                // view's default is not picked up; with no view, null is returned and the next
                // read tries again.
                if (m_Atlas == null)
                {
                    var uiView = GetUIView();
                    if (uiView != null)
                    {
                        m_Atlas = uiView.defaultAtlas;
                    }
                }
                return m_Atlas;
            }
            set
            {
                // Assigning the atlas already in use returns early and skips the re-render.
                if (UITextureAtlas.Equals(value, m_Atlas))
                {
                    return;
                }

                m_Atlas = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the name of the background sprite
        /// </summary>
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

        /// <summary>
        /// Gets or sets the text to display as a prefix to the <see cref="UITextComponent.text"/> value.
        /// </summary>
        public string prefix
        {
            get
            {
                return m_Prefix;
            }
            set
            {
                // A prefix change goes through OnTextChanged, like a text change, because it
                // alters the string returned by text.
                if (string.Equals(value, m_Prefix))
                {
                    return;
                }

                m_Prefix = value;
                OnTextChanged();
            }
        }

        /// <summary>
        /// Gets or sets the text to display as a suffix to the <see cref="UITextComponent.text"/> value.
        /// </summary>
        public string suffix
        {
            get
            {
                return m_Suffix;
            }
            set
            {
                if (string.Equals(value, m_Suffix))
                {
                    return;
                }

                m_Suffix = value;
                OnTextChanged();
            }
        }

        /// <summary>
        /// Gets or sets the text render in the label control.
        /// </summary>
        public override string text
        {
            // Composes prefix, raw text and suffix on every read; for example, prefix "$", text
            // "10" and suffix " each" give "$10 each". With neither prefix nor suffix, m_Text is
            // returned as is, null included.
            get
            {
                var hasPrefix = !string.IsNullOrEmpty(m_Prefix);
                var hasSuffix = !string.IsNullOrEmpty(m_Suffix);

                if (hasPrefix || hasSuffix)
                {
                    var fullText = m_Text;

                    if (hasPrefix)
                    {
                        fullText = m_Prefix + fullText;
                    }

                    if (hasSuffix)
                    {
                        fullText += m_Suffix;
                    }

                    return fullText;
                }

                return m_Text;
            }
            set
            {
                // Only the raw text is stored and compared, so the prefix and suffix are never
                // part of m_Text unless the caller puts them there.
                if (string.Equals(value, m_Text))
                {
                    return;
                }

                m_Text = value;
                OnTextChanged();
            }
        }

        /// <summary>
        /// Gets or sets whether this control should automatically set its size based on its displayed text.
        /// </summary>
        public override bool autoSize
        {
            get
            {
                return m_AutoSize;
            }
            set
            {
                if (value != m_AutoSize)
                {
                    // Turning autoSize on clears m_AutoHeight, so the two auto modes do not both
                    // read as active; turning it off does not bring autoHeight back.
                    if (value)
                    {
                        m_AutoHeight = false;
                    }

                    m_AutoSize = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this control should automatically change the height of its size based on its displayed text.
        /// </summary>
        public bool autoHeight
        {
            get
            {
                // Masking with !m_AutoSize makes autoSize win when both fields are true, for
                // example in serialized data.
                return m_AutoHeight && !m_AutoSize;
            }

            set
            {
                if (value != m_AutoHeight)
                {
                    // Turning autoHeight on switches autoSize off; turning it off leaves autoSize
                    // off.
                    if (value)
                    {
                        m_AutoSize = false;
                    }

                    m_AutoHeight = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets indication whether this control should wrap the texts displayed by this control to lines (if it is too long).
        /// </summary>
        public bool wordWrap
        {
            get
            {
                return m_WordWrap;
            }
            set
            {
                if (value != m_WordWrap)
                {
                    m_WordWrap = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the alignment of the text displayed by this control.
        /// </summary>
        public UIHorizontalAlignment textAlignment
        {
            get
            {
                return m_Align;
            }
            set
            {
                if (value != m_Align)
                {
                    m_Align = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the text displayed by this control.
        /// </summary>
        public UIVerticalAlignment verticalAlignment
        {
            get
            {
                return m_VertAlign;
            }
            set
            {
                if (value != m_VertAlign)
                {
                    m_VertAlign = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Sets or gets the background padding.
        /// </summary>
        public RectOffset padding
        {
            get
            {
                // Created on demand, so callers such as Invalidate and ObtainRenderer can read
                // padding.horizontal without a null check.
                if (m_Padding == null)
                {
                    m_Padding = new RectOffset();
                }
                return m_Padding;
            }
            set
            {
                // The incoming value is passed through ConstrainPadding first, and the comparison
                // and the stored value both use that result.
                value = value.ConstrainPadding();
                if (!object.Equals(value, m_Padding))
                {
                    m_Padding = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the tabulator position for the text in the control.
        /// </summary>
        public int tabSize
        {
            get
            {
                return m_TabSize;
            }
            set
            {
                // Negative sizes become 0.
                value = Mathf.Max(0, value);
                if (value != m_TabSize)
                {
                    m_TabSize = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the list of current tab stops for the text.
        /// </summary>
        public List<int> tabStops
        {
            get
            {
                return m_TabStops;
            }
        }

        /// <summary>
        /// Calculates the minimum size allowed by this control based on its content.
        /// </summary>
        /// <returns>A Vector2 representing the minimum size of the control.</returns>
        public override Vector2 CalculateMinimumSize()
        {
            // The floor in both directions is three quarters of the scaled font size; a size-16
            // font at textScale 1 gives at least 12 by 12.
            if (font != null)
            {
                var fontSize = font.size*textScale*0.75f;
                return Vector2.Max(base.CalculateMinimumSize(), new Vector2(fontSize, fontSize));
            }

            return base.CalculateMinimumSize();
        }

        /// <summary>
        /// Invalidates the control, causing it to re-render itself.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();

            // Without a usable font only the base invalidation runs and the size is kept.
            if (font == null || !font.isValid)
            {
                return;
            }

            // A size of (0, 0) counts as empty; an empty size is treated like auto-sizing below,
            // so a new label gets a size from its text.
            var hasEmptySize = size.sqrMagnitude <= float.Epsilon;
            // A fixed-size label that already has a size keeps it, and no measuring is done.
            if (!autoSize && !autoHeight && !hasEmptySize)
            {
                return;
            }

            if (string.IsNullOrEmpty(text))
            {
                // With no text, an empty control gets 150 by 24.
                if (hasEmptySize)
                {
                    size = new Vector2(150, 24);
                }

                // With no text, the auto modes take the height of one line; a lineHeight of 20 at
                // textScale 1.1 gives a height of 22.
                if (autoSize || autoHeight)
                {
                    height = Mathf.CeilToInt(font.lineHeight*textScale);
                }
                return;
            }

            // The renderer is set up from the current size and padding and is disposed when the
            // block ends.
            using (var fontRenderer = ObtainRenderer())
            {
                var textSize = fontRenderer.MeasureString(text).RoundToInt();

                if (autoSize || hasEmptySize)
                {
                    // Width and height both follow the text plus padding; text measuring 80 by 18
                    // with 4 on the left and right and 2 on the top and bottom gives 88 by 22.
                    size = textSize + new Vector2(padding.horizontal, padding.vertical);
                }
                else if (autoHeight)
                {
                    // Only the height follows the text; the width set by the caller is kept.
                    size = new Vector2(size.x, textSize.y + padding.vertical);
                }

                // A label anchored to the center of its parent must be laid out again after its
                // size changes, or it drifts off center.
                if ((autoSize || autoHeight || hasEmptySize) && anchor.IsAnyFlagSet(UIAnchorStyle.CenterHorizontal | UIAnchorStyle.CenterVertical))
                {
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// Rebuilds two buffers: renderData gets the background sprite, and the glyphs go into
        /// textRenderData. Without a valid font nothing is rebuilt.
        /// </summary>
        protected override void OnRebuildRenderData()
        {
            if (font == null || !font.isValid)
            {
                return;
            }

            // The text buffer is reused and cleared when it exists; otherwise a fresh buffer is
            // added to m_RenderData and read back through textRenderData below.
            if (this.textRenderData != null)
            {
                textRenderData.Clear();
            }
            else
            {
                this.m_RenderData.Add(UIRenderData.Obtain());
            }

            var localRenderData = renderData;
            localRenderData.material = atlas.material;

            var localTextRenderData = textRenderData;
            localTextRenderData.material = atlas.material;

            // The background is drawn before the empty-text check, so a label with no text still
            // shows its sprite.
            RenderBackground();

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var defaultSize = size.sqrMagnitude <= float.Epsilon;

            using (var fontRenderer = ObtainRenderer())
            {
                // A dynamic font renderer also gets the atlas and the background buffer as its
                // sprite atlas and sprite buffer, so sprites it emits go to renderData and not to
                // the glyph buffer.
                var dynamicRenderer = fontRenderer as UIDynamicFont.DynamicFontRenderer;
                if (dynamicRenderer != null)
                {
                    dynamicRenderer.spriteAtlas = atlas;
                    dynamicRenderer.spriteBuffer = localRenderData;
                }

                fontRenderer.Render(text, localTextRenderData);

                // The size is taken from what was actually rendered, so a label with an empty size
                // gets its size here even without autoSize.
                if (autoSize || defaultSize)
                {
                    size = fontRenderer.renderedSize.RoundToInt() + new Vector2(padding.horizontal, padding.vertical);
                }
                else if (autoHeight)
                {
                    // Here the padding is added before rounding, while the autoSize branch rounds
                    // the rendered size before adding padding.
                    size = new Vector2(size.x, fontRenderer.renderedSize.y + padding.vertical).RoundToInt();
                }
            }
        }

        private Vector2 GetAutoSizeDefault()
        {
            // An axis whose maximum size is zero or negative counts as unbounded and gets
            // int.MaxValue.
            var sizeX = m_MaxSize.x > float.Epsilon ? m_MaxSize.x : int.MaxValue;
            var sizeY = m_MaxSize.y > float.Epsilon ? m_MaxSize.y : int.MaxValue;

            return new Vector2(sizeX, sizeY);
        }

        protected override float GetTextScaleMultiplier()
        {
            // No scaling outside play mode, or when the scale mode is None.
            if (textScaleMode == UITextScaleMode.None || !Application.isPlaying)
            {
                return 1;
            }

            if (textScaleMode == UITextScaleMode.ScreenResolution)
            {
                // Scales with screen height against the view's fixed height; a 1440-pixel screen
                // with a fixed height of 1080 gives about 1.33.
                return Screen.height / (float)GetUIView().fixedHeight;
            }

            // For other modes, an auto-sized label keeps its scale; otherwise text scales with the
            // label's height against its starting height, so 48 against a start of 24 gives 2.
            if (autoSize)
            {
                return 1;
            }

            return size.y / m_StartSize.y;
        }

        /// <summary>
        /// Returns a renderer set up for both measuring and drawing; callers dispose it with using.
        /// Its layout box is the control size less padding; autoHeight lets that box grow to 4096
        /// tall so the text can set the height.
        /// </summary>
        public UIFontRenderer ObtainRenderer()
        {
            var minSize = size - new Vector2(padding.horizontal, padding.vertical);
            var maxSize = minSize;

            if (autoHeight)
            {
                maxSize = new Vector2(minSize.x, 4096);
            }

            var pixelRatio = PixelsToUnits();
            // The text origin is the control's upper-left corner moved right by the left padding
            // and down by the top padding (y points up, hence the minus), then converted from
            // pixels to units.
            var offset = (pivot.TransformToUpperLeft(size, arbitraryPivotOffset) +
                          new Vector3(padding.left, -padding.top))*pixelRatio;
            var scale = textScale*GetTextScaleMultiplier();

            var fontRenderer = font.ObtainRenderer();
            {
                fontRenderer.wordWrap = wordWrap;
                fontRenderer.maxSize = maxSize;
                fontRenderer.pixelRatio = pixelRatio;
                fontRenderer.textScale = scale;
                fontRenderer.characterSpacing = characterSpacing;
                fontRenderer.vectorOffset = offset.Quantize(pixelRatio);
                fontRenderer.multiLine = true;
                fontRenderer.tabSize = tabSize;
                fontRenderer.tabStops = tabStops;
                fontRenderer.textAlign = textAlignment;
                fontRenderer.processMarkup = this.processMarkup;
                fontRenderer.defaultColor = isEnabled ? textColor : disabledTextColor;
                fontRenderer.colorizeSprites = this.colorizeSprites;
                fontRenderer.bottomColor = useGradient ? (Color32?) bottomColor : null;
                fontRenderer.overrideMarkupColors = !isEnabled;
                fontRenderer.opacity = CalculateOpacity();
                fontRenderer.outline = this.useOutline;
                fontRenderer.outlineSize = outlineSize;
                fontRenderer.outlineColor = outlineColor;
                fontRenderer.shadow = this.useDropShadow;
                fontRenderer.shadowColor = dropShadowColor;
                fontRenderer.shadowOffset = dropShadowOffset;

                // This must run after every other setting, because GetVertAlignOffset measures the
                // text with this same renderer; top alignment keeps the plain offset.
                if (verticalAlignment != UIVerticalAlignment.Top)
                {
                    fontRenderer.vectorOffset = GetVertAlignOffset(fontRenderer);
                }
            }

            return fontRenderer;
        }

        /// <summary>
        /// Moves the text down inside the box left after vertical padding. When the text is as tall
        /// as that box or taller, the offset stays at the top.
        /// </summary>
        private Vector3 GetVertAlignOffset(UIFontRenderer fontRenderer)
        {
            var pixelRatio = PixelsToUnits();
            var textSize = fontRenderer.MeasureString(text)*pixelRatio;

            var vecOffset = fontRenderer.vectorOffset;
            var pixMaxHeight = (height - padding.vertical)*pixelRatio;

            if (textSize.y >= pixMaxHeight)
            {
                return vecOffset;
            }

            switch (verticalAlignment)
            {
                case UIVerticalAlignment.Middle:
                    // For example, with height 40, vertical padding 4 and a pixel ratio of 1, the
                    // box is 36; text 16 tall moves down 10 for Middle and 20 for Bottom.
                    vecOffset.y -= (pixMaxHeight - textSize.y)*0.5f;
                    break;

                case UIVerticalAlignment.Bottom:
                    vecOffset.y -= (pixMaxHeight - textSize.y);
                    break;
            }

            return vecOffset;
        }

        /// <summary>
        /// Draws the named background sprite to fill the whole control. It does nothing without an
        /// atlas or without a sprite of that name.
        /// </summary>
        protected internal virtual void RenderBackground()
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

            // Disabled labels use disabledColor; either color then has the control's opacity
            // applied.
            var baseColor = isEnabled ? color : disabledColor;
            var c = ApplyOpacity(baseColor);

            var options = new UISprite.RenderOptions()
            {
                atlas = atlas,
                color = c,
                fillAmount = 1,
                flip = UISpriteFlip.None,
                offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset),
                pixelsToUnits = PixelsToUnits(),
                size = size,
                spriteInfo = spriteInfo
            };

            // Sliced sprites go through the sliced renderer and other sprites through the plain
            // one, both into renderData.
            if (spriteInfo.isSliced)
            {
                UISlicedSprite.RenderSprite(renderData, options);
            }
            else
            {
                UISprite.RenderSprite(renderData, options);
            }
        }

        /// <summary>
        /// Invalidates first so that handlers see the size already updated. Then it raises
        /// eventTextChanged and passes the same name and the composed text, prefix and suffix
        /// included, to Invoke.
        /// </summary>
        protected internal void OnTextChanged()
        {
            Invalidate();

            if (eventTextChanged != null)
            {
                eventTextChanged(this, text);
            }

            Invoke("OnTextChanged", text);
        }
    }
}
