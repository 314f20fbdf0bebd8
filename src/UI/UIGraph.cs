/*
 * Draws line graphs of one or more float series over a time span into the sprite's render data,
 * with axes, value gridlines and labels, and yearly gridlines and labels. Each CurveSettings holds
 * one series with its range, width, colour and locale key. Changing curves, times, font or plot
 * rect calls Invalidate, so OnRebuildRenderData runs again. That rebuild calls BuildLabels and
 * then BuildMeshData for each curve. Both use CalculateViewRange for a rounded value range and
 * GetMinDataPoints for the number of horizontal columns. Positions are normalised from -0.5 to 0.5
 * across the component, and m_GraphRect places the plot inside that space. OnTooltipHover maps the
 * cursor back into the same space to pick the nearest curve sample.
 */
using System;
using System.Collections.Generic;
using ColossalFramework.Globalization;
using UnityEngine;

namespace ColossalFramework.UI
{
	[ExecuteInEditMode]
	[UIComponentMenu("Sprites/Graph")]
	public class UIGraph : UISprite
	{
		/// <summary>
		/// Holds one plotted series and its drawing settings; m_Min and m_Max are derived from the
		/// data when it is assigned.
		/// </summary>
		[Serializable]
		public class CurveSettings
		{
			private UIGraph m_Graph;

			[SerializeField]
			protected float m_MinVisibleValue;

			[SerializeField]
			protected float[] m_Data;

			[SerializeField]
			protected float m_Min;

			[SerializeField]
			protected float m_Max;

			[SerializeField]
			protected float m_Width;

			[SerializeField]
			protected Color32 m_Color;

			[SerializeField]
			protected string m_Name;

			[SerializeField]
			protected string m_LocaleID;

			public void Setter(UIGraph graph)
			{
				m_Graph = graph;
			}

			public float[] data
			{
				get
				{
					return m_Data;
				}
				set
				{
					// Assigning data scans every value for the range; an empty array gets the
					// range 0 to 1 so later divisions have a nonzero span.
					m_Data = value;
					if (m_Data.Length > 0)
					{
						m_Min = value[0];
						m_Max = value[0];
						for (int i = 1; i < value.Length; i++)
						{
							m_Min = Mathf.Min(m_Min, value[i]);
							m_Max = Mathf.Max(m_Max, value[i]);
						}
					}
					else
					{
						m_Min = 0f;
						m_Max = 1f;
					}
				}
			}

			public float min => m_Min;

			/// <summary>
			/// The reported max never drops below minVisibleValue: data peaking at 3 with
			/// minVisibleValue 10 reports 10. AddCurve's default of negative infinity leaves the
			/// max unchanged.
			/// </summary>
			public float max => Mathf.Max(m_MinVisibleValue, m_Max);

			public float width
			{
				get
				{
					return m_Width;
				}
				set
				{
					if (m_Width != value)
					{
						m_Width = value;
					}
				}
			}

			public Color32 color
			{
				get
				{
					return m_Color;
				}
				set
				{
					if (!m_Color.Equals(value))
					{
						m_Color = value;
					}
				}
			}

			public string name
			{
				get
				{
					return m_Name;
				}
				set
				{
					if (m_Name == null || !m_Name.Equals(value))
					{
						m_Name = value;
					}
				}
			}

			public string localeID
			{
				get
				{
					return m_LocaleID;
				}
				set
				{
					if (m_LocaleID == null || m_LocaleID != value)
					{
						m_LocaleID = value;
					}
				}
			}

			public float minVisibleValue
			{
				get
				{
					return m_MinVisibleValue;
				}
				set
				{
					m_MinVisibleValue = value;
				}
			}
		}

		/// <summary>
		/// Together with MIN_YEARS and MIN_MONTHS, this sets the least horizontal extent in
		/// GetMinDataPoints: at least 64 columns, or enough columns to cover two years and six
		/// months.
		/// </summary>
		private static readonly int MIN_DATA = 64;

		private static readonly int MIN_YEARS = 2;

		private static readonly int MIN_MONTHS = 6;

		/// <summary>
		/// A curve must lie within this distance of the cursor to be chosen for the tooltip,
		/// measured as a fraction of the component's height.
		/// </summary>
		private static readonly float MIN_TOOLTIP_DISTANCE = 0.1f;

		public Color32 TextColor = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		public Color32 AxesColor = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		public float AxesWidth = 1f;

		public Color32 HelpAxesColor = new Color32(128, 128, 128, byte.MaxValue);

		public float HelpAxesWidth = 0.5f;

		/// <summary>
		/// When MaxLabels is 2 or more, it caps the value gridline intervals at MaxLabels - 1. A
		/// positive MinDelta is the smallest step allowed.
		/// </summary>
		public int MaxLabels;

		public float MinDelta;

		[SerializeField]
		protected List<CurveSettings> m_Curves = new List<CurveSettings>();

		[SerializeField]
		protected UIFont m_Font;

		/// <summary>
		/// The plot area is given as fractions of the component size; the default leaves a 10%
		/// margin on every side.
		/// </summary>
		[SerializeField]
		protected Rect m_GraphRect = new Rect(0.1f, 0.1f, 0.8f, 0.8f);

		[SerializeField]
		protected DateTime m_StartTime;

		[SerializeField]
		protected DateTime m_EndTime;

		[SerializeField]
		protected float m_Min;

		[SerializeField]
		protected float m_Max;

		/// <summary>
		/// Lowest min over all curves, or 0 with no curves. max below does the same with each
		/// curve's max, which already includes minVisibleValue.
		/// </summary>
		public float min
		{
			get
			{
				if (m_Curves.Count == 0)
				{
					return 0f;
				}
				float lowest = m_Curves[0].min;
				for (int i = 1; i < m_Curves.Count; i++)
				{
					lowest = Mathf.Min(lowest, m_Curves[i].min);
				}
				return lowest;
			}
		}

		public float max
		{
			get
			{
				if (m_Curves.Count == 0)
				{
					return 0f;
				}
				float highest = m_Curves[0].max;
				for (int i = 1; i < m_Curves.Count; i++)
				{
					highest = Mathf.Max(highest, m_Curves[i].max);
				}
				return highest;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return m_StartTime;
			}
			set
			{
				m_StartTime = value;
				Invalidate();
			}
		}

		public DateTime EndTime
		{
			get
			{
				return m_EndTime;
			}
			set
			{
				m_EndTime = value;
				Invalidate();
			}
		}

		public UIFont font
		{
			get
			{
				return m_Font;
			}
			set
			{
				if (m_Font != value)
				{
					m_Font = value;
					Invalidate();
				}
			}
		}

		public Rect graphRect
		{
			get
			{
				return m_GraphRect;
			}
			set
			{
				if (value != m_GraphRect)
				{
					m_GraphRect = value;
					Invalidate();
				}
			}
		}

		public int curveCount => m_Curves.Count;

		/// <summary>
		/// The second render data entry holds the label glyphs. It is null until the first
		/// OnRebuildRenderData adds it.
		/// </summary>
		protected UIRenderData textRenderData
		{
			get
			{
				if (m_RenderData.Count > 1)
				{
					return m_RenderData[1];
				}
				return null;
			}
		}

		public CurveSettings GetCurve(int idx)
		{
			if (idx >= 0 && idx < curveCount)
			{
				// The curve gets a reference back to this graph each time it is fetched, and an
				// index out of range returns null.
				m_Curves[idx].Setter(this);
				return m_Curves[idx];
			}
			return null;
		}

		public void AddCurve(string name, string localeID, float[] data, float width, Color32 color)
		{
			AddCurve(name, localeID, data, width, color, float.NegativeInfinity);
		}

		public void AddCurve(string name, string localeID, float[] data, float width, Color32 color, float minVisibleValue)
		{
			CurveSettings curveSettings = new CurveSettings();
			curveSettings.name = name;
			curveSettings.localeID = localeID;
			curveSettings.data = data;
			curveSettings.width = width;
			curveSettings.color = color;
			curveSettings.minVisibleValue = minVisibleValue;
			m_Curves.Add(curveSettings);
			Invalidate();
		}

		public bool RemoveCurve(string name)
		{
			// Only the first curve with a matching name is removed; the return value tells whether
			// one was found.
			for (int i = 0; i < m_Curves.Count; i++)
			{
				if (m_Curves[i].name.Equals(name))
				{
					m_Curves.RemoveAt(i);
					Invalidate();
					return true;
				}
			}
			return false;
		}

		public void Clear()
		{
			m_Curves.Clear();
			Invalidate();
		}

		public override void Start()
		{
			base.Start();
			// At play time, a missing or invalid font is replaced with the view's default font.
			bool fontValid = font != null && font.isValid;
			if (Application.isPlaying && !fontValid)
			{
				font = GetUIView().defaultFont;
			}
		}

		protected internal override void OnTooltipHover(UIMouseEventParameter p)
		{
			if (m_Curves.Count > 0)
			{
				Vector2 position = p.position;
				Vector2 tooltipPosition = Vector2.zero;
				UIView view = GetUIView();
				Vector2 screenResolution = view.GetScreenResolution();
				// The cursor is converted to GUI coordinates and offset by the tooltip's pivot.
				// The box is then clamped so it stays fully on screen.
				position /= view.inputScale;
				Vector3 pivotOffset = tooltipBox.pivot.UpperLeftToTransform(tooltipBox.size, tooltipBox.arbitraryPivotOffset);
				tooltipPosition = view.ScreenPointToGUI(position) + new Vector2(pivotOffset.x, pivotOffset.y);
				if (tooltipPosition.x < 0f)
				{
					tooltipPosition.x = 0f;
				}
				if (tooltipPosition.y < 0f)
				{
					tooltipPosition.y = 0f;
				}
				if (tooltipPosition.x + tooltipBox.width > screenResolution.x)
				{
					tooltipPosition.x = screenResolution.x - tooltipBox.width;
				}
				if (tooltipPosition.y + tooltipBox.height > screenResolution.y)
				{
					tooltipPosition.y = screenResolution.y - tooltipBox.height;
				}
				tooltipBox.relativePosition = tooltipPosition;
				PixelsToUnits();
				// The hit is turned into fractions of the component; x is then remapped across the
				// plot rect's width, and y is flipped so 0 is the bottom.
				Vector2 hitPosition = GetHitPosition(p);
				hitPosition.x /= size.x;
				hitPosition.y /= size.y;
				hitPosition.x = (hitPosition.x - m_GraphRect.xMin) / m_GraphRect.width;
				hitPosition.y = 1f - hitPosition.y;
				int nearestCurve = -1;
				int column = 0;
				if (hitPosition.x >= 0f && hitPosition.x <= 1f && hitPosition.y >= 0f && hitPosition.y <= 1f)
				{
					// The column count matches BuildMeshData, so column i is data[i]. For example,
					// 64 columns and x of 0.5 give column 32, which only curves with 33 or more
					// points have.
					int sampleCount = System.Math.Max(GetMinDataPoints(), m_Curves[m_Curves.Count - 1].data.Length);
					Vector3 viewRange = CalculateViewRange(min, max);
					column = Mathf.FloorToInt(hitPosition.x * sampleCount);
					float nearestDistance = MIN_TOOLTIP_DISTANCE;
					for (int i = 0; i < m_Curves.Count; i++)
					{
						if (column < m_Curves[i].data.Length)
						{
							// Adding 0.5 turns NormalizeY's centred value into a 0 to 1 fraction
							// of the component height, comparable with hitPosition.y.
							float curveY = 0.5f + NormalizeY(m_Curves[i].data[column], viewRange.x, viewRange.y);
							float distance = Mathf.Abs(curveY - hitPosition.y);
							if (distance < nearestDistance)
							{
								nearestCurve = i;
								nearestDistance = distance;
							}
						}
					}
				}
				// The tooltip shows the nearest curve's localised name and its sample value; if no
				// curve was close enough, the tooltip is cleared.
				if (nearestCurve >= 0)
				{
					m_Tooltip = Locale.Get(m_Curves[nearestCurve].localeID) + "(" + m_Curves[nearestCurve].data[column] + ")";
				}
				else
				{
					OnTooltipLeave(p);
				}
			}
			else
			{
				OnTooltipLeave(p);
			}
			base.OnTooltipHover(p);
			RefreshTooltip();
		}

		protected override void OnRebuildRenderData()
		{
			bool fontValid = font != null && font.isValid;
			// An invalid font is replaced before rendering. Nothing is built without an atlas
			// material, a valid font, visibility and a sprite.
			if (!fontValid)
			{
				font = GetUIView().defaultFont;
			}
			bool canRender = atlas != null && atlas.material != null && font != null && font.isValid && isVisible;
			if (!canRender)
			{
				return;
			}
			if (spriteInfo == null)
			{
				return;
			}
			// The text entry is cleared and reused on later rebuilds, and is created only on the
			// first one.
			if (textRenderData != null)
			{
				textRenderData.Clear();
			}
			else
			{
				m_RenderData.Add(UIRenderData.Obtain());
			}
			renderData.material = atlas.material;
			textRenderData.material = atlas.material;
			PoolList<Vector3> vertices = renderData.vertices;
			PoolList<int> triangles = renderData.triangles;
			PoolList<Vector2> uvs = renderData.uvs;
			PoolList<Color32> colors = renderData.colors;
			// Axes and gridlines are added first, so the curve quads follow them in the same
			// vertex lists.
			BuildLabels(vertices, triangles, uvs, colors);
			for (int i = 0; i < m_Curves.Count; i++)
			{
				BuildMeshData(vertices, triangles, uvs, colors, m_Curves[i]);
			}
		}

		/// <summary>
		/// Maps a value into the plot rect in centred component space. With yMin 0.1, height 0.8
		/// and a range of 0 to 100, the value 50 gives -0.5 + 0.1 + 0.4 = 0.
		/// </summary>
		private float NormalizeY(float y, float min, float max)
		{
			return -0.5f + m_GraphRect.yMin + m_GraphRect.height * (y - min) / (max - min);
		}

		/// <summary>
		/// Returns (lower, upper, step). For data from 12 to 87: the min becomes 0 because it is
		/// below half the max, and the step is 10^floor(log10(43.5)) = 10, giving 0 to 90. With
		/// MaxLabels 5 there are 9 intervals, more than 4, so the step becomes 30 and the range
		/// stays 0 to 90.
		/// </summary>
		private Vector3 CalculateViewRange(float themin, float themax)
		{
			if (themin >= 0f && themin < 0.5f * themax)
			{
				themin = 0f;
			}
			// Flat data gets a span of 1, which keeps the logarithm and NormalizeY's division away
			// from zero.
			if (themax - themin < float.Epsilon)
			{
				themax = themin + 1f;
			}
			float step = Mathf.Pow(10f, Mathf.FloorToInt(Mathf.Log10(0.5f * (themax - themin))));
			if (MinDelta > 0f && MinDelta > step)
			{
				step = MinDelta;
			}
			float lower = step * Mathf.FloorToInt(themin / step);
			float upper = step * Mathf.CeilToInt(themax / step);
			if (MaxLabels >= 2)
			{
				int intervals = Mathf.CeilToInt((upper - lower) / step);
				if (intervals > MaxLabels - 1)
				{
					step *= Mathf.CeilToInt((float)intervals / (MaxLabels - 1));
					lower = step * Mathf.FloorToInt(themin / step);
					upper = step * Mathf.CeilToInt(themax / step);
				}
			}
			return new Vector3(lower, upper, step);
		}

		private int GetMinDataPoints()
		{
			if (m_Curves.Count < 1 || m_StartTime == m_EndTime || m_Curves[m_Curves.Count - 1].data.Length < 2)
			{
				return MIN_DATA;
			}
			long minSpanTicks = m_StartTime.AddYears(MIN_YEARS).AddMonths(MIN_MONTHS).Ticks - m_StartTime.Ticks;
			long sampleTicks = (m_EndTime.Ticks - m_StartTime.Ticks) / (m_Curves[m_Curves.Count - 1].data.Length - 1);
			return System.Math.Max(MIN_DATA, Mathf.CeilToInt((float)minSpanTicks / (float)sampleTicks));
		}

		private DateTime GetVisibleEndTime()
		{
			if (m_Curves.Count < 1 || m_StartTime == m_EndTime || m_Curves[m_Curves.Count - 1].data.Length < 2)
			{
				return new DateTime(1, 1, 1);
			}
			int sampleCount = System.Math.Max(GetMinDataPoints(), m_Curves[m_Curves.Count - 1].data.Length);
			long sampleTicks = (m_EndTime.Ticks - m_StartTime.Ticks) / (m_Curves[m_Curves.Count - 1].data.Length - 1);
			return new DateTime(m_StartTime.Ticks + (sampleCount - 1) * sampleTicks);
		}

		/// <summary>
		/// Appends a solid rectangle as two triangles (0-1-2 and 0-2-3 of its four new vertices).
		/// The UVs cover the middle half of the sprite region in each direction.
		/// </summary>
		private void AddSolidQuad(Vector2 corner1, Vector2 corner2, Color32 col, PoolList<Vector3> vertices, PoolList<int> indices, PoolList<Vector2> uvs, PoolList<Color32> colors)
		{
			using (PoolList<Vector2> quadUVs = PoolList<Vector2>.Obtain())
			{
				UITextureAtlas.SpriteInfo spriteInfo = this.spriteInfo;
				if (spriteInfo == null)
				{
					return;
				}
				Rect region = spriteInfo.region;
				quadUVs.Add(new Vector2(0.75f * region.xMin + 0.25f * region.xMax, 0.75f * region.yMin + 0.25f * region.yMax));
				quadUVs.Add(new Vector2(0.25f * region.xMin + 0.75f * region.xMax, 0.75f * region.yMin + 0.25f * region.yMax));
				quadUVs.Add(new Vector2(0.25f * region.xMin + 0.75f * region.xMax, 0.25f * region.yMin + 0.75f * region.yMax));
				quadUVs.Add(new Vector2(0.75f * region.xMin + 0.25f * region.xMax, 0.25f * region.yMin + 0.75f * region.yMax));
				uvs.AddRange(quadUVs);
				vertices.Add(new Vector3(corner1.x, corner1.y));
				vertices.Add(new Vector3(corner2.x, corner1.y));
				vertices.Add(new Vector3(corner2.x, corner2.y));
				vertices.Add(new Vector3(corner1.x, corner2.y));
				indices.Add(vertices.Count - 4);
				indices.Add(vertices.Count - 3);
				indices.Add(vertices.Count - 2);
				indices.Add(vertices.Count - 4);
				indices.Add(vertices.Count - 2);
				indices.Add(vertices.Count - 1);
				colors.Add(col);
				colors.Add(col);
				colors.Add(col);
				colors.Add(col);
			}
		}

		private void BuildLabels(PoolList<Vector3> vertices, PoolList<int> indices, PoolList<Vector2> uvs, PoolList<Color32> colors)
		{
			if (m_Curves.Count < 1)
			{
				return;
			}
			Vector3 viewRange = CalculateViewRange(min, max);
			float pixelRatio = PixelsToUnits();
			Vector2 maxSize = new Vector2(size.x, size.y);
			// centerOffset and scale turn the -0.5 to 0.5 space into component units around the
			// pivot.
			Vector3 centerOffset = pivot.TransformToCenter(size, arbitraryPivotOffset) * pixelRatio;
			Vector3 scale = pixelRatio * size;
			float aspect = size.x / size.y;
			// The vertical axis width is divided by the aspect ratio so both axes look equally
			// thick on screen.
			Vector2 corner1 = new Vector2(-0.5f + m_GraphRect.xMin - pixelRatio * AxesWidth / aspect, -0.5f + m_GraphRect.yMin);
			Vector2 corner2 = new Vector2(-0.5f + m_GraphRect.xMin + pixelRatio * AxesWidth / aspect, corner1.y + m_GraphRect.height);
			AddSolidQuad(Vector3.Scale(corner1, scale) + centerOffset, Vector3.Scale(corner2, scale) + centerOffset, AxesColor, vertices, indices, uvs, colors);
			// This second quad is the horizontal axis, along the bottom of the plot rect.
			corner1 = new Vector2(-0.5f + m_GraphRect.xMin, -0.5f + m_GraphRect.yMin - pixelRatio * AxesWidth);
			corner2 = new Vector2(corner1.x + m_GraphRect.width, -0.5f + m_GraphRect.yMin + pixelRatio * AxesWidth);
			AddSolidQuad(Vector3.Scale(corner1, scale) + centerOffset, Vector3.Scale(corner2, scale) + centerOffset, AxesColor, vertices, indices, uvs, colors);
			using (UIFontRenderer fontRenderer = font.ObtainRenderer())
			{
				int decimals;
				// Decimal places follow the step size: a step of 0.05 gives round(log10 20) = 1
				// decimal, and steps of 1 or more give none.
				if (viewRange.z > 0f)
				{
					decimals = System.Math.Max(0, Mathf.RoundToInt(Mathf.Log10(1f / viewRange.z)));
				}
				else
				{
					decimals = 0;
				}
				float labelValue = viewRange.x;
				string text;
				// Adds one label and one horizontal gridline per step, from lower to upper
				// inclusive.
				while (labelValue <= viewRange.y)
				{
					text = labelValue.ToString("N" + decimals);
					fontRenderer.textScale = 1f;
					// The offset runs down from the component's top to the gridline, then moves
					// the text up by 8 pixels' worth of units.
					fontRenderer.vectorOffset = new Vector3(0f, (0f - height) * pixelRatio * (0.5f - NormalizeY(labelValue, viewRange.x, viewRange.y)) + pixelRatio * 8f, 0f);
					fontRenderer.pixelRatio = pixelRatio;
					fontRenderer.maxSize = maxSize;
					fontRenderer.defaultColor = TextColor;
					fontRenderer.Render(text, textRenderData);
					corner1 = new Vector2(-0.5f + m_GraphRect.xMin, NormalizeY(labelValue, viewRange.x, viewRange.y) - pixelRatio * HelpAxesWidth);
					corner2 = new Vector2(corner1.x + m_GraphRect.width, NormalizeY(labelValue, viewRange.x, viewRange.y) + pixelRatio * HelpAxesWidth);
					AddSolidQuad(Vector3.Scale(corner1, scale) + centerOffset, Vector3.Scale(corner2, scale) + centerOffset, HelpAxesColor, vertices, indices, uvs, colors);
					labelValue += viewRange.z;
				}
				float plotLeft = pixelRatio * width * (-0.5f + m_GraphRect.xMin);
				float plotRight = pixelRatio * width * (-0.5f + m_GraphRect.xMax);
				// Year labels need about 64 pixels each; yearStep is how many years to skip between
				// labels so they do not overlap.
				float minLabelSpacing = 64f * pixelRatio;
				float startTicks = StartTime.Ticks;
				DateTime visibleEnd = GetVisibleEndTime();
				float endTicks = visibleEnd.Ticks;
				// yearFraction is the share of the visible span taken by one year; its width sets
				// yearStep. Five visible years over 400 pixels gives 80 pixels per year and a
				// label every year; twenty years gives 20 pixels and a label every 4 years.
				long ticksPerYear = StartTime.AddYears(1).Ticks - StartTime.Ticks;
				long visibleTicks = visibleEnd.Ticks - StartTime.Ticks;
				float yearFraction = (float)((double)ticksPerYear / (double)visibleTicks);
				float yearWidth = Mathf.Lerp(plotLeft, plotRight, yearFraction) - plotLeft;
				int yearStep;
				if (yearWidth > 0.0001)
				{
					yearStep = Mathf.CeilToInt(minLabelSpacing / yearWidth);
				}
				else
				{
					// A near-zero year width gives a step of 10000, which leaves at most one
					// label.
					yearStep = 10000;
				}
				// Labels sit on January 1 of each year after StartTime, placed by their tick
				// fraction between StartTime and the visible end.
				for (int year = StartTime.Year + 1; year <= visibleEnd.Year; year += yearStep)
				{
					float labelTicks = new DateTime(year, 1, 1).Ticks;
					float x = Mathf.Lerp(plotLeft, plotRight, (labelTicks - startTicks) / (endTicks - startTicks));
					string yearText = year.ToString();
					fontRenderer.textScale = 1f;
					fontRenderer.vectorOffset = new Vector3(x, height * pixelRatio * -0.95f, 0f);
					fontRenderer.pixelRatio = pixelRatio;
					fontRenderer.maxSize = maxSize;
					fontRenderer.textAlign = UIHorizontalAlignment.Center;
					fontRenderer.defaultColor = TextColor;
					fontRenderer.Render(yearText, textRenderData);
					// The vertical gridline uses the same time fraction in normalised space, and
					// its width is divided by the aspect ratio like the vertical axis.
					float lineX = Mathf.Lerp(-0.5f + m_GraphRect.xMin, -0.5f + m_GraphRect.xMax, (labelTicks - startTicks) / (endTicks - startTicks));
					corner1 = new Vector2(lineX - pixelRatio * HelpAxesWidth / aspect, -0.5f + m_GraphRect.yMin);
					corner2 = new Vector2(lineX + pixelRatio * HelpAxesWidth / aspect, corner1.y + m_GraphRect.height);
					AddSolidQuad(Vector3.Scale(corner1, scale) + centerOffset, Vector3.Scale(corner2, scale) + centerOffset, HelpAxesColor, vertices, indices, uvs, colors);
				}
			}
		}

		/// <summary>
		/// Draws each pair of neighbouring points as a thick quad, plus a square joint centred on
		/// the pair's first point. A series with fewer than two points draws nothing.
		/// </summary>
		private void BuildMeshData(PoolList<Vector3> vertices, PoolList<int> indices, PoolList<Vector2> uvs, PoolList<Color32> colors, CurveSettings curve)
		{
			if (curve.data.Length <= 1)
			{
				return;
			}
			using (PoolList<Vector2> segmentUVs = PoolList<Vector2>.Obtain())
			{
				UITextureAtlas.SpriteInfo spriteInfo = this.spriteInfo;
				if (spriteInfo == null)
				{
					return;
				}
				Rect region = spriteInfo.region;
				segmentUVs.Add(new Vector2(0.75f * region.xMin + 0.25f * region.xMax, 0.75f * region.yMin + 0.25f * region.yMax));
				segmentUVs.Add(new Vector2(0.25f * region.xMin + 0.75f * region.xMax, 0.75f * region.yMin + 0.25f * region.yMax));
				segmentUVs.Add(new Vector2(0.25f * region.xMin + 0.75f * region.xMax, 0.25f * region.yMin + 0.75f * region.yMax));
				segmentUVs.Add(new Vector2(0.75f * region.xMin + 0.25f * region.xMax, 0.25f * region.yMin + 0.75f * region.yMax));
				// These last four UVs span the whole sprite region and go to the joint quad. The
				// first four, covering the inner half, go to the segment, which makes eight UVs
				// per loop for eight vertices.
				segmentUVs.Add(new Vector2(region.xMin, region.yMin));
				segmentUVs.Add(new Vector2(region.xMax, region.yMin));
				segmentUVs.Add(new Vector2(region.xMax, region.yMax));
				segmentUVs.Add(new Vector2(region.xMin, region.yMax));
				Vector3 segmentStart = default(Vector3);
				Vector3 segmentEnd = default(Vector3);
				Vector3 viewRange = CalculateViewRange(min, max);
				// Spacing uses the full column count, so a series shorter than the minimum fills
				// only the left part: a width of 0.8 over 64 columns gives 0.8/63 per step.
				float stepX = m_GraphRect.width / (System.Math.Max(GetMinDataPoints(), curve.data.Length) - 1);
				segmentStart.x = -0.5f + m_GraphRect.xMin;
				segmentStart.y = NormalizeY(curve.data[0], viewRange.x, viewRange.y);
				for (int i = 1; i < curve.data.Length; i++)
				{
					uvs.AddRange(segmentUVs);
					segmentEnd.x = segmentStart.x + stepX;
					segmentEnd.y = NormalizeY(curve.data[i], viewRange.x, viewRange.y);
					float deltaY = segmentEnd.y - segmentStart.y;
					float length = Mathf.Sqrt(stepX * stepX + deltaY * deltaY);
					float pixelRatio = PixelsToUnits();
					Vector3 scale = pixelRatio * size;
					Vector3 centerOffset = pivot.TransformToCenter(size, arbitraryPivotOffset) * pixelRatio;
					float aspect = size.x / size.y;
					Vector3 perpendicular = default(Vector3);
					// This is the segment's unit normal, (deltaY, -stepX)/length, scaled by the
					// line width, with x divided by the aspect ratio so the thickness looks equal
					// in both directions.
					perpendicular.x = pixelRatio * curve.width * deltaY / (length * aspect);
					perpendicular.y = (0f - pixelRatio) * curve.width * stepX / length;
					vertices.Add(Vector3.Scale(segmentStart + perpendicular, scale) + centerOffset);
					vertices.Add(Vector3.Scale(segmentEnd + perpendicular, scale) + centerOffset);
					vertices.Add(Vector3.Scale(segmentEnd - perpendicular, scale) + centerOffset);
					vertices.Add(Vector3.Scale(segmentStart - perpendicular, scale) + centerOffset);
					indices.Add(vertices.Count - 4);
					indices.Add(vertices.Count - 3);
					indices.Add(vertices.Count - 2);
					indices.Add(vertices.Count - 4);
					indices.Add(vertices.Count - 2);
					indices.Add(vertices.Count - 1);
					// The segment uses the curve colour converted to linear, while the joint below
					// uses the colour unchanged.
					Color32 segmentColor = (Color32)((Color)curve.color).linear;
					colors.Add(segmentColor);
					colors.Add(segmentColor);
					colors.Add(segmentColor);
					colors.Add(segmentColor);
					// The square joint fills the gap between consecutive segments where they
					// change angle.
					Vector3 jointHalfX = new Vector3(pixelRatio * curve.width / aspect, 0f, 0f);
					Vector3 jointHalfY = new Vector3(0f, pixelRatio * curve.width, 0f);
					vertices.Add(Vector3.Scale(segmentStart - jointHalfX - jointHalfY, scale) + centerOffset);
					vertices.Add(Vector3.Scale(segmentStart + jointHalfX - jointHalfY, scale) + centerOffset);
					vertices.Add(Vector3.Scale(segmentStart + jointHalfX + jointHalfY, scale) + centerOffset);
					vertices.Add(Vector3.Scale(segmentStart - jointHalfX + jointHalfY, scale) + centerOffset);
					indices.Add(vertices.Count - 4);
					indices.Add(vertices.Count - 3);
					indices.Add(vertices.Count - 2);
					indices.Add(vertices.Count - 4);
					indices.Add(vertices.Count - 2);
					indices.Add(vertices.Count - 1);
					colors.Add(curve.color);
					colors.Add(curve.color);
					colors.Add(curve.color);
					colors.Add(curve.color);
					// Each segment's end becomes the next segment's start, so the segments join
					// without gaps along x.
					segmentStart = segmentEnd;
				}
			}
		}
	}
}
