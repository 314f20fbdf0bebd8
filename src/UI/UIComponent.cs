/*
 * Gives every UI control its place in a tree of components, its rectangle in pixels, its state
 * flags and its event raising. The pixel fields (relativePosition, size, pivot) are pushed into
 * transform.localPosition, and a move made directly on the transform is noticed and read back on
 * the next access. A size change lays out the children from the margins each child recorded
 * against its parent's size, unless layout is suspended. Most setters call Invalidate, which bumps
 * the version and marks the render data to be rebuilt on the next Render. Mouse, key and drag
 * events call same-named methods by reflection on the GameObject's other scripts, then raise the
 * C# event, then bubble to the parent unless the parameter was marked used.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// The base of every control. A component's transform sits at its pivot; its rectangle is size pixels wide and
	/// high, placed at relativePosition pixels from its parent's upper left corner (y down). One UI pixel is
	/// PixelsToUnits() world units. Children are kept in zOrder; each frame the UIView asks Render() for the
	/// component's render data, rebuilt through OnRebuildRenderData after Invalidate().
	/// </summary>
	[ExecuteInEditMode]
	public abstract class UIComponent : MonoBehaviour, IComparable<UIComponent>
	{
		/// <summary>Two triangles over the quad upper left, upper right, lower right, lower left.</summary>
		public static readonly int[] kTriangleIndices = new int[] { 0, 1, 3, 3, 1, 2 };

		/// <summary>
		/// Width and height in UI pixels. The size setter keeps them at or above
		/// CalculateMinimumSize and, on each axis where the maximum is above zero, at or below the
		/// maximum.
		/// </summary>
		[SerializeField]
		protected Vector2 m_Size;
		[SerializeField]
		protected Vector2 m_MinSize;
		[SerializeField]
		protected Vector2 m_MaxSize;
		/// <summary>
		/// Stored y down from the parent's upper left corner. It can lag behind the transform, so
		/// read it through relativePosition, which takes in outside moves first.
		/// </summary>
		[SerializeField]
		protected Vector3 m_RelativePosition;
		[SerializeField]
		protected UIPivotPoint m_Pivot = UIPivotPoint.TopLeft;
		[SerializeField]
		protected Vector2 m_ArbitraryPivotOffset;
		[SerializeField]
		protected UIAnchorStyle m_Anchor = UIAnchorStyle.Top | UIAnchorStyle.Left;
		[SerializeField]
		protected bool m_IsVisible = true;
		[SerializeField]
		protected bool m_IsEnabled = true;
		[SerializeField]
		protected bool m_IsInteractive = true;
		[SerializeField]
		protected float m_Opacity = 1f;
		[SerializeField]
		protected Color32 m_Color = Color.white;
		[SerializeField]
		protected Color32 m_DisabledColor = Color.white;
		/// <summary>
		/// Index in the parent's child list once attached. It is -1 before that, and also briefly
		/// while the zOrder setter moves a child, so that renumbering always sees that child as
		/// changed.
		/// </summary>
		[SerializeField]
		protected int m_ZOrder = -1;
		[SerializeField]
		protected bool m_CanFocus;
		[SerializeField]
		protected bool m_BuiltinKeyNavigation = true;
		[SerializeField]
		protected bool m_ClipChildren;
		[SerializeField]
		protected string m_Tooltip;
		[SerializeField]
		protected UIComponent m_TooltipBox;
		/// <summary>Distances to the parent's left, top, right and bottom edges, kept for anchoring.</summary>
		[SerializeField]
		protected Vector4 m_Margins;
		/// <summary>
		/// The parent size that the margins were measured against. PerformLayout acts only when the
		/// parent's size differs from it, and the proportional anchor scales the margins by the
		/// ratio between the two.
		/// </summary>
		[SerializeField]
		protected Vector2 m_MarginsParentSize;
		/// <summary>
		/// False when the margins could not be measured because the parent size was zero; the next
		/// PerformLayout then only measures them.
		/// </summary>
		[SerializeField]
		protected bool m_MarginsRecorded;

		/// <summary>
		/// Kept sorted by zOrder, with each child's zOrder equal to its index once renumbered. This
		/// is the order used for render numbering and raycasting.
		/// </summary>
		[NonSerialized]
		protected PoolList<UIComponent> m_ChildComponents = new PoolList<UIComponent>();
		[NonSerialized]
		protected PoolList<UIRenderData> m_RenderData = new PoolList<UIRenderData>();
		/// <summary>
		/// Starts true so that the first Render builds the render data.
		/// </summary>
		[NonSerialized]
		protected bool m_IsComponentInvalidated = true;
		[NonSerialized]
		protected bool m_IsMouseHovering;
		/// <summary>
		/// Reused by GetClippingPlanes, so the returned array is overwritten on every call.
		/// </summary>
		[NonSerialized]
		protected Plane[] m_CachedClippingPlanes = new Plane[4];
		[NonSerialized]
		private UIComponent m_Parent;
		[NonSerialized]
		private Vector3[] m_CachedCorners = new Vector3[4];
		/// <summary>
		/// The local position last written or read back; SyncFromTransform compares it with the
		/// transform to spot a move made from outside. m_TransformSynced is not serialized and
		/// stays false until the first placement, so the first sync writes the transform from the
		/// pixel fields instead of reading it.
		/// </summary>
		[NonSerialized]
		private Vector3 m_CachedLocalPosition;
		[NonSerialized]
		private bool m_TransformSynced;
		/// <summary>
		/// Cached result of every ancestor being visible. It is refreshed by
		/// InitializeParentVisibilityCache whenever a parent's effective visibility may have
		/// changed.
		/// </summary>
		[NonSerialized]
		private bool m_IsParentVisible = true;
		/// <summary>
		/// Nesting depth of SuspendLayout. m_LayoutPending records that a size change happened
		/// while this depth was above zero.
		/// </summary>
		[NonSerialized]
		private int m_LayoutSuspendCount;
		[NonSerialized]
		private bool m_LayoutPending;
		/// <summary>
		/// Set while PerformLayout applies its own size and position, so that the nested
		/// RecordMargins calls and any re-entrant PerformLayout do nothing.
		/// </summary>
		[NonSerialized]
		private bool m_PerformingLayout;
		[NonSerialized]
		private uint m_Version;
		/// <summary>
		/// Preorder drawing index assigned by SetRenderOrder.
		/// </summary>
		[NonSerialized]
		private int m_RenderOrder;

		#region Events

		/// <summary>
		/// Each property event is raised after the new value has been stored and carries that
		/// value.
		/// </summary>
		public event PropertyChangedEventHandler<Vector2> eventSizeChanged;
		public event PropertyChangedEventHandler<Vector2> eventPositionChanged;
		public event PropertyChangedEventHandler<bool> eventVisibilityChanged;
		public event PropertyChangedEventHandler<bool> eventIsEnabledChanged;
		public event PropertyChangedEventHandler<int> eventZOrderChanged;
		public event PropertyChangedEventHandler<UIAnchorStyle> eventAnchorChanged;
		public event PropertyChangedEventHandler<Color32> eventColorChanged;
		public event PropertyChangedEventHandler<float> eventOpacityChanged;
		public event PropertyChangedEventHandler<UIPivotPoint> eventPivotChanged;
		public event PropertyChangedEventHandler<string> eventTooltipTextChanged;
		public event ChildComponentEventHandler eventComponentAdded;
		public event ChildComponentEventHandler eventComponentRemoved;
		public event MouseEventHandler eventClick;
		public event MouseEventHandler eventDoubleClick;
		public event MouseEventHandler eventDisabledClick;
		public event MouseEventHandler eventMouseDown;
		public event MouseEventHandler eventMouseUp;
		public event MouseEventHandler eventMouseEnter;
		public event MouseEventHandler eventMouseLeave;
		public event MouseEventHandler eventMouseMove;
		public event MouseEventHandler eventMouseHover;
		public event MouseEventHandler eventMouseWheel;
		public event MouseEventHandler eventTooltipEnter;
		public event MouseEventHandler eventTooltipHover;
		public event MouseEventHandler eventTooltipLeave;
		public event KeyPressHandler eventKeyDown;
		public event KeyPressHandler eventKeyUp;
		public event KeyPressHandler eventKeyPress;
		public event FocusEventHandler eventGotFocus;
		public event FocusEventHandler eventLostFocus;
		public event FocusEventHandler eventEnterFocus;
		public event FocusEventHandler eventLeaveFocus;
		public event DragEventHandler eventDragStart;
		public event DragEventHandler eventDragEnd;
		public event DragEventHandler eventDragDrop;
		public event DragEventHandler eventDragEnter;
		public event DragEventHandler eventDragLeave;
		public event DragEventHandler eventDragOver;

		#endregion

		#region Hierarchy

		public UIComponent parent
		{
			get { return m_Parent; }
		}

		public PoolList<UIComponent> components
		{
			get { return m_ChildComponents; }
		}

		public int childCount
		{
			get { return m_ChildComponents.Count; }
		}

		public string cachedName
		{
			get { return name; }
			set { name = value; }
		}

		public object objectUserData { get; set; }

		/// <summary>Changes with every invalidation, so a cached render result can tell it is stale.</summary>
		public uint version
		{
			get { return m_Version; }
		}

		public T AddUIComponent<T>() where T : UIComponent
		{
			return (T)AddUIComponent(typeof(T));
		}

		/// <summary>Creates a GameObject with a component of the type under this one; it comes in front of its siblings.</summary>
		public UIComponent AddUIComponent(Type type)
		{
			// Rejects a type that is not a UIComponent before any GameObject is made, so a bad
			// type leaves no object behind.
			if (!typeof(UIComponent).IsAssignableFrom(type))
				throw new InvalidCastException();
			GameObject go = new GameObject(type.Name);
			go.transform.parent = transform;
			go.layer = gameObject.layer;
			UIComponent child = (UIComponent)go.AddComponent(type);
			AttachChild(child);
			return child;
		}

		public UIComponent AttachUIComponent(GameObject go)
		{
			UIComponent child = go.GetComponent<UIComponent>();
			if (child == null)
				return null;
			go.transform.parent = transform;
			go.layer = gameObject.layer;
			AttachChild(child);
			return child;
		}

		private void AttachChild(UIComponent child)
		{
			// A child still held by another parent is first taken out of that parent's list, which
			// renumbers the siblings left behind. Reattaching to the same parent stops at the
			// Contains check and changes nothing.
			if (child.m_Parent != null && child.m_Parent != this)
				child.m_Parent.RemoveUIComponent(child);
			if (m_ChildComponents.Contains(child))
				return;
			child.m_Parent = this;
			// Appended with a zOrder equal to the old count, so the new child comes last and in
			// front; with three children already present it gets 3.
			child.m_ZOrder = m_ChildComponents.Count;
			m_ChildComponents.Add(child);
			// The transform is placed from the child's pixel fields before RecordMargins reads
			// relativePosition. Reparenting a transform keeps its world position and so changes
			// its localPosition. Reading first would make SyncFromTransform turn that change into
			// a different relativePosition.
			child.UpdateTransformPosition();
			child.RecordMargins();
			// Passing true raises no visibility event for the child itself, but its descendants
			// still raise one where their effective visibility changes.
			child.InitializeParentVisibilityCache(true);
			OnComponentAdded(child);
			Invalidate();
		}

		public void RemoveUIComponent(UIComponent child)
		{
			// Nothing happens for a component that is not a child of this one.
			if (!m_ChildComponents.Remove(child))
				return;
			child.m_Parent = null;
			// Closes the gap left by the removal: with zOrders 0, 1, 2 and the middle child
			// removed, the last becomes 1 and gets OnZOrderChanged.
			RenumberChildren();
			OnComponentRemoved(child);
			Invalidate();
		}

		private void RenumberChildren()
		{
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				UIComponent child = m_ChildComponents[i];
				if (child.m_ZOrder != i)
				{
					child.m_ZOrder = i;
					child.OnZOrderChanged();
				}
			}
		}

		/// <summary>Searches the children by name, then each child's subtree.</summary>
		public UIComponent Find(string searchName)
		{
			return Find(searchName, typeof(UIComponent));
		}

		public T Find<T>(string searchName) where T : UIComponent
		{
			return Find(searchName, typeof(T)) as T;
		}

		public UIComponent Find(string searchName, Type type)
		{
			// All direct children are checked before any subtree is searched, so a match one level
			// down wins over a deeper one under an earlier sibling. A child with the right name
			// but the wrong type is passed over and the search goes on.
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				UIComponent child = m_ChildComponents[i];
				if (child.cachedName == searchName && type.IsInstanceOfType(child))
					return child;
			}
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				UIComponent found = m_ChildComponents[i].Find(searchName, type);
				if (found != null)
					return found;
			}
			return null;
		}

		public UIComponent GetRootContainer()
		{
			// Follows UI parent links, not transforms, so the result is the topmost component of
			// this UI tree.
			UIComponent root = this;
			while (root.parent != null)
				root = root.parent;
			return root;
		}

		/// <summary>The view above this component, or the first view there is while it is not under one.</summary>
		public UIView GetUIView()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				UIView view = t.GetComponent<UIView>();
				if (view != null)
					return view;
			}
			return UIView.GetAView();
		}

		public Camera GetCamera()
		{
			UIView view = GetUIView();
			return view != null ? view.uiCamera : null;
		}

		public float PixelsToUnits()
		{
			UIView view = GetUIView();
			// Without a view, one pixel is one unit.
			return view != null ? view.PixelsToUnits() : 1f;
		}

		public int CompareTo(UIComponent other)
		{
			// Orders by zOrder, and a null other counts as smaller. Awake sorts the child list
			// with this comparison.
			return other == null ? 1 : m_ZOrder.CompareTo(other.m_ZOrder);
		}

		/// <summary>Calls the named method, by reflection, on the other scripts of the GameObject (not on UI components).</summary>
		public void Invoke(string methodName, params object[] args)
		{
			Invoke(gameObject, methodName, args);
		}

		public void Invoke(GameObject target, string methodName, params object[] args)
		{
			if (target == null)
				return;
			foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
			{
				// Skipping UI components keeps Invoke from calling a component's own virtual On...
				// method again from inside it, which would recurse. Disabled scripts are skipped
				// too.
				if (script is UIComponent || !script.enabled)
					continue;
				// Walks from the script's own type up to, but not including, MonoBehaviour,
				// checking each type's declared methods. The first type with a usable method wins,
				// so a derived class's method hides a base one and at most one method runs per
				// script.
				for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					MethodInfo method = FindMethod(type, methodName, args);
					if (method != null)
					{
						// A parameterless method is called with no arguments, so the arguments are
						// dropped when only that fallback fits.
						method.Invoke(script, method.GetParameters().Length == 0 ? null : args);
						break;
					}
				}
			}
		}

		private static MethodInfo FindMethod(Type type, string methodName, object[] args)
		{
			// A method whose parameter count equals the argument count, and whose parameter types
			// each accept their argument, is returned at once; a null argument fits any parameter
			// that is not a value type. Otherwise the parameterless overload is used, or null is
			// returned. For Invoke("OnClick", p), OnClick(UIComponent c, UIMouseEventParameter p)
			// does not match, but OnClick() does.
			MethodInfo fallback = null;
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.Name != methodName)
					continue;
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 0)
					fallback = method;
				else if (parameters.Length == args.Length)
				{
					bool matches = true;
					for (int i = 0; i < args.Length && matches; i++)
						matches = args[i] == null ? !parameters[i].ParameterType.IsValueType : parameters[i].ParameterType.IsInstanceOfType(args[i]);
					if (matches)
						return method;
				}
			}
			return fallback;
		}

		/// <summary>Invoke on this GameObject, then on each GameObject above it.</summary>
		public void InvokeUpward(string methodName, params object[] args)
		{
			for (Transform t = transform; t != null; t = t.parent)
				Invoke(t.gameObject, methodName, args);
		}

		#endregion

		#region Geometry

		public Vector2 size
		{
			get { return m_Size; }
			set
			{
				// Example: with a minimum of (10, 10) and a maximum of (0, 40), asking for (5, 60)
				// gives (10, 40); the zero x means x has no upper limit. A derived
				// CalculateMinimumSize can raise the lower limit.
				value = Vector2.Max(CalculateMinimumSize(), value);
				if (m_MaxSize.x > 0f)
					value.x = Mathf.Min(value.x, m_MaxSize.x);
				if (m_MaxSize.y > 0f)
					value.y = Mathf.Min(value.y, m_MaxSize.y);
				if (value != m_Size)
				{
					// a place given through the transform is taken first, as the resize places the transform again
					SyncFromTransform();
					m_Size = value;
					OnSizeChanged();
				}
			}
		}

		public float width
		{
			get { return m_Size.x; }
			set { size = new Vector2(value, m_Size.y); }
		}

		public float height
		{
			get { return m_Size.y; }
			set { size = new Vector2(m_Size.x, value); }
		}

		public Vector2 minimumSize
		{
			get { return m_MinSize; }
			set
			{
				// Passing the current size back through the setter clamps it to the new limit at
				// once.
				m_MinSize = Vector2.Max(Vector2.zero, value);
				size = m_Size;
			}
		}

		/// <summary>Zero on an axis means no limit.</summary>
		public Vector2 maximumSize
		{
			get { return m_MaxSize; }
			set
			{
				// Passing the current size back through the setter clamps it to the new limit at
				// once.
				m_MaxSize = Vector2.Max(Vector2.zero, value);
				size = m_Size;
			}
		}

		public virtual Vector2 CalculateMinimumSize()
		{
			return minimumSize;
		}

		public virtual bool autoSize { get; set; }

		/// <summary>Pixels from the parent's upper left corner (the view's for a top-level component), y down.</summary>
		public Vector3 relativePosition
		{
			get
			{
				SyncFromTransform();
				return m_RelativePosition;
			}
			set
			{
				// The comparison reads through the getter, which first takes in any move made on
				// the transform, so OnPositionChanged runs only on a real change.
				if (value != relativePosition)
				{
					m_RelativePosition = value;
					UpdateTransformPosition();
					OnPositionChanged();
				}
			}
		}

		/// <summary>The relative position with y up.</summary>
		public Vector3 position
		{
			get
			{
				Vector3 rel = relativePosition;
				return new Vector3(rel.x, -rel.y, rel.z);
			}
			set { relativePosition = new Vector3(value.x, -value.y, value.z); }
		}

		/// <summary>Pixels from the view's upper left corner, y down.</summary>
		public Vector3 absolutePosition
		{
			// Sums relative positions up the UI parent chain: a child at (10, 20) in a parent at
			// (100, 50) is at (110, 70).
			get { return parent == null ? relativePosition : parent.absolutePosition + relativePosition; }
		}

		public UIPivotPoint pivot
		{
			get { return m_Pivot; }
			set
			{
				if (value != m_Pivot)
				{
					// Reading relativePosition before the change and storing it back keeps the
					// rectangle where it is; only the transform moves to the new pivot. The
					// children are placed again because their transforms are measured from this
					// pivot.
					Vector3 keep = relativePosition;
					m_Pivot = value;
					m_RelativePosition = keep;
					UpdateTransformPosition();
					UpdateChildPositions();
					Invalidate();
					if (eventPivotChanged != null)
						eventPivotChanged(this, value);
				}
			}
		}

		public Vector2 arbitraryPivotOffset
		{
			get { return m_ArbitraryPivotOffset; }
			set
			{
				if (value != m_ArbitraryPivotOffset)
				{
					// Same as for pivot: the rectangle keeps its pixel place while the transform
					// and the children's transforms move.
					Vector3 keep = relativePosition;
					m_ArbitraryPivotOffset = value;
					m_RelativePosition = keep;
					UpdateTransformPosition();
					UpdateChildPositions();
					Invalidate();
				}
			}
		}

		public UIAnchorStyle anchor
		{
			get { return m_Anchor; }
			set
			{
				if (value != m_Anchor)
				{
					m_Anchor = value;
					RecordMargins();
					Invalidate();
					OnAnchorChanged();
				}
			}
		}

		/// <summary>The parent's upper left corner seen from the parent's transform, in pixels, y up.</summary>
		private Vector3 GetParentUpperLeft()
		{
			// A top-level component under a UIView measures from the view's centre, so for a
			// 1920x1080 resolution the corner is (-960, 540). Any other component without a UI
			// parent measures from its transform parent's origin.
			if (m_Parent != null)
				return m_Parent.pivot.TransformToUpperLeft(m_Parent.size, m_Parent.arbitraryPivotOffset);
			UIView view = transform.parent != null ? transform.parent.GetComponent<UIView>() : null;
			if (view == null)
				return Vector3.zero;
			Vector2 resolution = view.GetScreenResolution();
			return new Vector3(-resolution.x * 0.5f, resolution.y * 0.5f);
		}

		private Vector2 GetParentSize()
		{
			if (m_Parent != null)
				return m_Parent.size;
			// Zero when there is neither a UI parent nor a UIView as transform parent, which makes
			// RecordMargins and PerformLayout do nothing.
			UIView view = transform.parent != null ? transform.parent.GetComponent<UIView>() : null;
			return view != null ? view.GetScreenResolution() : Vector2.zero;
		}

		/// <summary>Places the transform from relativePosition, size and pivot.</summary>
		private void UpdateTransformPosition()
		{
			// Example: a top-level component at relativePosition (100, 50) under a 1920x1080 view
			// has its upper left corner at (-860, 490) pixels from the view's centre. The pivot's
			// offset to the upper left is then taken off, and the result is scaled by
			// PixelsToUnits into localPosition.
			float ratio = PixelsToUnits();
			Vector3 upperLeft = GetParentUpperLeft() + new Vector3(m_RelativePosition.x, -m_RelativePosition.y, m_RelativePosition.z);
			Vector3 local = (upperLeft - pivot.TransformToUpperLeft(m_Size, m_ArbitraryPivotOffset)) * ratio;
			transform.localPosition = local;
			m_CachedLocalPosition = local;
			m_TransformSynced = true;
		}

		/// <summary>Takes relativePosition back from the transform when something else moved it.</summary>
		private void SyncFromTransform()
		{
			Vector3 local = transform.localPosition;
			// An exact comparison with the cached position, so any change made from outside,
			// however small, is read back.
			if (m_TransformSynced && local.x == m_CachedLocalPosition.x && local.y == m_CachedLocalPosition.y && local.z == m_CachedLocalPosition.z)
				return;
			// Before the first placement the pixel fields are taken as correct and written to the
			// transform.
			if (!m_TransformSynced)
			{
				UpdateTransformPosition();
				return;
			}
			float ratio = PixelsToUnits();
			// Reverses UpdateTransformPosition: local units are turned back into pixels, the pivot
			// offset is added back, the parent's corner is taken off, and y is flipped to point
			// down.
			Vector3 upperLeft = local / ratio + pivot.TransformToUpperLeft(m_Size, m_ArbitraryPivotOffset) - GetParentUpperLeft();
			m_RelativePosition = new Vector3(upperLeft.x, -upperLeft.y, upperLeft.z);
			m_CachedLocalPosition = local;
		}

		private void UpdateChildPositions()
		{
			// Only the transforms move; the children's pixel fields stay, so each child keeps its
			// place relative to this rectangle's upper left.
			for (int i = 0; i < m_ChildComponents.Count; i++)
				m_ChildComponents[i].UpdateTransformPosition();
		}

		/// <summary>Notes the distances to the parent's edges that the anchor keeps.</summary>
		private void RecordMargins()
		{
			if (m_PerformingLayout)
				return;
			// Example: with a parent of 200x100 and a child at (10, 20) sized 50x30, the margins
			// are (10, 20, 140, 50).
			Vector2 parentSize = GetParentSize();
			if (parentSize == Vector2.zero)
			{
				m_MarginsRecorded = false;
				return;
			}
			Vector3 rel = relativePosition;
			m_Margins = new Vector4(rel.x, rel.y, parentSize.x - rel.x - m_Size.x, parentSize.y - rel.y - m_Size.y);
			m_MarginsParentSize = parentSize;
			m_MarginsRecorded = true;
		}

		public bool isLayoutSuspended
		{
			get { return m_LayoutSuspendCount > 0; }
		}

		/// <summary>Suspends the layout of the children; calls nest.</summary>
		public void SuspendLayout()
		{
			m_LayoutSuspendCount++;
		}

		/// <summary>When the last suspension ends, the children are laid out if the size changed meanwhile.</summary>
		public void ResumeLayout()
		{
			// Extra Resume calls do nothing, because the count is kept from going below zero.
			if (m_LayoutSuspendCount > 0)
				m_LayoutSuspendCount--;
			if (m_LayoutSuspendCount == 0 && m_LayoutPending)
			{
				m_LayoutPending = false;
				// Only the children are laid out; this component's own place is not changed here.
				for (int i = 0; i < m_ChildComponents.Count; i++)
					m_ChildComponents[i].PerformLayout();
			}
		}

		/// <summary>
		/// Moves and sizes the component so that it keeps, for each anchored edge, its distance to the parent's
		/// edge: Left and Right stretch, Right alone moves, Center keeps it centred, Proportional scales the margins.
		/// </summary>
		public void PerformLayout()
		{
			if (m_PerformingLayout)
				return;
			Vector2 parentSize = GetParentSize();
			// The first call after the margins went unmeasured only measures them, so nothing
			// moves that time.
			if (!m_MarginsRecorded)
			{
				RecordMargins();
				return;
			}
			// Nothing is done when the parent has no size or has not changed size since the
			// margins were measured.
			if (parentSize == Vector2.zero || parentSize == m_MarginsParentSize)
				return;
			Vector4 margins = m_Margins;
			if (m_Anchor.IsFlagSet(UIAnchorStyle.Proportional))
			{
				// Example: margins (10, 20, 140, 50) were measured on 200x100 and the parent grows
				// to 400x100, so sx = 2 and the margins become (20, 20, 280, 50).
				float sx = parentSize.x / m_MarginsParentSize.x;
				float sy = parentSize.y / m_MarginsParentSize.y;
				margins = new Vector4(margins.x * sx, margins.y * sy, margins.z * sx, margins.w * sy);
			}
			Vector3 rel = relativePosition;
			Vector2 newSize = m_Size;
			// Center is tried first, then Left with Right, then Right, then Left. Example with
			// margins (10, 20, 140, 50), width 50 and a parent now 300 wide: stretching gives x 10
			// and width 150, Right alone gives x 300 - 140 - 50 = 110, and center gives 125.
			if (m_Anchor.IsFlagSet(UIAnchorStyle.CenterHorizontal))
				rel.x = Mathf.Round((parentSize.x - newSize.x) * 0.5f);
			else if (m_Anchor.IsFlagSet(UIAnchorStyle.Left | UIAnchorStyle.Right))
			{
				rel.x = margins.x;
				newSize.x = Mathf.Max(0f, parentSize.x - margins.x - margins.z);
			}
			else if (m_Anchor.IsFlagSet(UIAnchorStyle.Right))
				rel.x = parentSize.x - margins.z - newSize.x;
			else if (m_Anchor.IsFlagSet(UIAnchorStyle.Left))
				rel.x = margins.x;
			// The same choice as for the horizontal axis, using the top and bottom margins and the
			// height.
			if (m_Anchor.IsFlagSet(UIAnchorStyle.CenterVertical))
				rel.y = Mathf.Round((parentSize.y - newSize.y) * 0.5f);
			else if (m_Anchor.IsFlagSet(UIAnchorStyle.Top | UIAnchorStyle.Bottom))
			{
				rel.y = margins.y;
				newSize.y = Mathf.Max(0f, parentSize.y - margins.y - margins.w);
			}
			else if (m_Anchor.IsFlagSet(UIAnchorStyle.Bottom))
				rel.y = parentSize.y - margins.w - newSize.y;
			else if (m_Anchor.IsFlagSet(UIAnchorStyle.Top))
				rel.y = margins.y;
			// The flag keeps the setters' RecordMargins calls from measuring again against the new
			// size partway through. The finally block clears it even if a size handler throws.
			m_PerformingLayout = true;
			try
			{
				size = newSize;
				relativePosition = rel;
			}
			finally
			{
				m_PerformingLayout = false;
			}
			m_MarginsParentSize = parentSize;
			// Fixed anchors measure again so that the margins match where the component actually
			// ended up, after any size clamping. Proportional anchors keep the scaled margins, so
			// the next resize scales from these values.
			if (!m_Anchor.IsFlagSet(UIAnchorStyle.Proportional))
				RecordMargins();
			else
				m_Margins = margins;
		}

		public void MakePixelPerfect()
		{
			size = size.RoundToInt();
			relativePosition = relativePosition.RoundToInt();
		}

		/// <summary>Takes the other component's size and place.</summary>
		public void FitTo(UIComponent other)
		{
			if (other == null)
				return;
			size = other.size;
			// A parent target means filling it from its corner. Otherwise the other component's
			// absolute place is brought into this component's parent space: the other at (110, 70)
			// with the parent at (100, 50) gives (10, 20).
			if (other == parent)
				relativePosition = Vector3.zero;
			else
				relativePosition = other.absolutePosition - (parent != null ? parent.absolutePosition : Vector3.zero);
		}

		/// <summary>The right and bottom edges of the visible children, in pixels.</summary>
		private Vector2 GetChildrenExtent()
		{
			Vector2 extent = Vector2.zero;
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				UIComponent child = m_ChildComponents[i];
				// Children are judged by their own flag only, so the extent does not depend on
				// whether this component itself is shown.
				if (!child.isVisibleSelf)
					continue;
				Vector3 rel = child.relativePosition;
				// Measured from this component's upper left corner and never below zero: children
				// at (10, 5) sized 30x20 and at (50, 0) sized 10x40 give (60, 40).
				extent = Vector2.Max(extent, new Vector2(rel.x + child.width, rel.y + child.height));
			}
			return extent;
		}

		public void FitChildren()
		{
			FitChildren(Vector2.zero);
		}

		/// <summary>Sizes the component to its visible children plus the padding.</summary>
		public void FitChildren(Vector2 padding)
		{
			size = GetChildrenExtent() + padding;
		}

		public void FitChildrenHorizontally()
		{
			width = GetChildrenExtent().x;
		}

		public void FitChildrenVertically()
		{
			FitChildrenVertically(0);
		}

		public void FitChildrenVertically(int spacing)
		{
			// The spacing is added once, below the lowest child.
			height = GetChildrenExtent().y + spacing;
		}

		/// <summary>Moves the component back inside the view's screen where it sticks out.</summary>
		public void ClampToScreen()
		{
			UIView view = GetUIView();
			if (view == null)
				return;
			Vector2 resolution = view.GetScreenResolution();
			Vector3 absolute = absolutePosition;
			// Example on an 800x600 screen: a component 100 wide at x 750 gives min(750, 700) =
			// 700, a move of -50. A component wider than the screen ends at x 0, so the left edge
			// wins.
			float x = Mathf.Max(0f, Mathf.Min(absolute.x, resolution.x - width));
			float y = Mathf.Max(0f, Mathf.Min(absolute.y, resolution.y - height));
			relativePosition += new Vector3(x - absolute.x, y - absolute.y);
		}

		/// <summary>The corners in world space: upper left, upper right, lower right, lower left (a shared array).</summary>
		public Vector3[] GetCorners()
		{
			float ratio = PixelsToUnits();
			Matrix4x4 matrix = transform.localToWorldMatrix;
			// The corners are built in pixels from the pivot's upper left offset, with down as
			// negative y, then scaled to units and taken through the full transform matrix, so
			// rotation and scale are included.
			Vector3 upperLeft = pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
			m_CachedCorners[0] = matrix.MultiplyPoint(upperLeft * ratio);
			m_CachedCorners[1] = matrix.MultiplyPoint((upperLeft + new Vector3(size.x, 0f)) * ratio);
			m_CachedCorners[2] = matrix.MultiplyPoint((upperLeft + new Vector3(size.x, -size.y)) * ratio);
			m_CachedCorners[3] = matrix.MultiplyPoint((upperLeft + new Vector3(0f, -size.y)) * ratio);
			return m_CachedCorners;
		}

		public Bounds GetBounds()
		{
			// An axis-aligned box in world space around the four corners, so a rotated component
			// gets a box larger than its rectangle.
			Vector3[] corners = GetCorners();
			Vector3 min = corners[0];
			Vector3 max = corners[0];
			for (int i = 1; i < 4; i++)
			{
				min = Vector3.Min(min, corners[i]);
				max = Vector3.Max(max, corners[i]);
			}
			Bounds bounds = new Bounds();
			bounds.SetMinMax(min, max);
			return bounds;
		}

		/// <summary>A direction of this component's space in world space, with its rotation and scale.</summary>
		public Vector3 GetScaledDirection(Vector3 direction)
		{
			return transform.localToWorldMatrix.MultiplyVector(direction);
		}

		/// <summary>A pixel offset (y down) turned into a world direction of pixel length.</summary>
		public Vector3 TransformOffset(Vector2 offset)
		{
			return GetScaledDirection(Vector3.right) * offset.x + GetScaledDirection(Vector3.down) * offset.y;
		}

		/// <summary>The four planes through the edges, facing in; null unless clipChildren.</summary>
		protected internal virtual Plane[] GetClippingPlanes()
		{
			if (!clipChildren)
				return null;
			Vector3[] corners = GetCorners();
			Vector3 right = transform.TransformDirection(Vector3.right);
			Vector3 left = transform.TransformDirection(Vector3.left);
			Vector3 up = transform.TransformDirection(Vector3.up);
			Vector3 down = transform.TransformDirection(Vector3.down);
			// Each plane passes through one edge with its normal pointing inward: right at the
			// left edge, left at the right edge, up at the bottom edge and down at the top edge. A
			// point inside the rectangle is therefore on the positive side of all four.
			m_CachedClippingPlanes[0] = new Plane(right, corners[0]);
			m_CachedClippingPlanes[1] = new Plane(left, corners[1]);
			m_CachedClippingPlanes[2] = new Plane(up, corners[2]);
			m_CachedClippingPlanes[3] = new Plane(down, corners[0]);
			return m_CachedClippingPlanes;
		}

		#endregion

		#region State

		public bool isVisibleSelf
		{
			get { return m_IsVisible; }
		}

		/// <summary>Visible itself and every parent visible (a cache kept up to date by the parents).</summary>
		public bool isVisible
		{
			get { return m_IsVisible && m_IsParentVisible; }
			set
			{
				if (value != m_IsVisible)
				{
					// Focus inside a component being hidden is dropped first. The event is raised
					// only when effective visibility changes, so showing a component whose parent
					// is hidden sets the flag but raises nothing.
					bool before = isVisible;
					m_IsVisible = value;
					if (!value && containsFocus)
						UIView.SetFocus(null);
					UpdateChildrenParentVisibility();
					Invalidate();
					if (before != isVisible)
						OnVisibilityChanged();
				}
			}
		}

		/// <summary>Sets the parent-visibility cache of this subtree; unless initializing, raises the visibility events of those that change.</summary>
		internal void InitializeParentVisibilityCache(bool initializeState)
		{
			bool before = isVisible;
			// A component with no UI parent counts its parent as visible.
			m_IsParentVisible = m_Parent == null || m_Parent.isVisible;
			UpdateChildrenParentVisibility();
			if (!initializeState && before != isVisible)
				OnVisibilityChanged();
		}

		private void UpdateChildrenParentVisibility()
		{
			for (int i = 0; i < m_ChildComponents.Count; i++)
				m_ChildComponents[i].InitializeParentVisibilityCache(false);
		}

		public void Show()
		{
			isVisible = true;
		}

		public void Hide()
		{
			isVisible = false;
		}

		public bool isEnabled
		{
			// Worked out again up the parent chain on every read; nothing is cached.
			get { return m_IsEnabled && (m_Parent == null || m_Parent.isEnabled); }
			set
			{
				if (value != m_IsEnabled)
				{
					bool before = isEnabled;
					m_IsEnabled = value;
					// Only a change in effective state calls OnIsEnabledChanged, which then goes
					// down to the children.
					if (before != isEnabled)
						OnIsEnabledChanged();
				}
			}
		}

		public void Enable()
		{
			isEnabled = true;
		}

		public void Disable()
		{
			isEnabled = false;
		}

		public bool isInteractive
		{
			get { return m_IsInteractive; }
			set { m_IsInteractive = value; }
		}

		public float opacity
		{
			get { return m_Opacity; }
			set
			{
				// Clamped to 0..1, so 1.5 is stored as 1. The whole subtree is invalidated because
				// each child's alpha multiplies this value in through CalculateOpacity.
				value = Mathf.Clamp01(value);
				if (!Mathf.Approximately(value, m_Opacity))
				{
					m_Opacity = value;
					InvalidateHierarchy();
					if (eventOpacityChanged != null)
						eventOpacityChanged(this, value);
				}
			}
		}

		/// <summary>This opacity times every parent's.</summary>
		public float CalculateOpacity()
		{
			return m_Parent == null ? m_Opacity : m_Opacity * m_Parent.CalculateOpacity();
		}

		public Color32 ApplyOpacity(Color32 color)
		{
			// Example: alpha 200 with opacity 0.5 under a parent at 0.5 gives 200 times 0.25 = 50.
			// The colour channels are left unchanged.
			color.a = (byte)Mathf.RoundToInt(color.a * CalculateOpacity());
			return color;
		}

		public Color32 color
		{
			get { return m_Color; }
			set
			{
				if (!m_Color.Equals(value))
				{
					m_Color = value;
					OnColorChanged();
				}
			}
		}

		public Color32 disabledColor
		{
			get { return m_DisabledColor; }
			set
			{
				if (!m_DisabledColor.Equals(value))
				{
					m_DisabledColor = value;
					OnDisabledColorChanged();
				}
			}
		}

		/// <summary>The place among the siblings (or among the view's top-level components); higher is drawn later.</summary>
		public int zOrder
		{
			get { return m_ZOrder; }
			set
			{
				if (value == m_ZOrder)
					return;
				// Under a parent the value is clamped to the sibling range after this child's
				// removal: with four children, asking for 9 puts it last at 3. Setting -1 makes
				// RenumberChildren see this child as changed, so it raises OnZOrderChanged even
				// when it lands on its old index. Siblings that shift raise theirs too.
				if (m_Parent != null)
				{
					PoolList<UIComponent> siblings = m_Parent.m_ChildComponents;
					siblings.Remove(this);
					siblings.Insert(Mathf.Clamp(value, 0, siblings.Count), this);
					m_ZOrder = -1;
					m_Parent.RenumberChildren();
					m_Parent.Invalidate();
				}
				else
				{
					// A component without a UI parent just stores the value.
					m_ZOrder = value;
					OnZOrderChanged();
				}
				Invalidate();
			}
		}

		public int renderOrder
		{
			get { return m_RenderOrder; }
		}

		/// <summary>Numbers this component, then its children in z-order, in drawing order.</summary>
		public void SetRenderOrder(ref int order)
		{
			// Numbers in preorder. A parent whose first child has one child of its own and whose
			// second child has none numbers 0, 1, 2, 3 as parent, first child, its child, second
			// child, and order is left at 4.
			m_RenderOrder = order++;
			for (int i = 0; i < m_ChildComponents.Count; i++)
				m_ChildComponents[i].SetRenderOrder(ref order);
		}

		public void BringToFront()
		{
			// Top-level components are reordered by the view; children move to the last sibling
			// slot.
			if (m_Parent == null)
			{
				UIView view = GetUIView();
				if (view != null)
					view.BringToFront(this);
			}
			else
				zOrder = m_Parent.childCount - 1;
		}

		public void SendToBack()
		{
			if (m_Parent == null)
			{
				UIView view = GetUIView();
				if (view != null)
					view.SendToBack(this);
			}
			else
				zOrder = 0;
		}

		public bool clipChildren
		{
			get { return m_ClipChildren; }
			set
			{
				if (value != m_ClipChildren)
				{
					m_ClipChildren = value;
					InvalidateHierarchy();
				}
			}
		}

		public virtual bool canFocus
		{
			get { return m_CanFocus; }
			set { m_CanFocus = value; }
		}

		public bool builtinKeyNavigation
		{
			get { return m_BuiltinKeyNavigation; }
			set { m_BuiltinKeyNavigation = value; }
		}

		public bool hasFocus
		{
			get { return UIView.HasFocus(this); }
		}

		public bool containsFocus
		{
			get { return UIView.ContainsFocus(this); }
		}

		public bool containsMouse
		{
			get { return m_IsMouseHovering; }
		}

		public void Focus()
		{
			// Refused for a component that cannot take focus, already has it, or is effectively
			// disabled or hidden.
			if (!canFocus || hasFocus || !isEnabled || !isVisible)
				return;
			UIView.SetFocus(this);
			Invalidate();
		}

		public void Unfocus()
		{
			if (containsFocus)
				UIView.SetFocus(null);
		}

		public string tooltip
		{
			get { return m_Tooltip; }
			set
			{
				if (value != m_Tooltip)
				{
					m_Tooltip = value;
					if (eventTooltipTextChanged != null)
						eventTooltipTextChanged(this, value);
				}
			}
		}

		/// <summary>The component that shows the tooltip: its own, else the view's default.</summary>
		public UIComponent tooltipBox
		{
			get
			{
				if (m_TooltipBox != null)
					return m_TooltipBox;
				UIView view = GetUIView();
				return view != null ? view.defaultTooltipBox : null;
			}
			set { m_TooltipBox = value; }
		}

		/// <summary>Shows the current tooltip text in the tooltip box while the mouse is over this component.</summary>
		public void RefreshTooltip()
		{
			UILabel label = tooltipBox as UILabel;
			// Only a label box can show text, and only while the mouse is still over this
			// component and the box is shown; other box types are left alone.
			if (label != null && containsMouse && label.isVisible)
				label.text = tooltip;
		}

		#endregion

		#region Rendering

		/// <summary>The first render data, which is always there.</summary>
		protected UIRenderData renderData
		{
			get
			{
				// Obtained through UIRenderData.Obtain on first use, so Render always has at least
				// one entry to rebuild into.
				if (m_RenderData.Count == 0)
					m_RenderData.Add(UIRenderData.Obtain());
				return m_RenderData[0];
			}
		}

		/// <summary>Rebuilds the render data on the next render and has the view draw again.</summary>
		public virtual void Invalidate()
		{
			// Marks only this component; InvalidateHierarchy is used where the children are
			// affected too. The view is asked to redraw at once, while the rebuild itself waits
			// for Render.
			m_IsComponentInvalidated = true;
			m_Version++;
			UIView view = GetUIView();
			if (view != null)
				view.Invalidate();
		}

		private void InvalidateHierarchy()
		{
			Invalidate();
			for (int i = 0; i < m_ChildComponents.Count; i++)
				m_ChildComponents[i].InvalidateHierarchy();
		}

		protected virtual void OnRebuildRenderData()
		{
		}

		/// <summary>The render data, rebuilt when invalidated, with trs set to the transform's matrix.</summary>
		internal PoolList<UIRenderData> Render()
		{
			UIRenderData first = renderData;
			if (m_IsComponentInvalidated)
			{
				// Every entry is cleared before OnRebuildRenderData, so a derived class only
				// appends. Entries after the first are emptied, not removed.
				for (int i = 0; i < m_RenderData.Count; i++)
					m_RenderData[i].Clear();
				OnRebuildRenderData();
				m_IsComponentInvalidated = false;
			}
			// The matrix is taken on every call, even without a rebuild, so a moved transform
			// takes effect without an invalidation.
			Matrix4x4 trs = transform.localToWorldMatrix;
			for (int i = 0; i < m_RenderData.Count; i++)
				m_RenderData[i].trs = trs;
			return m_RenderData;
		}

		#endregion

		#region Hit testing

		/// <summary>Where the ray meets the component's plane inside its rectangle.</summary>
		private bool HitTest(Ray ray, out Vector3 point, out float distance, out Vector2 pixel)
		{
			point = Vector3.zero;
			pixel = Vector2.zero;
			Vector3[] corners = GetCorners();
			// The plane through the upper left corner is tried with the back normal, then with the
			// forward one; a ray that meets neither is not a hit.
			Plane plane = new Plane(transform.TransformDirection(Vector3.back), corners[0]);
			if (!plane.Raycast(ray, out distance))
			{
				plane = new Plane(transform.TransformDirection(Vector3.forward), corners[0]);
				if (!plane.Raycast(ray, out distance))
					return false;
			}
			point = ray.GetPoint(distance);
			// The hit point is brought into local units, scaled to pixels, measured from the upper
			// left and flipped in y. A hit 5 pixels right of and 10 below the corner gives (5,
			// 10). Points on the edges count as inside.
			Vector3 local = transform.worldToLocalMatrix.MultiplyPoint(point) / PixelsToUnits() - pivot.TransformToUpperLeft(size, arbitraryPivotOffset);
			pixel = new Vector2(local.x, -local.y);
			return pixel.x >= 0f && pixel.y >= 0f && pixel.x <= size.x && pixel.y <= size.y;
		}

		public bool Raycast(Ray ray)
		{
			Vector3 point;
			float distance;
			Vector2 pixel;
			return HitTest(ray, out point, out distance, out pixel);
		}

		/// <summary>Adds this component, when it is interactive and the ray hits it, and the hit children to the list.</summary>
		public void Raycast(Ray ray, PoolList<UIHitInfo> hits)
		{
			// Uses the MonoBehaviour enabled flag, not isEnabled, so a component whose isEnabled
			// is false can still be hit.
			if (!isVisible || !enabled || !gameObject.activeInHierarchy)
				return;
			Vector3 point;
			float distance;
			Vector2 pixel;
			// A non-interactive or missed component still has its children tested, as nothing here
			// keeps children inside it. Hits are added parents first and siblings in zOrder.
			if (m_IsInteractive && HitTest(ray, out point, out distance, out pixel))
				hits.Add(new UIHitInfo { component = this, point = point, distance = distance });
			for (int i = 0; i < m_ChildComponents.Count; i++)
				m_ChildComponents[i].Raycast(ray, hits);
		}

		/// <summary>The pixel under the ray from the upper left corner (y down); false outside the rectangle.</summary>
		public bool GetHitPosition(Ray ray, out Vector2 position)
		{
			Vector3 point;
			float distance;
			return HitTest(ray, out point, out distance, out position);
		}

		public Vector2 GetHitPosition(UIMouseEventParameter p)
		{
			Vector2 position;
			// The pixel is returned even when it falls outside the rectangle, as long as the ray
			// meets the plane; it is (0, 0) when the ray misses the plane.
			GetHitPosition(p.ray, out position);
			return position;
		}

		#endregion

		#region Lifecycle

		public virtual void Awake()
		{
			// The child list is not serialized, so it is rebuilt here from the transform's direct
			// children and sorted by their serialized zOrder. This component's own parent link
			// comes from its transform parent, and each child's link is set below.
			Transform parentTransform = transform.parent;
			m_Parent = parentTransform != null ? parentTransform.GetComponent<UIComponent>() : null;
			m_ChildComponents.Clear();
			for (int i = 0; i < transform.childCount; i++)
			{
				UIComponent child = transform.GetChild(i).GetComponent<UIComponent>();
				if (child != null)
					m_ChildComponents.Add(child);
			}
			// The sort is stable, so children saved with equal zOrder keep their transform order.
			m_ChildComponents.Sort();
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				m_ChildComponents[i].m_Parent = this;
				OnComponentAdded(m_ChildComponents[i]);
			}
		}

		public virtual void OnEnable()
		{
			Invalidate();
		}

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
		}

		public virtual void LateUpdate()
		{
		}

		public virtual void OnDisable()
		{
			// Focus is dropped only when it is on this component itself.
			if (hasFocus)
				UIView.SetFocus(null);
			Invalidate();
		}

		public virtual void OnDestroy()
		{
			// Leaves the parent's list, which renumbers the siblings, hands each render data back
			// through Release, and asks the view to redraw.
			if (m_Parent != null)
				m_Parent.RemoveUIComponent(this);
			for (int i = 0; i < m_RenderData.Count; i++)
				m_RenderData[i].Release();
			m_RenderData.Clear();
			UIView view = GetUIView();
			if (view != null)
				view.Invalidate();
		}

		#endregion

		#region Event raisers

		protected internal virtual void OnSizeChanged()
		{
			// The transform moves first because the pivot's offset depends on the size. The
			// children are then laid out against the new size, or marked pending while layout is
			// suspended. Every child transform is placed again because the corner they measure
			// from has moved. Last, this component's own margins are measured again.
			UpdateTransformPosition();
			Invalidate();
			if (isLayoutSuspended)
				m_LayoutPending = true;
			else
			{
				for (int i = 0; i < m_ChildComponents.Count; i++)
					m_ChildComponents[i].PerformLayout();
			}
			UpdateChildPositions();
			RecordMargins();
			if (eventSizeChanged != null)
				eventSizeChanged(this, m_Size);
		}

		protected internal virtual void OnPositionChanged()
		{
			// The children need no placement here, because their transforms are local to this one.
			// The margins are measured again so that the new distances are the ones kept.
			Invalidate();
			RecordMargins();
			if (eventPositionChanged != null)
				eventPositionChanged(this, m_RelativePosition);
		}

		protected internal virtual void OnVisibilityChanged()
		{
			if (eventVisibilityChanged != null)
				eventVisibilityChanged(this, isVisible);
		}

		protected internal virtual void OnIsEnabledChanged()
		{
			if (!isEnabled && containsFocus)
				UIView.SetFocus(null);
			Invalidate();
			if (eventIsEnabledChanged != null)
				eventIsEnabledChanged(this, isEnabled);
			for (int i = 0; i < m_ChildComponents.Count; i++)
			{
				// Recurses only into children whose own flag is set; a child switched off by
				// itself sees no change when its parent toggles.
				if (m_ChildComponents[i].m_IsEnabled)
					m_ChildComponents[i].OnIsEnabledChanged();
			}
		}

		protected internal virtual void OnZOrderChanged()
		{
			Invalidate();
			if (eventZOrderChanged != null)
				eventZOrderChanged(this, m_ZOrder);
		}

		protected internal virtual void OnAnchorChanged()
		{
			if (eventAnchorChanged != null)
				eventAnchorChanged(this, m_Anchor);
		}

		protected internal virtual void OnColorChanged()
		{
			Invalidate();
			if (eventColorChanged != null)
				eventColorChanged(this, m_Color);
		}

		protected internal virtual void OnDisabledColorChanged()
		{
			Invalidate();
		}

		protected internal virtual void OnComponentAdded(UIComponent child)
		{
			if (eventComponentAdded != null)
				eventComponentAdded(this, child);
		}

		protected internal virtual void OnComponentRemoved(UIComponent child)
		{
			if (eventComponentRemoved != null)
				eventComponentRemoved(this, child);
		}

		/// <summary>Keeps the pixel place and lets the view's layout pass re-anchor.</summary>
		protected internal virtual void OnResolutionChanged(Vector2 previousResolution, Vector2 currentResolution)
		{
			// For a top-level component the view's corner moves with the resolution, so the
			// transform is worked out again from the same pixels.
			UpdateTransformPosition();
			Invalidate();
		}

		protected internal virtual void OnLocalize()
		{
		}

		/// <summary>Localizes this component and its subtree.</summary>
		protected internal virtual void OnLocaleChanged()
		{
			OnLocalize();
			for (int i = 0; i < m_ChildComponents.Count; i++)
				m_ChildComponents[i].OnLocaleChanged();
		}

		/// <summary>Raises the event here; the caller bubbles it to the parent unless a handler used it.</summary>
		private void RaiseMouse(MouseEventHandler handler, string name, UIMouseEventParameter p)
		{
			Invoke(name, p);
			if (handler != null)
				handler(this, p);
		}

		protected internal virtual void OnMouseDown(UIMouseEventParameter p)
		{
			// Focus is taken only by the component the press started on, not by the parents the
			// event bubbles through.
			if (p.source == this && canFocus && !hasFocus)
				Focus();
			RaiseMouse(eventMouseDown, "OnMouseDown", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseDown(p);
		}

		protected internal virtual void OnMouseUp(UIMouseEventParameter p)
		{
			RaiseMouse(eventMouseUp, "OnMouseUp", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseUp(p);
		}

		protected internal virtual void OnClick(UIMouseEventParameter p)
		{
			RaiseMouse(eventClick, "OnClick", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnClick(p);
		}

		protected internal virtual void OnDoubleClick(UIMouseEventParameter p)
		{
			RaiseMouse(eventDoubleClick, "OnDoubleClick", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnDoubleClick(p);
		}

		protected internal virtual void OnDisabledClick(UIMouseEventParameter p)
		{
			RaiseMouse(eventDisabledClick, "OnDisabledClick", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnDisabledClick(p);
		}

		protected internal virtual void OnMouseMove(UIMouseEventParameter p)
		{
			RaiseMouse(eventMouseMove, "OnMouseMove", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseMove(p);
		}

		protected internal virtual void OnMouseHover(UIMouseEventParameter p)
		{
			RaiseMouse(eventMouseHover, "OnMouseHover", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseHover(p);
		}

		protected internal virtual void OnMouseWheel(UIMouseEventParameter p)
		{
			RaiseMouse(eventMouseWheel, "OnMouseWheel", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseWheel(p);
		}

		/// <summary>The wheel reaches the component under the mouse even while it is disabled.</summary>
		protected internal virtual void OnMouseWheelEvenIfInactive(UIMouseEventParameter p)
		{
			// Climbs to the nearest effectively enabled component, then runs the normal wheel
			// handling there, which may bubble further.
			if (isEnabled)
				OnMouseWheel(p);
			else if (m_Parent != null)
				m_Parent.OnMouseWheelEvenIfInactive(p);
		}

		protected internal virtual void OnMouseEnter(UIMouseEventParameter p)
		{
			// The hover flag is set on every component the event bubbles through while unused.
			m_IsMouseHovering = true;
			RaiseMouse(eventMouseEnter, "OnMouseEnter", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseEnter(p);
		}

		protected internal virtual void OnMouseLeave(UIMouseEventParameter p)
		{
			m_IsMouseHovering = false;
			RaiseMouse(eventMouseLeave, "OnMouseLeave", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnMouseLeave(p);
		}

		protected internal virtual void OnTooltipEnter(UIMouseEventParameter p)
		{
			// Tooltip events do not bubble to the parent.
			RaiseMouse(eventTooltipEnter, "OnTooltipEnter", p);
		}

		/// <summary>Comes after the hover delay: shows the tooltip box, under this component, with the tooltip.</summary>
		protected internal virtual void OnTooltipHover(UIMouseEventParameter p)
		{
			UIComponent box = tooltipBox;
			// The box is placed only while hidden, so a box already shown does not move. Example:
			// this component at absolute (100, 200), 30 high, with the box's parent at (0, 0),
			// puts the box at (100, 230); it is then brought to the front and clamped to the
			// screen before the text is set.
			if (box != null && !string.IsNullOrEmpty(tooltip) && !box.isVisible)
			{
				box.relativePosition = absolutePosition + new Vector3(0f, height) - (box.parent != null ? box.parent.absolutePosition : Vector3.zero);
				box.Show();
				box.BringToFront();
				box.ClampToScreen();
				RefreshTooltip();
			}
			RaiseMouse(eventTooltipHover, "OnTooltipHover", p);
		}

		protected internal virtual void OnTooltipLeave(UIMouseEventParameter p)
		{
			UIComponent box = tooltipBox;
			// A component without tooltip text leaves the box alone, even if another component
			// showed it.
			if (box != null && !string.IsNullOrEmpty(tooltip))
				box.Hide();
			RaiseMouse(eventTooltipLeave, "OnTooltipLeave", p);
		}

		private void RaiseKey(KeyPressHandler handler, string name, UIKeyEventParameter p)
		{
			Invoke(name, p);
			if (handler != null)
				handler(this, p);
		}

		protected internal virtual void OnKeyDown(UIKeyEventParameter p)
		{
			RaiseKey(eventKeyDown, "OnKeyDown", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnKeyDown(p);
		}

		protected internal virtual void OnKeyUp(UIKeyEventParameter p)
		{
			RaiseKey(eventKeyUp, "OnKeyUp", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnKeyUp(p);
		}

		protected internal virtual void OnKeyPress(UIKeyEventParameter p)
		{
			RaiseKey(eventKeyPress, "OnKeyPress", p);
			if (!p.used && m_Parent != null)
				m_Parent.OnKeyPress(p);
		}

		protected internal virtual void OnGotFocus(UIFocusEventParameter p)
		{
			// Handlers are skipped once the parameter is used, but the call still climbs to every
			// ancestor. Focus events make no reflection call.
			if (!p.used && eventGotFocus != null)
				eventGotFocus(this, p);
			if (m_Parent != null)
				m_Parent.OnGotFocus(p);
		}

		protected internal virtual void OnLostFocus(UIFocusEventParameter p)
		{
			if (!p.used && eventLostFocus != null)
				eventLostFocus(this, p);
			if (m_Parent != null)
				m_Parent.OnLostFocus(p);
		}

		protected internal virtual void OnEnterFocus(UIFocusEventParameter p)
		{
			// Not bubbled to the parent. The component is invalidated so that its render data is
			// rebuilt for the new focus state.
			Invalidate();
			if (eventEnterFocus != null)
				eventEnterFocus(this, p);
		}

		protected internal virtual void OnLeaveFocus(UIFocusEventParameter p)
		{
			Invalidate();
			if (eventLeaveFocus != null)
				eventLeaveFocus(this, p);
		}

		private void RaiseDrag(DragEventHandler handler, string name, UIDragEventParameter p, Action<UIComponent> bubble)
		{
			// Unlike mouse and key events, nothing runs on this component once the parameter is
			// used. The bubble delegate calls the same virtual method on the parent.
			if (!p.used)
			{
				Invoke(name, p);
				if (handler != null)
					handler(this, p);
			}
			if (!p.used && m_Parent != null)
				bubble(m_Parent);
		}

		protected internal virtual void OnDragStart(UIDragEventParameter p)
		{
			RaiseDrag(eventDragStart, "OnDragStart", p, c => c.OnDragStart(p));
		}

		protected internal virtual void OnDragEnd(UIDragEventParameter p)
		{
			RaiseDrag(eventDragEnd, "OnDragEnd", p, c => c.OnDragEnd(p));
		}

		protected internal virtual void OnDragDrop(UIDragEventParameter p)
		{
			RaiseDrag(eventDragDrop, "OnDragDrop", p, c => c.OnDragDrop(p));
		}

		protected internal virtual void OnDragEnter(UIDragEventParameter p)
		{
			RaiseDrag(eventDragEnter, "OnDragEnter", p, c => c.OnDragEnter(p));
		}

		protected internal virtual void OnDragLeave(UIDragEventParameter p)
		{
			RaiseDrag(eventDragLeave, "OnDragLeave", p, c => c.OnDragLeave(p));
		}

		protected internal virtual void OnDragOver(UIDragEventParameter p)
		{
			RaiseDrag(eventDragOver, "OnDragOver", p, c => c.OnDragOver(p));
		}

		#endregion

		public override string ToString()
		{
			return cachedName + " (" + GetType().Name + ")";
		}
	}
}
