namespace ColossalFramework.Math
{
	using System;
	using UnityEngine;

	/// <summary>
	/// A struct representing a triangle in 3D space.
	/// </summary>
	public struct Triangle3
	{
		/// <summary>
		/// The (a)lpha vertex.
		/// </summary>
		public Vector3 a;
		/// <summary>
		/// The (b)eta vertex.
		/// </summary>
		public Vector3 b;
		/// <summary>
		/// The (c)harlie vertex.
		/// </summary>
		public Vector3 c;

		/// <summary>
		/// Initializes a new instance of the <see cref="Triangle3"/> struct.
		/// </summary>
		/// <param name="_a">The (a)lpha vertex.</param>
		/// <param name="_b">The (b)eta vertex.</param>
		/// <param name="_c">The (c)harlie vertex.</param>
		public Triangle3(Vector3 _a, Vector3 _b, Vector3 _c)
		{
			// Vertices are stored as given; winding order sets the sign of the determinants in
			// Intersect, but not the result.
			a = _a;
			b = _b;
			c = _c;
		}

		/// <summary>
		/// Returns the minimum Vector3 that would represent a bounding box where all 3 points existed.
		/// </summary>
		/// <returns>A Vector3 where X is the minimum X, Y is the minimum Y, and Z is the minimum Z.</returns>
		public Vector3 Min()
		{
			return Vector3.Min(Vector3.Min(a, b), c);
		}

		/// <summary>
		/// Returns the maximum Vector3 that would represent a bounding box where all 3 points existed.
		/// </summary>
		/// <returns>A Vector3 where X is the maximum X, Y is the maximum Y, and Z is the maximum Z.</returns>
		public Vector3 Max()
		{
			return Vector3.Max(Vector3.Max(a, b), c);
		}

		/// <summary>
		/// Gets the axis-aligned bounding box of the triangle.
		/// </summary>
		/// <returns>Bounds spanning from <see cref="Min"/> to <see cref="Max"/>.</returns>
		public Bounds GetBounds()
		{
			Bounds result = new Bounds();
			result.SetMinMax(Min(), Max());
			return result;
		}

		/// <summary>
		/// Returns if the triangle intersects with the given segment.
		/// </summary>
		/// <param name="segment">The segment to test against.</param>
		/// <param name="u">The barycentric weight of vertex B at the intersection.</param>
		/// <param name="v">The barycentric weight of vertex C at the intersection.</param>
		/// <param name="t">The proportion from the first point in the segment to the second in the segment where the intersection was found.</param>
		/// <returns>true if an intersection was found, otherwise false.</returns>
		public bool Intersect(Segment3 segment, out float u, out float v, out float t)
		{
			// On a false return only t is sure to be -1; u and v may already hold the values that
			// failed the range checks.
			u = -1f;
			v = -1f;
			t = -1f;

			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			Vector3 s1 = segment.a - a;
			Vector3 ds = segment.b - segment.a;

			// The system solved is u*e1 + v*e2 - t*ds = s1, by Cramer's rule. This determinant is
			// zero when the segment lies parallel to the triangle's plane or the triangle is
			// degenerate.
			float div = Determinant3x3(ds, e1, e2);

			// Only an exact zero is rejected; near-parallel segments give huge u, v or t that the
			// range checks then reject.
			if (div == 0) return false;
			div = 1f / div;
			u = Determinant3x3(ds, s1, e2) * div;
			if (u < 0f || u > 1f) return false;
			v = Determinant3x3(ds, e1, s1) * div;
			if (v < 0f || v > 1f) return false;
			// u and v each in [0,1] still allows points past edge bc, e.g. u=0.7, v=0.5; the sum
			// must also stay within 1.
			if ((u + v) > 1f) return false;
			t = -Determinant3x3(s1, e1, e2) * div;
			// Both ends are inclusive, so touching the triangle exactly at either segment end
			// point counts as a hit.
			return t >= 0f && t <= 1f;
		}

		/// <summary>
		/// Same as the instance method, with the triangle given as vertices a, b, c and the segment as points p, q.
		/// </summary>
		public static bool Intersect(Vector3 a, Vector3 b, Vector3 c, Vector3 p, Vector3 q, out float u, out float v, out float t)
		{
			u = -1f;
			v = -1f;
			t = -1f;
			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			Vector3 s1 = p - a;
			Vector3 ds = q - p;

			float div = Determinant3x3(ds, e1, e2);
			if (div == 0)
			{
				return false;
			}
			div = 1f / div;
			u = Determinant3x3(ds, s1, e2) * div;
			if (u < 0f || u > 1f)
			{
				return false;
			}
			v = Determinant3x3(ds, e1, s1) * div;
			if (v < 0f || v > 1f)
			{
				return false;
			}
			if ((u + v) > 1f)
			{
				return false;
			}
			t = -Determinant3x3(s1, e1, e2) * div;
			return t >= 0f && t <= 1f;
		}

		/// <summary>
		/// Calculates the area of the triangle using Heron's Method.
		/// </summary>
		/// <returns>The area of the triangle.</returns>
		public float Area()
		{
			float ab = Vector3.Distance(this.a, this.b);
			float bc = Vector3.Distance(this.b, this.c);
			float ca = Vector3.Distance(this.c, this.a);
			// s is the semi-perimeter. For sides 3, 4, 5: s=6, area = sqrt(6*3*2*1) = 6. For
			// near-collinear points, rounding can make the product slightly negative, and
			// Mathf.Sqrt then returns NaN.
			float s = (ab + bc + ca) * 0.5f;
			return Mathf.Sqrt(s * (s - ab) * (s - bc) * (s - ca));
		}

		/// <summary>
		/// Calculates the area of the triangle using Heron's Method.
		/// </summary>
		/// <returns>The area of the triangle.</returns>
		public static float Area(Vector3 a, Vector3 b, Vector3 c)
		{
			float ab = Vector3.Distance(a, b);
			float bc = Vector3.Distance(b, c);
			float ca = Vector3.Distance(c, a);
			float s = (ab + bc + ca) * 0.5f;
			return Mathf.Sqrt(s * (s - ab) * (s - bc) * (s - ca));

		}

		/// <summary>
		/// This is the scalar triple product a · (b × c). Swapping any two arguments flips its
		/// sign.
		/// </summary>
		private static float Determinant3x3(Vector3 a, Vector3 b, Vector3 c)
		{
			return a.x * (b.y * c.z - b.z * c.y) + a.y * (b.z * c.x - b.x * c.z) + a.z * (b.x * c.y - b.y * c.x);
		}
	}
}
