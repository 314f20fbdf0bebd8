using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Draws a whole texture over the component's rectangle with its own material (renderMaterial, whose main texture
	/// it sets); nothing is drawn without both.
	/// </summary>
	[ExecuteInEditMode]
	[UIComponentMenu("Sprites/Texture")]
	public class UITextureSprite : UIComponent
	{
		[SerializeField]
		protected Texture2D m_Texture;
		[SerializeField]
		protected Material m_Material;

		public Texture2D texture
		{
			get { return m_Texture; }
			set
			{
				if (value != m_Texture)
				{
					m_Texture = value;
					Invalidate();
				}
			}
		}

		public Material renderMaterial
		{
			get { return m_Material; }
			set
			{
				if (value != m_Material)
				{
					m_Material = value;
					Invalidate();
				}
			}
		}

		/// <summary>The sprite draws with a copy of the material it was given, so its texture and colour are its own.</summary>
		public override void Start()
		{
			base.Start();
			if (m_Material != null)
			{
				m_Material = new Material(m_Material);
				Invalidate();
			}
		}

		protected override void OnRebuildRenderData()
		{
			if (m_Texture == null || m_Material == null)
				return;
			m_Material.mainTexture = m_Texture;
			UIRenderData data = renderData;
			data.material = m_Material;
			float ratio = PixelsToUnits();
			Vector3 upperLeft = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
			data.vertices.Add(upperLeft * ratio);
			data.vertices.Add((upperLeft + new Vector3(size.x, 0f)) * ratio);
			data.vertices.Add((upperLeft + new Vector3(size.x, -size.y)) * ratio);
			data.vertices.Add((upperLeft + new Vector3(0f, -size.y)) * ratio);
			data.uvs.Add(new Vector2(0f, 1f));
			data.uvs.Add(new Vector2(1f, 1f));
			data.uvs.Add(new Vector2(1f, 0f));
			data.uvs.Add(new Vector2(0f, 0f));
			Color32 tint = (Color32)((Color)ApplyOpacity(isEnabled ? color : disabledColor)).linear;
			for (int i = 0; i < 4; i++)
				data.colors.Add(tint);
			data.triangles.AddRange(kTriangleIndices);
		}
	}
}
