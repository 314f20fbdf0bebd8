using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ColossalFramework.UI
{
    /// <summary>
    /// UI component for a UI Tab strip control
    /// </summary>
    [ExecuteInEditMode]
    [UIComponentMenu("Containers/Tabs/Strip")]
    public class UITabstrip : UIComponent
    {
        #region Fields

        [SerializeField]
        protected UITextureAtlas m_Atlas;

        [SerializeField]
        protected string m_BackgroundSprite;

        [SerializeField]
        protected RectOffset m_Padding;

        [SerializeField]
        protected Vector2 m_ScrollPosition;

        [SerializeField]
        protected int m_SelectedIndex;

        [SerializeField]
        protected int m_StartSelectedIndex;

        [SerializeField]
        protected UIComponent m_CloseButton;

        [SerializeField]
        protected UITabContainer m_TabContainer;

        [SerializeField]
        protected bool m_CloseOnReclick;

        [SerializeField]
        protected bool m_NavigateWithArrowTabKeys;

        /// <summary>
        /// This holds the tab children kept in sorted order. The close button is never included.
        /// </summary>
        private PoolList<UIComponent> m_Tabs = PoolList<UIComponent>.Obtain();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="ColossalFramework.UI.UITabContainer"/> instance associated with this control
        /// </summary>
        public UITabContainer tabContainer
        {
            get { return m_TabContainer; }
        }

        /// <summary>
        /// Gets or sets the texture atlas for this component
        /// </summary>
        public UITextureAtlas atlas
        {
            get
            {
                // When no atlas is set, the view's default atlas is used and cached. If no view is
                // found, the result stays null.
                if (m_Atlas == null)
                {
                    var view = GetUIView();

                    if (view != null)
                    {
                        m_Atlas = view.defaultAtlas;
                    }
                }

                return m_Atlas;
            }

            set
            {
                // Must use <see cref="UITextureAtlas.Equals"/> rather than Object.operator== due to native code nastiness
                if (!UITextureAtlas.Equals(value, m_Atlas))
                {
                    m_Atlas = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// If <i>True</i>, the tab corresponding to the pressed button will close (i.e. <see cref="ColossalFramework.UI.UITabstrip.selectedIndex"/> == -1) if it is already open
        /// </summary>
        public bool closeOnReclick
        {
            get { return m_CloseOnReclick; }
            set
            {
                m_CloseOnReclick = value;
            }
        }

        /// <summary>
        /// Gets or sets the component that acts as the "close tab" button, which closes the current tab when clicked.
        /// </summary>
        public UIComponent closeButton
        {
            get
            {
                return m_CloseButton;
            }

            set
            {
                if (value != m_CloseButton)
                {
                    // Unsubscribing from the old button before the swap keeps a replaced close
                    // button from still clearing the selection.
                    DetachCloseEvents();
                    m_CloseButton = value;

                    // The new close button is taken out of the tab list so it is never counted,
                    // indexed or laid out as a tab. The list is only re-sorted when something was
                    // actually removed.
                    if (m_Tabs.Remove(m_CloseButton))
                    {
                        m_Tabs.Sort();
                    }

                    AttachCloseEvents();
                }
            }
        }

        /// <summary>
        /// Gets or sets the background sprite
        /// </summary>
        public string backgroundSprite
        {
            get { return m_BackgroundSprite; }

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
        /// Gets or sets the padding inside the containing component
        /// </summary>
        public RectOffset padding
        {
            get
            {
                // Padding is created lazily, so readers never see null. It starts at zero on every
                // side.
                if (m_Padding == null)
                {
                    m_Padding = new RectOffset();
                }

                return m_Padding;
            }

            set
            {
                // The value is constrained before it is compared, so a value that constrains to
                // the current padding triggers no re-layout.
                value = RectExtensions.ConstrainPadding(value);

                if (!object.Equals(value, m_Padding))
                {
                    this.m_Padding = value;
                    // Padding only affects tab positions, so the tabs are rearranged.
                    ArrangeTabs();
                }
            }
        }

        /// <summary>
        /// Gets the number of tabs contained
        /// </summary>
        public int tabCount
        {
            get { return m_Tabs.Count; }
        }

        /// <summary>
        /// Gets the list of tabs within <i>this</i> tab strip.
        /// </summary>
        public PoolList<UIComponent> tabs
        {
            get { return m_Tabs; }
        }

        /// <summary>
        /// Gets or sets the current selection
        /// </summary>
        public int selectedIndex
        {
            get { return m_SelectedIndex; }

            set
            {
                // Equal values are ignored here. SelectTabByIndex repeats the check after
                // clamping.
                if (value != m_SelectedIndex)
                {
                    SelectTabByIndex(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected index that the specified tab strip will begin with when the component is enabled.
        /// </summary>
        public int startSelectedIndex
        {
            get { return m_StartSelectedIndex; }
            set { m_StartSelectedIndex = value; }
        }

        /// <summary>
        /// Gets or sets the associated tab container for <i>this</i> tab strip.
        /// </summary>
        public UITabContainer tabPages
        {
            get
            {
                return m_TabContainer;
            }

            set
            {
                if (this.m_TabContainer != value)
                {
                    this.m_TabContainer = value;

                    if (value != null)
                    {
                        // The new container is padded with pages until it has at least one per
                        // tab. Extra pages are left in place. After that it is brought to the
                        // strip's current selection.
                        while (value.childCount < tabCount)
                        {
                            value.AddTabPage();
                        }

                        // The container follows the strip's selection, including -1.
                        this.m_TabContainer.selectedIndex = this.selectedIndex;
                    }

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Get or set if arrow tab keys can be used to naviagate the tab strip interface
        /// </summary>
        public bool navigateWithArrowTabKeys
        {
            get { return m_NavigateWithArrowTabKeys; }
            set { m_NavigateWithArrowTabKeys = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Programatically adds a tab to the tab strip instance, also automatically adding a complementary tab page
        /// </summary>
        /// <param name="name">Name of the tab</param>
        /// <param name="strip">Game object which represents a tab strip</param>
        /// <param name="page">Game object which represents a tab page</param>
        /// <param name="customControls">Custom components to add to the game object</param>
        /// <returns>The component attached to <i>strip</i></returns>
        public UIComponent AddTab(string name, GameObject strip, GameObject page, params Type[] customControls)
        {
            strip.name = name;

            var component = AttachUIComponent(strip);

            if (tabPages != null)
            {
                this.tabPages.AddTabPage(name + "Panel", page, customControls);
            }

            ArrangeTabs();
            Invalidate();

            return component;
        }

        /// <summary>
        /// Programatically adds a button tab to the tab strip instance, also automatically adding a complementary tab page
        /// </summary>
        /// <returns>a <see cref="UIButton"/> instance representing the newly added tab</returns>
        public UIButton AddTab()
        {
            return AddTab(string.Empty);
        }

        /// <summary>
        /// Programatically adds a named tab to the tab strip instance, also automatically adding a complementary tab page
        /// </summary>
        /// <param name="text">Name (i.e. Text to display) of the tab</param>
        /// <returns>a <see cref="UIButton"/> instance representing the newly added tab</returns>
        public UIButton AddTab(string text)
        {
            // The first button tab serves as the style template. When the strip has no button tabs
            // yet, the template is null and the new tab keeps default looks apart from the strip's
            // atlas.
            UIButton firstTab = m_Tabs.Where(i => i is UIButton).FirstOrDefault() as UIButton;
            var button = this.AddTab(text, firstTab, true);
            return button;
        }

        /// <summary>
        /// Programatically adds a named tab to the tab strip instance, also automatically adding a complementary tab page
        /// </summary>
        /// <param name="text">Name (i.e. Text to display) of the tab</param>
        /// <param name="fillText">if <b>true</b> will <i>set the text property</i><br /><b>OR</b>
        /// <br />if <b>false</b> will <i>assume the text property is set higher up the call stack</i></param>
        /// <returns>a <see cref="UIButton"/> instance representing the newly added tab</returns>
        public UIButton AddTab(string text, bool fillText)
        {
            var button = this.AddTab(text, null, fillText);
            return button;
        }

        /// <summary>
        /// Programatically adds a named tab to the tab strip instance, also automatically adding a complementary tab page
        /// </summary>
        /// <param name="text">Name (i.e. Text to display) of the tab</param>
        /// <param name="template">a <see cref="UIButton"/> within <i>this</i> tab strip to use as a template for the looks of the newly added tab</param>
        /// <param name="fillText">if <b>true</b> will <i>set the text property</i><br /><b>OR</b>
        /// <br />if <b>false</b> will <i>assume the text property is set higher up the call stack</i></param>
        /// <returns>a <see cref="UIButton"/> instance representing the newly added tab</returns>
        public UIButton AddTab(string text, UIButton template, bool fillText)
        {
            var button = this.AddUIComponent<UIButton>();

            button.name = text;
            button.atlas = this.atlas;

            if (fillText)
            {
                button.text = text;
            }

            button.group = this;

            if (template != null)
            {
                // This replaces the strip atlas assigned above, so templated tabs take their atlas
                // from the template.
                button.atlas = template.atlas;
                button.font = template.font;
                button.autoSize = template.autoSize;
                button.size = template.size;

                button.normalBgSprite = template.normalBgSprite;
                button.disabledBgSprite = template.disabledBgSprite;
                button.focusedBgSprite = template.focusedBgSprite;
                button.hoveredBgSprite = template.hoveredBgSprite;
                button.pressedBgSprite = template.pressedBgSprite;

                button.normalFgSprite = template.normalFgSprite;
                button.disabledFgSprite = template.disabledFgSprite;
                button.focusedFgSprite = template.focusedFgSprite;
                button.hoveredFgSprite = template.hoveredFgSprite;
                button.pressedFgSprite = template.pressedFgSprite;

                button.textColor = template.textColor;
                button.hoveredTextColor = template.hoveredTextColor;
                button.focusedTextColor = template.focusedTextColor;
                button.pressedTextColor = template.pressedTextColor;
                button.disabledTextColor = template.disabledTextColor;
                button.useDropShadow = template.useDropShadow;
                button.dropShadowColor = template.dropShadowColor;
                button.dropShadowOffset = template.dropShadowOffset;
                button.useOutline = template.useOutline;
                button.outlineColor = template.outlineColor;
                button.outlineSize = template.outlineSize;
                button.useGradient = template.useGradient;
                button.bottomColor = template.bottomColor;
                button.textColor = template.textColor;
                button.horizontalAlignment = template.horizontalAlignment;

                var padding = template.textPadding;
                // A new RectOffset is made so the new tab and the template do not share one
                // padding instance that later edits to either would change.
                button.textPadding = new RectOffset(padding.left, padding.right, padding.top, padding.bottom);
            }

            if (tabPages != null)
            {
                tabPages.AddTabPage(text);
            }

            ArrangeTabs();
            Invalidate();

            return button;
        }

        /// <summary>
        /// Turns off the visibility a tab with a matching name and reorganizes the tab strip
        /// </summary>
        /// <param name="name">Name of the tab to be turned off</param>
        /// <returns><i>True</i> if a name is found in the tab list matching <i>name</i> and the tab strip is invalidated</returns>
        public bool HideTab(string name)
        {
            // Only the first tab with a matching name is hidden. Later duplicates are left
            // unchanged.
            for (int i = 0, c = m_Tabs.Count; i < c; i++)
            {
                if (m_Tabs[i].name.Equals(name))
                {
                    m_Tabs[i].isVisible = false;
                    this.ArrangeTabs();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns on the visibility a tab with a matching name and reorganizes the tab strip
        /// </summary>
        /// <param name="name">Name of the tab to be turned on</param>
        /// <returns><i>True</i> if a name is found in the tab list matching <i>name</i> and the tab strip is invalidated</returns>
        public bool ShowTab(string name)
        {
            // Only the first tab with a matching name is shown. Later duplicates are left
            // unchanged.
            for (int i = 0, c = m_Tabs.Count; i < c; i++)
            {
                if (m_Tabs[i].name.Equals(name))
                {
                    m_Tabs[i].isVisible = true;
                    this.ArrangeTabs();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the currently added component in a tab container by a specified <see cref="UIComponent"/> and a component <see cref="System.Type"/>
        /// </summary>
        /// <param name="controller">A specified <see cref="UIComponent"/></param>
        /// <param name="type">A specified <see cref="System.Type"/></param>
        /// <returns>An object associated with the controller of the tab at index <i>z-order</i></returns>
        public object GetComponentInContainer(UIComponent controller, Type type)
        {
            if (controller == null || type == null)
            {
                return null;
            }
            // The page is found by the tab's zOrder, matching the tab order used for selection.
            return this.tabPages.components[controller.zOrder].GetComponent(type);
        }

        /// <summary>
        /// Enables the specified tab according to it's index in the tab strip
        /// </summary>
        /// <param name="index">The index of the tab to enable. Must be an index between the first (selectedIndex = 0) and last tab in the tabstrip</param>
        public void EnableTab(int index)
        {
            // Out-of-range indexes are ignored.
            if (index >= 0 && index <= this.tabCount - 1)
            {
                m_Tabs[index].Enable();
            }
        }

        /// <summary>
        /// Disables the specified tab according to it's index in the tab strip
        /// </summary>
        /// <param name="index">The index of the tab to disable. Must be an index between the first (selectedIndex = 0) and last tab in the tabstrip</param>
        public void DisableTab(int index)
        {
            // Out-of-range indexes are ignored.
            if (index >= 0 && index <= this.tabCount - 1)
            {
                m_Tabs[index].Disable();
            }
        }
        #endregion

        #region Event-raising

        /// <summary>
        /// Raised when the current selection changes (via <see cref="UITabstrip.selectedIndex"/> property).
        /// It will call all subscribed methods to <see cref="UITabstrip.eventSelectedIndexChanged"/>
        /// </summary>
        protected internal virtual void OnSelectedIndexChanged()
        {
            if (eventSelectedIndexChanged != null)
            {
                eventSelectedIndexChanged(this, selectedIndex);
            }

            // Parent components receive the new index through their own OnSelectedIndexChanged
            // handlers.
            InvokeUpward("OnSelectedIndexChanged", new object[] { this.selectedIndex });
        }
        #endregion

        #region Events

        /// <summary>
        /// Fires when the current selection changes
        /// </summary>
        public event PropertyChangedEventHandler<int> eventSelectedIndexChanged;

        /// <summary>
        /// Fires when the current tab strip gets focused
        /// </summary>
        protected internal override void OnGotFocus(UIFocusEventParameter p)
        {
            // With closeOnReclick on, only a click selects a tab. If focus also selected it and
            // was handled before the click, the click would find the tab already selected and
            // close it straight away.
            if (!m_CloseOnReclick && m_Tabs.Contains(p.gotFocus))
            {
                this.selectedIndex = p.gotFocus.zOrder;
            }
            base.OnGotFocus(p);
        }

        /// <summary>
        /// Fires when the current tab strip is unfocused
        /// </summary>
        protected internal override void OnLostFocus(UIFocusEventParameter p)
        {
            base.OnLostFocus(p);

            if (m_Tabs.Contains(p.lostFocus))
            {
                // When focus leaves a tab, the selected tab's Focused state is reapplied so it
                // still looks selected.
                ShowSelectedTab();
            }
        }

        /// <summary>
        /// Fires when the current tab strip is clicked
        /// </summary>
        protected internal override void OnClick(UIMouseEventParameter p)
        {
            if (m_Tabs.Contains(p.source))
            {
                // The tab's zOrder is used as its index in the strip, the same index that
                // selectedIndex and the tab container use.
                if (m_CloseOnReclick && this.selectedIndex == p.source.zOrder)
                {
                    selectedIndex = -1;
                    // Unfocusing keeps focus handling from restoring the Focused look on a tab
                    // that has just been closed.
                    p.source.Unfocus();
                }
                else
                {
                    selectedIndex = p.source.zOrder;
                }
            }

            base.OnClick(p);
        }

        /// <summary>
        /// Fires when a key is pressed while the current tab strip is selected
        /// </summary>
        protected internal override void OnKeyDown(UIKeyEventParameter p)
        {
            if (builtinKeyNavigation)
            {
                if (!m_NavigateWithArrowTabKeys || p.used)
                {
                    base.OnKeyDown(p);
                    return;
                }

                // && binds tighter than ||, so this reads as LeftArrow or Shift+Tab. It must be
                // tested before the next branch, because that branch matches Tab whether or not
                // shift is held. Max keeps the result at 0 or above, so Left from no selection
                // (-1) opens the first tab.
                if (p.keycode == KeyCode.LeftArrow || p.keycode == KeyCode.Tab && p.shift)
                {
                    selectedIndex = Mathf.Max(0, selectedIndex - 1);
                    p.Use();
                    return;
                }

                if (p.keycode == KeyCode.RightArrow || p.keycode == KeyCode.Tab)
                {
                    // No upper bound is needed here because SelectTabByIndex clamps to the last
                    // tab. From -1 this selects tab 0.
                    selectedIndex += 1;
                    p.Use();
                    return;
                }
            }

            base.OnKeyDown(p);
        }

        /// <inheritdoc />
        protected internal override void OnComponentAdded(UIComponent child)
        {
            base.OnComponentAdded(child);

            // The close button is a child but not a tab. AttachEvents also skips it, so layout
            // events from it never rearrange the strip.
            if (m_CloseButton != child)
            {
                m_Tabs.Add(child);
                m_Tabs.Sort();
            }

            AttachEvents(child);
            ArrangeTabs();
        }

        /// <inheritdoc />
        protected internal override void OnComponentRemoved(UIComponent child)
        {
            base.OnComponentRemoved(child);

            if (m_Tabs.Remove(child))
            {
                m_Tabs.Sort();
            }

            DetachEvents(child);
            ArrangeTabs();
        }

        /// <inheritdoc />
        protected override void OnRebuildRenderData()
        {
            // Nothing is drawn without an atlas, a sprite name, and a matching sprite in that
            // atlas.
            if ((this.atlas == null) || string.IsNullOrEmpty(this.backgroundSprite))
            {
                return;
            }

            UITextureAtlas.SpriteInfo spriteInfo = this.atlas[this.backgroundSprite];
            if (spriteInfo == null)
            {
                return;
            }

            renderData.material = this.atlas.material;

            // Disabled strips are drawn in disabledColor, with opacity applied to either color.
            var calculatedColor = ApplyOpacity(isEnabled ? color : disabledColor);

            var sprite = new UISprite.RenderOptions()
            {
                atlas = this.atlas,
                color = calculatedColor,
                fillAmount = 1f,
                flip = UISpriteFlip.None,
                offset = pivot.TransformToUpperLeft(size, this.arbitraryPivotOffset),
                pixelsToUnits = this.PixelsToUnits(),
                size = size,
                spriteInfo = spriteInfo
            };

            // Sliced sprites keep their borders when stretched to the strip size.
            if (spriteInfo.isSliced)
            {
                UISlicedSprite.RenderSprite(renderData, sprite);
            }
            else
            {
                UISprite.RenderSprite(renderData, sprite);
            }
        }
        #endregion

        #region MonoBehaviour overrides

        /// <summary>
        /// Handles Unity2D enable event
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

            // This pairs with DetachCloseEvents in OnDisable, so the handler is attached at most
            // once per enable.
            AttachCloseEvents();

            // A component with both sides near zero gets a default 256 by 26 strip.
            if (this.size.sqrMagnitude < float.Epsilon)
            {
                // If we have zero size, set some defaults.
                this.size = new Vector2(256f, 26f);
            }
        }

        /// <summary>
        /// Handles Unity2D awake event
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            if (this.m_TabContainer != null)
            {
                // The container is told which strip owns it, so the two can stay in step.
                this.m_TabContainer.owner = this;
            }
        }

        /// <summary>
        /// Handles Unity2D start event
        /// </summary>
        public override void Start()
        {
            base.Start();

            // Make sure that the component is only doing this stuff when the game is running.
            if (Application.isPlaying)
            {
                // The start index goes through the setter, so it is clamped to the available tabs.
                this.selectedIndex = this.startSelectedIndex;

                if (this.m_CloseButton != null)
                {
                    // This is set explicitly because the selectedIndex setter returns early when
                    // the start index equals the serialized one. In that case the visibility
                    // update in SelectTabByIndex never runs.
                    this.m_CloseButton.isVisible = this.m_SelectedIndex != -1;
                }
            }
        }

        /// <summary>
        /// Handles Unity2D disable event
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();

            DetachCloseEvents();
        }

        /// <inheritdoc />
        public override void Update()
        {
            base.Update();

            if (this.m_IsComponentInvalidated)
            {
                ArrangeTabs();
            }

            // This runs every frame, so the selected button returns to the Focused look after
            // hover, press or focus changes overwrite its state.
            ShowSelectedTab();
        }
        #endregion

        #region Private utility methods

        /// <summary>
        /// Raised when the child is set to visible or invisible
        /// </summary>
        /// <param name="child">the child button being changed</param>
        /// <param name="value">The visibility value of the button</param>
        void ComponentIsVisibleChanged(UIComponent child, bool value)
        {
            // This early return stops the recursion that would occur when ArrangeTabs itself moves
            // or resizes children.
            if (isLayoutSuspended)
            {
                return;
            }

            ArrangeTabs();
            Invalidate();
        }

        /// <summary>
        /// Handles the event when a tab component's position or size changes.
        /// </summary>
        /// <param name="child">the child component</param>
        /// <param name="value">the vector2 value associated with the event</param>
        private void ComponentInvalidated(UIComponent child, Vector2 value)
        {
            if (isLayoutSuspended)
            {
                return;
            }

            ArrangeTabs();
            Invalidate();
        }

        /// <summary>
        /// Handles the event when a child component's zOrder might have changed
        /// </summary>
        /// <param name="child">the child component</param>
        /// <param name="z">the new z-order</param>
        void ComponentZOrderChanged(UIComponent child, int z)
        {
            if (isLayoutSuspended)
            {
                return;
            }

            ArrangeTabs();
            Invalidate();
        }

        /// <summary>
        /// Handles the event when a child component AnchorChanged
        /// </summary>
        /// <param name="child">the child component</param>
        /// <param name="s">the new <i>UIAnchorStyle</i> of <i>child</i></param>
        void ComponentAnchorChanged(UIComponent child, UIAnchorStyle s)
        {
            if (isLayoutSuspended)
            {
                return;
            }

            ArrangeTabs();
            Invalidate();
        }

        void CloseTab(UIComponent child, UIMouseEventParameter p)
        {
            // -1 means no tab is open. SelectTabByIndex also hides the close button for this
            // value.
            this.selectedIndex = -1;
        }

        void AttachCloseEvents()
        {
            // Close events are only wired in play mode. Because the component also runs in the
            // editor, clicking the close button there does nothing.
            if (!Application.isPlaying)
            {
                return;
            }

            if (m_CloseButton != null)
            {
                m_CloseButton.eventClick += CloseTab;
            }
        }

        void DetachCloseEvents()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (m_CloseButton != null)
            {
                m_CloseButton.eventClick -= CloseTab;
            }
        }

        void AttachEvents(UIComponent child)
        {
            if (child != m_CloseButton)
            {
                child.eventZOrderChanged += ComponentZOrderChanged;
                child.eventAnchorChanged += ComponentAnchorChanged;
                child.eventVisibilityChanged += ComponentIsVisibleChanged;
                // Position and size changes share one handler because both need a re-layout.
                child.eventPositionChanged += ComponentInvalidated;
                child.eventSizeChanged += ComponentInvalidated;
            }
        }

        void DetachEvents(UIComponent child)
        {
            if (child != m_CloseButton)
            {
                child.eventZOrderChanged -= ComponentZOrderChanged;
                child.eventAnchorChanged -= ComponentAnchorChanged;
                child.eventVisibilityChanged -= ComponentIsVisibleChanged;
                child.eventPositionChanged -= ComponentInvalidated;
                child.eventSizeChanged -= ComponentInvalidated;
            }
        }

        /// <summary>
        /// Selects a single tab by a specified zero-based index
        /// </summary>
        /// <param name="value">the index to select</param>
        private void SelectTabByIndex(int value)
        {
            // The value is clamped to the range -1 to Count - 1, so 9 with five tabs becomes 4 and
            // -3 becomes -1. With no tabs, every value becomes -1. The equality test comes after
            // the clamp, so a request that clamps to the current selection raises no event.
            value = Mathf.Max(Mathf.Min(value, m_Tabs.Count - 1), -1);

            if (value == m_SelectedIndex)
            {
                return;
            }

            m_SelectedIndex = value;

            if (this.m_CloseButton != null)
            {
                this.m_CloseButton.isVisible = this.m_SelectedIndex != -1;
            }

            for (int i = 0, c = m_Tabs.Count; i < c; i++)
            {
                // Tabs that are not buttons still occupy an index but get no visual state change.
                var child = m_Tabs[i] as UIButton;

                if (child == null)
                {
                    continue;
                }

                if (i == value)
                {
                    // this is the selected tab
                    child.state = UIButton.ButtonState.Focused;
                }
                else
                {
                    // Deselected tabs under the mouse go to Hovered instead of Normal so they do
                    // not flicker when the selection moves.
                    child.state = child.containsMouse ? UIButton.ButtonState.Hovered : UIButton.ButtonState.Normal;
                }
            }

            Invalidate();
            // Listeners and parent handlers run before the tab container's selectedIndex is
            // updated below, so during the event they still see the previously shown page.
            OnSelectedIndexChanged();

            if (tabPages != null)
            {
                tabPages.selectedIndex = value;
            }
        }

        void ArrangeTabs()
        {
            // Moving tabs raises their position events. While layout is suspended the child
            // handlers return early, so arranging does not re-enter itself. The finally block
            // resumes layout even if positioning throws.
            SuspendLayout();
            try
            {
                m_Padding = RectExtensions.ConstrainPadding(m_Padding);

                float curLeftPos = m_Padding.left - m_ScrollPosition.x;
                float curRightPos = m_Padding.right - m_ScrollPosition.x;
                float curTopPos = m_Padding.top - m_ScrollPosition.y;
                float maxTabWidth = 0.0f;
                float maxTabHeight = 0.0f;

                m_Tabs.Sort();

                for (int i = 0; i < m_Tabs.Count; ++i)
                {
                    var child = m_Tabs[i];

                    // Hidden, disabled and inactive tabs take no space, so the tabs after them
                    // close the gap.
                    if (child.isVisible && child.enabled && child.gameObject.activeSelf)
                    {
                        // Right-anchored tabs are stacked inward from the right edge and all
                        // others from the left. For example, with width 256, left and right
                        // padding of 2 and 50-wide tabs, left tabs land at x = 2 and then 56.
                        // Right tabs land at 256 - 2 - 50 = 204 and then 256 - 56 - 50 = 150. Each
                        // step adds the tab width plus padding.horizontal.
                        bool useRightAlignment = child.anchor.IsFlagSet(UIAnchorStyle.Right);

                        Vector2 buttonPosition = new Vector2(useRightAlignment ? size.x - curRightPos - child.width : curLeftPos, curTopPos);
                        child.relativePosition = buttonPosition;

                        float curTotalWidth = child.width + m_Padding.horizontal;
                        float curTotalHeight = child.height + m_Padding.vertical;
                        maxTabWidth = Mathf.Max(curTotalWidth, maxTabWidth);
                        maxTabHeight = Mathf.Max(curTotalHeight, maxTabHeight);

                        if (useRightAlignment)
                        {
                            curRightPos += curTotalWidth;
                        }
                        else
                        {
                            curLeftPos += curTotalWidth;
                        }
                    }
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// Shows the tab corresponding to <see cref="UITabstrip.selectedIndex"/>
        /// </summary>
        private void ShowSelectedTab()
        {
            if (selectedIndex >= 0 && selectedIndex <= m_Tabs.Count - 1)
            {
                var component = m_Tabs[selectedIndex] as UIButton;
                if (component != null)
                {
                    component.state = UIButton.ButtonState.Focused;
                }
            }
        }
        #endregion
    }
}
