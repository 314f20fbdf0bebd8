using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// A UIFont over an engine Font whose glyphs are put into the font's texture on request, at the pixel size that
	/// the text needs (size times the text scale, rounded up).
	/// </summary>
	public class UIDynamicFont : UIFont
	{
		[SerializeField]
		protected Font m_BaseFont;
		[SerializeField]
		protected Material m_Material;
		[SerializeField]
		protected int m_Size = 16;
		[SerializeField]
		protected int m_LineHeight = 16;

		public override Font baseFont
		{
			get
			{
				return m_BaseFont;
			}
			set
			{
				m_BaseFont = value;
			}
		}

		/// <summary>The material set here, or else the base font's material.</summary>
		public override Material material
		{
			get
			{
				if (m_Material == null && m_BaseFont != null)
					return m_BaseFont.material;
				return m_Material;
			}
			set
			{
				m_Material = value;
			}
		}

		public override Texture texture
		{
			get
			{
				Material fontMaterial = material;
				return fontMaterial != null ? fontMaterial.mainTexture : null;
			}
		}

		public override bool isValid
		{
			get
			{
				return m_BaseFont != null;
			}
		}

		/// <summary>The glyph size in pixels at text scale 1.</summary>
		public override int size
		{
			get
			{
				return m_Size;
			}
			set
			{
				m_Size = value;
			}
		}

		/// <summary>The distance between lines in pixels at text scale 1.</summary>
		public override int lineHeight
		{
			get
			{
				return m_LineHeight;
			}
			set
			{
				m_LineHeight = value;
			}
		}

		public override bool isDynamic
		{
			get
			{
				return true;
			}
		}

		public override UIFontRenderer ObtainRenderer()
		{
			return new DynamicFontRenderer(this);
		}

		/// <summary>Asks the engine font for the glyphs of the text at the pixel size.</summary>
		public void AddCharacterRequest(string characters, int fontSize, FontStyle style)
		{
			if (m_BaseFont != null)
				m_BaseFont.RequestCharactersInTexture(characters, fontSize, style);
		}

		/// <summary>
		/// Lays text out in lines (breaking at newlines when multiLine, and between words at maxSize.x when wordWrap),
		/// aligns each line within maxSize.x (or within the widest line when maxSize.x is unbounded, int.MaxValue or
		/// more), and draws one quad per glyph, plus its shadow and outline quads, at vectorOffset. Glyphs past
		/// maxSize.x and lines below maxSize.y (the first line always shows) are left out. Inline sprites go to
		/// spriteBuffer, each a square of the line height.
		/// </summary>
		public class DynamicFontRenderer : UIFontRenderer
		{
			private readonly UIDynamicFont m_Font;
			private List<UIMarkupToken> m_Tokens;
			private float[] m_X;
			private float[] m_Width;
			private int[] m_Line;
			private List<float> m_LineWidths;
			private int m_FontSize;
			private int m_LineHeight;
			private int m_Ascent;

			internal DynamicFontRenderer(UIDynamicFont font)
			{
				m_Font = font;
			}

			/// <summary>The atlas of sprites that markup draws inline.</summary>
			public UITextureAtlas spriteAtlas { get; set; }

			/// <summary>The render data that inline sprites go to.</summary>
			public UIRenderData spriteBuffer { get; set; }

			/// <summary>The size of the laid-out text in pixels, wrapped but not cut to maxSize.</summary>
			public override Vector2 MeasureString(string text)
			{
				Layout(text);
				float width = 0f;
				foreach (float lineWidth in m_LineWidths)
					width = Mathf.Max(width, lineWidth);
				return new Vector2(width, m_LineWidths.Count * m_LineHeight);
			}

			/// <summary>The advance of each character plus the spacing, in world units; tabs count as a space.</summary>
			public override float[] GetCharacterWidths(string text)
			{
				SetSize();
				m_Font.AddCharacterRequest(text, m_FontSize, FontStyle.Normal);
				float[] widths = new float[text.Length];
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					widths[i] = (c == '\n' || c == '\r' ? 0f : CharWidth(c == '\t' ? ' ' : c)) * pixelRatio;
				}
				return widths;
			}

			public override void Render(string text, UIRenderData destination)
			{
				Layout(text);
				if (m_Font.material != null)
					destination.material = m_Font.material;
				float widest = 0f;
				foreach (float lineWidth in m_LineWidths)
					widest = Mathf.Max(widest, lineWidth);
				float alignWidth = maxSize.x < int.MaxValue ? maxSize.x : widest;
				List<Color32> colors = new List<Color32> { defaultColor };
				Vector2 rendered = Vector2.zero;
				for (int i = 0; i < m_Tokens.Count; i++)
				{
					UIMarkupToken token = m_Tokens[i];
					int line = m_Line[i];
					float lineTop = line * m_LineHeight;
					if (line > 0 && lineTop + m_LineHeight > maxSize.y)
						break;
					float lineWidth = m_LineWidths[line];
					float x = m_X[i];
					if (textAlign == UIHorizontalAlignment.Right)
						x += Mathf.Max(0f, alignWidth - lineWidth);
					else if (textAlign == UIHorizontalAlignment.Center)
						x += Mathf.Max(0f, Mathf.Floor((alignWidth - lineWidth) * 0.5f));
					rendered = new Vector2(Mathf.Max(rendered.x, Mathf.Min(lineWidth, maxSize.x)), lineTop + m_LineHeight);
					Color32 color = colors[colors.Count - 1];
					if (token.type == UIMarkupTokenType.Text)
					{
						Color32 bottom = colors.Count == 1 && bottomColor.HasValue ? bottomColor.Value : color;
						RenderText(token.value, x, lineTop + m_Ascent, color, bottom, destination);
					}
					else if (token.type == UIMarkupTokenType.StartTag && token.value == "color")
					{
						Color32 markupColor;
						colors.Add(!overrideMarkupColors && UIMarkupToken.ParseColor(token.attribute, out markupColor) ? markupColor : color);
					}
					else if (token.type == UIMarkupTokenType.EndTag && token.value == "color" && colors.Count > 1)
					{
						colors.RemoveAt(colors.Count - 1);
					}
					else if (token.type == UIMarkupTokenType.StartTag && token.value == "sprite" && x + m_Width[i] <= maxSize.x && spriteBuffer != null && spriteAtlas != null && spriteAtlas[token.attribute] != null)
					{
						UISprite.RenderSprite(spriteBuffer, new UISprite.RenderOptions
						{
							atlas = spriteAtlas,
							spriteInfo = spriteAtlas[token.attribute],
							color = Fade(colorizeSprites ? color : new Color32(255, 255, 255, 255)),
							fillAmount = 1f,
							pixelsToUnits = pixelRatio,
							size = new Vector2(m_Width[i], m_LineHeight),
							offset = vectorOffset / pixelRatio + new Vector3(x, -lineTop)
						});
					}
				}
				renderedSize = rendered;
			}

			private void SetSize()
			{
				m_FontSize = Mathf.CeilToInt(m_Font.size * textScale);
				m_LineHeight = Mathf.CeilToInt(m_Font.lineHeight * textScale);
			}

			private void Layout(string text)
			{
				SetSize();
				m_Font.AddCharacterRequest(text, m_FontSize, FontStyle.Normal);
				m_Tokens = UIMarkupToken.Tokenize(text, processMarkup);
				m_X = new float[m_Tokens.Count];
				m_Width = new float[m_Tokens.Count];
				m_Line = new int[m_Tokens.Count];
				m_LineWidths = new List<float>();
				m_Ascent = 0;
				if (m_Tokens.Count == 0)
					return;
				float x = 0f, contentEnd = 0f;
				bool wrapped = false;
				for (int i = 0; i < m_Tokens.Count; i++)
				{
					UIMarkupToken token = m_Tokens[i];
					float width = TokenWidth(token, x);
					if (token.type == UIMarkupTokenType.Newline && multiLine)
					{
						m_LineWidths.Add(x);
						x = contentEnd = 0f;
						wrapped = false;
					}
					else if (token.type == UIMarkupTokenType.Whitespace && wrapped && x == 0f)
					{
						// a wrapped line does not start with the whitespace it broke at
						width = 0f;
					}
					else if (wordWrap && token.type != UIMarkupTokenType.Whitespace && width > 0f && x > 0f && x + width > maxSize.x)
					{
						m_LineWidths.Add(contentEnd);
						x = contentEnd = 0f;
						wrapped = true;
					}
					m_X[i] = x;
					m_Width[i] = width;
					m_Line[i] = m_LineWidths.Count;
					x += width;
					if (token.type != UIMarkupTokenType.Whitespace && width > 0f)
						contentEnd = x;
				}
				m_LineWidths.Add(x);
			}

			private float TokenWidth(UIMarkupToken token, float x)
			{
				switch (token.type)
				{
				case UIMarkupTokenType.Text:
					float width = 0f;
					foreach (char c in token.value)
						width += CharWidth(c);
					return width;
				case UIMarkupTokenType.Whitespace:
					return token.value == "\t" ? TabWidth(x) : CharWidth(token.value[0]);
				case UIMarkupTokenType.StartTag:
					// measuring has no atlas, so every inline sprite takes a square of the line height
					return token.value == "sprite" ? m_LineHeight : 0f;
				default:
					return 0f;
				}
			}

			private float CharWidth(char c)
			{
				CharacterInfo info;
				if (!m_Font.baseFont.GetCharacterInfo(c, out info, m_FontSize, FontStyle.Normal))
					return 0f;
				m_Ascent = Mathf.Max(m_Ascent, info.maxY);
				return info.advance + characterSpacing;
			}

			// The next tab stop after x, else the next multiple of tabSize, else a space.
			private float TabWidth(float x)
			{
				float next = float.MaxValue;
				if (tabStops != null)
				{
					foreach (int stop in tabStops)
					{
						if (stop > x)
							next = Mathf.Min(next, stop);
					}
				}
				if (next == float.MaxValue && tabSize > 0)
					next = (Mathf.Floor(x / tabSize) + 1f) * tabSize;
				return next == float.MaxValue ? CharWidth(' ') : next - x;
			}

			private void RenderText(string text, float x, float baseline, Color32 top, Color32 bottom, UIRenderData destination)
			{
				foreach (char c in text)
				{
					CharacterInfo info;
					if (!m_Font.baseFont.GetCharacterInfo(c, out info, m_FontSize, FontStyle.Normal))
						continue;
					float advance = info.advance + characterSpacing;
					if (x + advance > maxSize.x)
						return;
					if (info.maxX > info.minX)
					{
						if (shadow)
							AddGlyph(destination, info, x + shadowOffset.x, baseline - shadowOffset.y, shadowColor, shadowColor);
						if (outline)
						{
							for (int i = 0; i < 4; i++)
							{
								float dx = i < 2 ? (i * 2 - 1) * outlineSize : 0f;
								float dy = i < 2 ? 0f : (i * 2 - 5) * outlineSize;
								AddGlyph(destination, info, x + dx, baseline + dy, outlineColor, outlineColor);
							}
						}
						AddGlyph(destination, info, x, baseline, top, bottom);
					}
					x += advance;
				}
			}

			private void AddGlyph(UIRenderData destination, CharacterInfo info, float x, float baseline, Color32 top, Color32 bottom)
			{
				int index = destination.vertices.Count;
				float left = x + info.minX, right = x + info.maxX;
				float upper = baseline - info.maxY, lower = baseline - info.minY;
				destination.vertices.Add(Vertex(left, upper));
				destination.vertices.Add(Vertex(right, upper));
				destination.vertices.Add(Vertex(right, lower));
				destination.vertices.Add(Vertex(left, lower));
				for (int i = 0; i < UIComponent.kTriangleIndices.Length; i++)
					destination.triangles.Add(index + UIComponent.kTriangleIndices[i]);
				destination.uvs.Add(info.uvTopLeft);
				destination.uvs.Add(info.uvTopRight);
				destination.uvs.Add(info.uvBottomRight);
				destination.uvs.Add(info.uvBottomLeft);
				Color32 upperColor = ((Color)Fade(top)).linear, lowerColor = ((Color)Fade(bottom)).linear;
				destination.colors.Add(upperColor);
				destination.colors.Add(upperColor);
				destination.colors.Add(lowerColor);
				destination.colors.Add(lowerColor);
			}

			// Pixels from the upper left corner of the text (y down) to world units from the component.
			private Vector3 Vertex(float x, float y)
			{
				return vectorOffset + new Vector3(x, -y) * pixelRatio;
			}

			private Color32 Fade(Color32 color)
			{
				color.a = (byte)Mathf.RoundToInt(color.a * opacity);
				return color;
			}
		}
	}
}
