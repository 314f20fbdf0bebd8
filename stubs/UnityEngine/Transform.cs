// Stand-in for the Unity engine's Transform: the parent and child links of the scene hierarchy and the position,
// rotation and scale relative to the parent.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				if (m_Parent != null)
					m_Parent.children.Remove(this);
				m_Parent = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}
	
		public Vector3 localPosition { get; set; }

		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Vector3 localScale { get; set; } = Vector3.one;
	}
}
