using System;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Mouse buttons as bits: button i of the engine's Input is 1 &lt;&lt; i.
	/// </summary>
	[Flags]
	public enum UIMouseButton
	{
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 4,
		Special0 = 8,
		Special1 = 16,
		Special2 = 32,
		Special3 = 64
	}

	/// <summary>
	/// The parent edges a component keeps its distance to when the parent resizes. Left and Right together
	/// stretch the width, Top and Bottom the height; the Center flags keep it centred; Proportional scales the
	/// margins with the parent.
	/// </summary>
	[Flags]
	public enum UIAnchorStyle
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
		All = Top | Bottom | Left | Right,
		CenterHorizontal = 64,
		CenterVertical = 128,
		Proportional = 256
	}

	/// <summary>
	/// Where the component's transform sits on its rectangle.
	/// </summary>
	public enum UIPivotPoint
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}

	public enum LayoutDirection
	{
		Horizontal,
		Vertical
	}

	/// <summary>
	/// The corner that auto layout starts from.
	/// </summary>
	public enum LayoutStart
	{
		TopLeft,
		BottomLeft,
		TopRight,
		BottomRight
	}

	public static class LayoutStartExtensions
	{
		public static bool StartsAtLeft(this LayoutStart start)
		{
			return start == LayoutStart.TopLeft || start == LayoutStart.BottomLeft;
		}

		public static bool StartsAtRight(this LayoutStart start)
		{
			return start == LayoutStart.TopRight || start == LayoutStart.BottomRight;
		}

		public static bool StartsAtTop(this LayoutStart start)
		{
			return start == LayoutStart.TopLeft || start == LayoutStart.TopRight;
		}

		public static bool StartsAtBottom(this LayoutStart start)
		{
			return start == LayoutStart.BottomLeft || start == LayoutStart.BottomRight;
		}
	}

	public static class UIMouseButtonExtensions
	{
		public static bool IsFlagSet(this UIMouseButton value, UIMouseButton flag)
		{
			return (value & flag) == flag;
		}

		public static UIMouseButton SetFlag(this UIMouseButton value, UIMouseButton flag, bool on)
		{
			return on ? value | flag : value & ~flag;
		}
	}

	public static class AnchorStyleExtensions
	{
		public static bool IsFlagSet(this UIAnchorStyle value, UIAnchorStyle flag)
		{
			return (value & flag) == flag;
		}

		public static bool IsAnyFlagSet(this UIAnchorStyle value, UIAnchorStyle flag)
		{
			return (value & flag) != UIAnchorStyle.None;
		}
	}

	public static class UISpriteFlipExtensions
	{
		public static bool IsFlagSet(this UISpriteFlip value, UISpriteFlip flag)
		{
			return (value & flag) == flag;
		}
	}

	public static class ResizeEdgeExtensions
	{
		public static bool IsFlagSet(this UIResizeHandle.ResizeEdge value, UIResizeHandle.ResizeEdge flag)
		{
			return (value & flag) == flag;
		}
	}

	/// <summary>
	/// Offsets between a pivot and the rectangle, in pixels with y pointing up.
	/// </summary>
	public static class UIPivotExtensions
	{
		/// <summary>
		/// From the pivot to the upper left corner. Example: MiddleCenter of 100x40 gives (-50, 20).
		/// </summary>
		public static Vector3 TransformToUpperLeft(this UIPivotPoint pivot, Vector2 size, Vector2 arbitraryOffset)
		{
			Vector3 offset;
			switch (pivot)
			{
			case UIPivotPoint.TopCenter:
				offset = new Vector3(-size.x * 0.5f, 0f);
				break;
			case UIPivotPoint.TopRight:
				offset = new Vector3(-size.x, 0f);
				break;
			case UIPivotPoint.MiddleLeft:
				offset = new Vector3(0f, size.y * 0.5f);
				break;
			case UIPivotPoint.MiddleCenter:
				offset = new Vector3(-size.x * 0.5f, size.y * 0.5f);
				break;
			case UIPivotPoint.MiddleRight:
				offset = new Vector3(-size.x, size.y * 0.5f);
				break;
			case UIPivotPoint.BottomLeft:
				offset = new Vector3(0f, size.y);
				break;
			case UIPivotPoint.BottomCenter:
				offset = new Vector3(-size.x * 0.5f, size.y);
				break;
			case UIPivotPoint.BottomRight:
				offset = new Vector3(-size.x, size.y);
				break;
			default:
				offset = Vector3.zero;
				break;
			}
			return offset + new Vector3(arbitraryOffset.x, arbitraryOffset.y);
		}

		public static Vector3 UpperLeftToTransform(this UIPivotPoint pivot, Vector2 size, Vector2 arbitraryOffset)
		{
			return -pivot.TransformToUpperLeft(size, arbitraryOffset);
		}

		public static Vector3 TransformToCenter(this UIPivotPoint pivot, Vector2 size, Vector2 arbitraryOffset)
		{
			return pivot.TransformToUpperLeft(size, arbitraryOffset) + new Vector3(size.x * 0.5f, -size.y * 0.5f);
		}
	}
}
