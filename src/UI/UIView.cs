using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace ColossalFramework.UI
{
    /// <summary>
    /// The default view
    /// </summary>
    [RequireComponent (typeof(MeshFilter))]
    [RequireComponent (typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class UIView : MonoBehaviour
    {
        private static ForwardExceptionHandler sEventExceptionForwarded;
        public static event ForwardExceptionHandler eventExceptionForwarded {

            add {
                ForwardExceptionHandler previous;
                ForwardExceptionHandler current = sEventExceptionForwarded;
                // The field is swapped with compare-exchange and retried if another thread changed
                // it between the read and the swap. Concurrent subscriptions are never lost. The
                // render events below use the same loop.
                do {
                    previous = current;
                    ForwardExceptionHandler updated = (ForwardExceptionHandler) Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<ForwardExceptionHandler>(ref sEventExceptionForwarded, updated, previous);
                }
                while (current != previous);
            }
            remove {
                ForwardExceptionHandler previous;
                ForwardExceptionHandler current = sEventExceptionForwarded;
                do {
                    previous = current;
                    ForwardExceptionHandler updated = (ForwardExceptionHandler) Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<ForwardExceptionHandler>(ref sEventExceptionForwarded, updated, previous);
                }
                while (current != previous);
            }
        }
        /// <summary>
        /// Views are registered by uiTag. Dictionary.Add in Awake throws on a duplicate tag, so
        /// every live view needs a distinct tag.
        /// </summary>
        private static Dictionary<string, UIView> sUIViews = new Dictionary<string, UIView>();
        /// <summary>
        /// Tag for this view
        /// </summary>
        [SerializeField]
        protected string m_Tag = "";
        [NonSerialized]
        private Transform m_CachedTransform;
        /// <summary> Global scale multiplier </summary>
        [SerializeField]
        protected float m_Scale = 1f;
        [SerializeField]
        protected AudioClip m_DefaultClickSound;
        [SerializeField]
        protected AudioClip m_DefaultDisabledClickSound;
        /// <summary>
        /// Component managing dynamically loaded UI pieces
        /// </summary>
        [SerializeField]
        protected UIDynamicPanels m_PanelsLibrary;
        [SerializeField]
        protected UIComponent m_PanelsLibraryModalEffect;
        /// <summary>
        /// Fixed width
        /// </summary>
        [SerializeField]
        protected int m_FixedWidth = 800;
        /// <summary>
        /// Fixed height
        /// </summary>
        [SerializeField]
        protected int m_FixedHeight = 600;
        /// <summary>
        /// Offset of the UI centerpoint
        /// </summary>
        [SerializeField]
        protected Vector2 m_Offset;
        /// <summary>
        /// The default texture atlas
        /// </summary>
        [SerializeField]
        protected UITextureAtlas m_Atlas;
        /// <summary>
        /// The default dynamic font
        /// </summary>
        [SerializeField]
        protected UIFont m_Font;
        /// <summary>
        /// Stores whether pixel and percent sizing of components should be performed
        /// </summary>
        [SerializeField]
        protected bool m_PreserveSizes = true;
        /// <summary>
        /// The camera used for rendering this view
        /// </summary>
        [SerializeField]
        protected Camera m_UICamera;
        /// <summary>
        /// The MeshRenderer instance that will be configured to render this view
        /// </summary>
        [SerializeField]
        protected MeshRenderer m_MeshRenderer;
        /// <summary>
        /// The MeshFilter instance that will be configured to render this view
        /// </summary>
        [SerializeField]
        protected MeshFilter m_MeshFilter;
        /// <summary>
        /// Specifies whether normals should be generated or not
        /// </summary>
        [SerializeField]
        protected bool m_GenerateNormals;
        /// <summary>
        /// Stores whether this UIView should merge drawcalls containing the same material and texture
        /// </summary>
        [SerializeField]
        protected bool m_MergeMaterials;
        /// <summary>
        /// Tooltip component
        /// </summary>
        [SerializeField]
        protected UIComponent m_TooltipBox;
        /// <summary>
        /// Default tooltip anchor
        /// </summary>
        [SerializeField]
        protected UITooltipAnchor m_DefaultTooltipAnchor;
        /// <summary>
        /// Alternating array of meshes used to render
        /// </summary>
        [NonSerialized]
        private Mesh[] m_RenderMesh;
        /// <summary>
        /// Index of the mesh to currently use for rendering
        /// </summary>
        [NonSerialized]
        private int m_ActiveRenderMesh;
        /// <summary>
        /// Specifies whether this view needs to be redrawn
        /// </summary>
        [NonSerialized]
        private bool m_IsDirty = false;
        [NonSerialized]
        private bool m_AbortRendering;
        private int m_CachedChildCount;
        private Vector2 m_CachedScreenResolution;
        [NonSerialized]
        private Vector3[] m_Corners = new Vector3[4];
        [NonSerialized]
        private int m_RenderedComponentsCount;
        [NonSerialized]
        private int m_TotalTriangles;
        [NonSerialized]
        private int m_TotalDrawCalls;
        [NonSerialized]
        private int m_FramesRendered;
        [NonSerialized]
        private int m_DrawCallCount;

        /// <summary>
        /// A list of vertical offsets to use for ruler guides
        /// </summary>
        [HideInInspector]
        public List<float> horizontalRulers;

        /// <summary>
        /// A list of horizontal offsets to use for ruler guides
        /// </summary>
        [HideInInspector]
        public List<float> verticalRulers;

        private int m_SuspendCount;

        private bool m_ShuttingDown;

        [NonSerialized]
        private Stack<ClipRegion> m_ClipStack = new Stack<ClipRegion>();

        [NonSerialized]
        private PoolList<UIRenderData> m_DrawCallBuffers = PoolList<UIRenderData>.Obtain();

        [NonSerialized]
        private List<int> m_Submeshes = new List<int>();

        [NonSerialized]
        private UIRenderData m_MasterBuffer = new UIRenderData(4096);

        /// <summary>
        /// Focus, the cursor and the modal stack are static, so every view shares them.
        /// </summary>
        private static UIComponent m_ActiveComponent = null;
        private static CursorInfo m_ActiveCursor = null;
        private static Stack<ModalControlReference> m_ModalComponentsStack = new Stack<ModalControlReference>();
        private static Queue<Exception> sLastException = new Queue<Exception>(10);


        public static PlaySoundDelegate playSoundDelegate;
        /// <summary>
        /// The cached transform
        /// </summary>
        public Transform cachedTransform
        {
            get
            {
                if (m_CachedTransform == null)
                {
                    m_CachedTransform = base.transform;
                }
                return m_CachedTransform;
            }
        }

        /// <summary>
        /// Default audio clip to play when any control is clicked with the left button
        /// </summary>
        public AudioClip defaultClickSound
        {
            get
            {
                return m_DefaultClickSound;
            }
            set
            {
                m_DefaultClickSound = value;
            }
        }

        /// <summary>
        /// Default audio clip to play when a disabled control is clicked
        /// </summary>
        public AudioClip defaultDisabledClickSound
        {
            get
            {
                return m_DefaultDisabledClickSound;
            }
            set
            {
                m_DefaultDisabledClickSound = value;
            }
        }


        /// <summary>
        /// Delegate used for render callbacks
        /// </summary>
        /// <param name="manager">The UIView used for the rendering</param>
        public delegate void RenderCallback(UIView manager);

        private static RenderCallback sEventBeforeRender;
        private static RenderCallback sEventAfterRender;
        /// <summary>
        /// Event fired before every render cycle
        /// </summary>
        public static event RenderCallback eventBeforeRender
        {
            add
            {
                RenderCallback previous;
                RenderCallback current = sEventBeforeRender;
                do
                {
                    previous = current;
                    RenderCallback updated = (RenderCallback)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<RenderCallback>(ref sEventBeforeRender, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                RenderCallback previous;
                RenderCallback current = sEventBeforeRender;
                do
                {
                    previous = current;
                    RenderCallback updated = (RenderCallback)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<RenderCallback>(ref sEventBeforeRender, updated, previous);
                }
                while (current != previous);
            }
        }
        /// <summary>
        /// Event fired after each render cycle
        /// </summary>
        public static event RenderCallback eventAfterRender
        {
            add
            {
                RenderCallback previous;
                RenderCallback current = sEventAfterRender;
                do
                {
                    previous = current;
                    RenderCallback updated = (RenderCallback)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<RenderCallback>(ref sEventAfterRender, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                RenderCallback previous;
                RenderCallback current = sEventAfterRender;
                do
                {
                    previous = current;
                    RenderCallback updated = (RenderCallback)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<RenderCallback>(ref sEventAfterRender, updated, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Gets the control that currently has input focus
        /// </summary>
        /// <remarks>Do not set focus with this property - use SetFocus() instead</remarks>
        public static UIComponent activeComponent
        {
            get
            {
                return m_ActiveComponent;
            }
        }

        public static CursorInfo activeCursor
        {
            get
            {
                return m_ActiveCursor;
            }
            internal set
            {
                m_ActiveCursor = value;
            }
        }

        /// <summary>
        /// The string identifier for this view
        /// </summary>
        public string uiTag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag = value;
            }
        }

        /// <summary>
        /// Returns the number of components that needed to be rendered for the last frame
        /// </summary>
        public int renderedComponentsCount
        {
            get
            {
                return m_RenderedComponentsCount;
            }
        }

        /// <summary>
        /// How many draw calls were used to render this view in total
        /// </summary>
        public int totalDrawCalls
        {
            get
            {
                return m_TotalDrawCalls;
            }
        }

        /// <summary>
        /// How many polygons were rendered for this view in total
        /// </summary>
        public int totalTriangles
        {
            get
            { 
                return m_TotalTriangles;
            }
        }

        public int framesRendered
        {
            get
            {
                return m_FramesRendered;
            }
        }

        /// <summary>
        /// Gets or sets whether the output mesh will contain normals or not.
        /// 
        /// Setting this property will invalidate all components and cause a redraw.
        /// </summary>
        public bool generateNormals
        {
            get
            {
                return this.m_GenerateNormals;
            }
            set
            {
                if (value != m_GenerateNormals)
                {
                    // Both meshes and the pooled render data are dropped so that no buffer keeps
                    // normals from the old setting.
                    m_GenerateNormals = value;
                    // clear the meshes so that stale normals are not kept
                    if (m_RenderMesh != null)
                    {
                        m_RenderMesh[0].Clear();
                        m_RenderMesh[1].Clear();
                    }

                    // also, clear pooled render data
                    UIRenderData.FlushObjectPool();

                    // and invalidate all so that the render data is updated
                    InvalidateAllComponents();
                }
            }
        }

        public bool mergeMaterials
        {
            get
            {
                return this.m_MergeMaterials;
            }
            set
            {
                if (value != m_MergeMaterials)
                {
                    m_MergeMaterials = value;
                    InvalidateAllComponents();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default atlas to be used by components without a specified atlas.
        /// 
        /// Setting this property will invalidate all components and redraw
        /// </summary>
        public UITextureAtlas defaultAtlas
        {
            get
            {
                return m_Atlas;
            }
            set
            {
                if (!UITextureAtlas.Equals(value, m_Atlas))
                {
                    m_Atlas = value;
                    InvalidateAllComponents();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default UIFont used by the UIView
        /// 
        /// Setting this property will invalidate all components and redraw
        /// </summary>
        public UIFont defaultFont
        {
            get
            {
                return m_Font;
            }
            set
            {
                if (!object.Equals(value, m_Font))
                {
                    m_Font = value;
                    InvalidateAllComponents();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default tooltip anchor for all tooltips rendered in this view.
        /// 
        /// Setting this property does not invalidate or redraw anything
        /// </summary>
        public UITooltipAnchor defaultTooltipAnchor
        {
            get
            {
                return m_DefaultTooltipAnchor;
            }
            set
            {
                m_DefaultTooltipAnchor = value;
            }
        }

        public UIComponent defaultTooltipBox
        {
            get
            {
                return m_TooltipBox;
            }
            set
            {
                m_TooltipBox = value;
            }
        }

        public UIComponent panelsLibraryModalEffect
        {
            get
            {
                return m_PanelsLibraryModalEffect;
            }
            set
            {
                m_PanelsLibraryModalEffect = value;
            }
        }

        /// <summary>
        /// Gets or sets the UIDynamicPanels component to use for this view
        /// </summary>
        public UIDynamicPanels panelsLibrary
        {
            get
            {
                return m_PanelsLibrary;
            }
            set
            {
                // Library setup is tied to play mode: the old library is released and the new one
                // initialized.
                if (Application.isPlaying && m_PanelsLibrary != null)
                {
                    m_PanelsLibrary.Release();
                }

                m_PanelsLibrary = value;

                if (Application.isPlaying && m_PanelsLibrary != null)
                {
                    m_PanelsLibrary.Init(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the camera used to render this view.
        /// </summary>
        public Camera uiCamera
        {
            get
            {
                return m_UICamera;
            }
            set
            {
                if (!object.ReferenceEquals(m_UICamera, value))
                {
                    m_UICamera = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a multiplier to be applied to the final size of the UI (defaults to 1)
        /// </summary>
        public float scale
        {
            get
            {
                return m_Scale;
            }
            set
            {
                if (!Mathf.Approximately(value, m_Scale))
                {
                    m_Scale = value;
                    OnResolutionChanged();
                }
            }
        }

        /// <summary>
        /// Returns the scale to be applied to input coordinates
        /// </summary>
        public float inputScale
        {
            get
            {
                if (uiCamera == null) return 1f;

                if (!preserveSizes)
                {
                    // This is the same factor GetScreenResolution divides by: 1080 / 600 × 1 =
                    // 1.8. With preserveSizes, input is not rescaled.
                    return ((float)uiCamera.pixelHeight/(float)fixedHeight)*m_Scale;
                }

                return 1;
            }
        }

        /// <summary>
        /// Gets or sets the offset of the UI centerpoint. The offset is scaled to scale (unity) units.
        /// 
        /// Setting this property invalidates the entire view and forces a redraw on the next frame
        /// </summary>
        public Vector2 offset
        {
            get
            {
                return m_Offset;
            }
            set
            {
                if (!object.Equals(m_Offset, value))
                {
                    m_Offset = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the UI when rendered to scale unit resolution. (defaults to 800)
        /// 
        /// To maintain aspect ratio, the UI's height may be larger than the set value.
        /// </summary>
        public int fixedWidth
        {
            get
            {
                return m_FixedWidth;
            }
            set
            {
                if (value != m_FixedWidth)
                {
                    // Both fixed sizes are clamped to at least 2.
                    m_FixedWidth = Mathf.Max(value, 2);
                    OnResolutionChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the UI when rendered to scale unit resolution. (defaults to 600)
        /// </summary>
        public int fixedHeight
        {
            get
            {
                return m_FixedHeight;
            }
            set
            {
                if (value != m_FixedHeight)
                {
                    var old = m_FixedHeight;
                    m_FixedHeight = Mathf.Max(value, 2);
                    // The old and new heights go on to the resize, so components scale by their
                    // ratio.
                    OnResolutionChanged(old, m_FixedHeight);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the absolute sizes of pixel and percentage sized controls should be preserved
        /// </summary>
        public bool preserveSizes
        {
            get
            {
                return m_PreserveSizes;
            }
            set
            {
                if (value != m_PreserveSizes)
                {
                    m_PreserveSizes = value;
                    OnResolutionChanged();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Ping-pong rendering between meshes to avoid nasty rendering issues
        /// </summary>
        private Mesh renderMesh
        {
            get
            {
                // Every read of this property flips the index before returning, so two reads in
                // one render would hand back both meshes. Render reads it exactly once, and each
                // frame alternates 0 → 1 → 0. The index starts at 0, so the first frame gets mesh
                // 1.
                m_ActiveRenderMesh = (m_ActiveRenderMesh == 1 ? 0 : 1);
                return m_RenderMesh[m_ActiveRenderMesh];
            }
        }

        /// <summary>
        /// Returns the UIView dynamic panel library of the first UIView found
        /// </summary>
        public static UIDynamicPanels library
        {
            get
            {
                var view = GetAView();
                if (view != null)
                {
                    return view.panelsLibrary;
                }

                return null;
            }
        }

        internal void AbortRender()
        {
            m_AbortRendering = true;
        }

        /// <summary>
        /// Checks to see if the given control has input focus
        /// </summary>
        /// <param name="component">The control to test</param>
        /// <returns>True if the control has input focus, false otherwise</returns>
        public static bool HasFocus(UIComponent component)
        {
            if (component == null) return false;
            return m_ActiveComponent == component;
        }

        /// <summary>
        /// Checks if the specified component is the same or an ansestor of the component that has input focus
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static bool ContainsFocus(UIComponent component)
        {
            // Two nulls compare equal here, so ContainsFocus(null) is true when nothing has focus.
            if (m_ActiveComponent == component)
            {
                return true;
            }

            if (m_ActiveComponent == null || component == null)
            {
                return false;
            }

            return m_ActiveComponent.transform.IsChildOf(component.transform);
        }

        /// <summary>
        /// Returns true if there is a control in modal input state (aka on top of the modal stack)
        /// </summary>
        /// <returns></returns>
        public static bool HasModalInput()
        {
            return m_ModalComponentsStack.Count > 0;
        }

        /// <summary>
        /// Returns the number of controls that have modal input
        /// </summary>
        /// <returns></returns>
        public static int ModalInputCount()
        {
            return m_ModalComponentsStack.Count;
        }

        public static UIComponent GetModalComponent()
        {
            if (m_ModalComponentsStack.Count <= 0)
            {
                return null;
            }

            return m_ModalComponentsStack.Peek().component;
        }

        public static void PushModal(UIComponent component)
        {
            if (component == null)
            {
                throw new NullReferenceException("Cannot call PushModal() with a null reference");
            }

            m_ModalComponentsStack.Push(new ModalControlReference
                                            {
                                                component = component
                                            });
        }

        public static void PushModal(UIComponent component, ModalPoppedCallback callback)
        {
            if (component == null)
            {
                throw new NullReferenceException("Cannot call PushModal() with a null reference");
            }

            m_ModalComponentsStack.Push(new ModalControlReference
                                            {
                                                component = component,
                                                callback = callback
                                            });
        }

        /// <summary>
        /// Pushes the given control to the modal control stack
        /// </summary>
        /// <param name="component">The component to push</param>
        /// <param name="callback">The callback to fire. The value of result will be undefined</param>
        public static void PushModal(UIComponent component, ModalPoppedReturnCallback callback)
        {
            if (component == null)
            {
                throw new NullReferenceException("Cannot call PushModal() with a null reference");
            }

            m_ModalComponentsStack.Push(new ModalControlReference
                                            {
                                                component = component,
                                                resultCallback = callback
                                            });
        }

        /// <summary>
        /// Releases modal input of the control at the top of the modal stack or throws an exception if the modal stack is empty
        /// </summary>
        public static void PopModal()
        {
            if (m_ModalComponentsStack.Count == 0)
            {
                throw new InvalidOperationException("Modal stack is empty");
            }

            // The entry is popped before its callback runs, so the callback sees the stack without
            // it.
            var modal = m_ModalComponentsStack.Pop();
            // Callbacks are skipped when the component is already null or destroyed.
            if (modal.component != null)
            {
                // The plain callback wins. A result callback alone is called with -1. Exceptions
                // from either propagate to the caller.
                if (modal.callback != null)
                {
                    modal.callback(modal.component);
                }
                else if (modal.resultCallback != null)
                {
                    modal.resultCallback(modal.component, -1);
                }
            }

            // The new top entry takes focus.
            if (m_ModalComponentsStack.Count > 0)
            {
                UIComponent component = m_ModalComponentsStack.Peek().component;
                component.Focus();
            }
        }

        /// <summary>
        /// Releases modal input of the control at the top of the modal stack or throws an exception if the modal stack is empty
        /// </summary>
        public static void PopModal(int ret)
        {
            if (m_ModalComponentsStack.Count == 0)
            {
                throw new InvalidOperationException("Modal stack is empty");
            }

            var reference = m_ModalComponentsStack.Pop();
            if (reference.component != null)
            {
                try
                {
                    // Here the result callback wins and receives ret. Callback exceptions are
                    // logged, so the pop and the refocus still happen.
                    if (reference.resultCallback != null)
                    {
                        reference.resultCallback(reference.component, ret);
                    }
                    else if (reference.callback != null)
                    {
                        reference.callback(reference.component);
                    }
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (m_ModalComponentsStack.Count > 0)
            {
                UIComponent component = m_ModalComponentsStack.Peek().component;
                component.Focus();
            }
        }

        /// <summary>
        /// Releases modal input on all components in the stack.
        /// </summary>
        public static void PopAllModal()
        {
            // The loop runs until the stack is empty, so entries pushed by callbacks are popped
            // too.
            while (m_ModalComponentsStack.Count > 0)
            {
                PopModal();
            }
        }

        /// <summary>
        /// Releases modal input on all components in the stack, passing the given result.
        /// </summary>
        public static void PopAllModal(int ret)
        {
            while (m_ModalComponentsStack.Count > 0)
            {
                PopModal(ret);
            }
        }

        /// <summary> See Unity docs </summary>
        public virtual void Awake()
        {
            LocaleManager.Ensure();

            // add ourselves to the collection of UIViews
            sUIViews.Add(uiTag, this);

            // flush all pooled objects
            UIRenderData.FlushObjectPool();

            if (Application.isPlaying)
            {
                if (m_PanelsLibrary != null)
                {
                    m_PanelsLibrary.Init(this);
                }

                if (m_PanelsLibraryModalEffect != null)
                {
                    m_PanelsLibraryModalEffect.Hide();
                }
            }
        }

        /// <summary>
        /// Should only be called from the LocaleManager eventUIComponentLocaleChanged event
        /// </summary>
        public void OnLocaleChanged()
        {
            // Only top-level components are notified here.
            using (var tlcs = GetTopLevelComponents())
            {
                foreach (var tlc in tlcs)
                {
                    tlc.OnLocaleChanged();
                }
            }
        }

        /// <summary> See Unity docs </summary>
        public virtual void Start()
        {
            m_FramesRendered = 0;

            InvalidateAllComponents();

            if (m_MeshRenderer != null)
            {
                m_MeshRenderer.enabled = true;
            }

            using (var tlcs = GetTopLevelComponents())
            {
                foreach (var c in tlcs)
                {
                    c.InitializeParentVisibilityCache(initializeState: true);
                }
            }

            // From here on, components added through AddUIComponent or AttachUIComponent set up
            // their own visibility cache.
            m_VisibilityCacheInitialized = true;
        }

        /// <summary> See Unity docs </summary>
        public virtual void OnEnable()
        {
            LocaleManager.eventUIComponentLocaleChanged += OnLocaleChanged;

            m_FramesRendered = 0;
            m_TotalDrawCalls = 0;
            m_TotalTriangles = 0;

            if (m_UICamera != null)
            {
                m_UICamera.enabled = true;
            }

            if (m_MeshRenderer != null)
            {
                m_MeshRenderer.enabled = true;
            }

            // Resolution or orientation may have changed while the view was disabled.
            if (Application.isPlaying)
            {
                // Handle possible change to resolution and/or orientation
                OnResolutionChanged();
            }
        }

        ///  See Unity docs 
        public virtual void Update()
        {
            // Only the oldest forwarded exception is shown. HandleException returns early while
            // the exception panel is the top modal, so this call repeats each frame but opens the
            // panel once. The next queued exception shows after OnExceptionClosed removes the
            // current one.
            if (sLastException.Count > 0)
            {
                HandleException(null, sLastException.Peek());
            }

            // Initialization is lazy and happens on the first Update that finds no meshes.
            bool initialized = m_RenderMesh != null && m_RenderMesh.Length > 0;
            if (!initialized)
            {
                Initialize();

                // In edit mode, the following needs to be updated in order to see the effect of changes to the UIView
                if (Application.isEditor && !Application.isPlaying)
                {
                    Render();
                }
            }

            // A change in the number of children redraws the whole view.
            if (m_CachedChildCount != transform.childCount)
            {
                // If a child component gets moved in this control's list, the entire screen needs to be redrawn
                m_CachedChildCount = transform.childCount;
                Invalidate();
            }

            var resolution = GetScreenResolution();
            // The resolution is compared with epsilon on the squared difference, so any pixel
            // change triggers the resize path.
            if ((resolution - m_CachedScreenResolution).sqrMagnitude > float.Epsilon)
            {
                OnResolutionChanged(m_CachedScreenResolution, resolution);
                m_CachedScreenResolution = resolution;
            }
        }

        /// <summary> See Unity docs </summary>
        public virtual void LateUpdate()
        {
            if (!Application.isPlaying)
            {
                using (var list = GetTopLevelComponents())
                {
                    UpdateRenderOrder(list);
                }
            }

            UIFontManager.RebuildDynamicFonts();

            // While rendering is suspended the dirty flag is kept, so the frame renders once the
            // count returns to zero.
            if (m_IsDirty && (m_SuspendCount <= 0))
            {
                // Rendering might fails in the first frame, OnGUI event handlers can't be called at this point
                // so we wait until the second frame here
                if (!Application.isPlaying || m_FramesRendered > 1)
                {
                    m_IsDirty = false;
                    m_AbortRendering = false;
                    Render();
                }
            }

            m_FramesRendered++;
        }

        /// <summary> See Unity docs </summary>
        public virtual void OnDisable()
        {
            LocaleManager.eventUIComponentLocaleChanged -= OnLocaleChanged;

            if (m_UICamera != null)
            {
                m_UICamera.enabled = false;
            }

            if (m_MeshRenderer != null)
            {
                m_MeshRenderer.enabled = false;
            }

            ResetDrawCalls();
        }

        public bool isShuttingDown
        {
            get
            {
                return m_ShuttingDown;
            }
        }

        /// <summary>
        /// Marks the view as shutting down when the application exits.
        /// </summary>
        public void OnApplicationQuit()
        {
            m_ShuttingDown = true;
        }

        /// <summary> See Unity docs </summary>
        public virtual void OnDestroy()
        {
            LocaleManager.eventUIComponentLocaleChanged -= OnLocaleChanged;

            // empty modal stack to prevent strong ref on GameObjects
            m_ModalComponentsStack.Clear();

            if (Application.isPlaying && m_PanelsLibrary != null)
            {
                m_PanelsLibrary.Release();
            }

            // Removal uses the current uiTag, so the tag must still be the one the view was
            // registered with in Awake.
            sUIViews.Remove(uiTag);
            // Material copies are shared by all views and are destroyed only when the last view
            // goes away.
            if (sUIViews.Count == 0)
            {
                MaterialCache.Clear();
            }

            if (m_MeshFilter != null)
            {
                m_MeshFilter.sharedMesh = null;
            }

            if (m_RenderMesh != null && m_RenderMesh.Length > 0)
            {
                // Both ping-pong meshes were created here with DontSave, so they are destroyed
                // explicitly.
                DestroyImmediate(m_RenderMesh[0]);
                DestroyImmediate(m_RenderMesh[1]);
            }
            m_RenderMesh = null;
        }

        /// <summary>
        /// Finds a UIComponent by name
        /// </summary>
        /// <param name="searchName">Name of the component to find. Search name is case sensitive.</param>
        /// <returns>A reference to a UIComponent or null if no match was found</returns>
        public UIComponent FindUIComponent(string searchName)
        {
            using (var tlcs = GetTopLevelComponents())
            {
                // Top-level names are checked before any subtree is searched, so a top-level match
                // wins over a deeper one with the same name.
                for (int i = 0; i < tlcs.Count; ++i)
                {
                    UIComponent test = tlcs[i];
                    if (test.cachedName == searchName)
                    {
                        return test;
                    }
                }

                for (int i = 0; i < tlcs.Count; ++i)
                {
                    UIComponent found = tlcs[i].Find(searchName);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a UIComponent by name and type
        /// </summary>
        /// <param name="searchName">Name of the component to find. Search name is case sensitive.</param>
        /// <param name="type">The type of the component to find</param>
        /// <returns>A reference to a UIComponent or null if no match was found</returns>
        public UIComponent FindUIComponent(string searchName, System.Type type)
        {
            using (var tlcs = GetTopLevelComponents())
            {
                for (int i = 0; i < tlcs.Count; ++i)
                {
                    UIComponent test = tlcs[i];
                    // The type must match exactly; subclasses of the type are not found at the top
                    // level.
                    if (test.cachedName == searchName && type == test.GetType())
                    {
                        return test;
                    }
                }

                for (int i = 0; i < tlcs.Count; ++i)
                {
                    var found = tlcs[i].Find(searchName, type);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a UIComponent by name and type and returns a typed reference.
        /// </summary>
        /// <typeparam name="T">The return type of the component</typeparam>
        /// <param name="searchName">Name of the component to find. Search name is case sensitive.</param>
        /// <returns>A reference of type T to the component, or a null reference if component is found or if the component is not of the specified type.</returns>
        public T FindUIComponent<T>(string searchName) where T : UIComponent
        {
            return FindUIComponent(searchName, typeof(T)) as T;
        }

        #region Suspend / Resume

        /// <summary>
        /// Suspends rendering until ResumeRendering is called.
        /// After calling this method components properties can be changed without causing invalidation of
        /// render data or layout. When ResumeRendering method is called the view is invalidated automatically.
        /// For ex. in order to move a UIPanel from one parent to another SuspendRendering can improve performance
        /// by not invalidating the original parent and the target parent after physicaly relocating the object,
        /// as they will both be invalidated when calling ResumeRendering.
        /// Suspending and resuming can be nested and consecutive and the view will be invalidated only if
        /// as necessary and only after a number of ResumeRenderingCalls are matched to SuspendRendering calls and reaching 0.
        /// </summary>
        public void SuspendRendering()
        {
            m_SuspendCount++;
        }

        /// <summary>
        /// Resumes rendering. If all calls to SuspendRendering are matched by calls to this method then an
        /// attempt to update rendering will be made within the next update cycle.
        /// </summary>
        public void ResumeRendering()
        {
            // An unmatched ResumeRendering is ignored. Only the call that brings the count to zero
            // invalidates.
            if( m_SuspendCount == 0 )
            {
                return;
            }

            if (--m_SuspendCount == 0)
            {
                Invalidate();
            }
        }

        #endregion

        /// <summary>
        /// Returns a list of UIComponents at the specified ray coordinates (if any) ordered from front to back
        /// and includes the raycast hit information for each component
        /// </summary>
        /// <param name="ray">The ray to test for</param>
        /// <returns>The list of components that are under the ray, or a null pointer if no component matches. The returned list comes from a pool so Release() should be called when no longer needed.</returns>
        public PoolList<UIHitInfo> RaycastAll(Ray ray)
        {
            // The list comes from a pool; the caller must Release it.
            var results = PoolList<UIHitInfo>.Obtain();

            using (var list = GetTopLevelComponents())
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    UIComponent top = list[i];
                    top.Raycast(ray, results);
                }
            }

            return results;
        }

        private bool IsEmptyBuffer(UIRenderData buffer)
        {
            return buffer.vertices.Count == 0;
        }

        private PoolList<UIComponent> GetTopLevelComponents()
        {
            int childCount = transform.childCount;
            // The list comes from a pool and is sorted. Callers must dispose it, which every
            // caller here does with using. Children without a UIComponent are left out.
            var list = PoolList<UIComponent>.Obtain(childCount);

            for (int i = 0; i < childCount; ++i)
            {
                UIComponent comp = transform.GetChild(i).GetComponent<UIComponent>();
                if (comp != null)
                {
                    list.Add(comp);
                }
            }

            list.Sort();

            return list;
        }

        /// <summary>
        /// Updates the renderOrder property of all components
        /// </summary>
        /// <param name="list">The top level list to process</param>
        private void UpdateRenderOrder(PoolList<UIComponent> list)
        {
            int order = 0;

            for (int i = 0; i < list.Count; ++i)
            {
                UIComponent topLevel = list[i];

                if (topLevel.parent == null)
                {
                    topLevel.SetRenderOrder(ref order);
                }
            }
        }

        /// <summary>
        /// Sets the render order of the specified component and increments the order value for all components behind it
        /// </summary>
        public void BringToFront(UIComponent component)
        {
            // Z order applies to top-level components, so a nested component is replaced by its
            // root container.
            if (component.parent != null)
            {
                component = component.GetRootContainer();
            }

            using (var list = GetTopLevelComponents())
            {
                int zOrder = 0;

                bool putModalOnTop = panelsLibraryModalEffect != null && component == GetModalComponent();
                for (int i = 0; i < list.Count; ++i)
                {
                    UIComponent c = list[i];
                    if (c != component || c != panelsLibraryModalEffect)
                    {
                        c.zOrder = zOrder++;
                    }
                }

                // When the component is the top modal, the modal effect is placed directly beneath
                // it.
                if (putModalOnTop)
                {
                    panelsLibraryModalEffect.zOrder = zOrder++;
                }

                component.zOrder = zOrder;

                Invalidate();
            }
        }

        /// <summary>
        /// Sets the render order of the specified component to the lowest in the list
        /// </summary>
        public void SendToBack(UIComponent component)
        {
            if (component.parent != null) component = component.GetRootContainer();

            using (var list = GetTopLevelComponents())
            {

                // Siblings get 1..n in their current sorted order, leaving 0 for the component.
                int order = 1; // Set to 1 and then assign self to 0
                for (int i = 0; i < list.Count; ++i)
                {
                    UIComponent sibling = list[i];
                    if (sibling != component)
                    {
                        sibling.zOrder = order++;
                    }
                }
                component.zOrder = 0;
                Invalidate();
            }
        }

        /// <summary>
        /// Moves the specified component forward one step in the Z order
        /// </summary>
        public void MoveForward(UIComponent component)
        {
            throw new System.NotImplementedException("MoveForward is not implemented yet for top level containers");
        }

        /// <summary>
        /// Moves the specified component backward one step in the Z order
        /// </summary>
        public void MoveBackward(UIComponent component)
        {
            throw new System.NotImplementedException("MoveBackward is not implemented yet for top level containers");
        }

        /// <summary>
        /// Invalidate all components
        /// </summary>
        private void InvalidateAllComponents()
        {
            foreach (UIComponent component in base.GetComponentsInChildren<UIComponent>())
            {
                component.Invalidate();
            }

            using (var list = GetTopLevelComponents())
            {
                UpdateRenderOrder(list);
            }
        }

        /// <summary>
        /// Changes which component has input focus
        /// </summary>
        public static void SetFocus(UIComponent component)
        {
            if (m_ActiveComponent == component)
            {
                return;
            }

            UIComponent oldFocus = m_ActiveComponent;

            // The new focus is stored before any event fires, so handlers already see it as
            // active.
            m_ActiveComponent = component;

            var e = new UIFocusEventParameter(component, oldFocus);

            var prevFocusChain = PoolList<UIComponent>.Obtain();
            if (oldFocus != null)
            {
                for (var next = oldFocus; next != null; next = next.parent)
                {
                    prevFocusChain.Add(next);
                }
            }

            var newFocusChain = PoolList<UIComponent>.Obtain();
            if(component != null)
            {
                for (var next = component; next != null; next = next.parent)
                {
                    newFocusChain.Add(next);
                }
            }

            if (oldFocus != null)
            {
                // Only components in the old chain that are not in the new chain leave focus, and
                // only new-chain components that were not in the old chain enter it. Example:
                // moving from A/B/C to A/B/D leaves C and enters D, while A and B get neither
                // event.
                prevFocusChain.ForEach(c => { if (!newFocusChain.Contains(c)) { c.OnLeaveFocus(e); } });
                oldFocus.OnLostFocus(e); // this has to be called first so that gotFocus event handlers can call modal methods without stopping propagation
            }

            if (component != null)
            {
                newFocusChain.ForEach(c => { if (!prevFocusChain.Contains(c)) { c.OnEnterFocus(e); } });
                component.OnGotFocus(e);
            }

            newFocusChain.Release();
            prevFocusChain.Release();
        }

        private void SetHideFlags()
        {
            if (m_MeshFilter != null)
            {
                m_MeshFilter.hideFlags = HideFlags.HideInInspector;
            }

            if (m_MeshRenderer != null)
            {
                m_MeshRenderer.hideFlags = HideFlags.HideInInspector;
            }
        }

        private void Initialize()
        {
            if (Camera.main != null)
            {
                // Event masks are cleared on the main camera and the UI camera.
                Camera.main.eventMask = 0;
            }

            if (m_UICamera == null)
            {
                m_UICamera = GetComponent<Camera>();
            }

            // The UI camera renders only the view's own layer. Example: layer 5 gives mask 32.
            m_UICamera.cullingMask = 1 << this.gameObject.layer;
            m_UICamera.eventMask = 0;

            if (m_MeshFilter == null)
            {
                m_MeshFilter = GetComponent<MeshFilter>();
            }

            if (m_MeshRenderer == null)
            {
                m_MeshRenderer = GetComponent<MeshRenderer>();
            }

            if (m_RenderMesh == null || m_RenderMesh.Length == 0)
            {
                m_RenderMesh = new Mesh[2];
                for (int i = 0; i < 2; ++i)
                {
                    m_RenderMesh[i] = new Mesh();
                    m_RenderMesh[i].name = "UIRenderMesh" + i;
                    // The meshes are created at runtime and are never saved with the scene.
                    // MarkDynamic suits their rewrite on every render.
                    m_RenderMesh[i].hideFlags = HideFlags.DontSave;
                    m_RenderMesh[i].MarkDynamic();
                }
            }

            SetHideFlags();
        }

        /// <summary>
        /// Play mode compares fixedHeight with the camera height. Edit mode passes fixedHeight
        /// twice.
        /// </summary>
        private void OnResolutionChanged()
        {
            // Old and new sizes are equal unless the camera's pixel height differs from
            // fixedHeight. In edit mode they are always equal.
            int currentSize = (Application.isPlaying) ? m_UICamera.pixelHeight : fixedHeight;
            OnResolutionChanged(fixedHeight, currentSize);
        }

        /// <summary>
        /// Invoked when the screen or camera resolution changes. This causes the aspect ratio to be updated and the dimensions of this UIView to change to fit the screen
        /// </summary>
        private void OnResolutionChanged(int oldSize, int currentSize)
        {
            float aspect = m_UICamera.aspect;
            // Widths come from the heights and the camera aspect. Example: 1080 × 16/9 = 1920.
            var oldWidth = oldSize * aspect;
            var newWidth = currentSize * aspect;
            var oldSizeVector = new Vector2(oldWidth, oldSize);
            var sizeVector = new Vector2(newWidth, currentSize);

            OnResolutionChanged(oldSizeVector, sizeVector);
        }

        private int RenderSortFunc(UIComponent lhs, UIComponent rhs)
        {
            return lhs.renderOrder.CompareTo(rhs.renderOrder);
        }

        private void OnResolutionChanged(Vector2 oldSize, Vector2 currentSize)
        {
            m_CachedScreenResolution = currentSize;

            UIUtils.NeedHalfPixelOffset(preserveSizes, true);

            float aspect = m_UICamera.aspect;
            // The incoming x values are ignored; both widths are recomputed from the heights and
            // the camera aspect.
            var oldWidth = oldSize.y * aspect;
            var newWidth = currentSize.y * aspect;
            var oldSizeVector = new Vector2(oldWidth, oldSize.y);
            var sizeVector = new Vector2(newWidth, currentSize.y);

            UIComponent[] components = base.GetComponentsInChildren<UIComponent>();
            // Components are visited in render order. Top-level ones are made pixel perfect just
            // before their own resize.
            Array.Sort(components, RenderSortFunc);

            for (int i = 0; i < components.Length; i++)
            {
                if (preserveSizes && components[i].parent == null)
                {
                    components[i].MakePixelPerfect();
                }

                components[i].OnResolutionChanged(oldSizeVector, sizeVector);
            }

            // Perform a layout pass after all components have had their sizes updated
            // This is necessary in order to trigger functions like UIPanel.FitChildrenVertically
            for (int i = 0; i < components.Length; i++)
            {
                components[i].PerformLayout();
            }

            // NOTE: Invalidate() is not being called here because that is something the component class
            // itself should handle if it needs to be redrawn
            // By just sitting back and waiting for someone to call Invalidate() some redundant
            // redraws are avoided
        }

        /// <summary>
        /// Causes this view to be re-rendered before the next frame is drawn
        /// </summary>
        public void Invalidate()
        {
            // Camera and resolution settings are refreshed only when the view turns dirty, not on
            // every repeated call.
            if (m_IsDirty)
            {
                return;
            }

            m_IsDirty = true;
            UpdateRenderSettings();
        }

        #region Rendering

        private void UpdateRenderCamera(Camera camera)
        {
            if (Application.isPlaying && camera.targetTexture != null)
            {
                camera.clearFlags = CameraClearFlags.Color;
                camera.backgroundColor = Color.clear;
            }
            else
            {
                camera.clearFlags = CameraClearFlags.Depth;
            }

            Vector3 offsetCenterPoint = (Application.isPlaying ? (-((Vector3)offset * PixelsToUnits())) : Vector3.zero);
            bool orthographic = camera.orthographic;

            // adjust near and far clip planes
            if (orthographic)
            {
                // The clip range is only widened, to at least [-1, 1], so the view's geometry
                // around z = 0 stays inside it.
                camera.nearClipPlane = Mathf.Min(camera.nearClipPlane, -1f);
                camera.farClipPlane = Mathf.Max(camera.farClipPlane, 1f);
            }
            else
            {
                // Get the distance that will be needed in order to fill the screen with the camera
                var fov = camera.fieldOfView * Mathf.Deg2Rad;
                Vector3[] corners = GetCorners();
                // Corners 0 and 3 are top-left and bottom-left, so this is the view's height in
                // world units. That height pairs with the camera's vertical field of view.
                float height = Vector3.Distance(corners[3], corners[0]);
                // This is the distance at which that height fills the view. Example: a height of 2
                // units at 60° gives 2 / (2·tan 30°) ≈ 1.732.
                float distance = height / (2f * Mathf.Tan(fov / 2f));

                // Move the camera back
                Vector3 cameraOffset = transform.TransformDirection(Vector3.back) * distance;

                // The far plane is only ever pushed out, to twice the camera distance. A larger
                // existing value is kept.
                camera.farClipPlane = Mathf.Max(distance * 2f, camera.farClipPlane);

                offsetCenterPoint += cameraOffset;
            }

            // If the screen height is odd, the camera needs to be shifted by half a pixel for all even sized controls
            if (Application.isPlaying && UIUtils.NeedHalfPixelOffset(preserveSizes, false))
            {
                float screenHeight = camera.pixelHeight;
                // Like the vertex snapping, this reduces to 2 / fixedHeight. The camera moves half
                // of that to the right and half of that down.
                float pixelSizeAdjustment = 2f / screenHeight * (screenHeight / fixedHeight);
                Vector3 pixelOffset = new Vector3(pixelSizeAdjustment * 0.5f, pixelSizeAdjustment * -0.5f, 0);

                offsetCenterPoint += pixelOffset;
            }

            // The position is written only when it moved by more than epsilon, to avoid needless
            // transform changes. The flag is cleared after the check either way.
            if ((camera.transform.localPosition - offsetCenterPoint).sqrMagnitude > float.Epsilon)
            {
                camera.transform.localPosition = offsetCenterPoint;
            }

            camera.transform.hasChanged = false;
        }

        private void UpdateRenderSettings()
        {
            if (uiCamera == null) return;

            var res = GetScreenResolution();
            // When the resolution moved, OnResolutionChanged runs and Invalidate is called. If the
            // view was not yet dirty, that nested Invalidate comes back here with the resolution
            // now cached and updates the camera. If it was already dirty, the camera waits for
            // Render to call this method again.
            if ((res - m_CachedScreenResolution).sqrMagnitude > float.Epsilon)
            {
                OnResolutionChanged(m_CachedScreenResolution, res);
                m_CachedScreenResolution = res;
                Invalidate();
                return;
            }

            UpdateRenderCamera(uiCamera);

            if (base.transform.hasChanged)
            {
                Vector3 localScale = base.transform.localScale;
                // The view's scale is forced to be uniform and positive, using x for all three
                // axes with a minimum of 0.001. Example: (2, 1, 1) becomes (2, 2, 2), and (0, 0,
                // 0) becomes (0.001, 0.001, 0.001).
                bool adjustScale = (localScale.x < float.Epsilon) || !Mathf.Approximately(localScale.x, localScale.y) || !Mathf.Approximately(localScale.x, localScale.z);
                if (adjustScale)
                {
                    localScale.y = localScale.z = localScale.x = Mathf.Max(localScale.x, 0.001f);
                    base.transform.localScale = localScale;
                }
            }

            if (m_PreserveSizes && Application.isPlaying)
            {
                var cam = uiCamera;
                // The orthographic size is pixel height over fixedHeight. Example: 1080 / 600 =
                // 1.8, so one UI unit stays one screen pixel.
                var sizeFactor = (float)cam.pixelHeight / fixedHeight;
                uiCamera.orthographicSize = sizeFactor;
                uiCamera.fieldOfView = 60 * sizeFactor; // This makes the clip planes properly aligned. Not really used for anything.
            }
            else
            {
                uiCamera.orthographicSize = 1f;
                uiCamera.fieldOfView = 60f;
            }

            uiCamera.transparencySortMode = TransparencySortMode.Orthographic;

            // A zero cached resolution falls back to the fixed size.
            if (m_CachedScreenResolution.sqrMagnitude <= float.Epsilon)
            {
                // This is a very unlikely scenario, but if by some chance it does
                // happen to fallback on the values of fixedWidth and fixedHeight.
                m_CachedScreenResolution = new Vector2(this.fixedWidth, this.fixedHeight);
            }

            transform.hasChanged = false;
        }


        /// <summary>
        /// Translates a Vector3, given a specific camera, to view coordinates
        /// </summary>
        /// <param name="cam">The camera Vector3 is relative to</param>
        /// <param name="worldPoint">The world Vector3 to translate</param>
        /// <returns>a Vector2 representation of a Vector3 in screen space</returns>
        public Vector2 WorldPointToGUI(Camera cam, Vector3 worldPoint)
        {
            if (cam != null)
            {
                var guiResolution = GetScreenResolution();

                var pos = cam.WorldToScreenPoint(worldPoint);
                // The point is rescaled from the UI camera's pixels to UI resolution. Example: x
                // 960 on a 1920-pixel camera with a 1067-wide UI gives about 533.5.
                pos.x = guiResolution.x * (pos.x / uiCamera.pixelWidth);
                pos.y = guiResolution.y * (pos.y / uiCamera.pixelHeight);
                return ScreenPointToGUI(pos);
            }

            return Vector2.zero;
        }

        /// <summary>
        /// Translates a Vector2 given as a screen position into a Vector2 on a UIView whose resolution is described by GetScreenResolution()
        /// </summary>
        /// <param name="position">The Vector2 position of the mouse</param>
        /// <returns></returns>
        public Vector2 ScreenPointToGUI(Vector2 position)
        {
            // Screen y grows upward and UI y grows downward. Example: y 100 with a height of 600
            // gives 500.
            position.y = GetScreenResolution().y - position.y;
            return position;
        }

        /// <summary>
        /// Returns the number of screen pixels per unit given a UI screen size of height 2
        /// </summary>
        /// <returns>Returns the number of screen pixels to a unit at a unit distance from the camera</returns>
        public float PixelsToUnits()
        {
            // World units per UI pixel for a view that is 2 units tall. Example: fixedHeight 600
            // and scale 1 give about 0.00333.
            float pixelSizeAdjustment = 2f / fixedHeight;
            return pixelSizeAdjustment * m_Scale;
        }

        public float ratio
        {
            get
            {
                // Example: 600 / 1080 ≈ 0.556 UI pixels per screen pixel.
                return (float)fixedHeight / uiCamera.pixelHeight;
            }
        }

        /// <summary>
        /// Returns the resolution of this view in screen coordinates, given the camera and the height of the view
        /// </summary>
        /// <returns>A Vector2 containing the height and width as its x and y components</returns>
        public Vector2 GetScreenResolution()
        {
            bool hasCamera = Application.isPlaying && uiCamera != null;
            if (hasCamera)
            {
                // Without preserveSizes the pixel size is divided by pixelHeight / fixedHeight ×
                // scale and passed through CeilToInt. Example: 1920×1080 with fixedHeight 600 and
                // scale 1 divides by 1.8, giving 1066.7 × 600 before rounding.
                var scale = preserveSizes ? 1 : ((float)uiCamera.pixelHeight / fixedHeight) * m_Scale;
                return (new Vector2(uiCamera.pixelWidth, uiCamera.pixelHeight) / scale).CeilToInt();
            }

            return new Vector2(fixedWidth, fixedHeight);
        }

        /// <summary>
        /// Returns the bounds of the UI, in relative world position.
        /// </summary>
        /// <returns></returns>
        public Bounds GetBounds()
        {
            Vector3[] corners = GetCorners();
            // The center is the midpoint of the top-left to bottom-right diagonal.
            Vector3 center = corners[0] + (corners[2] - corners[0]) * 0.5f;
            Vector3 min = center;
            Vector3 max = center;

            for (int i = 0; i < corners.Length; ++i)
            {
                min = Vector3.Min(min, corners[i]);
                max = Vector3.Max(max, corners[i]);
            }

            return new Bounds(center, max - min);
        }

        ///<summary>
        ///Returns the four corners of the UIView, in world-relative local coordinates
        ///The corners are given in clockwise order. The current implementation uses a cached array.
        ///Do not modify the contents of the returned array
        ///</summary>
        public Vector3[] GetCorners()
        {
            // Example: an 800×600 resolution with fixedHeight 600 gives 2.667 × 2 units, so the
            // top-left corner is at (-1.333, 1) before the transform.
            float scale = PixelsToUnits();
            Vector2 resolution = GetScreenResolution() * scale;

            float width = resolution.x;
            float height = resolution.y;

            Vector3 topLeft = new Vector3(-width * 0.5f, height * 0.5f);
            Vector3 topRight = topLeft + new Vector3(width, 0, 0);
            Vector3 bottomLeft = topLeft + new Vector3(0, -height);
            Vector3 bottomRight = topRight + new Vector3(0, -height);

            // The corners go into a single shared array, overwritten on every call. Callers must
            // copy the values if they keep them across another GetCorners call.
            Matrix4x4 m = base.transform.localToWorldMatrix;
            m_Corners[0] = m.MultiplyPoint(topLeft);
            m_Corners[1] = m.MultiplyPoint(topRight);
            m_Corners[2] = m.MultiplyPoint(bottomRight);
            m_Corners[3] = m.MultiplyPoint(bottomLeft);

            return m_Corners;
        }

        /// <summary>
        /// Returns the clipping planes created for this view in world space
        /// </summary>
        /// <returns></returns>
        public virtual Plane[] GetClippingPlanes()
        {
            var corners = GetCorners();

            var right = base.transform.TransformDirection(Vector3.right);
            var left = base.transform.TransformDirection(Vector3.left);
            var up = base.transform.TransformDirection(Vector3.up);
            var down = base.transform.TransformDirection(Vector3.down);

            // Each normal points into the view. Right through top-left bounds the left edge, left
            // through top-right bounds the right edge, up through bottom-right bounds the bottom,
            // and down through top-left bounds the top. A new array is built on every call.
            return new Plane[]
                   {
                       new Plane(right, corners[0]), new Plane(left, corners[1]),
                       new Plane(up, corners[2]), new Plane(down, corners[0])
                   };
        }

        class ClipRegion
        {
            private static readonly Queue<ClipRegion> m_Pool = new Queue<ClipRegion>();

            public static ClipRegion Obtain()
            {
                if (m_Pool.Count > 0)
                {
                    return m_Pool.Dequeue();
                }

                return new ClipRegion();
            }

            public static ClipRegion Obtain(ClipRegion parent, UIComponent component)
            {
                var next = m_Pool.Count > 0 ? m_Pool.Dequeue() : new ClipRegion();

                // The component's own planes come first and the parent's are appended. A child
                // region clips against its own edges and every enclosing edge.
                next.m_Planes.AddRange(component.GetClippingPlanes());

                if (parent != null)
                {
                    next.m_Planes.AddRange(parent.m_Planes);
                }

                return next;
            }

            private PoolList<Plane> m_Planes;

            public void Release()
            {
                // The planes are cleared before the region returns to the pool, so a reused region
                // never carries another component's edges.
                m_Planes.Clear();
                m_Pool.Enqueue(this);
            }

            private ClipRegion()
            {
                m_Planes = new PoolList<Plane>();
            }

            public bool PerformClipping(UIRenderData dest, Bounds bounds, uint checksum, UIRenderData componentData)
            {
                // The cached result is reused only when the checksum matches and the earlier
                // result was fully inside or fully outside. Intersecting data is clipped again
                // every time, since the clipped output is not kept.
                if (componentData.checksum == checksum)
                {
                    if (componentData.intersection == UIIntersectionType.Inside)
                    {
                        dest.Merge(componentData, true);
                        return true;
                    }
                    else if (componentData.intersection == UIIntersectionType.None)
                    {
                        return false;
                    }
                }

                bool result = false;

                UIIntersectionType intersectionType;
                PoolList<Plane> planes = TestIntersection(bounds, out intersectionType);
                if (intersectionType == UIIntersectionType.Inside)
                {
                    dest.Merge(componentData, true);
                    result = true;
                }
                else if (intersectionType == UIIntersectionType.Intersecting)
                {
                    ClipToPlanes(planes, componentData, dest, checksum);
                    result = true;
                }

                // The checksum and result are stored even when nothing was drawn, so an unchanged
                // culled component is skipped cheaply next time.
                componentData.checksum = checksum;
                componentData.intersection = intersectionType;

                return result;
            }

            private static PoolList<Plane> m_IntersectedPlanes = new PoolList<Plane>(32);

            public PoolList<Plane> TestIntersection(Bounds bounds, out UIIntersectionType type)
            {
                // A region without planes, like the root region Render pushes, accepts everything
                // unclipped.
                if (m_Planes == null || m_Planes.Count == 0)
                {
                    type = UIIntersectionType.Inside;
                    return null;
                }

                m_IntersectedPlanes.Clear();

                Vector3 center = bounds.center;
                Vector3 extents = bounds.extents;
                bool intersecting = false;

                for (int i = 0; i < m_Planes.Count; ++i)
                {
                    var plane = m_Planes[i];

                    Vector3 normal = plane.normal;
                    float distance = plane.distance;

                    // This is the half-size of the box projected onto the plane normal. Together
                    // with the signed distance of the center, it tells straddling from
                    // fully-outside boxes without touching vertices.
                    float radius = extents.x * Mathf.Abs(normal.x) +
                                   extents.y * Mathf.Abs(normal.y) +
                                   extents.z * Mathf.Abs(normal.z);

                    float dot = Vector3.Dot(normal, center) + distance;
                    // Example: extents (1, 1, 0), normal (1, 0, 0), distance 0 and center x = 0.5
                    // give dot 0.5 ≤ radius 1, so the box straddles this plane.
                    if (Mathf.Abs(dot) <= radius)
                    {
                        intersecting = true;
                        m_IntersectedPlanes.Add(plane);
                    }
                    else if (dot < -radius)
                    {
                        // A box fully behind any single plane is culled at once, even if earlier
                        // planes were recorded as intersecting.
                        type = UIIntersectionType.None;
                        return null;
                    }
                }

                if (intersecting)
                {
                    type = UIIntersectionType.Intersecting;
                    // This list is static and shared by all regions. It is only valid until the
                    // next TestIntersection call.
                    return m_IntersectedPlanes;
                }
                else
                {
                    type = UIIntersectionType.Inside;
                    return null;
                }
            }

            public void ClipToPlanes(PoolList<Plane> planes, UIRenderData data, UIRenderData dest, uint checksum)
            {
                // Null or empty data adds nothing. With no planes the data is merged unchanged.
                if (data == null || data.vertices.Count == 0)
                {
                    return;
                }

                if (planes == null || planes.Count == 0)
                {
                    dest.Merge(data, true);
                    return;
                }

                UIClippingUtils.Clip(planes, data, dest);
            }

            private static int SortClipPlanes(Plane lhs, Plane rhs)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
        }

        class MaterialCache
        {
            private static Dictionary<Material, Cache> m_Cache = new Dictionary<Material, Cache>();

            public static Material Lookup(Material baseMaterial)
            {
                if (baseMaterial == null)
                {
                    // A null material is logged and gives null; nothing is cached for it.
                    Debug.LogError("Cache lookup on null material");
                    return null;
                }

                Cache cache;
                if (m_Cache.TryGetValue(baseMaterial, out cache))
                {
                    return cache.Obtain();
                }

                cache = new Cache(baseMaterial);
                m_Cache[baseMaterial] = cache;

                return cache.Obtain();
            }

            public static void Reset()
            {
                Cache.ResetAll();
            }

            public static void Clear()
            {
                Cache.ClearAll();
                m_Cache.Clear();
            }

            class Cache
            {
                private static List<Cache> m_CacheInstances = new List<Cache>();

                private Material m_BaseMaterial;
                private List<Material> m_Instances = new List<Material>(10);
                private int m_CurrentIndex;

                public static void ClearAll()
                {
                    for (int i = 0; i < m_CacheInstances.Count; ++i)
                    {
                        m_CacheInstances[i].Clear();
                    }

                    m_CacheInstances.Clear();
                }

                public static void ResetAll()
                {
                    for (int i = 0; i < m_CacheInstances.Count; ++i)
                    {
                        m_CacheInstances[i].Reset();
                    }
                }

                public Cache(Material baseMaterial)
                {
                    m_BaseMaterial = baseMaterial;
                    m_Instances.Add(baseMaterial);
                    m_CacheInstances.Add(this);
                }

                public Material Obtain()
                {
                    if (m_CurrentIndex < m_Instances.Count)
                    {
                        return m_Instances[m_CurrentIndex++];
                    }

                    m_CurrentIndex++;

                    var next = new Material(m_BaseMaterial);
                    next.hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
                    // Copies are numbered by how many uses of the base material the current frame
                    // has seen, counting the base as the first.
                    next.name = string.Format("{0} (Copy {1})", m_BaseMaterial.name, m_CurrentIndex);
                    m_Instances.Add(next);
                    return next;
                }

                public void Reset()
                {
                    m_CurrentIndex = 0;
                }

                public void Clear()
                {
                    m_CurrentIndex = 0;
                    // clear everything but the first instance, which was provided
                    for (int i = 1; i < m_Instances.Count; ++i)
                    {
                        Material instance = m_Instances[i];
                        if (instance != null)
                        {
                            if (Application.isPlaying)
                            {
                                Destroy(instance);
                            }
                            else
                            {
                                DestroyImmediate(instance);
                            }
                        }
                    }

                    m_Instances.Clear();
                }
            }
        }

        private void ResetDrawCalls()
        {
            m_DrawCallCount = 0;
            for (int i = 0; i < m_DrawCallBuffers.Count; ++i)
            {
                // Buffers return to their pool, so data from earlier frames must not be kept.
                m_DrawCallBuffers[i].Release();
            }
            m_DrawCallBuffers.Clear();
        }

        private UIRenderData CompileMasterBuffer()
        {
            m_Submeshes.Clear();

            m_MasterBuffer.Clear();
            for (int i = 0; i < m_DrawCallCount; ++i)
            {
                // Records where each draw call's indices start in the merged index list, before
                // that call is merged in. This becomes the submesh boundary later.
                m_Submeshes.Add(m_MasterBuffer.triangles.Count);
                UIRenderData next = m_DrawCallBuffers[i];

                // Normals are generated only for buffers that have none yet.
                if (generateNormals && next.normals.Count == 0)
                {
                    GenerateNormalsAndTangents(next);
                }

                m_MasterBuffer.Merge(next, transformVertices: false);
            }

            if (preserveSizes && Application.isPlaying)
            {
                float actualPixelSize = uiCamera.pixelHeight.RoundToNearest(2);
                // The two factors cancel to 2 / fixedHeight world units per UI pixel. For
                // fixedHeight 600 that is about 0.00333. Vertices are quantized to that step.
                float amount = 2f / actualPixelSize * (actualPixelSize / fixedHeight);
                Vector3 offset = Vector3.zero;
                if (UIUtils.NeedHalfPixelOffset(preserveSizes, false))
                {
                    // On an even pixel width the x offset is -half a step. On an even pixel height
                    // the y offset is +half a step. Odd dimensions get no shift on that axis.
                    float xOffset = (uiCamera.pixelWidth % 2 == 0) ? 0.5f : 0f;
                    float yOffset = (uiCamera.pixelHeight % 2 == 0) ? 0.5f : 0f;
                    offset = new Vector3(-amount * xOffset, amount * yOffset);
                }
                var verts = m_MasterBuffer.vertices;
                for (int i = 0; i < verts.Count; i++)
                {
                    var vert = verts[i].Quantize(amount) + offset;
                    verts[i] = vert;
                }
            }

            // Quantizing happens on world-space vertices. Only afterwards is the buffer moved into
            // the view's local space, which is the space the MeshFilter draws in.
            m_MasterBuffer.ApplyTransform(base.transform.worldToLocalMatrix);
            return m_MasterBuffer;
        }

        private void GenerateNormalsAndTangents(UIRenderData buffer)
        {
            // The normal faces the buffer's -Z, toward the camera, and the tangent follows +X with
            // handedness -1. Every vertex of the buffer gets the same values.
            Vector3 normal = buffer.trs.MultiplyVector(Vector3.back).normalized;

            // tangent is a directional vector (xyz) and has also a "handedness" (w)
            Vector4 tangent = buffer.trs.MultiplyVector(Vector3.right).normalized;
            tangent.w = -1.0f;

            for (int i = 0; i < buffer.vertices.Count; ++i)
            {
                buffer.normals.Add(normal);
                buffer.tangents.Add(tangent);
            }
        }

        private UIRenderData FindDrawCallBufferByMaterial(Material material)
        {
            for (int i = 0; i < m_DrawCallCount; ++i)
            {
                if (m_DrawCallBuffers[i].material == material)
                {
                    return m_DrawCallBuffers[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the next usable drawcall buffer for the specified material.
        /// </summary>
        /// <param name="material">Material which buffer is needed</param>
        /// <returns>A drawcall buffer</returns>
        private UIRenderData GetDrawCallBuffer(Material material)
        {
            UIRenderData buffer = null;

            // With mergeMaterials, any earlier buffer with the same material is reused even when
            // it is not adjacent. Otherwise every batch change opens a new buffer.
            if (mergeMaterials && material != null)
            {
                buffer = FindDrawCallBufferByMaterial(material);

                if (buffer != null)
                {
                    return buffer;
                }
            }

            buffer = UIRenderData.Obtain();
            buffer.material = material;
            m_DrawCallBuffers.Add(buffer);
            m_DrawCallCount++;

            return buffer;
        }

        private Material[] GatherMaterials()
        {
            int renderQueue = 3000;
            MaterialCache.Reset();

            int materialCount = m_DrawCallBuffers.Matching(buff => buff != null && buff.material != null);

            int count = 0;

            var materials = TempArray<Material>.Obtain(materialCount);
            for (int i = 0; i < m_DrawCallBuffers.Count; ++i)
            {
                if (m_DrawCallBuffers[i].material == null)
                {
                    continue;
                }

                // MaterialCache.Reset at the start of this method rewinds every cache, so the n-th
                // buffer in a frame that uses a base material gets the n-th instance. The first
                // use gets the base material itself; later uses get copies. Example: buffers with
                // materials A, A, B receive A, "A (Copy 2)" and B.
                Material material = MaterialCache.Lookup(m_DrawCallBuffers[i].material); // Uses a material cache here to get around the fact that Unity screws up rendering if two adjacent draw calls use the exact same material
                // Render queues rise by one per non-null material in buffer order. In the example
                // above they are 3000, 3001 and 3002, so the draw order follows the submesh order.
                material.renderQueue = renderQueue++;

                materials[count++] = material;
            }

            return materials;
        }

        private bool ShaderEqual(Shader lhs, Shader rhs)
        {
            if (lhs == null || rhs == null)
            {
                // Two null shaders count as equal; a null and a non-null shader do not.
                return ReferenceEquals(lhs, rhs);
            }

            return lhs.name.Equals(rhs.name);
        }

        private bool m_VisibilityCacheInitialized;

        private bool ProcessRenderData(ref UIRenderData buffer, UIRenderData componentData, Bounds bounds, uint checksum, ClipRegion clipInfo)
        {
            // Data without a material, or data failing IsValid, is skipped and does not count as
            // rendered.
            if (componentData == null || componentData.material == null || !componentData.IsValid())
            {
                return false;
            }

            bool isNewBatch = false;
            // A new draw call starts when the material, its main texture or the shader differs
            // from the current buffer. Shaders are compared by name.
            if (buffer == null)
            {
                isNewBatch = true;
            }
            else if (!object.Equals(componentData.material, buffer.material))
            {
                isNewBatch = true;
            }
            else if (!object.Equals(componentData.material.mainTexture, buffer.material.mainTexture))
            {
                isNewBatch = true;
            }
            else if (!ShaderEqual(buffer.material.shader, componentData.shader ?? componentData.material.shader))
            {
                isNewBatch = true;
            }

            if (isNewBatch)
            {
                buffer = GetDrawCallBuffer(componentData.material);
                buffer.material = componentData.material;
                buffer.material.mainTexture = componentData.material.mainTexture;
                // This writes the shader onto the material object itself, taking the render data's
                // shader when it has one and the material's own shader otherwise.
                buffer.material.shader = componentData.shader ?? componentData.material.shader;
            }

            return clipInfo.PerformClipping(buffer, bounds, checksum, componentData);
        }

        private void RenderComponent(ref UIRenderData buffer, UIComponent component, uint checksum, float opacity)
        {
            if (!component.enabled || !component.gameObject.activeSelf || !component.isVisibleSelf)
            {
                return;
            }

            float childrenOpacity = opacity * component.opacity;

            // The opacity product is compared, and returning here skips all children as well.
            // Example: a parent at 0.1 and a child at 0.04 give 0.004, so the child and its
            // subtree are not drawn.
            if (childrenOpacity <= 0.005f)
            {
                return;
            }

            ClipRegion clip = m_ClipStack.Peek();

            bool componentRendered = false;

            // The checksum chains each ancestor's version, so changing any ancestor invalidates
            // the cached clip result of the whole subtree below it.
            checksum = UIChecksumUtils.Calculate(checksum, component.version);
            Bounds componentBounds = component.GetBounds();

            var data = component.Render();

            if (data != null)
            {
                for (int i = 0; i < data.Count; ++i)
                {
                    UIRenderData componentData = data[i];
                    if (ProcessRenderData(ref buffer, componentData, componentBounds, checksum, clip))
                    {
                        componentRendered = true;
                    }
                }
            }

            if (componentRendered)
            {
                m_RenderedComponentsCount++;
            }

            // Each push here is matched by the pop after the children. Render relies on only the
            // root region remaining when it finishes.
            if (component.clipChildren)
            {
                clip = ClipRegion.Obtain(clip, component);
                m_ClipStack.Push(clip);
            }

            for (int i = component.components.Count, j = 0; j < i; j++)
            {
                var next = component.components[j];
                // The buffer is passed by ref so a batch can continue across siblings and into
                // children while the material, texture and shader stay the same.
                RenderComponent(ref buffer, next, checksum, childrenOpacity);
            }

            if (component.clipChildren)
            {
                var top = m_ClipStack.Pop();
                top.Release();
            }
        }

#endregion

        public void Render()
        {
            // The before-render callbacks run outside the try. The after-render callbacks run in
            // finally, so they also fire on the early returns and on exceptions.
            if (sEventBeforeRender != null)
            {
                sEventBeforeRender(this);
            }

            try
            {
                UpdateRenderSettings();

                m_RenderedComponentsCount = 0;
                m_TotalDrawCalls = 0;
                m_TotalTriangles = 0;

                // A missing camera or a disabled view hides the renderer and leaves the old mesh
                // and draw calls as they were.
                if (uiCamera == null || !base.enabled)
                {
                    if (m_MeshRenderer != null)
                    {
                        m_MeshRenderer.enabled = false;
                    }
                    return;
                }
                else if (m_MeshRenderer != null && !m_MeshRenderer.enabled)
                {
                    m_MeshRenderer.enabled = true;
                }

                if (m_RenderMesh == null || m_RenderMesh.Length == 0)
                {
                    throw new Exception("Initialization was not performed in time.");
                }

                ResetDrawCalls();
                UIRenderData buffer = null;

                m_ClipStack.Clear();
                // The root region has no planes, so top-level components are clipped only by their
                // own clipChildren regions.
                m_ClipStack.Push(ClipRegion.Obtain());

                uint checksum = UIChecksumUtils.START_VALUE;

                using (var list = GetTopLevelComponents())
                {
                    UpdateRenderOrder(list);

                    // The loop checks the abort flag between top-level components. AbortRender
                    // called during a component's render therefore stops the frame after that
                    // subtree.
                    for (int i = 0; i < list.Count && !m_AbortRendering; ++i)
                    {
                        UIComponent topLevel = list[i];
                        RenderComponent(ref buffer, topLevel, checksum, 1f);
                    }
                }


                if (m_AbortRendering)
                {
                    m_ClipStack.Clear();
                    throw new UIAbortRenderingException();
                }

                // Buffers that received no vertices, for example because all their data was
                // clipped away, are dropped before counting draw calls.
                m_DrawCallBuffers.RemoveAll(IsEmptyBuffer);
                m_DrawCallCount = m_DrawCallBuffers.Count;

                m_TotalDrawCalls = m_DrawCallCount;

                if (m_DrawCallBuffers.Count == 0)
                {
                    // With nothing to draw, the mesh is emptied so the previous frame does not
                    // stay on screen.
                    if (m_MeshFilter.sharedMesh != null)
                    {
                        m_MeshFilter.sharedMesh.Clear();
                    }

                    return;
                }

                // This must run after the empty buffers are removed. The materials array then
                // lines up one-to-one with the submeshes that CompileMasterBuffer records from the
                // same buffer list.
                m_MeshRenderer.sharedMaterials = GatherMaterials();

                var renderData = CompileMasterBuffer();

                // Three indices make one triangle.
                m_TotalTriangles = renderData.triangles.Count / 3;

                var mesh = m_MeshFilter.sharedMesh = renderMesh;
                mesh.Clear();

                mesh.vertices = renderData.vertices.Items;
                mesh.uv = renderData.uvs.Items;
                mesh.colors32 = renderData.colors.Items;

                if (generateNormals)
                {
                    mesh.normals = renderData.normals.Items;
                    mesh.tangents = renderData.tangents.Items;
                }

                mesh.subMeshCount = m_Submeshes.Count;

                for (int i = 0; i < m_Submeshes.Count; ++i)
                {
                    int start = m_Submeshes[i];

                    // A submesh's index count is the next start minus its own start; the last one
                    // runs to the end. Example: starts [0, 12, 30] with 36 indices give counts 12,
                    // 18 and 6.
                    int count = renderData.triangles.Count - start;
                    if (i < m_Submeshes.Count - 1)
                    {
                        count = m_Submeshes[i + 1] - start;
                    }

                    var indices = TempArray<int>.Obtain(count);
                    renderData.triangles.CopyTo(start, indices, 0, count);
                    mesh.SetTriangles(indices, i);
                }

                if (m_ClipStack.Count != 1)
                {
                    Debug.LogError("Clip stack not properly maintained");
                }
                m_ClipStack.Pop().Release();
                m_ClipStack.Clear();
            }
            catch (UIAbortRenderingException)
            {
                // An aborted frame stays dirty, so LateUpdate retries it on the next frame. Other
                // exceptions propagate after the after-render callbacks.
                m_IsDirty = true;
                m_AbortRendering = false;
            }
            finally
            {
                if (sEventAfterRender != null)
                {
                    sEventAfterRender(this);
                }
            }
        }

        public static void RefreshAll(bool force = false)
        {
            var views = UnityEngine.Object.FindObjectsOfType(typeof(UIView)) as UIView[];
            for (int i = 0; i < views.Length; i++)
            {
                views[i].InvalidateAllComponents();
                // In play mode without force, the rerender is left to the normal frame cycle.
                if (force || !Application.isPlaying)
                {
                    views[i].Render();
                }
            }
        }

        public UIComponent AddUIComponent(System.Type type)
        {
            // The type must derive from UIComponent; otherwise InvalidCastException is thrown.
            if (!typeof(UIComponent).IsAssignableFrom(type))
            {
                throw new System.InvalidCastException();
            }

            var go = new GameObject(type.Name, type);
            go.transform.parent = base.transform;
            // The layer is copied so the UI camera's culling mask includes the new object.
            go.layer = base.gameObject.layer;

            var result = go.GetComponent(type) as UIComponent;

            BringToFront(result);

            // Before Start has run, Start initializes the visibility cache of every top-level
            // component. After it, new components initialize their own.
            if (m_VisibilityCacheInitialized)
            {
                result.InitializeParentVisibilityCache(initializeState: true);
            }

            return result;
        }

        public UIComponent AttachUIComponent(GameObject go)
        {
            go.transform.parent = base.transform;
            go.layer = base.gameObject.layer;

            var result = go.GetComponent<UIComponent>();

            BringToFront(result);

            if (m_VisibilityCacheInitialized)
            {
                result.InitializeParentVisibilityCache(initializeState: true);
            }

            return result;
        }

        public static bool IsInsideUI()
        {
            bool isInsideUI = false;

            // Any open modal counts as inside the UI, as does hovering an interactive component.
            if (m_ModalComponentsStack.Count > 0)
            {
                isInsideUI = true;
            }

            if (UIInput.hoveredComponent != null && UIInput.hoveredComponent.isInteractive)
            {
                isInsideUI = true;
            }

            return isInsideUI;
        }

        public static bool HasInputFocus()
        {
            // Only an interactive UITextField holding focus counts as input focus.
            if (activeComponent != null && activeComponent.isInteractive && activeComponent is UITextField)
            {
                return true;
            }

            return false;
        }

        public static bool isVisible
        {
            get
            {
                return GetAView().enabled;
            }
        }

        public void ShowView(bool show)
        {
            // Hiding or showing a view also clears focus for all views.
            this.enabled = show;
            UIView.SetFocus(null);
        }

        public static void Show(bool show)
        {
            foreach (var view in sUIViews.Values)
            {
                view.ShowView(show);
            }
        }

        public static UIComponent Find(string searchName)
        {
            foreach (var view in sUIViews.Values)
            {
                var found = view.FindUIComponent(searchName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public static UIComponent Find(string tag, string searchName)
        {
            UIView view;
            if (sUIViews.TryGetValue(tag, out view))
            {
                return view.FindUIComponent(searchName);
            }

            return null;
        }

        public static UIComponent Find(string searchName, System.Type type)
        {
            foreach (var view in sUIViews.Values)
            {
                var comp = view.FindUIComponent(searchName, type);
                if (comp != null)
                {
                    return comp;
                }
            }

            return null;
        }

        public static UIComponent Find(string tag, string searchName, System.Type type)
        {
            UIView view;
            if (sUIViews.TryGetValue(tag, out view))
            {
                return view.FindUIComponent(searchName, type);
            }

            return null;
        }

        public static T Find<T>(string searchName) where T : UIComponent
        {
            foreach (var view in sUIViews.Values)
            {
                T found = view.FindUIComponent<T>(searchName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public static T Find<T>(string tag, string searchName) where T : UIComponent
        {
            UIView view;
            if (sUIViews.TryGetValue(tag, out view))
            {
                return view.FindUIComponent<T>(searchName);
            }

            return null;
        }


        /// <summary>
        /// Returns the first valid instance of UIView
        /// </summary>
        /// <returns></returns>
        public static UIView GetAView()
        {
            // Returns the first view in dictionary enumeration order, or null when no view is
            // registered.
            return sUIViews.Values.FirstOrDefault();
        }

        /// <summary>
        /// Returns the UIView with the given tag
        /// </summary>
        /// <param name="tag">The uiTag to search for</param>
        /// <returns>The UIView with the given tag or null if none exists</returns>
        public static UIView GetView(string tag)
        {
            UIView view;
            if (sUIViews.TryGetValue(tag, out view))
            {
                return view;
            }

            return null;
        }

        public static void ForwardException(Exception e)
        {
            // At most 10 exceptions wait in the queue; further ones are dropped.
            if (sLastException.Count < 10)
            {
                sLastException.Enqueue(e);
            }
        }

        private static void OnExceptionClosed(UIComponent c)
        {
            if (sLastException.Count > 0)
                sLastException.Dequeue();
        }

        public static void HandleException(string message, Exception exception)
        {
            UIComponent exceptionPanel = UIView.library.Get("ExceptionPanel");
            if (exceptionPanel != null)
            {
                // This keeps the handlers and the panel setup from running again while the panel
                // is already the top modal.
                if (GetModalComponent() != exceptionPanel)
                {
                    if (UIView.sEventExceptionForwarded != null)
                    {
                        UIView.sEventExceptionForwarded(exception);
                    }

                    UIView.library.ShowModal("ExceptionPanel", UIView.OnExceptionClosed);

                    if (exceptionPanel != null)
                    {
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;

                        var bind = exceptionPanel.GetComponent<BindPropertyByKey>();
                        if (bind != null)
                        {
                            string desc = "An unknown error occurred... ";
                            if (message == null)
                            {
                                if (exception != null)
                                {
                                    // Example: with no message, this produces "<exception message>
                                    // [<exception type>]", a blank line, "Details:" and the inner
                                    // exception text, or "No details" when there is no inner
                                    // exception.
                                    desc = string.Format("{0} [{1}]\n\nDetails:\n{2}",
                                        exception.Message,
                                        exception.GetType().ToString(),
                                        exception.InnerException?.ToString() ?? "No details");
                                }
                            }
                            else if (exception == null)
                            {
                                desc = message;
                            }
                            else
                            {
                                desc = string.Format("{0}[{1}]\n\nDetails:\n{2}",
                                    message,
                                    exception.GetType().ToString(),
                                    exception.InnerException?.ToString() ?? "No details");
                            }

                            // GameHandledException gets the warning icon; every other exception,
                            // or none, gets the error icon.
                            var iconType = exception != null && exception is GameHandledException ? "IconWarning" : "IconError";
                            bind.SetProperties(TooltipHelper.Format(
                                "title", Locale.Get("EXCEPTION_TITLE"),
                                "message", desc,
                                "img", iconType));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An entry of the modal stack with the callbacks to fire when it is popped
        /// </summary>
        private struct ModalControlReference
        {
            public UIComponent component;
            public ModalPoppedCallback callback;
            public ModalPoppedReturnCallback resultCallback;
        }

        /// <summary>
        /// Delegate type to be used as a callback when a the control at the top of the modal stack is popped
        /// </summary>
        public delegate void ModalPoppedCallback(UIComponent component);

        /// <summary>
        /// Delegate type to be used as a callback when a the control at the top of the modal stack is popped
        /// </summary>
        public delegate void ModalPoppedReturnCallback(UIComponent component, int result);

        /// <summary>
        /// Callback to be issued when an unhandled exception occurs in the UI system
        /// </summary>
        public delegate void ForwardExceptionHandler(Exception ex);

        /// <summary>
        /// Callback used to play a sound clip at a given volume
        /// </summary>
        public delegate void PlaySoundDelegate(AudioClip clip, float volume);
    }
}
