// Stand-in for the Unity engine's dynamic Font, its CharacterInfo and FontStyle. Glyph metrics come from the
// requested pixel size (one fixed advance for every character); each requested glyph gets a cell in the font's
// texture, which grows and is laid out again (raising textureRebuilt) when a new glyph no longer fits.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	/// <summary>A glyph's metrics in pixels (x right, y up from the baseline) and its place in the font texture.</summary>
	public struct CharacterInfo
	{
		public int advance { get; set; }

		public int minX { get; set; }

		public int maxX { get; set; }

		public int minY { get; set; }

		public int maxY { get; set; }

		public Vector2 uvTopLeft { get; set; }

		public Vector2 uvTopRight { get; set; }

		public Vector2 uvBottomRight { get; set; }

		public Vector2 uvBottomLeft { get; set; }
	}

	public sealed class Font : Object
	{
		readonly Dictionary<(char, int, FontStyle), CharacterInfo> m_Glyphs = new Dictionary<(char, int, FontStyle), CharacterInfo>();
		readonly List<(char, int, FontStyle)> m_Requested = new List<(char, int, FontStyle)>();
		readonly Texture2D m_Texture;
		int m_X, m_Y, m_RowHeight;

		/// <summary>Raised when a dynamic font's texture has been rebuilt.</summary>
		public static event Action<Font> textureRebuilt;

		public Font() : this("")
		{
		}

		public Font(string name)
		{
			this.name = name;
			m_Texture = new Texture2D(256, 256, TextureFormat.Alpha8, false) { name = name };
			material = new Material(Shader.Find("GUI/Text Shader")) { name = name, mainTexture = m_Texture };
		}

		/// <summary>The material that draws the font's texture.</summary>
		public Material material { get; set; }

		/// <summary>Puts the glyphs of the characters at the pixel size and style into the texture.</summary>
		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			bool rebuilt = false;
			foreach (char c in characters)
			{
				var key = (c, size, style);
				if (m_Glyphs.ContainsKey(key))
					continue;
				m_Requested.Add(key);
				if (Place(key))
					continue;
				do
				{
					if (m_Texture.width <= m_Texture.height)
						m_Texture.Resize(m_Texture.width * 2, m_Texture.height);
					else
						m_Texture.Resize(m_Texture.width, m_Texture.height * 2);
				}
				while (!Layout());
				rebuilt = true;
			}
			if (rebuilt && textureRebuilt != null)
				textureRebuilt(this);
		}

		/// <summary>False when the glyph was not requested at that size and style.</summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			return m_Glyphs.TryGetValue((ch, size, style), out info);
		}

		bool Layout()
		{
			m_Glyphs.Clear();
			m_X = m_Y = m_RowHeight = 0;
			foreach (var key in m_Requested)
			{
				if (!Place(key))
					return false;
			}
			return true;
		}

		// Half the size wide; three quarters above the baseline, a quarter below. Whitespace has no cell.
		bool Place((char, int, FontStyle) key)
		{
			int size = key.Item2;
			CharacterInfo info = new CharacterInfo { advance = (size + 1) / 2 };
			if (!char.IsWhiteSpace(key.Item1))
			{
				int w = info.advance, h = size;
				if (m_X + w + 1 > m_Texture.width)
				{
					m_X = 0;
					m_Y += m_RowHeight;
					m_RowHeight = 0;
				}
				if (m_Y + h + 1 > m_Texture.height || w + 1 > m_Texture.width)
					return false;
				float left = (float)m_X / m_Texture.width, right = (float)(m_X + w) / m_Texture.width;
				float bottom = (float)m_Y / m_Texture.height, top = (float)(m_Y + h) / m_Texture.height;
				info.maxX = w;
				info.minY = -(size / 4);
				info.maxY = size - size / 4;
				info.uvTopLeft = new Vector2(left, top);
				info.uvTopRight = new Vector2(right, top);
				info.uvBottomRight = new Vector2(right, bottom);
				info.uvBottomLeft = new Vector2(left, bottom);
				m_X += w + 1;
				m_RowHeight = Math.Max(m_RowHeight, h + 1);
			}
			m_Glyphs[key] = info;
			return true;
		}
	}
}
