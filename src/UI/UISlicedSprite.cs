/*
 * Builds the nine-slice mesh for an atlas sprite: a four-by-four grid of vertices, cut at the
 * scaled border widths, is paired with a grid of texture coordinates cut at the same borders in
 * the sprite's atlas region, then nine quads join them.
 */
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Draws an atlas sprite in nine slices: the corners keep the sprite's border size, the edges stretch along
	/// one axis and the centre along both.
	/// </summary>
	public static class UISlicedSprite
	{
		internal static void RenderSprite(UIRenderData data, UISprite.RenderOptions options)
		{
			UITextureAtlas.SpriteInfo spriteInfo = options.spriteInfo;
			RectOffset border = spriteInfo.border;
			Rect region = spriteInfo.region;
			int baseIndex = data.vertices.Count;
			float width = Mathf.Ceil(options.size.x);
			float height = Mathf.Ceil(options.size.y);
			// The borders shrink together when the sprite is drawn smaller than them.
			float scaleX = Mathf.Min(1f, width / Mathf.Max(1f, border.horizontal));
			float scaleY = Mathf.Min(1f, height / Mathf.Max(1f, border.vertical));
			// Rows run downward as negative y because the rectangle hangs below its upper left
			// corner; with width 10 and left and right borders of 10, scaleX is 0.5 and xs is 0,
			// 5, 5, 10.
			float[] xs = { 0f, border.left * scaleX, width - border.right * scaleX, width };
			float[] ys = { 0f, -border.top * scaleY, -(height - border.bottom * scaleY), -height };
			float uPerPixel = region.width / spriteInfo.width;
			float vPerPixel = region.height / spriteInfo.height;
			float[] us = { region.x, region.x + border.left * uPerPixel, region.xMax - border.right * uPerPixel, region.xMax };
			// The first row of vertices is the top, so v starts at yMax.
			float[] vs = { region.yMax, region.yMax - border.top * vPerPixel, region.y + border.bottom * vPerPixel, region.y };
			if (options.flip.IsFlagSet(UISpriteFlip.FlipHorizontal))
				System.Array.Reverse(us);
			if (options.flip.IsFlagSet(UISpriteFlip.FlipVertical))
				System.Array.Reverse(vs);
			Vector3 offset = options.offset.RoundToInt() * options.pixelsToUnits;
			Color32 color = ((Color)options.color).linear;
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					data.vertices.Add((new Vector3(xs[column], ys[row]) * options.pixelsToUnits + offset).Quantize(options.pixelsToUnits));
					data.uvs.Add(new Vector2(us[column], vs[row]));
					data.colors.Add(color);
				}
			}
			for (int row = 0; row < 3; row++)
			{
				for (int column = 0; column < 3; column++)
				{
					// The vertex at row r, column c sits at r * 4 + c, so +1 is its right
					// neighbour, +4 the one below and +5 the one below right.
					int upperLeft = baseIndex + row * 4 + column;
					int[] quad = { upperLeft, upperLeft + 1, upperLeft + 5, upperLeft + 4 };
					for (int i = 0; i < UIComponent.kTriangleIndices.Length; i++)
						data.triangles.Add(quad[UIComponent.kTriangleIndices[i]]);
				}
			}
		}
	}
}
