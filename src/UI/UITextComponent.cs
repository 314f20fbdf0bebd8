/*
 * Abstract base for UI components that draw text: it holds text, font and style fields and exposes
 * them as properties, most of whose setters call Invalidate only when the value changes. Enabled
 * instances are listed in the shared sInstances. While enabled with a UIDynamicFont, it listens to
 * Unity's Font.textureRebuilt and, on each rebuild, requests its characters again at the scaled
 * size and then redraws. That size is textScale times a multiplier picked by textScaleMode.
 */
namespace ColossalFramework.UI
{
	using ColossalFramework;
	using ColossalFramework.Globalization;
	using System;
	using UnityEngine;

	public abstract class UITextComponent : UIComponent
	{
		[SerializeField]
		protected Color32 m_TextColor = Color.white;
		[SerializeField]
		protected Color32 m_DisabledTextColor = Color.white;
		[SerializeField]
		protected UIFont m_Font;
		[SerializeField]
		protected float m_TextScale = 1f;
		[SerializeField]
		protected UITextScaleMode m_TextScaleMode;
		[SerializeField]
		protected int m_CharacterSpacing;
		[SerializeField]
		protected bool m_ProcessMarkup;
		[SerializeField]
		protected bool m_ColorizeSprites;
		[SerializeField]
		protected bool m_UseOutline;
		[SerializeField]
		protected int m_OutlineSize = 1;
		[SerializeField]
		protected Color32 m_OutlineColor;
		[SerializeField]
		protected bool m_UseGradient;
		[SerializeField]
		protected Color32 m_BottomColor = Color.white;
		[SerializeField]
		protected bool m_UseDropShadow;
		[SerializeField]
		protected Color32 m_DropShadowColor;
		[SerializeField]
		protected Vector2 m_DropShadowOffset;
		[SerializeField]
		protected string m_Text = "";
		[SerializeField]
		protected string m_LocaleID = "";
		protected Vector2 m_StartSize;
		private bool m_IsFontCallbackAssigned;
		internal static readonly PoolList<UITextComponent> sInstances = new PoolList<UITextComponent>();

		public override void Awake()
		{
			base.Awake();
			// The size at Awake is the reference height for the size-based scale mode.
			this.m_StartSize = this.size;
		}

		public override void OnDisable()
		{
			base.OnDisable();
			this.UnbindTextureRebuildCallback();
			sInstances.Remove(this);
		}

		public override void OnEnable()
		{
			base.OnEnable();
			// Paired with OnDisable, so only enabled text components sit in sInstances and listen
			// for font rebuilds.
			sInstances.Add(this);
			this.BindTextureRebuildCallback();
		}

		protected virtual float GetTextScaleMultiplier()
		{
			// Outside play mode the multiplier is 1; ScreenResolution gives screen height over the
			// UIView's fixedHeight, e.g. 1440 / 1080 = 1.333; any other mode gives current height
			// over the Awake height, e.g. 60 / 30 = 2.
			if ((this.textScaleMode == UITextScaleMode.None) || !Application.isPlaying)
			{
				return 1f;
			}
			if (this.textScaleMode == UITextScaleMode.ScreenResolution)
			{
				return (((float) Screen.height) / ((float) base.GetUIView().fixedHeight));
			}
			return (base.size.y / this.m_StartSize.y);
		}

		protected internal override void OnLocalize()
		{
			base.OnLocalize();
			// With a null or empty localeID, text set directly is kept.
			if (!string.IsNullOrEmpty(this.localeID))
				this.text = Locale.Get(this.localeID);
		}

		private void BindTextureRebuildCallback()
		{
			// The flag stops a second subscription; fonts that are not UIDynamicFont never
			// subscribe.
			if (!this.m_IsFontCallbackAssigned && (this.font != null))
			{
				if (this.font is UIDynamicFont)
				{
					Font.textureRebuilt += new Action<Font>(this.OnFontTextureRebuilt);
					this.m_IsFontCallbackAssigned = true;
				}
			}
		}

		private void UnbindTextureRebuildCallback()
		{
			// The flag is cleared whenever a font is present, whether or not it is dynamic.
			if (this.m_IsFontCallbackAssigned && (this.font != null))
			{
				if (this.font is UIDynamicFont)
				{
					Font.textureRebuilt -= new Action<Font>(this.OnFontTextureRebuilt);
				}
				this.m_IsFontCallbackAssigned = false;
			}
		}

		protected virtual void RequestCharacterInfo()
		{
			UIDynamicFont dynamicFont = this.font as UIDynamicFont;
			// Example: font size 16, textScale 1.5 and multiplier 1 give 24; with multiplier
			// 1.333, 31.99 is rounded up to 32.
			if (((dynamicFont != null) && UIFontManager.IsDirty(this.font)) && !string.IsNullOrEmpty(this.text))
			{
				float scale = this.m_TextScale * this.GetTextScaleMultiplier();
				int fontSize = Mathf.CeilToInt(((float) this.font.size) * scale);
				dynamicFont.AddCharacterRequest(this.text, fontSize, FontStyle.Normal);
			}
		}

		private void OnFontTextureRebuilt(Font font)
		{
			// After Unity rebuilds a font texture, characters are requested again before the
			// redraw so the text can be drawn from the rebuilt texture.
			this.RequestCharacterInfo();
			this.Invalidate();
		}

		public virtual void UpdateFontInfo()
		{
			this.RequestCharacterInfo();
		}

		protected UIRenderData textRenderData
		{
			get
			{
				// Index 1 is the render data this class treats as its text; with fewer than two
				// entries the result is null.
				if (this.m_RenderData.Count > 1)
				{
					return this.m_RenderData[1];
				}
				return null;
			}
		}

		public UIFont font
		{
			get
			{
				// Without a font, the UIView's default font is taken and stored in m_Font; with no
				// view found, null is returned.
				if (this.m_Font == null)
				{
					UIView view = base.GetUIView();
					if (view != null)
					{
						this.m_Font = view.defaultFont;
					}
				}
				return this.m_Font;
			}
			set
			{
				if (value != this.m_Font)
				{
					// Unbinding must happen before the swap, since it checks the type of the
					// current font to decide whether to unsubscribe.
					this.UnbindTextureRebuildCallback();
					this.m_Font = value;
					this.BindTextureRebuildCallback();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns the stored field directly, bypassing any override of text.
		/// </summary>
		public string rawText
		{
			get
			{
				return this.m_Text;
			}
		}

		public virtual string text
		{
			get
			{
				return this.m_Text;
			}
			set
			{
				if (value != this.m_Text)
				{
					// RequestCharacterInfo only asks for characters when the font manager reports
					// the font dirty, so it is told before the text changes.
					UIFontManager.Invalidate(this.font);
					this.m_Text = value;
					this.Invalidate();
				}
			}
		}

		public virtual string localeID
		{
			get
			{
				return this.m_LocaleID;
			}
			set
			{
				// A new ID at once replaces text with the localized string; the same ID does
				// nothing.
				if (!string.Equals(value, this.m_LocaleID))
				{
					this.m_LocaleID = value;
					this.text = Locale.Get(this.m_LocaleID);
				}
			}
		}

		public Color32 textColor
		{
			get
			{
				return this.m_TextColor;
			}
			set
			{
				// Unlike most setters here, this one invalidates even when the color is unchanged.
				this.m_TextColor = value;
				this.Invalidate();
			}
		}

		public Color32 disabledTextColor
		{
			get
			{
				return this.m_DisabledTextColor;
			}
			set
			{
				this.m_DisabledTextColor = value;
				this.Invalidate();
			}
		}

		public float textScale
		{
			get
			{
				return this.m_TextScale;
			}
			set
			{
				// Values below 0.1 are raised to 0.1, and Mathf.Approximately ignores float noise
				// so a near-equal scale leaves the font untouched.
				value = Mathf.Max(0.1f, value);
				if (!Mathf.Approximately(this.m_TextScale, value))
				{
					UIFontManager.Invalidate(this.font);
					this.m_TextScale = value;
					this.Invalidate();
				}
			}
		}

		public UITextScaleMode textScaleMode
		{
			get
			{
				return this.m_TextScaleMode;
			}
			set
			{
				if (value != this.m_TextScaleMode)
				{
					this.m_TextScaleMode = value;
					this.Invalidate();
				}
			}
		}

		public int characterSpacing
		{
			get
			{
				return this.m_CharacterSpacing;
			}
			set
			{
				// Negative spacing is stored as 0.
				value = Mathf.Max(0, value);
				if (value != this.m_CharacterSpacing)
				{
					this.m_CharacterSpacing = value;
					this.Invalidate();
				}
			}
		}

		public bool processMarkup
		{
			get
			{
				return this.m_ProcessMarkup;
			}
			set
			{
				if (value != this.m_ProcessMarkup)
				{
					this.m_ProcessMarkup = value;
					this.Invalidate();
				}
			}
		}

		public bool colorizeSprites
		{
			get
			{
				return this.m_ColorizeSprites;
			}
			set
			{
				if (value != this.m_ColorizeSprites)
				{
					this.m_ColorizeSprites = value;
					this.Invalidate();
				}
			}
		}

		public bool useOutline
		{
			get
			{
				return this.m_UseOutline;
			}
			set
			{
				if (value != this.m_UseOutline)
				{
					this.m_UseOutline = value;
					this.Invalidate();
				}
			}
		}

		public int outlineSize
		{
			get
			{
				return this.m_OutlineSize;
			}
			set
			{
				// Negative sizes are stored as 0.
				value = Mathf.Max(0, value);
				if (value != this.m_OutlineSize)
				{
					this.m_OutlineSize = value;
					this.Invalidate();
				}
			}
		}

		public Color32 outlineColor
		{
			get
			{
				return this.m_OutlineColor;
			}
			set
			{
				if (!value.Equals(this.m_OutlineColor))
				{
					this.m_OutlineColor = value;
					this.Invalidate();
				}
			}
		}

		public bool useGradient
		{
			get
			{
				return this.m_UseGradient;
			}
			set
			{
				if (value != this.m_UseGradient)
				{
					this.m_UseGradient = value;
					this.Invalidate();
				}
			}
		}

		public Color32 bottomColor
		{
			get
			{
				return this.m_BottomColor;
			}
			set
			{
				if (!this.m_BottomColor.Equals(value))
				{
					this.m_BottomColor = value;
					// This setter calls OnColorChanged rather than Invalidate.
					this.OnColorChanged();
				}
			}
		}

		public bool useDropShadow
		{
			get
			{
				return this.m_UseDropShadow;
			}
			set
			{
				if (value != this.m_UseDropShadow)
				{
					this.m_UseDropShadow = value;
					this.Invalidate();
				}
			}
		}

		public Color32 dropShadowColor
		{
			get
			{
				return this.m_DropShadowColor;
			}
			set
			{
				if (!value.Equals(this.m_DropShadowColor))
				{
					this.m_DropShadowColor = value;
					this.Invalidate();
				}
			}
		}

		public Vector2 dropShadowOffset
		{
			get
			{
				return this.m_DropShadowOffset;
			}
			set
			{
				if (value != this.m_DropShadowOffset)
				{
					this.m_DropShadowOffset = value;
					this.Invalidate();
				}
			}
		}
	}
}
