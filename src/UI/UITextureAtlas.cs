using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Asset holding a material whose main texture is the packed atlas, plus the list of sprites
	/// placed in it.
	/// </summary>
	[System.Serializable]
	public class UITextureAtlas : ScriptableObject
	{
		/// <summary>
		/// Sprites compare, hash and test equal by name only, so two entries with the same name
		/// count as one sprite. A null name makes these members throw.
		/// </summary>
		[System.Serializable]
		public class SpriteInfo : System.IComparable<SpriteInfo>, System.IEquatable<SpriteInfo>
		{
			[UnityEngine.SerializeField]
			protected string m_Name;
			[UnityEngine.SerializeField]
			protected Rect m_AtlasRegion;
			[UnityEngine.SerializeField]
			protected UnityEngine.Texture2D m_Texture;
			[UnityEngine.SerializeField]
			protected UnityEngine.RectOffset m_Border = new UnityEngine.RectOffset();

			/// <summary>
			/// Size of the source texture, not of its region in the atlas.
			/// </summary>
			public UnityEngine.Vector2 pixelSize
			{
				get
				{
					return new UnityEngine.Vector2(m_Texture.width, m_Texture.height);
				}
			}

			public float width
			{
				get
				{
					return m_Texture.width;
				}
			}

			public float height
			{
				get
				{
					return m_Texture.height;
				}
			}

			public Rect region
			{
				get
				{
					return m_AtlasRegion;
				}

				set
				{
					m_AtlasRegion = value;
				}
			}

			public UnityEngine.Texture2D texture
			{
				get
				{
					return m_Texture;
				}

				set
				{
					m_Texture = value;
				}
			}

			public string name
			{
				get
				{
					return m_Name;
				}

				set
				{
					m_Name = value;
				}
			}

			public UnityEngine.RectOffset border
			{
				get
				{
					return m_Border;
				}

				set
				{
					m_Border = value;
				}
			}

			/// <summary>
			/// Sliced when any border side is non-zero; horizontal is left plus right.
			/// </summary>
			public bool isSliced
			{
				get
				{
					return border.horizontal > 0 || border.vertical > 0;
				}
			}

			public int CompareTo(UITextureAtlas.SpriteInfo other)
			{
				return this.m_Name.CompareTo(other.m_Name);
			}

			public override int GetHashCode()
			{
				return this.m_Name.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				UITextureAtlas.SpriteInfo spriteInfo = obj as UITextureAtlas.SpriteInfo;
				// Uses the overloaded == below, so null or a non-SpriteInfo argument gives false.
				return !(spriteInfo == null) && this.m_Name.Equals(spriteInfo.m_Name);
			}

			public bool Equals(UITextureAtlas.SpriteInfo other)
			{
				return this.m_Name.Equals(other.m_Name);
			}

			public static bool operator ==(UITextureAtlas.SpriteInfo lhs, UITextureAtlas.SpriteInfo rhs)
			{
				return object.ReferenceEquals(lhs, rhs) || ((object)lhs != null && (object)rhs != null && lhs.m_Name.Equals(rhs.m_Name));
			}

			public static bool operator !=(UITextureAtlas.SpriteInfo lhs, UITextureAtlas.SpriteInfo rhs)
			{
				return !(lhs == rhs);
			}
		}

		[UnityEngine.SerializeField]
		protected Material m_Material;
		[UnityEngine.SerializeField]
		protected bool m_LinearTexture;
		[UnityEngine.SerializeField]
		protected int m_Padding = 2;
		[UnityEngine.SerializeField]
		protected System.Collections.Generic.List<UITextureAtlas.SpriteInfo> m_Sprites = new System.Collections.Generic.List<UITextureAtlas.SpriteInfo>();
		[UnityEngine.SerializeField]
		protected bool m_HasMipmaps = false;

		/// <summary>
		/// Not serialized, so it starts empty after loading; the indexer and spriteNames rebuild it
		/// on first use.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, UITextureAtlas.SpriteInfo> m_Map = new System.Collections.Generic.Dictionary<string, UITextureAtlas.SpriteInfo>();

		/// <summary>
		/// Gets or sets the used material.
		/// </summary>
		/// <value>The material.</value>
		public Material material
		{
			get
			{
				return m_Material;
			}

			set
			{
				m_Material = value;
			}
		}

		public bool linearTexture
		{
			get
			{
				return m_LinearTexture;
			}
		}

		/// <summary>
		/// Gets or sets the padding in pixels between sprites.
		/// </summary>
		/// <value>The padding.</value>
		public int padding
		{
			get
			{
				return m_Padding;
			}

			set
			{
				// Zero or negative values become 1 pixel.
				m_Padding = Mathf.Max(value, 1);
			}
		}

		public bool hasMipmaps
		{
			get
			{
				return m_HasMipmaps;
			}
			set
			{
				// Only a real change rebuilds the texture.
				if (value != m_HasMipmaps)
				{
					m_HasMipmaps = value;
					this.RefreshMipmaps();
				}
			}
		}

		public UnityEngine.Texture2D texture
		{
			get
			{
				return (m_Material == null) ? null : (m_Material.mainTexture as Texture2D);
			}
		}

		/// <summary>
		/// Gets the number of sprites.
		/// </summary>
		/// <value>The number of sprites.</value>
		public int count
		{
			get
			{
				return m_Sprites.Count;
			}
		}

		public List<SpriteInfo> sprites
		{
			get
			{
				return m_Sprites;
			}
		}

		public bool RefreshMipmaps()
		{
			// A mip count of 1 means no mipmaps; the texture is rebuilt only when that disagrees
			// with the setting. Requires the material and its texture to be set.
			if ((m_HasMipmaps && this.texture.mipmapCount == 1) || (!m_HasMipmaps && this.texture.mipmapCount > 1))
			{
				UnityEngine.Debug.Log("RefreshMipmaps " + this.name + "(" + m_HasMipmaps + " " + this.texture.mipmapCount + ")");

				// The mip chain can only be chosen when a texture is created, so the pixels are
				// copied into a new one.
				Texture2D texture = new Texture2D(this.texture.width, this.texture.height, TextureFormat.ARGB32, m_HasMipmaps, linearTexture);

				texture.name = "Texture";
				texture.hideFlags = HideFlags.HideInHierarchy;
				texture.filterMode = this.texture.filterMode;
				texture.SetPixels(this.texture.GetPixels());
				texture.Apply(m_HasMipmaps);

				// The old texture is destroyed, asset included, before the material points at the
				// copy.
				UnityEngine.Object.DestroyImmediate(this.texture, true);
				this.material.mainTexture = texture;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the list of sprite names in the atlas.
		/// </summary>
		/// <value>The name of the sprite.</value>
		public string[] spriteNames
		{
			get
			{
				if (m_Map.Count == 0)
				{
					RebuildIndexes();
				}
				// Index 0 is always "None"; sprite names follow from index 1.
				return new string[] {
				"None"
				}.Concat(
					from c in this.m_Map
					select c.Value.name
				).ToArray<string>();
			}
		}

		/// <summary>
		/// Gets the info about the specified sprite.
		/// </summary>
		/// <returns>Sprite info or <c>null</c> if the sprite can't be found.</returns>
		/// <param name="key">Sprite name.</param>
		public SpriteInfo this[string key]
		{
			get
			{
				if (string.IsNullOrEmpty(key))
				{
					return null;
				}

				if (m_Map.Count == 0)
				{
					RebuildIndexes();
				}

				SpriteInfo info = null;
				if (m_Map.TryGetValue(key, out info))
				{
					return info;
				}

				return null;
			}
		}

		/// <summary>
		/// Determines whether the specified instances are equal.
		/// </summary>
		/// <param name="lhs">Left instance.</param>
		/// <param name="rhs">Right instance.</param>
		/// <returns><c>true</c> if the instances are equal; otherwise, <c>false</c>.</returns>
		internal static bool Equals(UITextureAtlas lhs, UITextureAtlas rhs)
		{
			if (object.ReferenceEquals(lhs, rhs))
			{
				return true;
			}

			// This == is Unity's object comparison, so a destroyed atlas also counts as null.
			if (lhs == null || rhs == null)
			{
				return false;
			}

			// Atlases are equal when they share the same material instance.
			return lhs.m_Material == rhs.m_Material;
		}

		/// <summary>
		/// Adds a new sprite.
		/// </summary>
		/// <param name="item">Item.</param>
		public void AddSprite(SpriteInfo item)
		{
			m_Sprites.Add(item);
			RebuildIndexes();
		}

		/// <summary>
		/// Adds a set of sprites.
		/// </summary>
		/// <param name="items">Items.</param>
		public void AddSprites(IEnumerable<SpriteInfo> items)
		{
			m_Sprites.AddRange(items);
			RebuildIndexes();
		}

		/// <summary>
		/// Removes the specified sprite.
		/// </summary>
		/// <param name="sprite">Sprite.</param>
		public void Remove(SpriteInfo sprite)
		{
			// Walks backwards so RemoveAt does not skip elements. == matches by name, so every
			// entry with that name is removed.
			for (int i = m_Sprites.Count - 1; i >= 0; i--)
			{
				if (m_Sprites[i] == sprite)
				{
					m_Sprites.RemoveAt(i);
				}
			}

			RebuildIndexes();
		}

		/// <summary>
		/// Removes the sprite with the specified name.
		/// </summary>
		/// <param name="name">Name.</param>
		public void Remove(string name)
		{
			for (int i = m_Sprites.Count - 1; i >= 0; i--)
			{
				if (m_Sprites[i].name == name)
				{
					m_Sprites.RemoveAt(i);
				}
			}

			RebuildIndexes();
		}

		public void AddTextures(params UnityEngine.Texture2D[] newTextures)
		{
			for (int i = 0; i < newTextures.Length; i++)
			{
				// Check if there is an existing SpriteInfo
				SpriteInfo original = this[newTextures[i].name];

				// If so, remove it, we will be replacing it
				Remove(newTextures[i].name);

				// Addm the new texture
				AddSprite(new SpriteInfo()
				{
					texture = newTextures[i],
					name = newTextures[i].name,
					border = (original != null) ? (original.border) : (new RectOffset())
				});
			}

			// Repacks every sprite, not just the new ones, so all regions are recomputed.
			PackTextures(sprites.Select(s => s.texture).ToArray());
		}

		private void PackTextures(params UnityEngine.Texture2D[] textures)
		{
			// With no textures the atlas is shrunk to 0x0, and packing still runs.
			if (textures.Length == 0)
			{
				texture.Resize(0, 0);
			}

			// The rects follow the order of the textures, which was taken from sprites. They must
			// be assigned before the Sort below reorders the list. Results larger than 4096 pixels
			// are scaled down.
			var rects = texture.PackTextures(textures, padding, 4096);

			for (int i = 0; i < count; i++)
			{
				sprites[i].region = rects[i];
			}

			// Sort the textures
			sprites.Sort();

			// Reindex the textures
			this.RebuildIndexes();

			// Refresh all UI views, as they have pointers to the textures atlas
			UIView.RefreshAll(false);
		}

		public void RebuildIndexes()
		{
			if (m_Map == null)
			{
				m_Map = new Dictionary<string, SpriteInfo>();
			}
			else
			{
				m_Map.Clear();
			}

			for (int i = 0; i < m_Sprites.Count; i++)
			{
				SpriteInfo item = m_Sprites[i];
				// Duplicate names keep the last sprite in the list; a null name throws.
				m_Map[item.name] = item;
			}
		}
	}
}
