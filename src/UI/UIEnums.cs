/*
 * Declares the enumerations that name states, modes, alignments and anchors for the UI classes in
 * this namespace, covering animation, drag and drop, fill, markup tokens, sprite flipping, text
 * scaling and tooltips.
 */
using System;

namespace ColossalFramework.UI
{
	public enum UIAnimationState
	{
		Stopped = 0,
		Paused = 1,
		Playing = 2,
		Started = 3
	}

	public enum UIDragDropState
	{
		/// <summary>
		/// Members without explicit values are numbered from zero in declaration order, so
		/// reordering them changes their numeric values.
		/// </summary>
		None,
		Dragging,
		Dropped,
		Denied,
		Cancelled,
		CancelledNoTarget
	}

	public enum UIFillDirection
	{
		Horizontal,
		Vertical
	}

	public enum UIFillMode
	{
		Stretch,
		Fill
	}

	public enum UIForegroundSpriteMode
	{
		Stretch,
		Scale,
		Fill
	}

	public enum UIHorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	public enum UIIntersectionType
	{
		None,
		Inside,
		Intersecting
	}

	public enum UIMarkupTokenType
	{
		Invalid,
		Text,
		Whitespace,
		Newline,
		StartTag,
		EndTag
	}

	public enum UIOrientation
	{
		Horizontal,
		Vertical
	}

    [Flags]
	public enum UISpriteFlip
	{
		/// <summary>
		/// The values are single bits, so FlipHorizontal | FlipVertical gives 3.
		/// </summary>
		None = 0,
		FlipHorizontal = 1,
		FlipVertical = 2
	}

	public enum UITextScaleMode
	{
		None,
		ControlSize,
		ScreenResolution
	}

	public enum UITooltipAnchor
	{
		InheritParent,
		Floating,
		Anchored
	}

	public enum UIVerticalAlignment
	{
		Top,
		Middle,
		Bottom
	}
}
