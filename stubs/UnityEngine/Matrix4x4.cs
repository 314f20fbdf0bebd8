// Stand-in for the Unity engine's Matrix4x4 (column vectors, row-major indexer m[row, column]): TRS, product, inverse.
using System;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		float[] m_Values;

		float[] values
		{
			get
			{
				if (m_Values == null)
					m_Values = new float[16];
				return m_Values;
			}
		}

		public float this[int row, int column]
		{
			// Indices are not checked: a column of 4 or more reads into the next row (m[0, 5]
			// gives m[1, 1]), and a default matrix gives 0 for any indices, where Unity throws
			// IndexOutOfRangeException.
			get { return m_Values == null ? 0f : m_Values[row * 4 + column]; }
			set
			{
				float[] copy = (float[])values.Clone();
				copy[row * 4 + column] = value;
				m_Values = copy;
			}
		}

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m_Values = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
				return m;
			}
		}

		/// <summary>Translation times rotation times scale.</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 ax = q * new Vector3(s.x, 0f, 0f);
			Vector3 ay = q * new Vector3(0f, s.y, 0f);
			Vector3 az = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m_Values = new float[] { ax.x, ay.x, az.x, pos.x, ax.y, ay.y, az.y, pos.y, ax.z, ay.z, az.z, pos.z, 0, 0, 0, 1 };
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			float[] r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
						sum += a[i, k] * b[k, j];
					r[i * 4 + j] = sum;
				}
			Matrix4x4 m = new Matrix4x4();
			m.m_Values = r;
			return m;
		}

		public Vector3 MultiplyPoint(Vector3 p)
		{
			float[] v = values;
			float x = v[0] * p.x + v[1] * p.y + v[2] * p.z + v[3];
			float y = v[4] * p.x + v[5] * p.y + v[6] * p.z + v[7];
			float z = v[8] * p.x + v[9] * p.y + v[10] * p.z + v[11];
			float w = v[12] * p.x + v[13] * p.y + v[14] * p.z + v[15];
			// A w of 0 leaves the point undivided here, unlike Unity, which always divides by w
			// and so gives infinities or NaN for such a point.
			if (w != 0f && w != 1f)
				return new Vector3(x / w, y / w, z / w);
			return new Vector3(x, y, z);
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			float[] v = values;
			return new Vector3(v[0] * p.x + v[1] * p.y + v[2] * p.z + v[3], v[4] * p.x + v[5] * p.y + v[6] * p.z + v[7], v[8] * p.x + v[9] * p.y + v[10] * p.z + v[11]);
		}

		public Vector3 MultiplyVector(Vector3 p)
		{
			float[] v = values;
			return new Vector3(v[0] * p.x + v[1] * p.y + v[2] * p.z, v[4] * p.x + v[5] * p.y + v[6] * p.z, v[8] * p.x + v[9] * p.y + v[10] * p.z);
		}

		/// <summary>The inverse by Gauss-Jordan elimination; a singular matrix gives the zero matrix.</summary>
		public Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++)
						a[i, j] = this[i, j];
					a[i, 4 + i] = 1.0;
				}
				for (int c = 0; c < 4; c++)
				{
					int pivot = c;
					for (int r = c + 1; r < 4; r++)
						if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
							pivot = r;
					if (Math.Abs(a[pivot, c]) < 1e-12)
						return new Matrix4x4 { m_Values = new float[16] };
					for (int j = 0; j < 8; j++)
					{
						double t = a[c, j];
						a[c, j] = a[pivot, j];
						a[pivot, j] = t;
					}
					double d = a[c, c];
					for (int j = 0; j < 8; j++)
						a[c, j] /= d;
					for (int r = 0; r < 4; r++)
					{
						if (r == c)
							continue;
						double f = a[r, c];
						for (int j = 0; j < 8; j++)
							a[r, j] -= f * a[c, j];
					}
				}
				float[] result = new float[16];
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++)
						result[i * 4 + j] = (float)a[i, 4 + j];
				return new Matrix4x4 { m_Values = result };
			}
		}
	}
}
