/*
 * Adds background and foreground sprites to a text component and picks each one by the component's
 * state. Every setter here calls Invalidate only when the value really changes, so assigning the
 * same value causes no rebuild. When rendering, GetStateSprite picks the sprite and
 * GetForegroundRenderSize sizes the foreground. The offset is then shifted by alignment from the
 * upper-left corner, and RenderSprite appends the result to renderData.
 */
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// A text component that can take focus and draws a background and a foreground sprite from its atlas, each
	/// chosen by state (normal, hovered, focused, disabled) and falling back to the normal one.
	/// </summary>
	public abstract class UIInteractiveComponent : UITextComponent
	{
		[SerializeField]
		protected UITextureAtlas m_Atlas;
		[SerializeField]
		protected string m_NormalBgSprite;
		[SerializeField]
		protected string m_HoveredBgSprite;
		[SerializeField]
		protected string m_FocusedBgSprite;
		[SerializeField]
		protected string m_DisabledBgSprite;
		[SerializeField]
		protected string m_NormalFgSprite;
		[SerializeField]
		protected string m_HoveredFgSprite;
		[SerializeField]
		protected string m_FocusedFgSprite;
		[SerializeField]
		protected string m_DisabledFgSprite;
		[SerializeField]
		protected UIHorizontalAlignment m_HorizontalAlign = UIHorizontalAlignment.Center;
		[SerializeField]
		protected UIVerticalAlignment m_VerticalAlign = UIVerticalAlignment.Middle;
		[SerializeField]
		protected UIForegroundSpriteMode m_ForegroundSpriteMode;

		public UITextureAtlas atlas
		{
			get
			{
				// The first read with no atlas copies the view's default atlas into the serialized
				// field, so later reads keep that atlas even if the view's default changes.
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

		public string normalBgSprite
		{
			get { return m_NormalBgSprite; }
			set { SetSprite(ref m_NormalBgSprite, value); }
		}

		public string hoveredBgSprite
		{
			get { return m_HoveredBgSprite; }
			set { SetSprite(ref m_HoveredBgSprite, value); }
		}

		public string focusedBgSprite
		{
			get { return m_FocusedBgSprite; }
			set { SetSprite(ref m_FocusedBgSprite, value); }
		}

		public string disabledBgSprite
		{
			get { return m_DisabledBgSprite; }
			set { SetSprite(ref m_DisabledBgSprite, value); }
		}

		public string normalFgSprite
		{
			get { return m_NormalFgSprite; }
			set { SetSprite(ref m_NormalFgSprite, value); }
		}

		public string hoveredFgSprite
		{
			get { return m_HoveredFgSprite; }
			set { SetSprite(ref m_HoveredFgSprite, value); }
		}

		public string focusedFgSprite
		{
			get { return m_FocusedFgSprite; }
			set { SetSprite(ref m_FocusedFgSprite, value); }
		}

		public string disabledFgSprite
		{
			get { return m_DisabledFgSprite; }
			set { SetSprite(ref m_DisabledFgSprite, value); }
		}

		private void SetSprite(ref string field, string value)
		{
			// Strings compare by value, so an equal string causes no redraw, while null and empty
			// count as different values.
			if (value != field)
			{
				field = value;
				Invalidate();
			}
		}

		public UIForegroundSpriteMode foregroundSpriteMode
		{
			get { return m_ForegroundSpriteMode; }
			set
			{
				if (value != m_ForegroundSpriteMode)
				{
					m_ForegroundSpriteMode = value;
					Invalidate();
				}
			}
		}

		/// <summary>Where the foreground sprite sits across the component.</summary>
		public virtual UIHorizontalAlignment horizontalAlignment
		{
			get { return m_HorizontalAlign; }
			set
			{
				if (value != m_HorizontalAlign)
				{
					m_HorizontalAlign = value;
					Invalidate();
				}
			}
		}

		public virtual UIVerticalAlignment verticalAlignment
		{
			get { return m_VerticalAlign; }
			set
			{
				if (value != m_VerticalAlign)
				{
					m_VerticalAlign = value;
					Invalidate();
				}
			}
		}

		/// <summary>Enabled and visible interactive components take focus.</summary>
		public override bool canFocus
		{
			// Because of the OR with the base class, focus can still be allowed when the base
			// class says so, even if the component is disabled or hidden.
			get { return (isEnabled && isVisible) || base.canFocus; }
		}

		protected internal virtual Color32 GetActiveColor()
		{
			// This colour tints both sprites through RenderSprite, after ApplyOpacity.
			return isEnabled ? color : disabledColor;
		}

		/// <summary>The sprite of the state: disabled, else focused, else hovered, else normal.</summary>
		private UITextureAtlas.SpriteInfo GetStateSprite(string normal, string hovered, string focused, string disabled)
		{
			if (atlas == null)
				return null;
			UITextureAtlas.SpriteInfo result = null;
			// Only one state sprite is tried before the normal one: a disabled component with no
			// disabled sprite falls back to normal, never to the focused or hovered sprite.
			if (!isEnabled)
				result = atlas[disabled];
			else if (hasFocus)
				result = atlas[focused];
			else if (m_IsMouseHovering)
				result = atlas[hovered];
			return result ?? atlas[normal];
		}

		protected internal virtual UITextureAtlas.SpriteInfo GetBackgroundSprite()
		{
			return GetStateSprite(normalBgSprite, hoveredBgSprite, focusedBgSprite, disabledBgSprite);
		}

		protected internal virtual UITextureAtlas.SpriteInfo GetForegroundSprite()
		{
			return GetStateSprite(normalFgSprite, hoveredFgSprite, focusedFgSprite, disabledFgSprite);
		}

		/// <summary>
		/// The size the foreground sprite is drawn at: the component's size (Stretch), the sprite scaled to fit
		/// inside it with its aspect kept (Scale), or the sprite's own size (Fill).
		/// </summary>
		protected Vector2 GetForegroundRenderSize(UITextureAtlas.SpriteInfo spriteInfo)
		{
			if (spriteInfo == null)
				return Vector2.zero;
			if (m_ForegroundSpriteMode == UIForegroundSpriteMode.Stretch)
				return size;
			if (m_ForegroundSpriteMode == UIForegroundSpriteMode.Fill)
				return spriteInfo.pixelSize;
			// Scale example: a 200x100 component with a 50x40 sprite gives min(4, 2.5) = 2.5, so
			// the sprite is drawn at 125x100 and touches the component's height.
			float scale = Mathf.Min(width / spriteInfo.width, height / spriteInfo.height);
			return new Vector2(spriteInfo.width * scale, spriteInfo.height * scale).RoundToInt();
		}

		private void RenderSprite(UITextureAtlas.SpriteInfo spriteInfo, Vector2 renderSize, Vector3 offset)
		{
			UISprite.RenderOptions options = new UISprite.RenderOptions
			{
				atlas = atlas,
				color = ApplyOpacity(GetActiveColor()),
				fillAmount = 1f,
				offset = offset,
				pixelsToUnits = PixelsToUnits(),
				size = renderSize,
				spriteInfo = spriteInfo
			};
			// The renderer is chosen by the sprite's isSliced flag, and both renderers write into
			// the same renderData.
			if (spriteInfo.isSliced)
				UISlicedSprite.RenderSprite(renderData, options);
			else
				UISprite.RenderSprite(renderData, options);
		}

		protected virtual void RenderBackground()
		{
			if (atlas == null)
				return;
			UITextureAtlas.SpriteInfo spriteInfo = GetBackgroundSprite();
			if (spriteInfo != null)
				RenderSprite(spriteInfo, size, pivot.TransformToUpperLeft(size, arbitraryPivotOffset));
		}

		/// <summary>The foreground sprite placed by horizontalAlignment and verticalAlignment.</summary>
		protected virtual void RenderForeground()
		{
			if (atlas == null)
				return;
			UITextureAtlas.SpriteInfo spriteInfo = GetForegroundSprite();
			if (spriteInfo == null)
				return;
			Vector2 renderSize = GetForegroundRenderSize(spriteInfo);
			Vector3 offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
			// Left adds nothing. Example: width 200 with a 125-pixel sprite moves the sprite right
			// by 37.5 when centred, or by 75 when right-aligned.
			if (horizontalAlignment == UIHorizontalAlignment.Center)
				offset.x += (width - renderSize.x) * 0.5f;
			else if (horizontalAlignment == UIHorizontalAlignment.Right)
				offset.x += width - renderSize.x;
			// Y is subtracted because the offset points down from the upper-left corner. Example:
			// height 100 with an 80-pixel sprite moves it down by 10 for Middle, or by 20 for
			// Bottom.
			if (verticalAlignment == UIVerticalAlignment.Middle)
				offset.y -= (height - renderSize.y) * 0.5f;
			else if (verticalAlignment == UIVerticalAlignment.Bottom)
				offset.y -= height - renderSize.y;
			RenderSprite(spriteInfo, renderSize, offset);
		}
	}
}
