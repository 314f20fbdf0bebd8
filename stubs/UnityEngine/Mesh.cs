// Stand-ins for the Unity engine's Mesh, MeshFilter, Renderer/MeshRenderer, Material and Shader: data holders.
// Mesh also keeps bone weights and bind poses; Material keeps named colour, vector, float and texture properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		readonly List<int[]> m_Triangles = new List<int[]>();

		public Vector3[] vertices { get; set; } = new Vector3[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Color32[] colors32 { get; set; } = new Color32[0];

		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector4[] tangents { get; set; } = new Vector4[0];

		public int subMeshCount
		{
			get { return m_Triangles.Count; }
			set
			{
				while (m_Triangles.Count < value)
					m_Triangles.Add(new int[0]);
				if (m_Triangles.Count > value)
					m_Triangles.RemoveRange(value, m_Triangles.Count - value);
			}
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it marks the mesh as one that is updated often.
		/// </summary>
		public void MarkDynamic()
		{
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors32 = new Color32[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			m_Triangles.Clear();
		}

		/// <summary>
		/// The stub does not check the indices against the vertex count, which Unity does before
		/// accepting them.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			m_Triangles[submesh] = (int[])triangles.Clone();
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])m_Triangles[submesh].Clone();
		}

		/// <summary>The vertex colours of colors32 as Color.</summary>
		public Color[] colors
		{
			get { return System.Array.ConvertAll(colors32, c => (Color)c); }
			set { colors32 = System.Array.ConvertAll(value, c => (Color32)c); }
		}

		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];

		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials { get; set; } = new Material[0];
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader with that name, unlike Unity, which returns null for a shader
		/// it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	/// <summary>Keeps its shader, main texture, colour, render queue and named properties.</summary>
	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			renderQueue = source.renderQueue;
		}

		public Shader shader { get; set; }

		/// <summary>The _MainTex property.</summary>
		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>The _Color property, white until it is set.</summary>
		public Color color
		{
			get { return HasProperty("_Color") ? GetColor("_Color") : Color.white; }
			set { SetColor("_Color", value); }
		}

		public int renderQueue { get; set; } = 3000;

		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		/// <summary>True for a property that has been set, as the shader would declare it.</summary>
		public bool HasProperty(string name)
		{
			return m_Properties.ContainsKey(name);
		}

		T Get<T>(string name)
		{
			object value;
			return m_Properties.TryGetValue(name, out value) ? (T)value : default(T);
		}

		public Color GetColor(string name) { return Get<Color>(name); }
		public void SetColor(string name, Color value) { m_Properties[name] = value; }
		public Vector4 GetVector(string name) { return Get<Vector4>(name); }
		public void SetVector(string name, Vector4 value) { m_Properties[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetFloat(string name, float value) { m_Properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name); }
		public void SetTexture(string name, Texture value) { m_Properties[name] = value; }
	}
}
