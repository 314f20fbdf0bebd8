using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Turns text into glyph quads for a UIFont (obtained from UIFont.ObtainRenderer, disposed after use). The
	/// controls set the settings, then measure or render. Sizes are in pixels unless said otherwise.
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
	/// A piece of text as the renderers read it: a word, one whitespace character, a line break, or (with markup)
	/// a tag: "[color #rrggbb]" or "[color #rrggbbaa]" ... "[/color]", and "[sprite name]".
	/// </summary>
	internal struct UIMarkupToken
	{
		private static readonly string[] kTags = { "color", "sprite" };

		public UIMarkupTokenType type;

		/// <summary>The text, the whitespace character, or the tag's name.</summary>
		public string value;

		/// <summary>A start tag's value: the colour or the sprite name.</summary>
		public string attribute;

		public static List<UIMarkupToken> Tokenize(string text, bool processMarkup)
		{
			List<UIMarkupToken> tokens = new List<UIMarkupToken>();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c == '\r')
				{
					i++;
				}
				else if (c == '\n')
				{
					tokens.Add(new UIMarkupToken { type = UIMarkupTokenType.Newline, value = "\n" });
					i++;
				}
				else if (char.IsWhiteSpace(c))
				{
					tokens.Add(new UIMarkupToken { type = UIMarkupTokenType.Whitespace, value = c.ToString() });
					i++;
				}
				else if (processMarkup && c == '[' && ReadTag(text, ref i, tokens))
				{
				}
				else
				{
					int start = i++;
					while (i < text.Length && !char.IsWhiteSpace(text[i]) && !(processMarkup && text[i] == '['))
						i++;
					tokens.Add(new UIMarkupToken { type = UIMarkupTokenType.Text, value = text.Substring(start, i - start) });
				}
			}
			return tokens;
		}

		// A bracket that does not open a known tag stays text.
		private static bool ReadTag(string text, ref int i, List<UIMarkupToken> tokens)
		{
			int close = text.IndexOf(']', i);
			if (close < 0)
				return false;
			string content = text.Substring(i + 1, close - i - 1).Trim();
			bool end = content.StartsWith("/");
			if (end)
				content = content.Substring(1);
			int space = content.IndexOf(' ');
			string name = (space < 0 ? content : content.Substring(0, space)).ToLowerInvariant();
			if (Array.IndexOf(kTags, name) < 0)
				return false;
			UIMarkupToken token = new UIMarkupToken { type = end ? UIMarkupTokenType.EndTag : UIMarkupTokenType.StartTag, value = name };
			if (!end && space >= 0)
				token.attribute = content.Substring(space + 1).Trim().Trim('"', '\'');
			tokens.Add(token);
			i = close + 1;
			return true;
		}

		/// <summary>Reads "#rrggbb" or "#rrggbbaa"; false for anything else.</summary>
		public static bool ParseColor(string value, out Color32 color)
		{
			color = new Color32(255, 255, 255, 255);
			if (value == null || !value.StartsWith("#") || (value.Length != 7 && value.Length != 9))
				return false;
			uint rgba;
			if (!uint.TryParse(value.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out rgba))
				return false;
			if (value.Length == 7)
				rgba = (rgba << 8) | 0xff;
			color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
			return true;
		}
	}
}
