using System;
using System.Collections.Generic;
using UnityEngine;
namespace ColossalFramework.UI
{
	/// <summary>
	/// A clickable user interface element with button-like properties linked to a <see cref="T:UITextureAtlas" />.
	/// </summary>
	[ExecuteInEditMode]
	[UIComponentMenu("Button")]
	public class UIButton : UIInteractiveComponent
	{
		/// <summary>
		/// List of available states the button can transition to
		/// </summary>
		public enum ButtonState
		{

			Normal,

			Focused,

			Hovered,

			Pressed,

			Disabled
		}

		/// <summary>
		/// Kept in step with the state property: every change goes through OnButtonStateChanged,
		/// which refuses any state but Disabled while the component is disabled.
		/// </summary>
		[SerializeField]
		protected UIHorizontalAlignment m_TextHorizontalAlign = UIHorizontalAlignment.Center;

		[SerializeField]
		protected UIVerticalAlignment m_TextVerticalAlign = UIVerticalAlignment.Middle;

		[SerializeField]
		protected Color32 m_HoveredTextColor = Color.white;

		[SerializeField]
		protected Color32 m_PressedTextColor = Color.white;

		[SerializeField]
		protected Color32 m_FocusedTextColor = Color.white;

		[SerializeField]
		protected Color32 m_HoveredColor = Color.white;

		[SerializeField]
		protected Color32 m_PressedColor = Color.white;

		[SerializeField]
		protected Color32 m_FocusedColor = Color.white;

		[SerializeField]
		protected Color32 m_DisabledBottomColor = Color.white;

		[SerializeField]
		protected UIMouseButton m_ButtonsMask = UIMouseButton.Left;

		[SerializeField]
		protected string m_PressedBgSprite;

		[SerializeField]
		protected string m_PressedFgSprite;

		[SerializeField]
		protected UIButton.ButtonState m_State;

		[SerializeField]
		protected UIComponent m_Group;

		[SerializeField]
		protected bool m_WordWrap;

		[SerializeField]
		protected RectOffset m_TextPadding;

		[SerializeField]
		protected bool m_AutoSize;

		[SerializeField]
		protected bool m_Tabstrip;

		public override bool canFocus
		{
			get
			{
				// A tab in a tab strip never takes keyboard focus; the strip shows the selected
				// tab through the Focused state, which the mouse handlers keep instead.
				if (this.parent is UITabstrip && this.m_Tabstrip)
				{
					return false;
				}
				return base.canFocus;
			}
		}

		/// <summary>
		/// Gets or sets the state of the button.
		/// </summary>
		/// <value>The state.</value>
		public UIButton.ButtonState state
		{
			get
			{
				return this.m_State;
			}
			set
			{
				// Setting the current value again does nothing, so no event fires and nothing is
				// redrawn.
				if (value != this.m_State)
				{
					// OnButtonStateChanged can refuse the value, for example when the button is
					// disabled, so state may still hold the old value after this call.
					this.OnButtonStateChanged(value);
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the mouse buttons that will trigger the button being pressed.
		/// </summary>
		/// <value> The mouse buttons. </value>
		public UIMouseButton buttonsMask
		{
			get
			{
				return this.m_ButtonsMask;
			}
			set
			{
				this.m_ButtonsMask = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the text in this <see cref="T:UIButton" /> should be wrapped over multiple lines.
		/// </summary>
		/// <value><c>true</c> if word wrap should be applied; otherwise, <c>false</c>.</value>
		public bool wordWrap
		{
			get
			{
				return this.m_WordWrap;
			}
			set
			{
				if (value != this.m_WordWrap)
				{
					this.m_WordWrap = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the sprite to use as the background when the button is in the <see cref="F:UIButton.ButtonState.Pressed" /> state.
		/// </summary>
		/// <value>The background sprite.</value>
		public string pressedBgSprite
		{
			get
			{
				return this.m_PressedBgSprite;
			}
			set
			{
				if (value != this.m_PressedBgSprite)
				{
					this.m_PressedBgSprite = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the sprite to use as the foreground when the button is in the <see cref="F:UIButton.ButtonState.Pressed" /> state.
		/// </summary>
		/// <value>The foreground sprite.</value>
		public string pressedFgSprite
		{
			get
			{
				return this.m_PressedFgSprite;
			}
			set
			{
				if (value != this.m_PressedFgSprite)
				{
					this.m_PressedFgSprite = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color of the lower portion of the button when the button is in the <see cref="F:UIButton.ButtonState.Disabled" /> state
		/// </summary>
		/// <value>The color of the disabled bottom.</value>
		public Color32 disabledBottomColor
		{
			get
			{
				return this.m_DisabledBottomColor;
			}
			set
			{
				// Only a real colour change calls OnDisabledColorChanged, so assigning the same
				// colour twice costs nothing.
				if (!this.m_DisabledBottomColor.Equals(value))
				{
					this.m_DisabledBottomColor = value;
					this.OnDisabledColorChanged();
				}
			}
		}

		/// <summary>
		/// A group this button belongs to, buttons with the same group value will act as a radio group
		/// </summary>
		public UIComponent group
		{
			get
			{
				return this.m_Group;
			}
			set
			{
				if (value != this.m_Group)
				{
					this.m_Group = value;
					this.Invalidate();
				}
			}
		}

		public bool tabStrip
		{
			get
			{
				return this.m_Tabstrip;
			}
			set
			{
				if (value != this.m_Tabstrip)
				{
					this.m_Tabstrip = value;
					this.Invalidate();
				}
			}
		}

		public override bool autoSize
		{
			get
			{
				return this.m_AutoSize;
			}
			set
			{
				if (value != this.m_AutoSize)
				{
					this.m_AutoSize = value;
					// Auto-sizing grows the button from its left edge, so both alignments are
					// forced to Left. Turning auto-size off again does not bring back the old
					// values.
					if (value)
					{
						this.m_HorizontalAlign = UIHorizontalAlignment.Left;
						this.m_TextHorizontalAlign = UIHorizontalAlignment.Left;
					}
					this.Invalidate();
				}
			}
		}

		public override UIHorizontalAlignment horizontalAlignment
		{
			get
			{
				// While auto-sizing, the stored alignment is still kept but is ignored; it applies
				// again once autoSize is false.
				if (this.autoSize)
				{
					return UIHorizontalAlignment.Left;
				}
				return this.m_HorizontalAlign;
			}
			set
			{
				if (value != this.m_HorizontalAlign)
				{
					this.m_HorizontalAlign = value;
					this.Invalidate();
				}
			}
		}

		public override UIVerticalAlignment verticalAlignment
		{
			get
			{
				if (this.autoSize)
				{
					return UIVerticalAlignment.Top;
				}
				return this.m_VerticalAlign;
			}
			set
			{
				if (value != this.m_VerticalAlign)
				{
					this.m_VerticalAlign = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the button text.
		/// </summary>
		public UIHorizontalAlignment textHorizontalAlignment
		{
			get
			{
				if (this.autoSize)
				{
					return UIHorizontalAlignment.Left;
				}
				return this.m_TextHorizontalAlign;
			}
			set
			{
				if (value != this.m_TextHorizontalAlign)
				{
					this.m_TextHorizontalAlign = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the button text.
		/// </summary>
		public virtual UIVerticalAlignment textVerticalAlignment
		{
			get
			{
				return this.m_TextVerticalAlign;
			}
			set
			{
				if (value != this.m_TextVerticalAlign)
				{
					this.m_TextVerticalAlign = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the padding between the text and the edges of the button
		/// </summary>
		public RectOffset textPadding
		{
			get
			{
				// Created on first read, so callers never get null, even on a component
				// deserialised without padding.
				if (this.m_TextPadding == null)
				{
					this.m_TextPadding = new RectOffset();
				}
				return this.m_TextPadding;
			}
			set
			{
				// The value is constrained before the comparison, so a value that only differs
				// before constraining is treated as no change.
				value = value.ConstrainPadding();
				if (!object.Equals(value, this.m_TextPadding))
				{
					this.m_TextPadding = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color applied to the text when the mouse is hovering over this control.
		/// </summary>
		public Color32 hoveredTextColor
		{
			get
			{
				return this.m_HoveredTextColor;
			}
			set
			{
				this.m_HoveredTextColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color that will be applied to the text when the button is pressed.
		/// </summary>
		public Color32 pressedTextColor
		{
			get
			{
				return this.m_PressedTextColor;
			}
			set
			{
				this.m_PressedTextColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color that will be applied to the text when the button has focus.
		/// </summary>
		public Color32 focusedTextColor
		{
			get
			{
				return this.m_FocusedTextColor;
			}
			set
			{
				this.m_FocusedTextColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color the button will be when the mouse is hovering over it
		/// </summary>
		public Color32 hoveredColor
		{
			get
			{
				return this.m_HoveredColor;
			}
			set
			{
				this.m_HoveredColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color the button will be when the button is pressed.
		/// </summary>
		public Color32 pressedColor
		{
			get
			{
				return this.m_PressedColor;
			}
			set
			{
				this.m_PressedColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color the button will be when the button has focus.
		/// </summary>
		public Color32 focusedColor
		{
			get
			{
				return this.m_FocusedColor;
			}
			set
			{
				this.m_FocusedColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Event fired when a button state changed
		/// </summary>
		public event PropertyChangedEventHandler<UIButton.ButtonState> eventButtonStateChanged;

		public override void Invalidate()
		{
			base.Invalidate();
			// Resizing happens after the base invalidation so the new size is in place before the
			// next rebuild. A centred anchor needs a layout pass to re-centre the new size.
			if (this.autoSize)
			{
				this.AutoSize();
				if (AnchorStyleExtensions.IsAnyFlagSet(this.anchor, UIAnchorStyle.CenterHorizontal | UIAnchorStyle.CenterVertical))
				{
					this.PerformLayout();
				}
			}
		}

		protected internal override Color32 GetActiveColor()
		{
			// Normal and any value outside the enum fall back to the base colour.
			switch (this.state)
			{
			case UIButton.ButtonState.Focused:
				return this.focusedColor;
			case UIButton.ButtonState.Hovered:
				return this.hoveredColor;
			case UIButton.ButtonState.Pressed:
				return this.pressedColor;
			case UIButton.ButtonState.Disabled:
				return this.disabledColor;
			default:
				return this.color;
			}
		}

		protected internal override UITextureAtlas.SpriteInfo GetBackgroundSprite()
		{
			if (this.atlas == null)
			{
				return null;
			}
			UITextureAtlas.SpriteInfo spriteInfo = null;
			switch (this.state)
			{
			case UIButton.ButtonState.Normal:
				spriteInfo = this.atlas[this.normalBgSprite];
				break;
			case UIButton.ButtonState.Focused:
				spriteInfo = this.atlas[this.focusedBgSprite];
				break;
			case UIButton.ButtonState.Hovered:
				spriteInfo = this.atlas[this.hoveredBgSprite];
				break;
			case UIButton.ButtonState.Pressed:
				spriteInfo = this.atlas[this.pressedBgSprite];
				break;
			case UIButton.ButtonState.Disabled:
				spriteInfo = this.atlas[this.disabledBgSprite];
				break;
			}
			// When a state has no sprite, or its name is not in the atlas, the normal sprite is
			// drawn, so only the normal sprite has to be set.
			if (spriteInfo == null)
			{
				spriteInfo = this.atlas[this.normalBgSprite];
			}
			return spriteInfo;
		}

		protected internal override UITextureAtlas.SpriteInfo GetForegroundSprite()
		{
			if (this.atlas == null)
			{
				return null;
			}
			UITextureAtlas.SpriteInfo spriteInfo = null;
			switch (this.state)
			{
			case UIButton.ButtonState.Normal:
				spriteInfo = this.atlas[this.normalFgSprite];
				break;
			case UIButton.ButtonState.Focused:
				spriteInfo = this.atlas[this.focusedFgSprite];
				break;
			case UIButton.ButtonState.Hovered:
				spriteInfo = this.atlas[this.hoveredFgSprite];
				break;
			case UIButton.ButtonState.Pressed:
				spriteInfo = this.atlas[this.pressedFgSprite];
				break;
			case UIButton.ButtonState.Disabled:
				spriteInfo = this.atlas[this.disabledFgSprite];
				break;
			}
			// Same fallback as the background: a missing state sprite means the normal foreground
			// is drawn.
			if (spriteInfo == null)
			{
				spriteInfo = this.atlas[this.normalFgSprite];
			}
			return spriteInfo;
		}

		private void AutoSize()
		{
			// With no valid font or no text the size is left as it is, not reduced to the minimum.
			if (this.m_Font == null || !this.m_Font.isValid || string.IsNullOrEmpty(this.m_Text))
			{
				return;
			}
			// The minimum size only matters if measuring is skipped; the measured size replaces
			// it. For example, text 80x20 with padding 4 on every side gives 88x28 before it is
			// compared with the foreground sprite.
			Vector2 buttonSize = this.minimumSize;
			using (UIFontRenderer fontRenderer = this.ObtainTextRenderer())
			{
				Vector2 textSize = fontRenderer.MeasureString(this.m_Text);
				buttonSize = new Vector2(textSize.x + (float)this.textPadding.horizontal, textSize.y + (float)this.textPadding.vertical);
			}
			Vector2 foregroundRenderSize = this.GetForegroundRenderSize(this.GetForegroundSprite());
			// Each axis takes the larger of text size and sprite size, so the foreground sprite is
			// never cropped.
			buttonSize = Vector2.Max(buttonSize, foregroundRenderSize);
			this.size = buttonSize;
		}

		public override void OnEnable()
		{
			base.OnEnable();
			bool hasValidFont = this.m_Font != null && this.m_Font.isValid;
			// Only in play mode, so editing a button does not write the default font into its
			// saved data.
			if (Application.isPlaying && !hasValidFont)
			{
				this.m_Font = base.GetUIView().defaultFont;
			}
		}

		protected internal override void OnEnterFocus(UIFocusEventParameter p)
		{
			// A press already under way keeps its look; mouse up sets the final state.
			if (this.state != UIButton.ButtonState.Pressed)
			{
				this.state = UIButton.ButtonState.Focused;
			}
			base.OnEnterFocus(p);
		}

		protected internal override void OnLeaveFocus(UIFocusEventParameter p)
		{
			// On losing focus the look goes back to whatever the mouse position calls for.
			this.state = (this.containsMouse ? UIButton.ButtonState.Hovered : UIButton.ButtonState.Normal);
			base.OnLeaveFocus(p);
		}

		protected internal override void OnKeyPress(UIKeyEventParameter p)
		{
			if (this.builtinKeyNavigation && (p.keycode == KeyCode.Space || p.keycode == KeyCode.Return))
			{
				// Space or Return acts as a left click at a zero position, so group and click
				// handling run the same way as for the mouse.
				this.OnClick(new UIMouseEventParameter(this, UIMouseButton.Left, 1, default(Ray), Vector2.zero, Vector2.zero, 0f));
				return;
			}
			base.OnKeyPress(p);
		}

		protected internal override void OnClick(UIMouseEventParameter p)
		{
			if (this.group != null)
			{
				// Group members are looked for among the siblings under this button's parent and
				// their children, not across the whole UI. Each one is reset to Normal so only the
				// clicked button keeps its look.
				UIButton[] buttons = base.transform.parent.GetComponentsInChildren<UIButton>();
				foreach (UIButton button in buttons)
				{
					if (button != this && button.group == this.group)
					{
						button.state = UIButton.ButtonState.Normal;
					}
				}
				// When the group is an ancestor the click already bubbles up to it, so it is
				// forwarded only to a group outside this button's hierarchy.
				if (!base.transform.IsChildOf(this.group.transform))
				{
					this.group.OnClick(p);
				}
			}
			base.OnClick(p);
		}

		protected internal override void OnMouseDown(UIMouseEventParameter p)
		{
			// Presses with buttons outside the mask change nothing and are not passed to the base
			// class.
			if ((p.buttons & this.m_ButtonsMask) != UIMouseButton.None)
			{
				if (!(this.parent is UITabstrip) && !this.m_Tabstrip)
				{
					this.state = UIButton.ButtonState.Pressed;
				}
				else if (this.state != UIButton.ButtonState.Focused)
				{
					this.state = UIButton.ButtonState.Pressed;
				}
				base.OnMouseDown(p);
			}
		}

		protected internal override void OnMouseUp(UIMouseEventParameter p)
		{
			if (this.m_IsMouseHovering)
			{
				// A focused tab stays Focused on release; any other button under the pointer goes
				// back to Hovered.
				if ((this.parent is UITabstrip || this.m_Tabstrip) && this.containsFocus)
				{
					this.state = UIButton.ButtonState.Focused;
				}
				else
				{
					this.state = UIButton.ButtonState.Hovered;
				}
			}
			else if (this.hasFocus)
			{
				this.state = UIButton.ButtonState.Focused;
			}
			else
			{
				this.state = UIButton.ButtonState.Normal;
			}
			base.OnMouseUp(p);
		}

		protected internal override void OnMouseEnter(UIMouseEventParameter p)
		{
			if (!(this.parent is UITabstrip) && !this.m_Tabstrip)
			{
				this.state = UIButton.ButtonState.Hovered;
			}
			else if (this.state != UIButton.ButtonState.Focused)
			{
				this.state = UIButton.ButtonState.Hovered;
			}
			base.OnMouseEnter(p);
		}

		protected internal override void OnMouseLeave(UIMouseEventParameter p)
		{
			if (this.containsFocus)
			{
				this.state = UIButton.ButtonState.Focused;
			}
			else
			{
				this.state = UIButton.ButtonState.Normal;
			}
			base.OnMouseLeave(p);
		}

		protected internal override void OnIsEnabledChanged()
		{
			// This runs through OnButtonStateChanged, which accepts Disabled even while disabled
			// and accepts Normal once enabled again.
			if (!this.isEnabled)
			{
				this.state = UIButton.ButtonState.Disabled;
			}
			else
			{
				this.state = UIButton.ButtonState.Normal;
			}
			base.OnIsEnabledChanged();
		}

		/// <summary>
		/// Raises the button state changed event.
		/// </summary>
		/// <param name="value">Value.</param>
		protected virtual void OnButtonStateChanged(UIButton.ButtonState value)
		{
			// While disabled, Disabled is the only state that can be stored, so hover or focus
			// events cannot change how a disabled button looks.
			if (!this.isEnabled && value != UIButton.ButtonState.Disabled)
			{
				return;
			}
			this.m_State = value;
			if (this.eventButtonStateChanged != null)
			{
				this.eventButtonStateChanged(this, value);
			}
			this.Invoke("OnButtonStateChanged", new object[]
			{
				value
			});
			// Also invalidates for the state setter, so state changes rebuild twice.
			this.Invalidate();
		}

		protected override void OnRebuildRenderData()
		{
			// Without an atlas nothing is drawn, not even text, since the text material comes from
			// the atlas.
			if (this.atlas == null)
			{
				return;
			}
			this.renderData.material = this.atlas.material;
			this.RenderBackground();
			this.RenderForeground();
			this.RenderText();
		}

		private void RenderText()
		{
			if (this.m_Font == null || !this.m_Font.isValid)
			{
				return;
			}
			if (this.textRenderData != null)
			{
				this.textRenderData.Clear();
			}
			else
			{
				// The new buffer goes into the render data list, and textRenderData is then
				// expected to return it.
				this.m_RenderData.Add(UIRenderData.Obtain());
			}
			// Text uses the atlas material, and the dynamic font renderer writes its sprites into
			// the main buffer.
			this.textRenderData.material = this.atlas.material;
			using (UIFontRenderer fontRenderer = this.ObtainTextRenderer())
			{
				UIDynamicFont.DynamicFontRenderer dynamicFontRenderer = fontRenderer as UIDynamicFont.DynamicFontRenderer;
				if (dynamicFontRenderer != null)
				{
					dynamicFontRenderer.spriteAtlas = this.atlas;
					dynamicFontRenderer.spriteBuffer = this.renderData;
				}
				fontRenderer.Render(this.m_Text, this.textRenderData);
			}
		}

		private Color32 GetTextColorForState()
		{
			// A disabled component always gets the disabled text colour, whatever its stored
			// state.
			if (!this.isEnabled)
			{
				return this.disabledTextColor;
			}
			switch (this.state)
			{
			case UIButton.ButtonState.Normal:
				return this.textColor;
			case UIButton.ButtonState.Focused:
				return this.focusedTextColor;
			case UIButton.ButtonState.Hovered:
				return this.hoveredTextColor;
			case UIButton.ButtonState.Pressed:
				return this.pressedTextColor;
			case UIButton.ButtonState.Disabled:
				return this.disabledTextColor;
			default:
				return Color.white;
			}
		}

		private Color32 GetBottomColorForState()
		{
			if (!this.isEnabled)
			{
				return this.disabledBottomColor;
			}
			UIButton.ButtonState state = this.state;
			if (state == UIButton.ButtonState.Normal)
			{
				return this.bottomColor;
			}
			// Focused, Hovered and Pressed have no bottom colour of their own, so their gradients
			// end in white.
			if (state != UIButton.ButtonState.Disabled)
			{
				return Color.white;
			}
			return this.disabledBottomColor;
		}

		private Vector3 GetVertAlignOffset(UIFontRenderer fontRenderer)
		{
			float pixelRatio = this.PixelsToUnits();
			Vector2 textSize = fontRenderer.MeasureString(this.m_Text) * pixelRatio;
			Vector3 vectorOffset = fontRenderer.vectorOffset;
			float availableHeight = (this.height - (float)this.textPadding.vertical) * pixelRatio;
			// If the text is at least as tall as the space left after padding it stays
			// top-aligned, so it is never pushed above the top edge.
			if (textSize.y >= availableHeight)
			{
				return vectorOffset;
			}
			switch (this.m_TextVerticalAlign)
			{
			case UIVerticalAlignment.Middle:
				// Example: 40 units of space and 16 units of text moves the text down 12 for
				// Middle and 24 for Bottom.
				vectorOffset.y -= (availableHeight - textSize.y) * 0.5f;
				break;
			case UIVerticalAlignment.Bottom:
				vectorOffset.y -= availableHeight - textSize.y;
				break;
			}
			return vectorOffset;
		}

		protected override float GetTextScaleMultiplier()
		{
			if (this.textScaleMode == UITextScaleMode.None || !Application.isPlaying)
			{
				return 1f;
			}
			if (this.textScaleMode == UITextScaleMode.ScreenResolution)
			{
				return (float)Screen.height / (float)base.GetUIView().fixedHeight;
			}
			// Scaling to the component size is turned off when auto-sizing, because the size
			// follows the text and would feed back into it.
			if (this.autoSize)
			{
				return 1f;
			}
			// Example: a button first 30 high and now 45 high scales its text by 1.5.
			return this.size.y / this.m_StartSize.y;
		}

		/// <summary>
		/// Builds and returns a <see cref="T:UIFontRenderer" /> instance with settings configured to match this UI control.
		/// </summary>
		/// <returns>A UIFontRenderer instance.</returns>
		private UIFontRenderer ObtainTextRenderer()
		{
			Vector2 paddedSize = this.size - new Vector2((float)this.textPadding.horizontal, (float)this.textPadding.vertical);
			// When auto-sizing the text is measured without limits (about int.MaxValue per axis),
			// so it is never wrapped or clipped to the current size.
			Vector2 maxSize = this.autoSize ? (Vector2.one * 2.1474836E+09f) : paddedSize;
			float pixelRatio = this.PixelsToUnits();
			// Starts at the upper-left corner after padding, in world units; top padding is
			// negated because y points up.
			Vector3 textOffset = (this.pivot.TransformToUpperLeft(this.size, this.arbitraryPivotOffset) + new Vector3((float)this.textPadding.left, -(float)this.textPadding.top)) * pixelRatio;
			Color32 defaultColor = this.ApplyOpacity(this.GetTextColorForState());
			UIFontRenderer fontRenderer = this.font.ObtainRenderer();
			fontRenderer.wordWrap = this.wordWrap;
			fontRenderer.multiLine = true;
			fontRenderer.maxSize = maxSize;
			fontRenderer.pixelRatio = pixelRatio;
			fontRenderer.textScale = this.textScale;
			fontRenderer.vectorOffset = textOffset;
			fontRenderer.textAlign = this.textHorizontalAlignment;
			fontRenderer.processMarkup = this.processMarkup;
			fontRenderer.defaultColor = defaultColor;
			fontRenderer.bottomColor = (this.useGradient ? new Color32?(this.GetBottomColorForState()) : null);
			fontRenderer.overrideMarkupColors = false;
			fontRenderer.opacity = this.CalculateOpacity();
			fontRenderer.shadow = this.useDropShadow;
			fontRenderer.shadowColor = this.dropShadowColor;
			fontRenderer.shadowOffset = this.dropShadowOffset;
			fontRenderer.outline = this.useOutline;
			fontRenderer.outlineSize = this.outlineSize;
			fontRenderer.outlineColor = this.outlineColor;
			// Vertical alignment needs the measured text, so it is applied last, after every other
			// setting that affects measuring.
			if (!this.autoSize && this.m_TextVerticalAlign != UIVerticalAlignment.Top)
			{
				fontRenderer.vectorOffset = this.GetVertAlignOffset(fontRenderer);
			}
			return fontRenderer;
		}
	}
}
