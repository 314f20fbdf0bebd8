// Stand-ins for the Unity engine's Texture, Texture2D (keeps its pixels, rows bottom to top; PackTextures really
// packs), RenderTexture and AudioClip: data holders (Font is in Font.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public int anisoLevel { get; set; } = 1;
	}

	public class RenderTexture : Texture
	{
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;
		int m_Width;
		int m_Height;
		readonly bool m_Mipmaps;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.format = format;
			m_Mipmaps = mipmap;
			Allocate(width, height);
		}

		void Allocate(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		public override int width
		{
			get { return m_Width; }
		}

		public override int height
		{
			get { return m_Height; }
		}

		/// <summary>1 without mipmaps, otherwise one level per halving down to 1x1.</summary>
		public int mipmapCount
		{
			get
			{
				if (!m_Mipmaps)
					return 1;
				int levels = 1;
				for (int size = Math.Max(m_Width, m_Height); size > 1; size >>= 1)
					levels++;
				return levels;
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public Color GetPixel(int x, int y)
		{
			return m_Pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			m_Pixels[y * m_Width + x] = color;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != m_Pixels.Length)
				throw new ArgumentException("SetPixels needs " + m_Pixels.Length + " colours");
			Array.Copy(colors, m_Pixels, colors.Length);
		}

		/// <summary>Gives the texture a new size; its pixels become undefined (cleared here).</summary>
		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		/// <summary>
		/// Packs the textures into this one, rows of textures sorted by height, each with padding pixels around it,
		/// in the smallest power-of-two size up to maximumAtlasSize; resizes this texture to it and returns the
		/// place of each texture as a rectangle in UV space (0..1), in the order given.
		/// </summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			int count = textures.Length;
			int[] order = new int[count];
			for (int i = 0; i < count; i++)
				order[i] = i;
			Array.Sort(order, (a, b) => textures[b].height != textures[a].height ? textures[b].height.CompareTo(textures[a].height) : a.CompareTo(b));
			int atlasWidth = 1;
			foreach (Texture2D t in textures)
			{
				while (atlasWidth < t.width + padding * 2 && atlasWidth < maximumAtlasSize)
					atlasWidth <<= 1;
			}
			int[] px = new int[count], py = new int[count];
			int atlasHeight;
			while (true)
			{
				int x = 0, y = 0, rowHeight = 0;
				foreach (int i in order)
				{
					int w = textures[i].width + padding * 2, h = textures[i].height + padding * 2;
					if (x + w > atlasWidth && x > 0)
					{
						x = 0;
						y += rowHeight;
						rowHeight = 0;
					}
					px[i] = x + padding;
					py[i] = y + padding;
					x += w;
					rowHeight = Math.Max(rowHeight, h);
				}
				atlasHeight = 1;
				while (atlasHeight < y + rowHeight)
					atlasHeight <<= 1;
				if (atlasHeight <= atlasWidth || atlasWidth >= maximumAtlasSize)
					break;
				atlasWidth <<= 1;
			}
			Allocate(Math.Max(atlasWidth, 1), Math.Max(atlasHeight, 1));
			Rect[] rects = new Rect[count];
			for (int i = 0; i < count; i++)
			{
				Texture2D t = textures[i];
				for (int y = 0; y < t.height; y++)
					Array.Copy(t.m_Pixels, y * t.width, m_Pixels, (py[i] + y) * m_Width + px[i], t.width);
				rects[i] = new Rect((float)px[i] / m_Width, (float)py[i] / m_Height, (float)t.width / m_Width, (float)t.height / m_Height);
			}
			return rects;
		}

		/// <summary>Decodes PNG or JPG data into this texture, which takes the image's size.</summary>
		public bool LoadImage(byte[] data)
		{
			try
			{
				using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data))
				using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
				{
					Allocate(bitmap.Width, bitmap.Height);
					for (int y = 0; y < m_Height; y++)
					{
						for (int x = 0; x < m_Width; x++)
						{
							System.Drawing.Color c = bitmap.GetPixel(x, m_Height - 1 - y);
							m_Pixels[y * m_Width + x] = new Color32(c.R, c.G, c.B, c.A);
						}
					}
				}
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		public Color32[] GetPixels32()
		{
			return System.Array.ConvertAll(m_Pixels, c => (Color32)c);
		}

		public void SetPixels32(Color32[] colors)
		{
			SetPixels(System.Array.ConvertAll(colors, c => (Color)c));
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = "";
			return instance;
		}
	}
}
