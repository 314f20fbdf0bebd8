namespace ColossalFramework.Math
{
	using UnityEngine;

	/// <summary>
	/// A line segment in 3D space, from point a to point b.
	/// </summary>
	public struct Segment3
	{
		public Vector3 a;
		public Vector3 b;

		public Segment3(Vector3 a, Vector3 b)
		{
			this.a = a;
			this.b = b;
		}
	}
}
