using System;
using System.Collections.Generic;
using System.Linq;
using ColossalFramework.PlatformServices;
using UnityEngine;

namespace ColossalFramework.UI
{
    //*********************************************************************************************
    /// <summary>
    /// Handles routing input events to and from the input manager
    /// </summary>
    public class UIInput : MonoBehaviour
    {
        /// <summary>
        /// special input translator for the case that none is assigned to UIInput
        /// </summary>
        private class DefaultInputTranslator : IInputTranslator
        {
            public bool GetKeyDown(KeyCode key){   
                return Input.GetKeyDown(key);
            }

            public bool GetKeyUp(KeyCode key){
                return Input.GetKeyUp(key);
            }

            public float GetAxis(string axisName){
                return Input.GetAxis(axisName);
            }

            public Vector2 GetMousePosition(){
                return Input.mousePosition;
            }

            public bool GetMouseButton(int button){
                return Input.GetMouseButton(button) ||
                       (button == 0 && PlatformService.GetDigitalAction(0));
            }

            public bool GetMouseButtonDown(int button){
                return Input.GetMouseButtonDown(button) || 
                       (button == 0 && PlatformService.GetDigitalActionDown(0));
            }
            public bool GetMouseButtonUp(int button){
                return Input.GetMouseButtonUp(button) ||
                       (button == 0 && PlatformService.GetDigitalActionUp(0));
            }
        }

        #region Delegates

        public delegate void ProcessKeyEventHandler(EventType eventType, KeyCode keyCode, EventModifiers modifiers);
        #endregion

        [SerializeField]
        private Camera m_UICamera;

        [SerializeField]
        private UIView m_View;

        [SerializeField]
        protected bool m_RetainFocus;

        [SerializeField]
        protected MouseHandler m_MouseHandler;

        public static event ProcessKeyEventHandler eventProcessKeyEvent;

        /// <summary>
        /// Returns the current component the mouse is hovering above.
        /// </summary>
        public static UIComponent hoveredComponent
        {
            get { return m_HoveredComponent; }
        }

        private static UIComponent m_HoveredComponent = null;

        private static bool m_MouseUsed = false;

        public static void MouseUsed()
        {
            m_MouseUsed = true;
        }

        #region Public Functions
        public Camera uiCamera
        {
            get
            {
                if (m_UICamera == null)
                {
                    m_UICamera = GetComponent<Camera>();
                }
                if (m_UICamera == null)
                {
                    m_UICamera = GetComponent<UIView>().uiCamera;
                }
                return m_UICamera;
            }

            set { m_UICamera = value; }
        }

        private UIKeyShortcuts m_KeyShortcuts;
        /// <summary>
        /// Gets or sets the UIKeyShortcuts attached to this object.
        /// </summary>
        public UIKeyShortcuts keyShortcuts
        {
            get
            {
                if (m_KeyShortcuts == null)
                {
                    m_KeyShortcuts = GetComponent<UIKeyShortcuts>();
                }
                return m_KeyShortcuts;
            }
            set { m_KeyShortcuts = value; }
        }

        /// <summary>
        /// Gets or sets the view that this input is processing for.
        /// </summary>
        public UIView view
        {
            get
            {
                if (m_View == null)
                {
                    m_View = GetComponent<UIView>();
                }
                return m_View;
            }
            set { m_View = value; }
        }

        public bool retainFocus
        {
            get { return m_RetainFocus; }
            set { m_RetainFocus = value; }
        }

        private IInputTranslator m_Translator = null;

        public IInputTranslator inputTranslator
        {
            get { return m_Translator; }
            set { m_Translator = value ?? new DefaultInputTranslator(); }
        }
        #endregion
        #region Unity Functions
        public void Awake()
        {
        }
        public void Start()
        {
        }
        public void OnEnable()
        {
            m_MouseHandler = new MouseHandler();

            if (inputTranslator == null)
            {
                var translatorComponent = GetComponents(typeof(MonoBehaviour))
                    .Where(c => typeof(IInputTranslator).IsAssignableFrom(c.GetType())).FirstOrDefault();
                inputTranslator = translatorComponent as IInputTranslator;
            }
        }
        public void Update()
        {
            // have ppl noticed it gets run in edit mode?
            if (!Application.isPlaying) 
                return;

            var activeComponent = UIView.activeComponent;
            if (!m_MouseUsed)
            {
                ProcessMouseInput();
            }
            else
            {
                // reset mouse used state for next frame
                m_MouseUsed = false;
            }

            if (activeComponent == null)
            {
                return;
            }

            ProcessKeyboard();
        }

        public void OnGUI()
        {
            var evt = Event.current;

            if (evt == null)
                return;

            if (evt.isKey && (evt.keyCode != KeyCode.None))
            {
                    ProcessKeyEvent(evt.type, evt.keyCode, evt.modifiers);
            }
        }
        #endregion
        #region Input Functions
        private void ProcessKeyEvent(EventType eventType, KeyCode keyCode, EventModifiers modifiers)
        {
            var activeComponent = UIView.activeComponent;
            if (activeComponent == null || !activeComponent.isEnabled || !activeComponent.transform.IsChildOf(transform))
            {
                if (keyShortcuts != null)
                {
                    keyShortcuts.ProcessKeyEvent(eventType, keyCode, modifiers);
                }
                if (eventProcessKeyEvent != null)
                {
                    eventProcessKeyEvent(eventType, keyCode, modifiers);
                }
                return;
            }
            var shift = ((modifiers & EventModifiers.Shift) == EventModifiers.Shift);
            var capsLock = ((modifiers & EventModifiers.CapsLock) == EventModifiers.CapsLock);
            var control = ((modifiers & EventModifiers.Control) == EventModifiers.Control);
            char c = '\0';
            if (keyCode >= KeyCode.Space && keyCode <= KeyCode.Z)
            { 
                var temp = (char)keyCode;
                c = shift || capsLock ? Char.ToUpper(temp) : Char.ToLower(temp);
            }
            var eventParameter = new UIKeyEventParameter(activeComponent, keyCode, c, shift, capsLock, control);
            if (eventType == EventType.KeyDown)
            {
                if (activeComponent.isEnabled)
                {
                    activeComponent.OnKeyDown(eventParameter);
                }
            }
            else if (eventType == EventType.KeyUp)
            {
                if (activeComponent.isEnabled)
                {
                    activeComponent.OnKeyUp(eventParameter);
                }
            }
            if (!eventParameter.used && keyShortcuts != null)
            {
                keyShortcuts.ProcessKeyEvent(eventType, keyCode, modifiers);
            }
            if (!eventParameter.used && eventProcessKeyEvent != null)
            {
                eventProcessKeyEvent(eventType, keyCode, modifiers);
            }
            if (!eventParameter.used)
            {
#if DEBUG
                DebugUtils.Log("Key Event " + keyCode + " Not Used!");
#endif
            }
        }

        /// <summary>
        /// Processes mouse events. This is the brunt of this object
        /// </summary>
        private void ProcessMouseInput()
        {
            // find the position of the mouse
            var mousePosition = m_Translator.GetMousePosition();

            // see if it is outside the UI camera region:
            var viewportPoint = uiCamera.ScreenToViewportPoint(mousePosition);
            if (viewportPoint.x < 0f || viewportPoint.x > 1f || viewportPoint.y < 0f || viewportPoint.y > 1f)
            {
                return;
            }

            var ray = uiCamera.ScreenPointToRay(mousePosition);

            using (var hits = view.RaycastAll(ray))
            {
                m_HoveredComponent = GetTopmostHitComponent(hits);
            }

            m_MouseHandler.ProcessInput(m_Translator, ray, m_HoveredComponent, m_RetainFocus);
        }
        #endregion
        #region Static Functions
        /// <summary>
        /// This function checks clipping regions for raycast components
        /// </summary>
        private bool IsInsideClippingRegion(UIHitInfo hit, UIComponent component)
        {
            // calculate when this object is inside all the clipping regions
            var point = hit.point;
            while (component != null)
            {
                if(component is UIDragHandle || component is UIResizeHandle){
                    return true;
                }
                var clippingPlanes = component.GetClippingPlanes();
                if (clippingPlanes != null && clippingPlanes.Length > 0)
                {
                    for (var i = 0; i < clippingPlanes.Length; ++i)
                    {
                        if (!clippingPlanes[i].GetSide(point))
                        {
                            return false;
                        }
                    }
                }
                component = component.parent;
            }

            return true;
        }
        /// <summary>
        /// This function is used when checking for raycast components for mouse events
        /// </summary>
        private UIComponent GetTopmostHitComponent(IList<UIHitInfo> hits)
        {
            if (hits == null || hits.Count == 0)
            {
                return null;
            }
            UIComponent topmost = null;
            var modal = UIView.GetModalComponent();
            for (var i = hits.Count - 1; i >= 0; --i)
            {
                var hit = hits[i];
                var comp = hit.component;
                var ignore = (comp == null ||
                              comp.gameObject.activeInHierarchy == false ||
                              ((modal != null) && !comp.transform.IsChildOf(modal.transform)) ||
                              (comp.enabled == false || comp.opacity < 0.01f || comp.isVisible == false) ||
                              !comp.transform.IsChildOf(transform));
                if (!ignore)
                {
                    if (IsInsideClippingRegion(hit, comp))
                    {
                        if (topmost == null || comp.renderOrder > topmost.renderOrder)
                        {
                            topmost = comp;
                        }
                    }
                }
            }
            return topmost;
        }
        private bool ProcessKeyboard()
        {
            var activeComponent = UIView.activeComponent;
            if (activeComponent == null || string.IsNullOrEmpty(Input.inputString) || !activeComponent.transform.IsChildOf(transform))
            {
                return false;
            }
            var inputString = Input.inputString;
            for (var i = 0; i < inputString.Length; ++i)
            {
                var c = inputString[i];
                if ((Application.platform != RuntimePlatform.OSXPlayer &&
                     Application.platform != RuntimePlatform.WindowsPlayer) || c < 0xF700 || c > 0xF8FF)
                {
                    switch (c)
                    {
                        // ignore backspace
                        case (char)0x08:
                            continue;

                        // ignore newline
                        case (char)0x0a:
                            continue;
                    }
                    var key = (KeyCode)c;
                    var eventParameter = new UIKeyEventParameter(activeComponent, key, c, false, false, false);
                    if(activeComponent.isEnabled)
                        activeComponent.OnKeyPress(eventParameter);
                }
            }
            return true;
        }
        #endregion

        [Serializable]
        public class MouseHandler
        {
            #region Public Events
            public string m_ScrollAxisName = "Mouse ScrollWheel";
            public float m_DoubleClickTime = 0.25f;
            public float m_HoverNotificationBegin = 0.25f;
            public float m_HoverNotificationFrequency = 0.1f;
            public int m_DragStartDelta = 2;
            #endregion
            private Vector2 m_LastPosition = Vector2.one * int.MinValue;

            private Vector2 m_MouseMoveDelta = Vector2.zero;

            private UIMouseButton m_ButtonsPressed;

            private UIMouseButton m_ButtonsUp;

            private UIMouseButton m_ButtonsDown;

            private UIDragDropState m_DragState;

            private UIComponent m_ActiveComponent;

            private UIComponent m_LastDragComponent;

            private object m_DragData;

            private float m_LastClickTime;

            private float m_LastHoverTime;

            public void ProcessInput(IInputTranslator translator, Ray ray, UIComponent component, bool retainFocusSetting)
            {
                var position = translator.GetMousePosition();
                // this clears the bitmask
                m_ButtonsPressed =
                m_ButtonsUp =
                m_ButtonsDown = UIMouseButton.None;
                GetMouseButtonInfo(translator, ref m_ButtonsPressed, ref m_ButtonsUp, ref m_ButtonsDown);

                var wheelAxis = translator.GetAxis(m_ScrollAxisName);
                if (!Mathf.Approximately(wheelAxis, 0f))
                {
                    // For consistency between different platforms standalone platforms like Windows and OSX
                    // scroll only once per a single mouse wheel delta, and touch platforms like Android and iOS
                    // scroll as fast as the magnitude of mouse wheel delta.
                    wheelAxis = Mathf.Sign(wheelAxis) * Mathf.Max(1f, Mathf.Abs(wheelAxis));
                }

                m_MouseMoveDelta = position - m_LastPosition;
                m_LastPosition = position;

                if (m_DragState == UIDragDropState.Dragging)
                {
                    if (!m_ButtonsUp.IsFlagSet(UIMouseButton.Left))
                    {
                        if (component == m_ActiveComponent) return;
                        if (component != m_LastDragComponent)
                        {
                            if (m_LastDragComponent != null)
                            {
                                var eventParameter = new UIDragEventParameter(m_LastDragComponent, m_DragState, m_DragData, position);
                                m_LastDragComponent.OnDragLeave(eventParameter);
                            }
                            if (component != null)
                            {
                                var eventParameter = new UIDragEventParameter(component, m_DragState, m_DragData, position);
                                component.OnDragEnter(eventParameter);
                            }
                            m_LastDragComponent = component;
                        }
                        else if (component != null && m_MouseMoveDelta.magnitude > 1f)
                        {
                            var eventParameter = new UIDragEventParameter(component, m_DragState, m_DragData, position);
                            component.OnDragOver(eventParameter);
                        }
                    }
                    else
                    {
                        if (component != null && component != m_ActiveComponent)
                        {
                            var eventParameter = new UIDragEventParameter(component, UIDragDropState.Dragging, m_DragData, position);
                            component.OnDragDrop(eventParameter);
                            if (!eventParameter.used || eventParameter.state == UIDragDropState.Dragging)
                            {
                                eventParameter.Cancel();
                            }
                            eventParameter = new UIDragEventParameter(m_ActiveComponent, eventParameter.state, eventParameter.data, position, component);
                            m_ActiveComponent.OnDragEnd(eventParameter);
                        }
                        else
                        {
                            var state = component == null ? UIDragDropState.CancelledNoTarget : UIDragDropState.Denied;
                            var eventParameter = new UIDragEventParameter(m_ActiveComponent, state, m_DragData, position);
                            m_ActiveComponent.OnDragEnd(eventParameter);
                        }
                        m_DragState = UIDragDropState.None;
                        m_LastDragComponent = null;
                        m_ActiveComponent = null;
                        m_LastClickTime = 0f;
                        m_LastHoverTime = 0f;
                        m_LastPosition = position;

                    }
                    return;
                }
                else if (m_ButtonsUp != UIMouseButton.None)
                {
                    m_LastHoverTime = Time.realtimeSinceStartup + m_HoverNotificationBegin;

                    if (m_ActiveComponent == null)
                    {
                        SetActive(component, position, ray);
                        return;
                    }
                    else if (m_ActiveComponent == component && m_ButtonsUp.IsFlagSet(UIMouseButton.Left) && UIView.isVisible)
                    {
                        if (Time.realtimeSinceStartup - m_LastClickTime < m_DoubleClickTime)
                        {
                            m_LastClickTime = 0f;
                            if (m_ActiveComponent.isEnabled && UIView.isVisible)
                            {
                                m_ActiveComponent.OnDoubleClick(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsUp, 1, ray,
                                    position, Vector2.zero, wheelAxis));
                            }
                        }
                        else
                        {
                            m_LastClickTime = Time.realtimeSinceStartup;
                            if (m_ActiveComponent.isEnabled)
                            {
                                m_ActiveComponent.OnClick(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsUp, 1, ray, position,
                                    Vector2.zero, wheelAxis));
                            }
                            else
                            {
                                m_ActiveComponent.OnDisabledClick(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsUp, 1, ray, position,
                                    Vector2.zero, wheelAxis));
                            }
                        }
                    }
                    if (m_ActiveComponent.isEnabled && UIView.isVisible)
                    {
                        m_ActiveComponent.OnMouseUp(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsUp, 0, ray, position, Vector2.zero,
                            wheelAxis));
                    }

                    if (m_ButtonsPressed == UIMouseButton.None && m_ActiveComponent != component)
                    {
                        SetActive(null, position, ray);
                    }
                    return;
                }
                else if (m_ButtonsDown != UIMouseButton.None)
                {
                    // trigger mouse down
                    m_LastHoverTime = Time.realtimeSinceStartup + m_HoverNotificationBegin;
                    if (m_ActiveComponent != null)
                    {
                        if (m_ActiveComponent.isEnabled && UIView.isVisible)
                        {
                            m_ActiveComponent.OnMouseDown(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsDown, 0, ray, position, Vector2.zero,
                                wheelAxis));
                        }
                    }
                    else
                    {
                        SetActive(component, position, ray);
                        if (component != null)
                        {
                            if (component.isEnabled && UIView.isVisible)
                            {
                                component.OnMouseDown(new UIMouseEventParameter(component, m_ButtonsDown, 0, ray, position, Vector2.zero,
                                    wheelAxis));
                            }
                        }
                        else if (!retainFocusSetting)
                        {
                            var activeComponent = UIView.activeComponent;
                            if (activeComponent != null)
                            {
                                activeComponent.Unfocus();
                            }
                        }
                    }
                    return;
                }
                else if (m_ActiveComponent != null && m_ActiveComponent == component && m_MouseMoveDelta.magnitude == 0 &&
                         Time.realtimeSinceStartup - m_LastHoverTime > m_HoverNotificationFrequency && UIView.isVisible)
                {
                    m_ActiveComponent.OnMouseHover(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsPressed, 0, ray, position, Vector2.zero,
                        wheelAxis));
                    m_ActiveComponent.OnTooltipHover(new UIMouseEventParameter(m_ActiveComponent, m_ButtonsPressed, 0, ray, position,
                        Vector2.zero, wheelAxis));
                    m_LastHoverTime = Time.realtimeSinceStartup;
                }
                
                if (m_ButtonsPressed == UIMouseButton.None)
                {
                    if (wheelAxis != 0)
                    {
                        if (component != null)
                        {
                            SetActive(component, position, ray);
                            if (UIView.isVisible)
                            {
                                component.OnMouseWheelEvenIfInactive(new UIMouseEventParameter(component, m_ButtonsPressed, 0, ray,
                                    position, Vector2.zero, wheelAxis));
                            }
                            return;
                        }
                        else
                        {
                            SetActive(component, position, ray);
                        }
                    }
                    else
                    {
                        SetActive(component, position, ray);
                    }
                }
                else if (m_ActiveComponent != null)
                {
                    if (m_MouseMoveDelta.magnitude >= m_DragStartDelta && m_ButtonsPressed.IsFlagSet(UIMouseButton.Left) &&
                        m_DragState != UIDragDropState.Denied)
                    {
                        var data = new UIDragEventParameter(m_ActiveComponent);
                        m_ActiveComponent.OnDragStart(data);
                        if (data.state == UIDragDropState.Dragging)
                        {
                            m_DragState = UIDragDropState.Dragging;
                            m_DragData = data.data;
                            return;
                        }
                        else
                        {
                            m_DragState = UIDragDropState.Denied;
                        }
                    }
                }
                if (m_ActiveComponent != null && m_MouseMoveDelta.magnitude >= 1)
                {
                    var eventParameter = new UIMouseEventParameter(m_ActiveComponent, m_ButtonsPressed, 0, ray, position, m_MouseMoveDelta,
                         wheelAxis);
                    if (m_ActiveComponent.isEnabled && UIView.isVisible)
                    {
                        m_ActiveComponent.OnMouseMove(eventParameter);
                    }
                }
            }

            private void SetActive(UIComponent component, Vector2 position, Ray ray)
            {
                // we changed target object
                if (m_ActiveComponent != null && m_ActiveComponent != component)
                {
                    m_ActiveComponent.OnMouseLeave(new UIMouseEventParameter(m_ActiveComponent, ray, position));
                    m_ActiveComponent.OnTooltipLeave(new UIMouseEventParameter(m_ActiveComponent, ray, position));
                }

                if (component != null && component != m_ActiveComponent)
                {
                    m_LastClickTime = 0f;
                    m_LastHoverTime = Time.realtimeSinceStartup + m_HoverNotificationBegin;

                    component.OnMouseEnter(new UIMouseEventParameter(component, ray, position));
                    component.OnTooltipEnter(new UIMouseEventParameter(component, ray, position));
                }

                m_ActiveComponent = component;
                m_LastPosition = position;
                m_DragState = UIDragDropState.None;
            }

            private static void GetMouseButtonInfo(IInputTranslator adapter, ref UIMouseButton buttonsPressed, ref UIMouseButton buttonsUp,
                                                   ref UIMouseButton buttonsDown)
            {
                // loop through all 7 Mouse buttons
                for (var i = 0; i < 7; i++)
                {
                    if (adapter.GetMouseButton(i))
                    {
                        buttonsPressed = buttonsPressed.SetFlag((UIMouseButton)(1 << i), true);
                    }
                    if (adapter.GetMouseButtonUp(i))
                    {
                        buttonsUp = buttonsUp.SetFlag((UIMouseButton)(1 << i), true);
                    }
                    if (adapter.GetMouseButtonDown(i))
                    {
                        buttonsDown = buttonsDown.SetFlag((UIMouseButton)(1 << i), true);
                    }
                }
            }
        }
    }
}
