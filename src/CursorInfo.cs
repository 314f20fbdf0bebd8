using UnityEngine;

namespace ColossalFramework {
	public class CursorInfo : ScriptableObject {
		public Texture2D m_texture;
		public Vector2 m_hotspot;
	}
}
