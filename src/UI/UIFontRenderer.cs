using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Turns text into glyph quads for a UIFont (obtained from UIFont.ObtainRenderer, disposed after use). The
	/// controls set the settings, then measure or render. The font implementations come with the text issue.
	/// </summary>
	public abstract class UIFontRenderer : IDisposable
	{
		public bool wordWrap { get; set; }

		public bool multiLine { get; set; }

		/// <summary>The room for the text in pixels.</summary>
		public Vector2 maxSize { get; set; }

		public float pixelRatio { get; set; }

		public float textScale { get; set; } = 1f;

		public int characterSpacing { get; set; }

		/// <summary>Where the first line starts, in world units relative to the component.</summary>
		public Vector3 vectorOffset { get; set; }

		public UIHorizontalAlignment textAlign { get; set; }

		public bool processMarkup { get; set; }

		public bool colorizeSprites { get; set; }

		public Color32 defaultColor { get; set; }

		public Color32? bottomColor { get; set; }

		public bool overrideMarkupColors { get; set; }

		public float opacity { get; set; } = 1f;

		public bool outline { get; set; }

		public int outlineSize { get; set; }

		public Color32 outlineColor { get; set; }

		public bool shadow { get; set; }

		public Color32 shadowColor { get; set; }

		public Vector2 shadowOffset { get; set; }

		public int tabSize { get; set; }

		public List<int> tabStops { get; set; }

		/// <summary>The size of the text drawn by the last Render, in pixels.</summary>
		public Vector2 renderedSize { get; protected set; }

		public abstract Vector2 MeasureString(string text);

		public abstract float[] GetCharacterWidths(string text);

		public abstract void Render(string text, UIRenderData destination);

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// A UIFont over an engine Font whose glyphs are rendered on request. The renderer comes with the text issue.
	/// </summary>
	public abstract class UIDynamicFont : UIFont
	{
		/// <summary>Asks the engine font for the glyphs of the text at the pixel size.</summary>
		public abstract void AddCharacterRequest(string characters, int fontSize, FontStyle style);

		public abstract class DynamicFontRenderer : UIFontRenderer
		{
			/// <summary>The atlas of sprites that markup draws inline.</summary>
			public UITextureAtlas spriteAtlas { get; set; }

			/// <summary>The render data that inline sprites go to.</summary>
			public UIRenderData spriteBuffer { get; set; }
		}
	}

	/// <summary>
	/// Keeps the dynamic fonts whose text changed; each frame UIView has the text components of those fonts
	/// request their characters again.
	/// </summary>
	public static class UIFontManager
	{
		private static readonly HashSet<UIFont> sDirty = new HashSet<UIFont>();

		public static void Invalidate(UIFont font)
		{
			if (font != null && font.isDynamic)
				sDirty.Add(font);
		}

		public static bool IsDirty(UIFont font)
		{
			return font != null && sDirty.Contains(font);
		}

		public static void RebuildDynamicFonts()
		{
			if (sDirty.Count == 0)
				return;
			foreach (UITextComponent component in UITextComponent.sInstances.ToArray())
			{
				if (component != null && IsDirty(component.font))
					component.UpdateFontInfo();
			}
			sDirty.Clear();
		}
	}
}
