/*
 * Hosts a set of tab pages, each a child component sized to fill the area inside the padding, and
 * shows only the child at the selected index. Adding or removing a child, or a change to a child's
 * visibility, position or size, re-runs the layout and invalidates the container. The container's
 * own background sprite is drawn sliced or plain, depending on the sprite's atlas entry.
 * UIRenderData holds the mesh lists that rendering fills. Instances are taken from and returned to
 * a static queue, cleared on return, and merged by offsetting triangle indices.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;

namespace ColossalFramework.UI
{
	[ExecuteInEditMode]
	[UIComponentMenu("Containers/Tabs/Container")]
	public class UITabContainer : UIComponent
	{
		/// <summary>
		/// Raised when the selected tab has changed.
		/// </summary>
		public event PropertyChangedEventHandler<int> eventSelectedIndexChanged;

		// Owning tabstrip
		private UITabstrip m_Owner;

		[SerializeField] protected UITextureAtlas m_Atlas;
		[SerializeField] protected string m_BackgroundSprite;
		
		[SerializeField] protected RectOffset m_Padding;

		[SerializeField] protected int m_SelectedIndex;

		public UITabstrip owner
		{
			get { return m_Owner; }
			internal set { m_Owner = value; }
		}
		
		public UITextureAtlas atlas
		{
			get
			{
				// A missing atlas falls back to the view's default atlas, and that atlas is stored
				// so later reads keep it.
				if (m_Atlas == null)
				{
					var view = GetUIView();
					if (view != null) m_Atlas = view.defaultAtlas;
				}
				return m_Atlas;
			}
			set
			{
				if (!UITextureAtlas.Equals(value, m_Atlas))
				{
					m_Atlas = value;
					Invalidate();
				}
			}
		}
		
		public string backgroundSprite
		{
			get
			{
				return m_BackgroundSprite;
			}
			set
			{
				if (value != m_BackgroundSprite)
				{
					m_BackgroundSprite = value;
					Invalidate();
				}
			}
		}
		
		/// <summary>
		/// Describes the padding inside the component bounds
		/// </summary>
		public RectOffset padding
		{
			get
			{
				if (m_Padding == null) m_Padding = new RectOffset();
				return m_Padding;
			}
			set
			{
				// The value is constrained before it is compared, and a change re-runs the layout
				// so every page is refitted to the new inner area.
				value = RectExtensions.ConstrainPadding(value);
				if (!object.Equals(value, m_Padding))
				{
					m_Padding = value;
					ArrangeTabs();
				}
			}
		}

		/// <summary>
		/// Gets or sets which tab page is selected. A value of -1 indicates that no tab page is in the selected state
		/// </summary>
		public int selectedIndex
		{
			get {
				return m_SelectedIndex;
			}
			set {
				// Assigning the current index does nothing and raises no event.
				if (value != m_SelectedIndex) {
					SelectPageByIndex (value);
				}
			}
		}

		public UIComponent AddTabPage(string name, GameObject page, params Type[] customControls)
		{
			// A null page returns null. Otherwise the page is hidden even if its index is the
			// selected one, and null entries in customControls are skipped.
			if (page != null) {
				page.name = name;
				var comp = AttachUIComponent(page);
				comp.isVisible = false;
				for (int i = 0; i < customControls.Length; i++) {
					if (customControls [i] != null)
						page.AddComponent (customControls [i]);
				}
				ArrangeTabs ();
				Invalidate();
				return comp;
			}
			return null;
		}

		public UIComponent AddTabPage()
		{
			return AddTabPage(string.Empty);
		}

		public UIComponent AddTabPage(string text)
		{
			// The first existing UIPanel child supplies the atlas and background sprite for the
			// new page; with no panel child the template is null and those values are not copied.
			var existingPages = m_ChildComponents.Where(c => c is UIPanel);
			var template = existingPages.FirstOrDefault() as UIPanel;
			return AddTabPage(text, template);
		}

		public UIComponent AddTabPage(string text, UIPanel template)
		{
			// The name is built before the page is added, so with two children the new page is
			// named "Tab 3".
			var pageName = "Tab " + (childCount + 1);

			var tabPage = AddUIComponent<UIPanel>();
			tabPage.name = pageName;
			if (!string.IsNullOrEmpty(text)) tabPage.name += " - " + text;	
			tabPage.atlas = atlas;
			tabPage.anchor = UIAnchorStyle.All;
			tabPage.clipChildren = true;
			// Like the GameObject overload's pages, a new page shows only when it is the selected one.
			tabPage.isVisible = m_ChildComponents.Count - 1 == m_SelectedIndex;

			if (template != null)
			{
				tabPage.atlas = template.atlas;
				tabPage.backgroundSprite = template.backgroundSprite;
			}

			ArrangeTabs();
			Invalidate();
			return tabPage;
		}

		public override void OnEnable()
		{
			base.OnEnable();
			// A zero-sized container gets a default size of 256 by 256.
			if (this.size.sqrMagnitude < float.Epsilon) this.size = new Vector2(256, 256);
		}

		protected internal override void OnComponentAdded(UIComponent child)
		{
			base.OnComponentAdded(child);
			// Subscribing here and unsubscribing in OnComponentRemoved keeps layout in step with
			// each child while it belongs to the container.
			AttachEvents(child);
			ArrangeTabs();
		}

		protected internal override void OnComponentRemoved(UIComponent child)
		{
			base.OnComponentRemoved(child);
			DetachEvents(child);
			ArrangeTabs();
		}

		protected internal virtual void OnSelectedIndexChanged()
		{
			if (eventSelectedIndexChanged != null) {
				eventSelectedIndexChanged (this, selectedIndex);
			}
			InvokeUpward("OnSelectedIndexChanged", selectedIndex);
		}

		protected override void OnRebuildRenderData()
		{
			// Nothing is drawn without an atlas, without a sprite name, or when the atlas has no
			// entry for that name.
			if (atlas == null || string.IsNullOrEmpty(backgroundSprite)) return;

			var spriteInfo = atlas[backgroundSprite];
			if (spriteInfo == null) return;

			renderData.material = atlas.material;

			// A disabled container draws with disabledColor, and opacity is applied on top of
			// either color.
			var tempColor = ApplyOpacity(isEnabled ? color : this.disabledColor);

			var options = new UISprite.RenderOptions() {
				atlas = atlas,
				color = tempColor,
				fillAmount = 1,
				flip = UISpriteFlip.None,
				offset = pivot.TransformToUpperLeft(size, arbitraryPivotOffset),
                pixelsToUnits = PixelsToUnits(),
				size = size,
				spriteInfo = spriteInfo,
			};

			if (spriteInfo.isSliced)
			{
				UISlicedSprite.RenderSprite(renderData, options);
			}
			else
			{
				UISprite.RenderSprite(renderData, options);
			}
		}

		private void ComponentIsVisibleChanged(UIComponent control, bool value)
		{
			// While layout is suspended, visibility changes do not trigger a relayout.
			if (isLayoutSuspended) return;
			ArrangeTabs();
			Invalidate();
		}

		private void SelectPageByIndex(int value)
		{
			if (value == m_SelectedIndex)
				return;
			m_SelectedIndex = value;
			// Every non-null child is hidden first. An index of -1 then leaves all pages hidden;
			// any other index shows that page. Layout and invalidation run before listeners are
			// told of the change.
			for (int i = 0; i < childCount; i++) {
				var comp = m_ChildComponents [i];
				if (comp == null)
					continue;
				comp.isVisible = false;
			}
			if (m_SelectedIndex != -1)
				m_ChildComponents [m_SelectedIndex].isVisible = true;
			ArrangeTabs ();
			Invalidate();
			OnSelectedIndexChanged();
		}

		private void ComponentInvalidated(UIComponent control, Vector2 value)
		{
			if (isLayoutSuspended) return;
			ArrangeTabs();
			Invalidate();
		}

		private void AttachEvents(UIComponent child)
		{
			child.eventVisibilityChanged += new PropertyChangedEventHandler<bool>(ComponentIsVisibleChanged);
			child.eventPositionChanged += new PropertyChangedEventHandler<Vector2>(ComponentInvalidated);
			child.eventSizeChanged += new PropertyChangedEventHandler<Vector2>(ComponentInvalidated);
		}

		private void DetachEvents(UIComponent child)
		{
			// Removal works with new delegate instances because C# delegate equality compares
			// target and method.
			child.eventVisibilityChanged -= new PropertyChangedEventHandler<bool>(ComponentIsVisibleChanged);
			child.eventPositionChanged -= new PropertyChangedEventHandler<Vector2>(ComponentInvalidated);
			child.eventSizeChanged -= new PropertyChangedEventHandler<Vector2>(ComponentInvalidated);
		}

		/// <summary>
		/// Rearranges the size and locations of components added to the container
		/// </summary>
		private void ArrangeTabs()
		{
			if (m_Padding == null)
				m_Padding = new RectOffset (0, 0, 0, 0);
			var tabPos = new Vector3((float)m_Padding.left, (float)m_Padding.top);
			// Example: a size of 256x256 with padding left 4, right 4, top 10 and bottom 2 gives
			// each page 248x244 at (4, 10). Hidden pages are sized and placed the same way.
			var tabSize = new Vector2(this.size.x - m_Padding.horizontal, this.size.y - m_Padding.vertical);
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				var comp = m_ChildComponents[i];
				comp.size = tabSize;
				comp.relativePosition = tabPos;
			}
		}
	}

	/// <summary>
	/// A reusable mesh buffer whose parallel lists are meant to be index-aligned per vertex, with
	/// triangles holding indices into them.
	/// </summary>
	public class UIRenderData : IDisposable
	{
		public Material material { get; set; }

		public Shader shader { get; set; }

		public Matrix4x4 trs { get; set; }

		public PoolList<Vector3> vertices { get; set; }

		public PoolList<Vector2> uvs { get; set; }

		public PoolList<Vector3> normals { get; set; }

		public PoolList<Vector4> tangents { get; set; }

		public PoolList<int> triangles { get; set; }

		public PoolList<Color32> colors { get; set; }

		public uint checksum { get; set; }

		public UIIntersectionType intersection { get; set; }

		public static UIRenderData Obtain()
		{
			// A pooled instance is reused when one is queued; otherwise a new one starts with
			// capacity 32 per list.
			if (m_Pool.Count > 0) return m_Pool.Dequeue();
			else return new UIRenderData(32);
		}

		public static void FlushObjectPool()
		{
			// Each queued buffer is dequeued, trimmed and not returned to the queue, so the pool
			// is left empty and later Obtain calls create new buffers.
			while (m_Pool.Count > 0)
			{
				var buffer = m_Pool.Dequeue();

				buffer.vertices.TrimExcess();
				buffer.triangles.TrimExcess();
				buffer.uvs.TrimExcess();
				buffer.colors.TrimExcess();
			}
		}

		internal UIRenderData(int capacity = 32)
		{
			vertices = new PoolList<Vector3>(capacity);
			triangles = new PoolList<int>(capacity);
			normals = new PoolList<Vector3>(capacity);
			tangents = new PoolList<Vector4>(capacity);
			uvs = new PoolList<Vector2>(capacity);
			colors = new PoolList<Color32>(capacity);
		}

		/// <summary>
		/// Clearing before enqueueing means the next Obtain receives an empty buffer. The caller
		/// must not keep using the instance after release, because it may be handed out again.
		/// </summary>
		public void Release()
		{
			Clear();
			m_Pool.Enqueue(this);
		}

		public void Dispose()
		{
			// Dispose releases to the pool, so a using block returns the buffer rather than
			// discarding it.
			Release();
		}

		public void Clear()
		{
			material = null;
			shader = null;

			trs = Matrix4x4.identity;
			checksum = 0;
			intersection = UIIntersectionType.None;

			vertices.Clear();
			uvs.Clear();
			triangles.Clear();
			colors.Clear();
			normals.Clear();
			tangents.Clear();
		}

		public bool IsValid()
		{
			var count = vertices.Count;
			// Valid means at least one vertex, no more than 65000, and uvs and colors with the
			// same count as vertices. Normals, tangents and triangles are not checked.
			return count > 0 &&
				count <= 65000 &&
				uvs.Count == count &&
				colors.Count == count;
		}

		public void EnsureCapacity(int capacity)
		{
			// Only vertices, triangles, uvs and colors are reserved; normals and tangents grow as
			// needed.
			vertices.EnsureCapacity(capacity);
			triangles.EnsureCapacity(capacity);
			uvs.EnsureCapacity(capacity);
			colors.EnsureCapacity(capacity);
		}

		public void Merge(UIRenderData buffer, bool transformVertices = true)
		{
			// The vertex count before merging becomes the offset for incoming indices. Example:
			// with 4 existing vertices, an incoming triangle 0,1,2 is stored as 4,5,6.
			var index = vertices.Count;

			vertices.EnsureCapacity(vertices.Count + buffer.vertices.Count);
			if (transformVertices)
			{
				// The incoming buffer's trs moves its vertices into this buffer's space. The
				// source lists are read but not changed.
				for (int i = 0; i < buffer.vertices.Count; i++) vertices.Add(buffer.trs.MultiplyPoint(buffer.vertices[i]));
			}
			else
			{
				vertices.AddRange(buffer.vertices);
			}

			uvs.AddRange(buffer.uvs);
			colors.AddRange(buffer.colors);
			normals.AddRange(buffer.normals);
			tangents.AddRange(buffer.tangents);

			triangles.EnsureCapacity(triangles.Count + buffer.triangles.Count);
			for (int i = 0; i < buffer.triangles.Count; i++) triangles.Add(buffer.triangles[i] + index);
		}

		internal void ApplyTransform(Matrix4x4 transform)
		{
			for (int i = 0; i < vertices.Count; i++)
			{
				vertices[i] = transform.MultiplyPoint(vertices[i]);
			}

			if (normals.Count > 0)
			{
				for (int i = 0; i < normals.Count; i++)
				{
					// Normals use MultiplyVector, which ignores translation, while vertices above
					// use MultiplyPoint, which applies it.
					normals[i] = transform.MultiplyVector(normals[i]);
				}
			}
		}

		public override string ToString()
		{
			return string.Format("Vertices count: {0} Triangles count: {1} UVs count: {2} Colors count: {3}", vertices.Count, triangles.Count, uvs.Count, colors.Count);
		}

		/// <summary>
		/// One queue is shared by all instances of the type.
		/// </summary>
		private static Queue<UIRenderData> m_Pool = new Queue<UIRenderData>();
	}
}
