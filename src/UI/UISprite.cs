/*
 * Draws one sprite from a texture atlas as a single quad, with optional flipping and a partial
 * fill. Each property setter stores a changed value and calls Invalidate, and OnRebuildRenderData
 * then copies the current state into a RenderOptions and hands it to RenderSprite. RenderSprite
 * appends triangle indices, vertices, UVs and colors to the shared UIRenderData, then trims the
 * quad when the fill is below one. Every helper finds its four vertices through baseIndex, which
 * is the vertex count taken before anything is appended, so this quad can sit after geometry
 * already in the buffer.
 */
using System;
using System.ComponentModel;
using UnityEngine;

namespace ColossalFramework.UI {
	[ExecuteInEditMode, UIComponentMenu("Sprites/Sprite")]
	public class UISprite : UIComponent {
		[SerializeField]
		protected UITextureAtlas m_Atlas;
		
		[SerializeField]
		protected string m_SpriteName;
		
		[SerializeField]
		protected UISpriteFlip m_Flip = UISpriteFlip.None;
		
		[SerializeField]
		protected UIFillDirection m_FillDirection = UIFillDirection.Horizontal;
		
		[SerializeField]
		protected float m_FillAmount = 1f;
		
		[SerializeField]
		protected bool m_InvertFill = false;
		
		#region Events
		
		/// <summary>
		/// Backing delegate for eventSpriteNameChanged. The add and remove accessors combine
		/// handlers into it and remove them from it.
		/// </summary>
		PropertyChangedEventHandler<string> spriteNameChangedHandler;
		public event PropertyChangedEventHandler<string> eventSpriteNameChanged {
			add { spriteNameChangedHandler = (PropertyChangedEventHandler<string>)Delegate.Combine(spriteNameChangedHandler, value); }
			remove { spriteNameChangedHandler = (PropertyChangedEventHandler<string>)Delegate.Remove(spriteNameChangedHandler, value); }
		}
		
		protected internal virtual void OnSpriteNameChanged(string value) {
			if (spriteNameChangedHandler != null) spriteNameChangedHandler(this, value);
			Invoke("OnSpriteNameChanged", value);
		}
		
		#endregion
		
		#region Properties

		public UITextureAtlas atlas {
			get {
				// With no atlas assigned, the view's default atlas is stored in m_Atlas, so later
				// reads keep it. The value stays null when there is no view.
				if (m_Atlas == null) {
					var view = GetUIView();
					if (view != null) m_Atlas = view.defaultAtlas;
				}
				return m_Atlas;
			}
			set {
				// The static Equals accepts null on either side, and only a different atlas
				// triggers a rebuild.
				if (!UITextureAtlas.Equals(value, m_Atlas)) {
					m_Atlas = value;
					Invalidate();
				}
			}
		}
		
		public string spriteName {
			get { return m_SpriteName; }
			set {
				// Strings compare by value, so assigning the current name neither rebuilds nor
				// raises the event.
				if (value != m_SpriteName) {
					m_SpriteName = value;
					Invalidate();
					OnSpriteNameChanged(value);
				}
			}
		}
		
		public UITextureAtlas.SpriteInfo spriteInfo {
			get {
				UITextureAtlas.SpriteInfo result = null;
				if (atlas == null) return result;
				
				result = atlas[spriteName];
				
				// Reading this property has a side effect: a component whose size is still zero
				// takes the sprite's pixel size.
				if (this.m_Size == Vector2.zero && result != null) m_Size = result.pixelSize;
				
				return result;
			}
		}
		
		public UISpriteFlip flip {
			get { return m_Flip; }
			set {
				if (value != m_Flip) {
					m_Flip = value;
					Invalidate();
				}
			}
		}
		
		public UIFillDirection fillDirection {
			get { return m_FillDirection; }
			set {
				if (value != m_FillDirection) {
					m_FillDirection = value;
					Invalidate();
				}
			}
		}
		
		public float fillAmount {
			get { return m_FillAmount; }
			set {
				// The unclamped input is compared with the stored value and then clamped to 0..1.
				// Setting 1.5 while 1 is stored still stores 1 and calls Invalidate.
				if (!Mathf.Approximately(value, m_FillAmount)) {
					m_FillAmount = Mathf.Max(0f, Mathf.Min(1f, value));
					Invalidate();
				}
			}
		}
		
		public bool invertFill {
			get { return m_InvertFill; }
			set {
				if (value != m_InvertFill) {
					m_InvertFill = value;
					Invalidate();
				}
			}
		}
		
		#endregion
		
		public override Vector2 CalculateMinimumSize() {
			var info = spriteInfo;
			
			if (info == null) return Vector2.zero;
			
			var border = info.border;
			
			// Border sums raise the minimum size only when both the horizontal and vertical
			// borders are positive. A border of 10 horizontal and 0 vertical leaves the base
			// minimum unchanged.
			if (border != null && border.horizontal > 0 && border.vertical > 0) {
				return Vector2.Max(base.CalculateMinimumSize(), new Vector2(border.horizontal, border.vertical));
			}
			
			return base.CalculateMinimumSize();
		}
		
		protected override void OnRebuildRenderData() {
			// Nothing is appended without an atlas material, while hidden, or when the name
			// matches no sprite.
			var isValid = atlas != null && atlas.material != null && isVisible;
			if (!isValid) return;
			if (spriteInfo == null) return;
			
			renderData.material = atlas.material;
			
			// A disabled component uses disabledColor, and opacity is applied after that choice.
			var color = ApplyOpacity(isEnabled ? this.color : disabledColor);
			var options = new RenderOptions {
				atlas = this.atlas,
				color = color,
				fillAmount = this.fillAmount,
				fillDirection = this.fillDirection,
				flip = this.flip,
				invertFill = this.invertFill,
				offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset),
				pixelsToUnits = this.PixelsToUnits(),
				size = this.size,
				spriteInfo = this.spriteInfo
			};
			
			RenderSprite(renderData, options);
		}
		
		internal static void RenderSprite(UIRenderData data, RenderOptions options) {
			// baseIndex must be read before RebuildVertices appends, because every step addresses
			// the new quad through it.
			options.baseIndex = data.vertices.Count;
			RebuildTriangles(data, options);
			RebuildVertices(data, options);
			RebuildUV(data, options);
			RebuildColors(data, options);
			// The fill reshapes vertices and UVs that were appended above, so it must run last.
			if (options.fillAmount < 1f) DoFill(data, options);
		}
		
		private static void RebuildTriangles(UIRenderData renderData, RenderOptions options) {
			var baseIndex = options.baseIndex;
			var triangles = renderData.triangles;
			triangles.EnsureCapacity(triangles.Count + kTriangleIndices.Length);
			for (int i = 0; i < UIComponent.kTriangleIndices.Length; i++) {
				triangles.Add(baseIndex + UIComponent.kTriangleIndices[i]);
			}
		}
		
		private static void RebuildVertices(UIRenderData renderData, RenderOptions options) {
			var vertices = renderData.vertices;
			var baseIndex = options.baseIndex;
			
			var left = 0f;
			var top = 0f;
			// Y runs downward as negative values. A size of (10.4, 5.6) gives right = 11 and
			// bottom = Ceil(-5.6) = -5, so the quad spans (0,0) to (11,-5) in pixels before
			// scaling.
			var right = Mathf.Ceil(options.size.x);
			var bottom = Mathf.Ceil(-options.size.y);
			
			vertices.Add(new Vector3(left, top, 0) * options.pixelsToUnits);
			vertices.Add(new Vector3(right, top, 0) * options.pixelsToUnits);
			vertices.Add(new Vector3(right, bottom, 0) * options.pixelsToUnits);
			vertices.Add(new Vector3(left, bottom, 0) * options.pixelsToUnits);
			
			// The pivot offset is rounded to whole pixels before scaling. Each vertex is then
			// quantized to pixelsToUnits steps so that edges land on pixel boundaries.
			var offset = options.offset.RoundToInt() * options.pixelsToUnits;
			for (int i = 0; i < 4; i++) vertices[baseIndex + i] = (vertices[baseIndex + i] + offset).Quantize(options.pixelsToUnits);
		}
		
		private static void RebuildColors(UIRenderData renderData, RenderOptions options) {
			// The color is converted to linear space before it is stored for all four vertices.
			var color = (Color32)((Color)options.color).linear;
			var colors = renderData.colors;
			for (int i = 0; i < 4; i++) colors.Add(color);
		}
		
		private static void RebuildUV(UIRenderData renderData, RenderOptions options) {
			var region = options.spriteInfo.region;
			var uv = renderData.uvs;
			// UVs follow the vertex order: upper-left, upper-right, lower-right, lower-left. The
			// top corners take yMax because texture v increases upward.
			uv.Add(new Vector2(region.x, region.yMax));
			uv.Add(new Vector2(region.xMax, region.yMax));
			uv.Add(new Vector2(region.xMax, region.y));
			uv.Add(new Vector2(region.x, region.y));
			
			// A horizontal flip swaps the left and right UVs, and a vertical flip swaps the top
			// and bottom UVs. With both flags set, both swaps run, which turns the image by 180
			// degrees.
			if (options.flip.IsFlagSet(UISpriteFlip.FlipHorizontal)) {
				var t = Vector2.zero;
				t = uv[1]; uv[1] = uv[0]; uv[0] = t;
				t = uv[3]; uv[3] = uv[2]; uv[2] = t;
			}
			if (options.flip.IsFlagSet(UISpriteFlip.FlipVertical)) {
				var t = Vector2.zero;
				t = uv[0]; uv[0] = uv[3]; uv[3] = t;
				t = uv[1]; uv[1] = uv[2]; uv[2] = t;
			}
		}
		
		private static void DoFill(UIRenderData renderData, RenderOptions options) {
			// Every lerp below uses the factor 1 minus fillAmount, which is how far the moving
			// edge travels toward the fixed one.
			const float oneOverFill = 1;
			var baseIndex = options.baseIndex;
			var vertices = renderData.vertices;
			var uv = renderData.uvs;
			
			var upperLeft = baseIndex;
			var upperRight = baseIndex + 1;
			var lowerRight = baseIndex + 2;
			var lowerLeft = baseIndex + 3;
			
			// Inverting renames the corners so that the opposite edge moves. A horizontal fill
			// then shrinks from the left, and a vertical fill shrinks from the bottom.
			if (options.invertFill) {
				if (options.fillDirection == UIFillDirection.Horizontal) {
					upperRight = baseIndex;
					upperLeft = baseIndex + 1;
					lowerLeft = baseIndex + 2;
					lowerRight = baseIndex + 3;
				} else {
					lowerLeft = baseIndex;
					lowerRight = baseIndex + 1;
					upperRight = baseIndex + 2;
					upperLeft = baseIndex + 3;
				}
			}
			
			// The right edge moves toward the left edge. With width 100 and fill 0.25, the factor
			// is 0.75 and right x = 100 + (0 - 100) × 0.75 = 25. UVs move by the same factor, so
			// the texture is cropped rather than squashed.
			if (options.fillDirection == UIFillDirection.Horizontal) {
				vertices[upperRight] = Vector3.Lerp(vertices[upperRight], vertices[upperLeft], oneOverFill - options.fillAmount);
				vertices[lowerRight] = Vector3.Lerp(vertices[lowerRight], vertices[lowerLeft], oneOverFill - options.fillAmount);
				uv[upperRight] = Vector2.Lerp(uv[upperRight], uv[upperLeft], oneOverFill - options.fillAmount);
				uv[lowerRight] = Vector2.Lerp(uv[lowerRight], uv[lowerLeft], oneOverFill - options.fillAmount);
			} else {
				// The top edge moves toward the bottom edge, so the visible part stays anchored at
				// the bottom unless the fill is inverted.
				vertices[upperLeft] = Vector3.Lerp(vertices[upperLeft], vertices[lowerLeft], oneOverFill - options.fillAmount);
				vertices[upperRight] = Vector3.Lerp(vertices[upperRight], vertices[lowerRight], oneOverFill - options.fillAmount);
				uv[upperLeft] = Vector2.Lerp(uv[upperLeft], uv[lowerLeft], oneOverFill - options.fillAmount);
				uv[upperRight] = Vector2.Lerp(uv[upperRight], uv[lowerRight], oneOverFill - options.fillAmount);
			}
		}
		
		/// <summary>
		/// Plain value type holding every input for one sprite. RenderSprite writes baseIndex into
		/// its own copy, and each helper then receives a copy that already carries that index.
		/// </summary>
		internal struct RenderOptions {
			UITextureAtlas m_Atlas;
			UITextureAtlas.SpriteInfo m_SpriteInfo;
			Color32 m_Color;
			float m_PixelsToUnits;
			Vector2 m_Size;
			UISpriteFlip m_Flip;
			bool m_InvertFill;
			UIFillDirection m_FillDirection;
			float m_FillAmount;
			Vector3 m_Offset;
			int m_BaseIndex;
			
			public UITextureAtlas atlas { get { return m_Atlas; } set { m_Atlas = value; } }
			public UITextureAtlas.SpriteInfo spriteInfo { get { return m_SpriteInfo; } set { m_SpriteInfo = value; } }
			public Color32 color { get { return m_Color; } set { m_Color = value; } }
			public float pixelsToUnits { get { return m_PixelsToUnits; } set { m_PixelsToUnits = value; } }
			public Vector2 size { get { return m_Size; } set { m_Size = value; } }
			public UISpriteFlip flip { get { return m_Flip; } set { m_Flip = value; } }
			public bool invertFill { get { return m_InvertFill; } set { m_InvertFill = value; } }
			public UIFillDirection fillDirection { get { return m_FillDirection; } set { m_FillDirection = value; } }
			public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = value; } }
			public Vector3 offset { get { return m_Offset; } set { m_Offset = value; } }
			public int baseIndex { get { return m_BaseIndex; } set { m_BaseIndex = value; } }
		}
	}
	
}
