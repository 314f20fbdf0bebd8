using System;
using System.Text;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// A component hit by a ray, the world point hit and the distance along the ray.
	/// </summary>
	public struct UIHitInfo
	{
		public UIComponent component;
		public Vector3 point;
		public float distance;
	}

	/// <summary>
	/// Checksums that chain the versions of a component and its ancestors (FNV-1a steps).
	/// </summary>
	public static class UIChecksumUtils
	{
		public const uint START_VALUE = 2166136261u;

		public static uint Calculate(uint checksum, uint value)
		{
			unchecked
			{
				for (int i = 0; i < 4; i++)
				{
					checksum = (checksum ^ (value & 0xFF)) * 16777619u;
					value >>= 8;
				}
				return checksum;
			}
		}
	}

	public static class UIUtils
	{
		private static bool sNeedHalfPixelOffset;

		/// <summary>
		/// Only Direct3D 9 players (Windows) sample a half pixel off; with recalculate the answer is worked out
		/// again, otherwise the last one is returned.
		/// </summary>
		public static bool NeedHalfPixelOffset(bool preserveSizes, bool recalculate)
		{
			if (recalculate)
			{
				RuntimePlatform platform = Application.platform;
				sNeedHalfPixelOffset = preserveSizes && (platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor);
			}
			return sNeedHalfPixelOffset;
		}
	}

	public static class RectExtensions
	{
		/// <summary>
		/// Raises negative sides to 0 in place and returns the same instance (a new one for null), so that an
		/// unchanged padding stays the same object.
		/// </summary>
		public static RectOffset ConstrainPadding(this RectOffset padding)
		{
			if (padding == null)
				return new RectOffset();
			padding.left = Mathf.Max(0, padding.left);
			padding.right = Mathf.Max(0, padding.right);
			padding.top = Mathf.Max(0, padding.top);
			padding.bottom = Mathf.Max(0, padding.bottom);
			return padding;
		}
	}

	public static class VectorExtensions
	{
		/// <summary>Snaps each component to the nearest multiple of step.</summary>
		public static Vector3 Quantize(this Vector3 vector, float step)
		{
			return new Vector3(Mathf.Round(vector.x / step) * step, Mathf.Round(vector.y / step) * step, Mathf.Round(vector.z / step) * step);
		}

		/// <summary>A step of 0 (or less) means no step: the value is kept as it is.</summary>
		public static float Quantize(this float value, float step)
		{
			return step > 0f ? Mathf.Round(value / step) * step : value;
		}

		public static Vector3 RoundToInt(this Vector3 vector)
		{
			return new Vector3(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y), Mathf.RoundToInt(vector.z));
		}

		public static Vector2 RoundToInt(this Vector2 vector)
		{
			return new Vector2(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
		}

		public static Vector2 CeilToInt(this Vector2 vector)
		{
			return new Vector2(Mathf.CeilToInt(vector.x), Mathf.CeilToInt(vector.y));
		}

		/// <summary>The nearest multiple of step. Example: 1081 with step 2 gives 1082.</summary>
		public static int RoundToNearest(this int value, int step)
		{
			return Mathf.RoundToInt((float)value / step) * step;
		}
	}

	public static class IntersectionTest
	{
		/// <summary>The point of the line through start and end nearest to point, kept on the segment when clamped.</summary>
		public static Vector3 ClosestPointOnLine(Vector3 start, Vector3 end, Vector3 point, bool clamp)
		{
			Vector3 line = end - start;
			float lengthSquared = line.sqrMagnitude;
			if (lengthSquared < 1E-12f)
				return start;
			float t = Vector3.Dot(point - start, line) / lengthSquared;
			if (clamp)
				t = Mathf.Clamp01(t);
			return start + line * t;
		}
	}

	/// <summary>
	/// Key/value text for BindPropertyByKey.SetProperties: each key is followed by a unit separator (U+001F) and
	/// its value, pairs are divided by a record separator (U+001E), so values may hold any other text.
	/// </summary>
	public static class TooltipHelper
	{
		public const char kKeySeparator = '\u001F';
		public const char kPairSeparator = '\u001E';

		public static string Format(params string[] keysAndValues)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				if (builder.Length > 0)
					builder.Append(kPairSeparator);
				builder.Append(keysAndValues[i]).Append(kKeySeparator).Append(keysAndValues[i + 1]);
			}
			return builder.ToString();
		}
	}

	/// <summary>
	/// Clips render data against planes (kept where the plane's normal points), triangle by triangle.
	/// </summary>
	public static class UIClippingUtils
	{
		private struct ClipVertex
		{
			public Vector3 position;
			public Vector2 uv;
			public Color color;
		}

		/// <summary>Adds to dest, in world space, the parts of src's triangles inside every plane.</summary>
		public static void Clip(PoolList<Plane> planes, UIRenderData src, UIRenderData dest)
		{
			Matrix4x4 trs = src.trs;
			PoolList<ClipVertex> polygon = PoolList<ClipVertex>.Obtain();
			PoolList<ClipVertex> next = PoolList<ClipVertex>.Obtain();
			for (int t = 0; t + 2 < src.triangles.Count; t += 3)
			{
				polygon.Clear();
				for (int k = 0; k < 3; k++)
				{
					int index = src.triangles[t + k];
					polygon.Add(new ClipVertex { position = trs.MultiplyPoint(src.vertices[index]), uv = src.uvs[index], color = src.colors[index] });
				}
				for (int p = 0; p < planes.Count && polygon.Count > 0; p++)
				{
					next.Clear();
					Plane plane = planes[p];
					for (int i = 0; i < polygon.Count; i++)
					{
						ClipVertex a = polygon[i];
						ClipVertex b = polygon[(i + 1) % polygon.Count];
						float da = plane.GetDistanceToPoint(a.position);
						float db = plane.GetDistanceToPoint(b.position);
						if (da >= 0f)
							next.Add(a);
						if ((da >= 0f) != (db >= 0f))
						{
							float f = da / (da - db);
							next.Add(new ClipVertex { position = Vector3.Lerp(a.position, b.position, f), uv = Vector2.Lerp(a.uv, b.uv, f), color = Color.Lerp(a.color, b.color, f) });
						}
					}
					PoolList<ClipVertex> swap = polygon;
					polygon = next;
					next = swap;
				}
				if (polygon.Count < 3)
					continue;
				int baseIndex = dest.vertices.Count;
				for (int i = 0; i < polygon.Count; i++)
				{
					dest.vertices.Add(polygon[i].position);
					dest.uvs.Add(polygon[i].uv);
					dest.colors.Add(polygon[i].color);
				}
				for (int i = 1; i + 1 < polygon.Count; i++)
				{
					dest.triangles.Add(baseIndex);
					dest.triangles.Add(baseIndex + i);
					dest.triangles.Add(baseIndex + i + 1);
				}
			}
			polygon.Release();
			next.Release();
		}
	}
}
